/*
 * Holds caller-supplied references to a Unity object's components and caches the local position,
 * rotation and scale last given to its Transform. The Setup methods write to the Transform only
 * for values that differ from the cache or when forceSet is true. Nothing here creates or destroys
 * the components; it only stores what the setters receive.
 */
using UnityEngine;

namespace solritor
{
	// ------------------------------------------------------------------------
	/**
	 * 表示オブジェクト
	 */
	public class DispObject
	{
	    private GameObject   obj_;               // ゲームオブジェクト
	    private Transform    transform_;         // トランスフォーム
	    private Mesh         mesh_;              // メッシュ
	    private MeshFilter   meshFilter_;        // メッシュフィルタ
	    private MeshRenderer meshRenderer_;      // メッシュレンダラー
	    private MeshCollider meshCollider_;      // メッシュコライダー
	    private BoxCollider  boxCollider_;       // ボックスコライダー

		/// <summary>
		/// Cached values are used only for change detection and are not read back from the
		/// Transform, so edits made to the Transform elsewhere are not seen here.
		/// </summary>
		private Vector3		 pos_;
		private Vector3		 rot_;
		private Vector3		 scale_;


	    // --------------------------------
	    // コンストラクタ/デストラクタ
	    // --------------------------------

	    /**
	     * コンストラクタ
	     */
	    public DispObject()
	    {
	        // 初期化
	        Init();
	    }

		// --------------------------------
	    // 構築＆破棄
	    // --------------------------------

	    /**
	     * 初期化
	     */
	    private void Init()
	    {
			obj_			= null;
			transform_		= null;
			mesh_			= null;
			meshFilter_		= null;
			meshRenderer_	= null;
			meshCollider_	= null;
			boxCollider_	= null;

			pos_			= Vector3.zero;
			rot_			= Vector3.zero;
			// Defaults match an untouched Transform; if the assigned Transform holds other values,
			// passing the cached value again writes nothing unless forceSet is true.
			scale_			= Vector3.one;
	    }

	    /**
	     * 終了
	     */
	    private void Term()
	    {
	    }

	    // ==========================================================================
	    // オブジェクト

	    /**
	    	@brief オブジェクト設定
	    */
	    public void SetGameObject(GameObject obj) { obj_ = obj; }

	    /**
	    	@brief オブジェクト参照
	    */
	    public GameObject GetGameObject() { return obj_; }

	    /**
	     * トランスフォーム設定
	     * @param	transform	トランスフォーム
	     */
	    public void SetTransform(Transform transform) { transform_ = transform; }

	    /**
	     * トランスフォーム参照
	     * @return	トランスフォーム
	     */
	    public Transform GetTransform() { return transform_; }

	    /**
	     * メッシュ設定
	     * @param	mesh	メッシュ
	     */
	    public void SetMesh(Mesh mesh) { mesh_ = mesh; }

	    /**
	     * メッシュ参照
	     * @return	メッシュ
	     */
	    public Mesh GetMesh() { return mesh_; }

	    /**
	     * メッシュフィルタ設定
	     * @param	meshFilter	メッシュフィルタ
	     */
	    public void SetMeshFilter(MeshFilter meshFilter) { meshFilter_ = meshFilter; }

	    /**
	     * メッシュフィルタ参照
	     * @return	メッシュフィルタ
	     */
	    public MeshFilter GetMeshFilter() { return meshFilter_; }

	    /**
	     * メッシュレンダラー設定
	     * @param	meshRenderer	メッシュレンダラー
	     */
	    public void SetMeshRenderer(MeshRenderer meshRenderer) { meshRenderer_ = meshRenderer; }

	    /**
	     * メッシュレンダラー参照
	     * @return	メッシュレンダラー
	     */
	    public MeshRenderer GetMeshRenderer() { return meshRenderer_; }

	    /**
	     * メッシュコライダー設定
	     * @param	meshCollider	メッシュコライダー
	     */
	    public void SetMeshCollider(MeshCollider meshCollider) { meshCollider_ = meshCollider; }

	    /**
	     * メッシュコライダー参照
	     * @return	メッシュコライダー
	     */
	    public MeshCollider GetMeshCollider() { return meshCollider_; }

	    /**
	     * ボックスコライダー設定
	     * @param	boxCollider	ボックスコライダー
	     */
	    public void SetBoxCollider(BoxCollider boxCollider) { boxCollider_ = boxCollider; }

	    /**
	     * ボックスコライダー参照
	     * @return	ボックスコライダー
	     */
	    public BoxCollider GetBoxCollider() { return boxCollider_; }

		
		// トランスフォーム平行移動設定
		public void SetupTransformPos(
					Vector3	pos,
					bool	forceSet = false
		) {
			if ( transform_ != null ) {
				// Unity's Vector3 inequality is approximate, so changes below its tolerance are
				// skipped.
				if ( pos != pos_ || forceSet ) {
					transform_.localPosition    = pos;
				}
			}
			// The cache updates even without a Transform, so after a later SetTransform the first
			// Setup with the same values needs forceSet to reach it.
			pos_            = pos;
		}

		// トランスフォームベクトル＆座標設定
		public void SetupTransformTRS(
					Vector3	pos,
					Vector3	rot,
					Vector3	scale,
					bool	forceSet = false
		) {
			if ( transform_ != null ) {
				bool	p = ( pos   != pos_ );
				bool	r = ( rot   != rot_ );
				bool	s = ( scale != scale_ );
				if ( p || forceSet ) {
					transform_.localPosition    = pos;
				}
				if ( r || forceSet ) {
					transform_.localEulerAngles = rot;
				}
				// A rotation change also rewrites scale, even when the scale is unchanged.
				if ( s || r || forceSet ) {
					transform_.localScale       = scale;
				}
			}
			// As in SetupTransformPos, all three cached values update whether or not a Transform
			// is set.
			pos_            = pos;
			rot_            = rot;
			scale_          = scale;
		}

	}	// DispObject
}		// solritor
