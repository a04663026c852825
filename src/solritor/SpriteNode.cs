#define _SPRITE_ASSERT_ENABLE

using UnityEngine;

//────────────────────────────────────────────────
//【スプライト ノード（仮想座標）】

namespace solritor
{
	public class SpriteNode
	{
		//────────────────
		// 共有変数.

		public const float INVALID_PRIO		= -123456.0f;		// 無効優先度.

		//───────────────
		// メンバ変数.

		private DispObject	dispObj_;							// 描画オブジェクト.
		private int			arrayIndex_;						// 配列インデックス（連番）.
		private int			parentIndex_;						// 親インデックス.
		private SpriteNodeType type_;							// ノードタイプ.
		private SpriteCell 	cell_;								// 格子キャッシュ.
		private SpriteAnimValue animValue_;						// アニメ値キャッシュ.
		private MeshBuf meshBuf_;								// メッシュバッファ.
		private Vector3			pos_;							// ローカル座標.
		private Vector3			rot_;							// ローカル回転.
		private Vector3			scale_;							// ローカルスケール.
		private Vector3			posOfs_;						// 座標オフセット.
		private float			alpha_;							// 透明度.
		private bool			isFlipH_;						// 左右反転の有無.
		private bool			isFlipV_;						// 上下反転の有無.
		private bool			isDispBySprite_;				// 表示フラグ（スプライトから）.
		private bool			isDispByIndiv_;					// 表示フラグ（個別設定から）.
		private bool			isDispByAnim_;					// 表示フラグ（アニメから）.
		private bool			isDispByHideAttr_;				// 表示フラグ（Hide属性から）.
		private Vector2			pivotOfs_;						// 左上原点を中心とした格子単位系の軸オフセット.
		private Color			vtxColor_;						// 頂点色.
		private float			vtxAlpha_;						// 頂点Alpha.
		private float			uvMargin_;						// UVマージン（オーバーサンプリング用）.

		// 仮独自ソート用プライオリティ.
		private float			prio_ = INVALID_PRIO;


		//──────────────────
		// メッシュバッファ（キャッシュ用）.

		private struct MeshBuf
		{
			public Vector3[] vertices;
			public Vector2[] uv;
			public Color[] colors;
			public int[] triangles;

			public bool isCached;							// キャッシュ済み？（パラメータが全て一致したらtrue）.
			public SpriteCell cell;
			public Material material;
			public Vector3 posOfs;
			public float alpha;
			public bool isFlipH;
			public bool isFlipV;
			public Vector2 pivotOfs;
			public Color vtxColor;
			public float vtxAlpha;
			public float uvMargin;

			// 変数クリア.
			public void Clear()
			{
				vertices = null;
				uv = null;
				colors = null;
				triangles = null;
				isCached = false;
				cell = null;
				material = null;
				posOfs = Vector3.zero;
				alpha = 1.0f;
				isFlipH = false;
				isFlipV = false;
				pivotOfs = Vector2.zero;
				vtxColor = Color.white;
				vtxAlpha = 1.0f;
				uvMargin = 0.0f;
			}

			// パラメータキャッシュを記憶.
			public void CacheParam(	SpriteCell _cell,
									Material   _material,
									Vector3    _posOfs,
									float      _alpha,
									bool       _isFlipH,
									bool       _isFlipV,
									Vector2    _pivotOfs,
									Color      _vtxColor,
									float      _vtxAlpha,
									float      _uvMargin )
			{
				cell		= _cell;
				material	= _material;
				posOfs		= _posOfs;
				alpha		= _alpha;
				isFlipH		= _isFlipH;
				isFlipV		= _isFlipV;
				pivotOfs	= _pivotOfs;
				vtxColor	= _vtxColor;
				vtxAlpha	= _vtxAlpha;
				uvMargin	= _uvMargin;
			}

