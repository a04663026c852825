/*
 * Holds the game-wide camera setup, screen metrics and shared constants for colours, window
 * texture coordinates, item IDs, preloaded bundles and web pages. SetupCameras builds or reuses a
 * UI camera and a world camera that split the scene by layer. SetupResolution, SetupDpi and
 * SetupScreenInch then fill the static metrics that layout code reads through the getters.
 * SetupResolution must run before SetupScreenInch because the latter reads the stored resolution,
 * and SetupDpi should run first so the current density is used. The UI coordinate system is fixed
 * in height: the visible height is always 2 × mainCameraSize units, and the width follows the
 * aspect ratio.
 */
using UnityEngine;

namespace Pelrania
{
	/// <summary>
	/// ゲーム共通定数・画面情報
	/// </summary>
	public static class GameConst
	{
		//-------------------------------------------------------------------------
		// 画面
		//-------------------------------------------------------------------------
		public const int   WORLD_LAYER      = 8;		// ワールドカメラで描くレイヤー
		/// <summary>
		/// Left out of the UI camera's culling mask and not drawn by the world camera, so neither
		/// of the two cameras set up here draws objects on this layer.
		/// </summary>
		const int          PHOTO_LAYER      = 9;		// 顔写真の事前描画用
		const float        BASE_DPI         = 326.0f;
		const float        BASE_SCREEN_INCH = 3.5f;
		const float        UI_CAMERA_Z      = -20.0f;

		public static Camera  mainCamera;				// UIカメラ
		public static Camera  worldCamera;				// ワールドカメラ
		/// <summary>
		/// Half the visible height in UI units. Both cameras and the pixel-to-unit ratio use it, so
		/// after changing it, SetupCameras and SetupResolution must both run again.
		/// </summary>
		public static float   mainCameraSize = 400.0f;	// UIカメラの orthographicSize
		public static Vector2 mainCameraScreen;			// UIカメラに写る範囲
		/// <summary>
		/// Extra enlargement for screens whose diagonal is larger than the base one.
		/// SetupScreenInch sets it, and it is never below 1.
		/// </summary>
		public static float   scaleByScreenInch = 1.0f;
		/// <summary>
		/// True only when the last SetupResolution call saw a pixel size different from the call
		/// before it. It is also true on the first call, because the stored resolution starts at
		/// zero.
		/// </summary>
		public static bool    changeResolution;			// 今フレームで解像度が変わった
		public static float   wheelScrollRadius = 400.0f;

		static Vector2 resolution_;
		static float   resolutionRatio_ = 1.0f;
		static float   dpi_ = BASE_DPI;

		public static void SetupCameras()
		{
			// Reuses the camera tagged MainCamera if the scene has one. Otherwise a new object is
			// made with that tag so that Camera.main finds it later.
			mainCamera = Camera.main;
			if (mainCamera == null) {
				GameObject go = new GameObject("Main Camera");
				go.tag = "MainCamera";
				mainCamera = go.AddComponent<Camera>();
			}
			mainCamera.orthographic = true;
			mainCamera.orthographicSize = mainCameraSize;
			mainCamera.nearClipPlane = 0.1f;
			mainCamera.farClipPlane = 25.0f;
			mainCamera.transform.position = new Vector3(0.0f, 0.0f, UI_CAMERA_Z);
			// Draws every layer except the world and photo layers. Because only depth is cleared,
			// the world camera's image, drawn first at depth 0, stays visible behind the UI.
			mainCamera.cullingMask = ~((1 << WORLD_LAYER) | (1 << PHOTO_LAYER));
			mainCamera.clearFlags = CameraClearFlags.Depth;
			mainCamera.depth = 1.0f;

			// Looked up by object name. A found object without a Camera component gets one added,
			// so repeated calls reuse the same object and camera.
			GameObject wgo = GameObject.Find("World Camera");
			if (wgo == null) {
				wgo = new GameObject("World Camera");
			}
			worldCamera = wgo.GetComponent<Camera>();
			if (worldCamera == null) {
				worldCamera = wgo.AddComponent<Camera>();
			}
			worldCamera.orthographic = true;
			worldCamera.orthographicSize = mainCameraSize;
			worldCamera.transform.position = new Vector3(0.0f, 0.0f, UI_CAMERA_Z);
			// Renders only the world layer; its clear flags are left at the component default.
			worldCamera.cullingMask = 1 << WORLD_LAYER;
			worldCamera.depth = 0.0f;
		}

		public static void SetupResolution()
		{
			Vector2 reso = new Vector2(Screen.width, Screen.height);
			// Compared before storing so that the flag reports a change since the previous call.
			changeResolution = (reso != resolution_);
			resolution_ = reso;
			// Pixels per UI unit. Example: a 1136×640 screen with mainCameraSize 400 gives 640 /
			// 800 = 0.8, so mainCameraScreen becomes 1420×800 units.
			resolutionRatio_ = reso.y / (mainCameraSize * 2.0f);
			mainCameraScreen = reso / resolutionRatio_;
		}

