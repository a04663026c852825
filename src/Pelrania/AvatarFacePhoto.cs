/*
 * Renders an off-screen avatar face setup into a 256×256 texture and shows that texture on a quad
 * with its own material. Create builds the GameObject and component, and Awake builds the quad,
 * texture, material and an inactive face root that callers reach through GetFaceRoot. Shot raises
 * a static use count on a shared off-screen camera and starts a coroutine. At the end of the
 * frame, that coroutine activates the face root, renders, copies the pixels into the texture and
 * releases its use of the camera. When the count reaches zero, a camera this class created is
 * destroyed along with its render texture.
 */
using UnityEngine;
using System.Collections;

namespace Pelrania
{
	public class AvatarFacePhoto : MonoBehaviour
	{
		static Camera preRenderCamera_ = null;				// プレレンダー用カメラ
		static bool isCreatedCamera_ = false;				// カメラを作成したフラグ
		/// <summary>
		/// Counts Shot calls whose capture has not finished; SetupCamera and DisuseCamera must stay
		/// paired so the camera outlives every pending capture.
		/// </summary>
		static int setupCameraCount_ = 0;					// カメラの設定数
		/// <summary>
		/// Shared by every instance, so OnDestroy leaves it alone.
		/// </summary>
		static Mesh mesh_ = new Mesh();						// 共用のメッシュ

		Texture2D faceTex_;									// 顔画像(生成先)
		GameObject faceRoot_;								// アップにするアバター画像のルートオブジェクト

		// static

		static Vector3[] meshVertices_ = new Vector3[]{	// ポリゴン座標
			new Vector3(-128, -128, 0),
			new Vector3(-128,  128, 0),
			new Vector3( 128, -128, 0),
			new Vector3( 128,  128, 0),
		};

		static Vector2[] meshUV_ = new Vector2[]{	// UV座標
			// 0.5pixel-center座標に半pixel-offset補正
			new Vector2((  0.5f / 256.0f), (  0.5f / 256.0f)),	// 左下
			new Vector2((  0.5f / 256.0f), (255.5f / 256.0f)),	// 左上
			new Vector2((255.5f / 256.0f), (  0.5f / 256.0f)),	// 右下
			new Vector2((255.5f / 256.0f), (255.5f / 256.0f)),	// 右上
		};

		/// <summary>
		/// Two triangles, bottom-left, top-left, bottom-right and then bottom-right, top-left,
		/// top-right, cover the square quad.
		/// </summary>
		static int[] meshTriangles_ = new int[]{		// ポリゴンを作る順序
			0,1,2,  2,1,3,
		};

		public static AvatarFacePhoto Create(GameObject parent, string name="AvatarFacePhoto", int layer=0)
		{
			// Layer 0 means "inherit the parent's layer", so layer 0 cannot be chosen explicitly
			// when a parent is given.
			if (layer==0 && parent) {
				layer = parent.layer;
			}
			GameObject go = new GameObject(name);
			AvatarFacePhoto acompo = null;
			if (go) {
				go.layer = layer;
				if (parent) {
					go.transform.parent = parent.transform;
				}
				acompo = go.AddComponent<AvatarFacePhoto>();
				// If the component cannot be added, the empty GameObject is destroyed and null is
				// returned.
				if (!acompo) {
					Destroy(go);
					return null;
				}
			}
			return acompo;
		}

		// メソッド(public)

		public GameObject GetFaceRoot()
		{
			return faceRoot_;
		}

		public void Shot()
		{
			// Without the texture there is nothing to copy into, so no camera use is counted.
			if (!faceTex_) {
				return;
			}

			SetupCamera();

			StartCoroutine(RenderTexture2Texture2D());
		}

		IEnumerator RenderTexture2Texture2D()
		{
			// Waiting until the end of the frame lets the capture run after that frame's normal
			// rendering.
			yield return new WaitForEndOfFrame();

			if (faceRoot_) {
				faceRoot_.SetActive(true);
			}

			// ReadPixels copies from the active render texture, so the camera target is made
			// active before rendering and cleared afterwards.
			RenderTexture.active = preRenderCamera_.targetTexture;
			preRenderCamera_.Render();

			Texture2D tex = faceTex_;
			// Apply uploads the copied pixels so the quad's material shows the new image.
			tex.ReadPixels(new Rect(0, 0, tex.width, tex.height), 0, 0, false);
			tex.Apply();

			RenderTexture.active = null;

			if (faceRoot_) {
				faceRoot_.SetActive(false);
			}

			// Balances the increment done in Shot's SetupCamera.
			DisuseCamera();
		}