			// パラメータキャッシュと引数を比較して、一致したらtrue.
			public bool IsParamEqualToCache(SpriteCell _cell,
											Material   _material,
											Vector3    _posOfs,
											float      _alpha,
											bool       _isFlipH,
											bool       _isFlipV,
											Vector2    _pivotOfs,
											Color      _vtxColor,
											float      _vtxAlpha,
											float      _uvMargin )
			{
				return	cell == _cell &&
						material == _material &&
						posOfs == _posOfs &&
						alpha == _alpha &&
						isFlipH == _isFlipH &&
						isFlipV == _isFlipV &&
						pivotOfs == _pivotOfs &&
						vtxColor == _vtxColor &&
						vtxAlpha == _vtxAlpha &&
						uvMargin == _uvMargin;
			}
		}

		//──────────────────
		// 初期化＆解放.

		// コンストラクタ.
		public SpriteNode ()
		{
			dispObj_ = null;
			arrayIndex_ = 0;
			parentIndex_ = 0;
			type_ = SpriteNodeType.Invalid;
			cell_ = null;
			animValue_ = null;
			meshBuf_.Clear();
			pos_ = Vector3.zero;
			rot_ = Vector3.zero;
			scale_ = Vector3.one;
			posOfs_ = Vector3.zero;
			alpha_ = 1.0f;
			isFlipH_ = false;
			isFlipV_ = false;
			isDispBySprite_ = false;
			isDispByIndiv_ = false;
			isDispByAnim_ = false;
			isDispByHideAttr_ = false;
			pivotOfs_ = Vector2.zero;
			vtxColor_ = Color.white;
			vtxAlpha_ = 1.0f;
			uvMargin_ = 0.0f;
		}

		// 解放前処理.
		public void PreDestroy()
		{
			TermDisp();
		}

		// ノード複製（ディープコピー）.
		public SpriteNode Clone( Transform prefab = null )
		{
			SpriteNode vnode = new SpriteNode();
#if _SPRITE_ASSERT_ENABLE
			Debug.Assert(vnode != null);
#endif

			// 表示処理初期化.
			vnode.InitDisp(	dispObj_.GetGameObject().name,
							arrayIndex_,
							parentIndex_,
							type_,
							dispObj_.GetGameObject().layer,
							prefab );

			// 各要素のコピー.
			vnode.cell_ = null;
			vnode.animValue_.CopyFrom(animValue_);
			vnode.pos_ = pos_;
			vnode.rot_ = rot_;
			vnode.scale_ = scale_;
			vnode.posOfs_ = posOfs_;
			vnode.alpha_ = alpha_;
			vnode.isFlipH_ = isFlipH_;
			vnode.isFlipV_ = isFlipV_;
			vnode.isDispBySprite_ = isDispBySprite_;
			vnode.isDispByIndiv_ = isDispByIndiv_;
			vnode.isDispByAnim_ = isDispByAnim_;
			vnode.isDispByHideAttr_ = isDispByHideAttr_;
			vnode.pivotOfs_ = pivotOfs_;
			if (!prefab) {
				vnode.vtxColor_ = vtxColor_;
				vnode.vtxAlpha_ = vtxAlpha_;
			}
			vnode.uvMargin_ = uvMargin_;
			return vnode;
		}


		//──────────────────
		// 更新処理.

		// 更新：表示情報反映.
		// ※Spriteで呼び出す.
		public void Update()
		{
			if (dispObj_ == null) return;
			if (type_ == SpriteNodeType.Invalid) return;

			bool isDisp = isDispBySprite_ && isDispByIndiv_ && isDispByAnim_ && isDispByHideAttr_;

			// TRS更新.
			dispObj_.SetupTransformTRS( pos_, rot_, scale_, false );

			// ノードタイプ別.
			if (type_ == SpriteNodeType.Normal) {
				SetupDisp();
			}
			else if (type_ == SpriteNodeType.Prefab) {
				SetDisp( isDisp );
			}
		}


		//────────────────
		// 描画関連.