		public static void SetupDpi()
		{
			// Screen.dpi reports 0 when the platform can't tell. The base value is used then,
			// which makes GetDpiRatio return 1.
			dpi_ = (Screen.dpi > 0.0f) ? Screen.dpi : BASE_DPI;
		}

		public static void SetupScreenInch()
		{
			// Diagonal in inches is the pixel diagonal divided by dpi. Example: 1136×640 at 326
			// dpi is about 1304 / 326 ≈ 4.0 inches, giving a scale of 4.0 / 3.5 ≈ 1.14; a smaller
			// screen stays at 1.
			float inch = resolution_.magnitude / dpi_;
			scaleByScreenInch = Mathf.Max(1.0f, inch / BASE_SCREEN_INCH);
		}

		public static Vector2 GetResolution()      { return resolution_; }
		public static float   GetResolutionRatio() { return resolutionRatio_; }	// ピクセル / UI単位
		public static float   GetDpi()             { return dpi_; }
		public static float   GetDpiRatio()        { return dpi_ / BASE_DPI; }
		public static float   GetAspectRatio()     { return resolution_.x / resolution_.y; }	// 幅 / 高さ

		public static Camera GetCamera(int layer)
		{
			// Any layer other than the world layer maps to the UI camera, the photo layer
			// included.
			return (layer == WORLD_LAYER) ? worldCamera : mainCamera;
		}

		// スクリーン座標 → UIの座標
		public static Vector2 GetWorldPosByScreenPos(Vector2 screenPos)
		{
			// The UI camera is orthographic, so the x and y it returns don't depend on the z
			// passed in, and the result's z is dropped when it becomes a Vector2.
			return mainCamera.ScreenToWorldPoint(new Vector3(screenPos.x, screenPos.y, 0.0f));
		}

		// UI座標での画面範囲
		public static Rect GetScreenRangeRect()
		{
			// Centred on the origin because both cameras sit at x = y = 0. For example, 1420×800
			// units spans x from -710 to 710 and y from -400 to 400.
			return new Rect(-mainCameraScreen.x * 0.5f, -mainCameraScreen.y * 0.5f, mainCameraScreen.x, mainCameraScreen.y);
		}

		//-------------------------------------------------------------------------
		// 色
		//-------------------------------------------------------------------------
		public static readonly Color HOME_MSG_COLOR             = new Color(0.24f, 0.16f, 0.08f, 1.0f);
		public static readonly Color HOME_MSG_COLOR_ON          = Color.white;
		public static readonly Color BLACK_COLOR                = Color.black;
		public static readonly Color GRAY_OUT_COLOR             = new Color(0.5f, 0.5f, 0.5f, 1.0f);
		public static readonly Color GRAY_OUT_HIGHLIGHT0_COLOR  = new Color(0.5f, 0.5f, 0.3f, 1.0f);
		public static readonly Color GRAY_OUT_HIGHLIGHT1_COLOR  = new Color(0.3f, 0.4f, 0.5f, 1.0f);
		public static readonly Color HIGHLIGHT0_COLOR           = new Color(1.0f, 1.0f, 0.6f, 1.0f);
		public static readonly Color HIGHLIGHT1_COLOR           = new Color(0.6f, 0.8f, 1.0f, 1.0f);
		public static readonly Color SCRL_BAR_COLOR             = new Color(1.0f, 1.0f, 1.0f, 0.6f);
		public static readonly Color SCRL_BAR_COLOR_ON          = Color.white;

		//-------------------------------------------------------------------------
		// ウィンドウのUV (テクスチャ比、上から)
		// { x, 左枠, 幅, 右枠, y, 上枠, 高さ, 下枠 }、ボタンの状態(off/on/disable)は高さごとに下に並ぶ
		//-------------------------------------------------------------------------
		public static readonly float[] CommonEmptyUvs = { 0,0, 0,0, 0,0, 0,0 };
		/// <summary>
		/// Uses the field order in the header above: the whole texture, with zero-width borders on
		/// every side. The list entry below holds the same values.
		/// </summary>
		public static readonly float[] CommonFullUvs  = { 0,0, 1,0, 0,0, 1,0 };
		public static readonly float[] CommonListUvs  = { 0,0, 1,0, 0,0, 1,0 };