		// メソッド(private)
		void Awake()
		{
			Init();
		}

		// Use this for initialization
		void Start ()
		{
		
		}

		void Init()
		{
			// メッシュ設定
			MeshFilter mf = gameObject.AddComponent<MeshFilter>();
			if (mf) {
				mf.mesh						= mesh_;
				mesh_.vertices		= meshVertices_;
				mesh_.uv					= meshUV_;
				mesh_.triangles		= meshTriangles_;
			}

			// テクスチャ作成
			faceTex_ = new Texture2D(256, 256, TextureFormat.ARGB32, false);
			if (faceTex_) {
				faceTex_.wrapMode	= TextureWrapMode.Repeat;
				faceTex_.filterMode	= FilterMode.Bilinear;
			}

			// マテリアル作成
			Material mat = new Material(Shader.Find("Custom/TransTex_VtxColor"));
			if (mat) {
				mat.mainTexture = faceTex_;
				mat.color = Color.white;
			}

			// メッシュレンダラー作成
			MeshRenderer mr = gameObject.AddComponent<MeshRenderer>();
			if (mr) {
				mr.material = mat;
			}

			if (!faceRoot_) {
				faceRoot_ = new GameObject("AvatarFacePhoto FaceRoot");
				if (faceRoot_) {
					faceRoot_.SetActive(false);
				}
			}
		}

		// プレカメラをセットアップする
		void SetupCamera()
		{
			setupCameraCount_ ++;
			// Only the first setup after the camera was cleared searches for or creates it; later
			// calls only raise the count.
			if (!preRenderCamera_) {
				// プレカメラが無い場合は作る
				GameObject goCamera = GameObject.Find("PreRender Camera");
				if (goCamera) {
					preRenderCamera_ = goCamera.GetComponent<Camera>();
				} else {
					goCamera = new GameObject("PreRender Camera");
					Camera cam = goCamera.AddComponent<Camera>();
					cam.clearFlags = CameraClearFlags.SolidColor;
					cam.backgroundColor = new Color32(0, 0, 0, 0);
					// The camera sees only layer 9; an orthographic size of 128 covers 256 world
					// units vertically, matching the 256-pixel target.
					cam.cullingMask = 1 << 9;
					cam.orthographic = true;
					cam.orthographicSize = 128;
					cam.nearClipPlane = 0.3f;
					cam.farClipPlane = 1000.0f;
					cam.depth = -3.0f;
					goCamera.transform.localPosition = new Vector3(0, 0, -20);
					preRenderCamera_ = cam;
					isCreatedCamera_ = true;
				}

				if (preRenderCamera_) {
					// A camera found in the scene also gets a new render texture here.
					preRenderCamera_.targetTexture = new RenderTexture(256, 256, 0, RenderTextureFormat.ARGB32);
					preRenderCamera_.targetTexture.wrapMode = TextureWrapMode.Repeat;
					preRenderCamera_.targetTexture.filterMode = FilterMode.Point;
					preRenderCamera_.targetTexture.anisoLevel = 0;
				} else {
					Debug.Log("Not found PreRender Camera");
				}
			}
		}

		// プレカメラを放棄する
		void DisuseCamera()
		{
			setupCameraCount_ --;
			if (setupCameraCount_ <= 0) {
				// 独自に生成したカメラが居れば削除する
				if (isCreatedCamera_ && preRenderCamera_) {
					RenderTexture rt = preRenderCamera_.targetTexture;
					if (rt) {
						preRenderCamera_.targetTexture = null;
						rt.Release();
						Destroy(rt);
					}
					Destroy(preRenderCamera_.gameObject);
					preRenderCamera_ = null;
					isCreatedCamera_ = false;
				}
			}
		}

		void OnDestroy()
		{
			MeshRenderer mr = GetComponent<MeshRenderer>();
			if (mr && mr.sharedMaterial) {
				// The material was created in Init for this instance, so it is destroyed here,
				// while the shared mesh_ is not.
				Destroy(mr.sharedMaterial);
			}
			if (faceTex_) {
				Destroy(faceTex_);
				faceTex_ = null;
			}
			if (faceRoot_) {
				Destroy(faceRoot_);
				faceRoot_ = null;
			}
		}

		// Update is called once per frame
		void Update () {
		
		}

	}
}