		// 描画オブジェクト初期化.
		public void InitDisp(	string nodeName,
								int arrayIndex,
								int parentIndex,
								SpriteNodeType type,
								int layer,
								Transform prefab = null )
		{
			dispObj_ = new DispObject();

			// 描画オブジェクトの生成.
			GameObject gobj = null;
			if (prefab) {
				Transform ptrans = prefab.Find( nodeName );
				if (ptrans) {
					gobj = ptrans.gameObject;
					type = SpriteNodeType.Prefab;	// タイプの修正.
				}
				else {
					// TIPS: 配列のルートはスキップ.
					if (nodeName != "root") {
						Debug.Print("<color=red>solritorSpriteNode: Not find node in prefab nodeName=" + nodeName + "</color>");
					}
				}
			}
			if (!gobj) {
				gobj = new GameObject( nodeName );
			}
			gobj.layer = layer;
			dispObj_.SetGameObject( gobj );
			dispObj_.SetTransform( gobj.transform );

			// ノードタイプ別.
			if (type == SpriteNodeType.Normal) {
				// メッシュフィルター関連の初期化.
				var mfilter = gobj.AddComponent<MeshFilter>() as MeshFilter;
				mfilter.mesh = new Mesh();
				dispObj_.SetMesh( mfilter.mesh );
				dispObj_.SetMeshFilter( mfilter );

				// メッシュレンダラー関連の初期化.
				var mrend = gobj.AddComponent<MeshRenderer>() as MeshRenderer;
				dispObj_.SetMeshRenderer( mrend );

				// 頂点バッファの初期化.
				meshBuf_.vertices = new Vector3[4];
				meshBuf_.uv = new Vector2[4];
				meshBuf_.colors = new Color[4];
				meshBuf_.triangles = new int[6];
			}

			// 領域の生成＆初期化.
			animValue_ = new SpriteAnimValue();
#if _SPRITE_ASSERT_ENABLE
			Debug.Assert(animValue_ != null);
#endif

			// その他のメンバ変数の初期化.
			arrayIndex_ = arrayIndex;
			parentIndex_ = parentIndex;
			type_ = type;
			isDispBySprite_ = true;
			isDispByIndiv_ = true;
			isDispByAnim_ = true;
			isDispByHideAttr_ = true;
		}

		// 描画オブジェクト消去.
		public void TermDisp()
		{
			// 領域の解放.
			if (animValue_ != null) {
				animValue_.PreDestroy();
				animValue_ = null;
			}

			// 格子キャッシュの消去.
			cell_ = null;

			// マテリアルの消去.
			SetMaterial(null);

			// 頂点バッファの消去.
			meshBuf_.Clear();

			if (dispObj_ != null) {
				// メッシュレンダラーの消去.
				MeshRenderer mrend = dispObj_.GetMeshRenderer();
				if (mrend != null) {
					GameObject.Destroy( mrend );
					dispObj_.SetMeshRenderer( null );
				}

				// メッシュフィルターの消去.
				MeshFilter mfilter = dispObj_.GetMeshFilter();
				if (mfilter != null) {
					GameObject.Destroy( mfilter.mesh );
					mfilter.mesh = null;
					dispObj_.SetMesh( null );
					GameObject.Destroy( mfilter );
					dispObj_.SetMeshFilter( null );
				}

				// ゲームオブジェクトの消去.
				GameObject gobj = dispObj_.GetGameObject();
				if (gobj != null) {
					GameObject.Destroy( gobj );
					dispObj_.SetGameObject( null );
					dispObj_.SetTransform( null );
				}
			}
			dispObj_ = null;
		}

		// 描画オブジェクト取得.
		public DispObject GetDispObject()
		{
			return dispObj_;
		}

		// 配列インデックス取得.
		public int GetArrayIndex()
		{
			return arrayIndex_;
		}

		// 親インデックス取得.
		public int GetParentNodeIndex()
		{
			return parentIndex_;
		}

		// ノードタイプ取得.
		public SpriteNodeType GetNodeType()
		{
			return type_;
		}