		/// <summary>
		/// Index n picks column n % 4 and row n / 4 of the button sheet; for example, 5 is column
		/// 1, row 1.
		/// </summary>
		public static readonly float[] CommonAffirmativeButtonUvs = Button(0);
		public static readonly float[] CommonImportantButtonUvs   = Button(1);
		public static readonly float[] CommonNegativeButtonUvs    = Button(2);
		public static readonly float[] CommonSelectButtonUvs      = Button(3);
		public static readonly float[] CommonBackwardButtonUvs    = Button(4);
		public static readonly float[] CommonForwardButtonUvs     = Button(5);
		public static readonly float[] CommonConnectiveLButtonUvs = Button(6);
		public static readonly float[] CommonConnectiveCButtonUvs = Button(7);
		public static readonly float[] CommonConnectiveRButtonUvs = Button(8);
		public static readonly float[] CommonRadioButtonUvs       = Button(9);
		public static readonly float[] CommonRoundButtonsUvs      = Button(10);
		public static readonly float[] CommonTextInputUvs         = Button(11);
		public static readonly float[] CommonBattleButtonsUvs     = Button(12);
		public static readonly float[] CommonDialogWinUvs         = Button(13);
		public static readonly float[] CommonDialogTailLRUvs      = Button(14);
		public static readonly float[] CommonScrollBarUvs         = Button(15);
		public static readonly float[] CommonNaviBarUvs           = Bar(0);
		public static readonly float[] CommonListBarUvs           = Bar(1);
		public static readonly float[] CommonInventoryBarUvs      = Bar(2);
		public static readonly float[] CommonShopMainBarUvs       = Bar(3);
		public static readonly float[] CommonShopSubBarUvs        = Bar(4);
		public static readonly float[] CommonBattleBarUvs         = Bar(5);

		// common/button_01 の上 3/4: 4列 × 4段、1段は3状態分
		static float[] Button(int index)
		{
			// Each cell is 1/4 wide with 1/32 side borders. Each row holds three 1/16-high state
			// images, so row r starts at r × 3/16 (integer math before the division). Example:
			// index 6 gives x 0.5 and y 0.1875. Index 15 ends at 0.5625 + 0.1875 = 0.75, exactly
			// where the bars begin.
			return new float[] { (index % 4) / 4.0f, 1 / 32.0f, 1 / 4.0f, 1 / 32.0f, (index / 4) * 3 / 16.0f, 1 / 64.0f, 1 / 16.0f, 1 / 64.0f };
		}

		// common/button_01 の下 1/4: 横いっぱいのバー
		static float[] Bar(int index)
		{
			// Full-width strips 1/24 high with 1/96 top and bottom borders, stacked from 0.75. For
			// example, index 5 starts at 0.75 + 5/24 ≈ 0.958 and ends at 1, the bottom of the
			// sheet.
			return new float[] { 0, 1 / 32.0f, 1, 1 / 32.0f, 0.75f + index / 24.0f, 1 / 96.0f, 1 / 24.0f, 1 / 96.0f };
		}

		public enum CommonButtonType
		{
			Affirmative,
			Important,
			Negative,
		}

		//-------------------------------------------------------------------------
		// テキスト
		//-------------------------------------------------------------------------
		public enum LANGUAGE_ID
		{
			JAPANESE,
		}

		public const int TEXT_PRESET_0 = 0;
		public const int TEXT_PRESET_1 = 1;

		//-------------------------------------------------------------------------
		// ID
		//-------------------------------------------------------------------------
		public const string GOLD_ITEM_ID             = "ingredient_Gold";
		public const string KEY_ITEM_ID              = "ingredient_ChestKey";
		public const string BATTLE_COIN_ITEM_ID      = "ingredient_BattleCoin";
		public const string BATTLE_LEAGUE_DUNGEON_ID = "dungeon_BattleLeague";
		public const string BILLING_SKU_HEADER       = "";
		public const string EEAFId                   = "0";

		// タイトルで読み込んでおくアセットバンドル
		public static readonly string[] PRELOAD_BUNDLE_LIST = {
			"common", "common_battle", "avatar", "avatar_base", "avatar_edit", "attendant", "battle", "result", "shop", "stamina", "stamp",
			"status_icon", "info_icon", "star_icon", "ing_icon", "consumable_icon", "armor_icon", "accessory_icon", "enemy_icon",
			"friend_icon", "guild_icon", "battleleague_icon",
		};

		//-------------------------------------------------------------------------
		// URL
		//-------------------------------------------------------------------------
		const string WEB_URL = "http://game.example/";
		/// <summary>
		/// Every page address is made at compile time by appending a path to the shared base.
		/// </summary>
		public const string OFFICIAL_PAGE_URL     = WEB_URL;
		public const string TWITTER_URL           = WEB_URL + "twitter";
		public const string USER_POLICY_URL       = WEB_URL + "policy/user";
		public const string PRIVACY_POLICY_URL    = WEB_URL + "policy/privacy";
		public const string FUND_URL              = WEB_URL + "policy/fund";
		public const string TRADING_URL           = WEB_URL + "policy/trading";
		public const string PLAYING_GUIDE_URL     = WEB_URL + "guide/";
		public const string ENHANCE_GUIDE_URL     = WEB_URL + "guide/enhance";
		public const string DECLINE_GUIDE_URL     = WEB_URL + "guide/decline";
		public const string SYNTHESIZE_GUIDE_URL  = WEB_URL + "guide/synthesize";
		public const string POLISH_GUIDE_URL      = WEB_URL + "guide/polish";
		public const string FRIENDSHIP_GUIDE_URL  = WEB_URL + "guide/friendship";
		public const string ESSENCE_GUIDE_URL     = WEB_URL + "guide/essence";
	}
}