		// マテリアルの設定.
		public void SetMaterial( Material material )
		{
			MeshRenderer mrend = dispObj_.GetMeshRenderer();
			if (mrend != null) {
				mrend.sharedMaterial = material;
			}
		}

		// 格子の設定.
		public void SetCell( SpriteCell cell )
		{
			cell_ = cell;
		}

		// ローカル座標の設定.
		public void SetPos( Vector3 pos ) { pos_ = pos; }

		// ローカル回転の設定.
		public void SetRot( Vector3 rot ) { rot_ = rot; }

		// ローカルスケールの設定.
		public void SetScale( Vector3 scale ) { scale_ = scale; }

		// 座標オフセットの設定.
		public void SetPosOffset( Vector3 posOfs ) { posOfs_ = posOfs; }

		// 透明度の設定.
		public void SetAlpha( float alpha ) { alpha_ = alpha; }

		// 透明度の取得.
		public float GetAlpha() { return alpha_; }

		// 左右反転フラグの設定.
		public void SetFlipH( bool isFlipH ) { isFlipH_ = isFlipH; }

		// 上下反転フラグの設定.
		public void SetFlipV( bool isFlipV ) { isFlipV_ = isFlipV; }

		// 表示の設定.
		//  isDisp：表示の有無.
		public void SetDisp( bool isDisp )
		{
			SetDisp( isDisp, false );
		}

		// 表示の設定.
		//  isDisp：表示の有無.
		//  isImmediately：有効にすると表示にすぐに反映される.
		public void SetDisp( bool isDisp, bool isImmediately )
		{
			if (type_ == SpriteNodeType.Normal) {
				if (isImmediately) {
					// 描画負荷軽減の為、即時に反映する.
					dispObj_.GetMeshRenderer().enabled = isDisp;
				}
			}
			else if (type_ == SpriteNodeType.Prefab) {
				dispObj_.GetGameObject().SetActive( isDisp );
			}
		}

		// 表示の設定（スプライトからの設定）.
		//  isDisp：表示の有無.
		public void SetDispBySprite( bool isDisp )
		{
			isDispBySprite_ = isDisp;
		}

		// 表示の設定（ノードごとの設定）.
		//  isDisp：表示の有無.
		public void SetDispByIndividual( bool isDisp )
		{
			isDispByIndiv_ = isDisp;
		}

		// 表示の設定（アニメーションからの設定）.
		//  isDisp：表示の有無.
		public void SetDispByAnim( bool isDisp )
		{
			isDispByAnim_ = isDisp;
		}

		// 表示の設定（Hide属性からの設定）.
		//  isDisp：表示の有無.
		public void SetDispByHideAttribute( bool isDisp )
		{
			isDispByHideAttr_ = isDisp;
		}

		// 軸オフセット設定の設定.
		//  pivotOfs：左上原点・格子単位系.
		public void SetPivotOffset( Vector2 pivotOfs )
		{
			pivotOfs_ = pivotOfs;
		}

		// 頂点色の設定.
		public void SetVertexColor( Color vtxColor )
		{
			if (type_ == SpriteNodeType.Prefab && vtxColor_ != vtxColor) {
				SpriteRenderer spRend = dispObj_.GetGameObject().GetComponent<SpriteRenderer>();
				if (spRend) {
					spRend.color = new Color( vtxColor.r, vtxColor.g, vtxColor.b, vtxColor.a * vtxAlpha_ );
				}
			}
			vtxColor_ = vtxColor;
		}

		// 頂点Alphaの設定.
		public void SetVertexAlpha( float vtxAlpha )
		{
			if (type_ == SpriteNodeType.Prefab && vtxAlpha_ != vtxAlpha) {
				SpriteRenderer spRend = dispObj_.GetGameObject().GetComponent<SpriteRenderer>();
				if (spRend) {
					spRend.color = new Color( vtxColor_.r, vtxColor_.g, vtxColor_.b, vtxColor_.a * vtxAlpha );
				}
			}
			vtxAlpha_ = vtxAlpha;
		}

		// UVマージン設定.
		public void SetUvMargin( float uvMargin )
		{
			uvMargin_ = uvMargin;
		}


		// アニメ値キャッシュ取得.
		public SpriteAnimValue GetAnimValueCache() { return animValue_; }


		// コライダーの追加.
		public void AddCollider()
		{
			if (type_ != SpriteNodeType.Normal) return;

			if (dispObj_ != null && GetCollider() == null) {
				GameObject gobj = dispObj_.GetGameObject();
				MeshFilter mfilter = dispObj_.GetMeshFilter();
				MeshCollider mcollider = gobj.AddComponent<MeshCollider>();
				mcollider.sharedMesh = mfilter.mesh;
				dispObj_.SetMeshCollider( mcollider );
			}
		}

		// コライダーの消去.
		public void DeleteCollider()
		{
			if (type_ != SpriteNodeType.Normal) return;

			if (dispObj_ != null && GetCollider() != null) {
				GameObject.Destroy( GetCollider() );
				dispObj_.SetMeshCollider( null );
			}
		}

		// コライダーの取得.
		public MeshCollider GetCollider()
		{
			if (dispObj_ != null) {
				return dispObj_.GetMeshCollider();
			}
			return null;
		}


		//──────────────────
		// プライオリティ.

		public float prio {
			get {return prio_;}
			set {prio_ = value;}
		}


		//──────────────────
		// 描画処理.

		// 描画設定.
		private void SetupDisp()
		{
			Mesh mesh = dispObj_.GetMesh();
			MeshRenderer mrend = dispObj_.GetMeshRenderer();

			// 表示フラグをチェック.
			bool isDisp = isDispBySprite_ && isDispByIndiv_ && isDispByAnim_ && isDispByHideAttr_;
			mrend.enabled = isDisp;
			if (!isDisp) {
				return;		// 非表示.
			}

			// マテリアルの取得.
			Material material = mrend.sharedMaterial;

			// メッシュフィルターの再構築判定.
			if (meshBuf_.isCached) {
				// パラメータキャッシュと比較して異なっていたらキャッシュ破棄.
				if (meshBuf_.IsParamEqualToCache( cell_, material, posOfs_, alpha_, isFlipH_, isFlipV_, pivotOfs_, vtxColor_, vtxAlpha_, uvMargin_ )) {
					return;		// パラメータに変化なし.
				}
				meshBuf_.isCached = false;
			}
			if (!meshBuf_.isCached && cell_ != null && material != null) {
				// 頂点情報などの生成.
				// ※ここから.

				// UV座標の生成.
				Vector2 texSize;
				texSize.x = material.mainTexture.width;
				texSize.y = material.mainTexture.height;
				Vector2 cellPos = cell_.Pos;
				Vector2 cellSize = cell_.Size;
				Vector2 uvMin;
				uvMin.x = (cellPos.x + uvMargin_) / texSize.x;
				uvMin.y = 1.0f - (cellPos.y + uvMargin_) / texSize.y;
				Vector2 uvMax;
				uvMax.x = (cellPos.x + cellSize.x - uvMargin_) / texSize.x;
				uvMax.y = 1.0f - (cellPos.y + cellSize.y - uvMargin_) / texSize.y;	// Y反転.

				// 座標配列.
				Vector3[] vertices = meshBuf_.vertices;

				// 軸オフセット・セルオフセットの計算.
				Vector2 cellOfs = Vector2.zero;		// セルオフセット.
				Vector2 meshSize = Vector2.zero;	// メッシュサイズ.

				// 軸オフセットの反転処理（左右・上下反転対応）.
				Vector2 pivotOfs = pivotOfs_;
				if (isFlipH_) pivotOfs.x = -pivotOfs.x;
				if (isFlipV_) pivotOfs.y = -pivotOfs.y;

				// 格子情報から入力.
				if (cell_ != null) {
					// 格子ごとの軸オフセットをセル単位系から左上原点・格子単位系に変換.
					Vector2 cellPivotOfs;
					cellPivotOfs.x = (float)(cell_.Size.x * (0.5f + (cell_.Pivot.x + pivotOfs.x)));
					cellPivotOfs.y = (float)(cell_.Size.y * (1.0f - (0.5f + (cell_.Pivot.y + pivotOfs.y))));	// Y反転.

					// セルオフセット・メッシュサイズ.
					cellOfs = -cellPivotOfs;
					meshSize = cell_.Size;
				}

				// 座標配列：左上原点・Y座標反転.
				vertices[0] = posOfs_ + new Vector3( cellOfs.x + 0.0f,          -(cellOfs.y + meshSize.y),  0.0f );
				vertices[1] = posOfs_ + new Vector3( cellOfs.x + 0.0f,           -cellOfs.y,                0.0f );
				vertices[2] = posOfs_ + new Vector3( cellOfs.x + meshSize.x,    -(cellOfs.y + meshSize.y),  0.0f );
				vertices[3] = posOfs_ + new Vector3( cellOfs.x + meshSize.x,     -cellOfs.y,                0.0f );

				// 反転処理.
				if (isFlipH_) {
					for (int i = 0; i < 4; i++) {
						vertices[i].x = -vertices[i].x;
					}
				}
				if (isFlipV_) {
					for (int i = 0; i < 4; i++) {
						vertices[i].y = -vertices[i].y;
					}
				}

				// UV配列：左下原点・Y座標反転.
				Vector2[] uv = meshBuf_.uv;
				uv[0] = new Vector2( uvMin.x, uvMax.y );
				uv[1] = new Vector2( uvMin.x, uvMin.y );
				uv[2] = new Vector2( uvMax.x, uvMax.y );
				uv[3] = new Vector2( uvMax.x, uvMin.y );

				// 色配列・透明度の入力.
				Color[] colors = meshBuf_.colors;
				for (int i = 0; i < 4; i++) {
					colors[i] = vtxColor_;
					colors[i].a *= alpha_ * vtxAlpha_;	// アルファ.
				}

				// 三角形化.
				int[] tris = meshBuf_.triangles;
				if (isFlipH_ ^ isFlipV_) {
					// 左右・上下のいずれかが有効になったとき.
					tris[0] = 0; tris[1] = 2; tris[2] = 1;
					tris[3] = 1; tris[4] = 2; tris[5] = 3;
				}
				else {
					// 通常.
					tris[0] = 0; tris[1] = 1; tris[2] = 2;
					tris[3] = 2; tris[4] = 1; tris[5] = 3;
				}

				// ※ここまで.

				// パラメータキャッシュを記憶.
				meshBuf_.CacheParam(cell_, material, posOfs_, alpha_, isFlipH_, isFlipV_, pivotOfs_, vtxColor_, vtxAlpha_, uvMargin_);
				meshBuf_.isCached = true;
			}

			// メッシュ生成.
			mesh.Clear();
			mesh.vertices = meshBuf_.vertices;
			mesh.uv = meshBuf_.uv;
			mesh.colors = meshBuf_.colors;
			mesh.triangles = meshBuf_.triangles;

			// 再構築.
			mesh.RecalculateNormals();
			mesh.RecalculateBounds();
			mesh.Optimize();
			mesh.MarkDynamic();

			// コライダー.
			SetupCollider();
		}

		// コライダーの設定.
		private void SetupCollider()
		{
			if (dispObj_ != null) {
				MeshCollider mcollider = dispObj_.GetMeshCollider();
				if (mcollider != null) {
					MeshFilter mfilter = dispObj_.GetMeshFilter();

					// 再設定.
					mcollider.sharedMesh = null;
					mcollider.sharedMesh = mfilter.mesh;
				}
			}
		}
	}
}

// End of file.
