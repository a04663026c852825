/*
 * Wraps one solritor Sprite that draws a single avatar face part, and converts between a part's
 * numeric index and the animation name used for it. Each constructor runs Init, which sets display
 * defaults and then CreateSprite, which loads the part's asset, renames its "root" object by part
 * type and selects animation 0. The setters only store offset, rotation, scale and visibility;
 * those values reach the sprite when Update pushes them through SetupSpriteDisp. Both static
 * tables are indexed by PARTS_TYPE and must stay in enum order. After PreDestroy the sprite is
 * gone and SetDisp must not be called.
 */
using UnityEngine;
using solritor;
using Sprite = solritor.Sprite;
using Debug = solritor.Debug;

/// <summary>
/// アバター顔部分コンポーネント
/// </summary>
public class AvatarFaceParts
{
	/// <summary>
	/// プログラム用 顔の部位タイプ
	/// </summary>
	public enum PARTS_TYPE
	{
		/// <summary>
		/// Values double as indexes into g_partsAnimNameList and g_rootNameList, so inserting or
		/// reordering members shifts both lookups; NUM equals the 11 real parts and each table has
		/// exactly 11 rows.
		/// </summary>
		FACELINE = 0,
		HAIR,			// 前髪、LR区別用。実際にはHAIR_BやHAIR_FでSetupする
		HAIR_B,
		HAIR_F,
		EYEBROW_L,
		EYEBROW_R,
		EYE_L,
		EYE_R,
		NOSE,
		MOUTH,
		ACCESSORY,
		NUM,
	};
	public enum FACELINE_SHAPE_TYPE
	{
		/// <summary>
		/// CreateSprite casts its subType argument to this enum to choose the hair and accessory
		/// asset files; any value outside 0 to 2 falls to the ROUND files.
		/// </summary>
		ROUND = 0,
		OVAL,
		SQUARE,
		NUM,
	}
	// アクセサリタイプ
	public enum ACCESSORY_TYPE
	{
		BEARD = 0,
		MUSTACHE,
		SCAR,
		TATTO,
		CHEEK,
		FRECKLES,
		EARRINGS,
		GLASSES,
		HAIRPIN,
		HAT,
		NUM,
	}

	// プログラム判別用と張り替えのために外部との通信で使用されるパーツネームの分離
	private static string[][] g_partsAnimNameList =
	{
		// フェイスラインパーツ
		new string[]
		{
			"face_round_01", "face_round_02", "face_oval_01", "face_oval_02", "face_square_01", "face_square_02"
		},
		// 髪の毛パーツ
		new string[]
		{
			"hair_01", "hair_02", "hair_03", "hair_04", "hair_05", "hair_06", "hair_07", "hair_08", "hair_09", "hair_10", // 1x
			"hair_11", "hair_12", "hair_13", "hair_14", "hair_15", "hair_16", "hair_17", "hair_18", "hair_19", "hair_20", // 2x
			"hair_21", "hair_22", "hair_23", "hair_24", "hair_25", "hair_26", "hair_27", "hair_28", "hair_29", "hair_30", // 3x
			"hair_31", "hair_00", 
		},
		// 後ろ髪パーツ
		new string[]
		{
			"hair_01_back", "hair_02_back", "hair_03_back", "hair_04_back", "hair_05_back", "hair_06_back", "hair_07_back", "hair_08_back", "hair_09_back", "hair_10_back", // 1x
			"hair_11_back", "hair_12_back", "hair_13_back", "hair_14_back", "hair_15_back", "hair_16_back", "hair_17_back", "hair_18_back", "hair_19_back", "hair_20_back", // 2x
			"hair_21_back", "hair_22_back", "hair_23_back", "hair_24_back", "hair_25_back", "hair_26_back", "hair_27_back", "hair_28_back", "hair_29_back", "hair_30_back", // 3x
			"hair_31_back", "hair_00_back", 
		},
		// 前髪パーツ
		new string[]
		{
			"hair_01_front", "hair_02_front", "hair_03_front", "hair_04_front", "hair_05_front", "hair_06_front", "hair_07_front", "hair_08_front", "hair_09_front", "hair_10_front", // 1x
			"hair_11_front", "hair_12_front", "hair_13_front", "hair_14_front", "hair_15_front", "hair_16_front", "hair_17_front", "hair_18_front", "hair_19_front", "hair_20_front", // 2x
			"hair_21_front", "hair_22_front", "hair_23_front", "hair_24_front", "hair_25_front", "hair_26_front", "hair_27_front", "hair_28_front", "hair_29_front", "hair_30_front", // 3x
			"hair_31_front", "hair_00_front", 
		},
		// 眉
		new string[]
		{
			"eyeblow_001", "eyeblow_002", "eyeblow_003", "eyeblow_004", "eyeblow_005", "eyeblow_006", "eyeblow_007", "eyeblow_008", "eyeblow_009", "eyeblow_010", "eyeblow_011", "eyeblow_012",
		},
		// 右眉
		new string[]
		{
			"eyeblow_001", "eyeblow_002", "eyeblow_003", "eyeblow_004", "eyeblow_005", "eyeblow_006", "eyeblow_007", "eyeblow_008", "eyeblow_009", "eyeblow_010", "eyeblow_011", "eyeblow_012",
		},
		// 左目
		new string[]
		{
			"eye_001", "eye_006", "eye_007", "eye_008", "eye_009", "eye_010", "eye_011", "eye_012", 
			"eye_013", "eye_014", "eye_015", "eye_016", "eye_017", "eye_018", "eye_019", "eye_020", 
			"eye_021", "eye_022", "eye_023", "eye_024", 
		},
		// 右目
		new string[]
		{
			"eye_001", "eye_006", "eye_007", "eye_008", "eye_009", "eye_010", "eye_011", "eye_012", 
			"eye_013", "eye_014", "eye_015", "eye_016", "eye_017", "eye_018", "eye_019", "eye_020", 
			"eye_021", "eye_022", "eye_023", "eye_024", 
		},
		// 鼻
		new string[]
		{
			"nose_001", "nose_002", "nose_003", "nose_004", "nose_005", "nose_006", "nose_007", 
			"nose_008", "nose_009", "nose_010", "nose_011", "nose_012", "nose_013", "nose_014",
		},
		// 口
		new string[]
		{
			"mouth_001", "mouth_002", "mouth_003", "mouth_004", "mouth_005", "mouth_006", "mouth_007", 
			"mouth_008", "mouth_009", "mouth_010", "mouth_011", "mouth_012", "mouth_013", "mouth_014", 
			"mouth_015", "mouth_016", "mouth_017", "mouth_018", "mouth_019", "mouth_020", 
		},
		// アクセサリ
		new string[]
		{
			"hige001", "hige002", "hige003", "hige004", "hige005", "scar001", "scar002",
			"tatto001", "tatto002", "teak001", "ear001", "ear002", "ear003",
		},
	};

	// ルートネームリスト
	private static string[] g_rootNameList =
	{
		"root_faceline", 
		"root_hair", "root_hair_b", "root_hair_f", 
		"root_eyebrow_l", "root_eyebrow_r", 
		"root_eye_l", "root_eye_r", 
		"root_nose", 
		"root_mouth",
		"root_accessory",
	};

	/// <summary>
	/// プログラム用文字列からネット用文字列への変換
	/// </summary>
	/// <param name="partsNo"></param>
	/// <returns></returns>
	public static string GetNetNameByPartsNo(PARTS_TYPE type, int partsNo)
	{
		// The index is a position in the selected table, not the number in the name: for EYE_L,
		// partsNo 1 gives "eye_006", and for HAIR, index 31 gives "hair_00".
		int num = g_partsAnimNameList[(int)type].Length;
		// Negative or too-large numbers fall back to the first entry instead of throwing; HAIR has
		// 32 entries, so partsNo 40 returns "hair_01".
		if ((partsNo < 0) || (partsNo >= num))
		{
			// ERROR
			return g_partsAnimNameList[(int)type][0];
		}
		else
		{
			return g_partsAnimNameList[(int)type][partsNo];
		}
	}

	/// <summary>
	/// ネット用文字列からプログラム用文字列への変換
	/// </summary>
	/// <returns></returns>
	public static int GetPartsNoByNetName(PARTS_TYPE type, string netName)
	{
		int num = g_partsAnimNameList[(int)type].Length;
		// Linear search using exact string equality; a null netName matches no entry.
		for (int i = 0; i < num; ++i)
		{
			if (g_partsAnimNameList[(int)type][i] == netName)
			{
				return i;
			}
		}
		// An unknown name also yields 0, so a caller cannot tell it from a real match on the first
		// entry, the same fallback GetNetNameByPartsNo uses.
		return 0;
	}


	/// <summary>
	/// Created in CreateSprite and cleared by DestroySprite; the private helpers skip work while it
	/// is null, but SetDisp(bool, bool) requires it to be set.
	/// </summary>
	Sprite spr_ = null;
	/// <summary>
	/// Selects the row of both static tables; CreateSprite assigns it before setting the default
	/// animation, which reads it.
	/// </summary>
	PARTS_TYPE type_;

	/// <summary>
	/// SetDisp applies this at once, and SetupSpriteDisp applies it again on every Update.
	/// </summary>
	bool isDisp_;
	Vector3 dispOfs_;		// 表示オフセット
	/// <summary>
	/// Init never assigns this, so it starts as Vector3.zero.
	/// </summary>
	Vector3 rot_;			// 基本回転値
	Vector3 scale_;			// 拡大率

	/// <summary>
	/// アバターパーツのコンストラクタ
	/// </summary>
	/// <param name="type"></param>
	/// <param name="subType"></param>
	/// <param name="layer"></param>
	public AvatarFaceParts(PARTS_TYPE type, int subType, int layer)
	{
		Init(type, subType, null, null, layer);
	}

	/// <summary>
	/// Passes the existing part's sprite to LoadShare as the share source.
	/// </summary>
	public AvatarFaceParts(PARTS_TYPE type, int subType, AvatarFaceParts shareParts, int layer)
	{
		Init(type, subType, shareParts, null, layer);
	}

	/// <summary>
	/// Passes an explicit Sprite to LoadShare as the share source.
	/// </summary>
	public AvatarFaceParts(PARTS_TYPE type, int subType, Sprite shareSpr, int layer)
	{
		Init(type, subType, null, shareSpr, layer);
	}

	// end of the constructors

	/// <summary>
	/// 事前破棄
	/// </summary>
	public void PreDestroy()
	{
		// After this, only calls that check spr_ for null stay usable: Update, SetAnimIndex,
		// ReevalAnim and GetRootGameObject.
		Term();
	}

	/// <summary>
	/// メインループ
	/// </summary>
	public void Update()
	{
		// Setters only cache values, so changes to offset, rotation, scale or visibility reach the
		// sprite here.
		SetupDisp();
	}

	/// <summary>
	/// パーツの種類を取得 
	/// </summary>
	/// <returns>プログラム用 顔の部位タイプ</returns>
	public PARTS_TYPE GetPartsType()
	{
		return type_;
	}

	/// <summary>
	/// スプライト取得
	/// </summary>
	/// <returns></returns>
	public Sprite GetSprite()
	{
		return spr_;
	}

	/// <summary>
	/// パーツRootゲームオブジェクトを取得
	/// </summary>
	/// <returns></returns>
	public GameObject GetRootGameObject()
	{
		if (spr_ != null)
		{
			// Finds the renamed root, for example "root_eye_l" for EYE_L, because CreateSprite
			// renamed the asset's "root" object to this name.
			return spr_.FindGameObject(g_rootNameList[(int)type_]);
		}
		return null;
	}

	/// <summary>
	/// 表示セット
	/// isImmediatelys: 即時反映フラグ（アニメなしで即時反映）
	/// </summary>
	/// <param name="isDisp"></param>
	public void SetDisp(bool isDisp)
	{
		SetDisp(isDisp, false);
	}

	public void SetDisp(bool isDisp, bool isImmediately)
	{
		isDisp_ = isDisp;
		// isImmediately is forwarded to the sprite unchanged; the next Update reapplies isDisp_
		// through the one-argument overload.
		spr_.SetDisp(isDisp_, isImmediately);
	}

	/// <summary>
	/// 表示基点位置をセット
	/// </summary>
	/// <param name="dispOfs"></param>
	public void SetDispOffset(Vector3 dispOfs)
	{
		dispOfs_ = dispOfs;
	}

	/// <summary>
	/// 回転をセット
	/// </summary>
	/// <param name="rot"></param>
	public void SetRot(Vector3 rot)
	{
		rot_ = rot;
	}

	/// <summary>
	/// スケールをセット
	/// </summary>
	/// <param name="scale"></param>
	public void SetScale(Vector3 scale)
	{
		scale_ = scale;
	}

	/// <summary>
	/// アニメIndexを変更
	/// </summary>
	/// <param name="index"></param>
	public void SetAnimIndex(int index)
	{
		// The index is a position in this part type's table and is not range-checked, unlike
		// GetNetNameByPartsNo; an index past the end throws IndexOutOfRangeException.
		SetSpriteAnimIndex(index);
	}

	/// <summary>
	/// 現在指定されているアニメで、再評価を実行
	/// ※植え込みをしてアニメ更新を行う際に使用
	/// </summary>
	public void ReevalAnim()
	{
		ReevalSpriteAnim();
	}

	#region privateメソッド (内部処理用)

	/// <summary>
	/// 初期処理
	/// </summary>
	/// <param name="type"></param>
	/// <param name="subType"></param>
	/// <param name="layer"></param>
	private void Init(PARTS_TYPE type, int subType, AvatarFaceParts shareParts, Sprite shareSpr, int layer)
	{
		// メンバ初期化
		isDisp_ = true;
		// A zero offset and unit scale make a new part draw at its asset's own position and size
		// until the setters change them.
		dispOfs_ = UnityEngine.Vector3.zero;
		scale_ = UnityEngine.Vector3.one;
		// 紐付けスプライト作成
		CreateSprite(type, subType, shareParts, shareSpr, layer);
	}

	/// <summary>
	/// 終了処理
	/// </summary>
	private void Term()
	{
		DestroySprite();
	}

	/// <summary>
	/// 表示系セットアップ
	/// </summary>
	private void SetupDisp()
	{
		SetupSpriteDisp();
	}

	/// <summary>
	/// スプライト作成
	/// </summary>
	/// param name="type">パーツタイプ</param>
	/// param name="subType">外見Id(FACELINETYPE)</param>
	/// param name="layer">レイヤー</param>
	private void CreateSprite(PARTS_TYPE type, int subType, AvatarFaceParts shareParts, Sprite shareSpr, int layer)
	{
		// スプライト作成
		spr_ = new Sprite(layer);
		Debug.Assert(spr_ != null);

		Sprite pShareSpr;
		// shareParts takes precedence, so when both are given shareSpr is ignored; with neither,
		// LoadShare receives null.
		if (shareParts != null)
		{
			pShareSpr = shareParts.GetSprite();
		}
		else if (shareSpr != null)
		{
			pShareSpr = shareSpr;
		}
		else
		{
			pShareSpr = null;
		}
		string assetPathPrefix;
		// The debug config switches every asset path between two folders; the same prefix is also
		// used in the third LoadShare argument.
		if (DebugConfigService.GetConfig().AvatarAtlas)
			assetPathPrefix = "avatar_base/";
		else
			assetPathPrefix = "avatar/face/";
		// The switch has no case for HAIR, so a part of that type gets no LoadShare call.
		switch (type)
		{
		// FACELINE and the eye, eyebrow, nose and mouth parts pass an empty third argument, while
		// hair and accessory pass the path without its .uss extension.
		case PARTS_TYPE.FACELINE:
			// フェイスラインのみ1パーツの大きなもの
			spr_.LoadShare(assetPathPrefix+"face_01.uss", pShareSpr, string.Empty);
			break;
		// 髪の毛は種別によって切り替え
		case PARTS_TYPE.HAIR_B:
		case PARTS_TYPE.HAIR_F:
			// subType 1 (OVAL) loads "hair02_01.uss", 2 (SQUARE) loads "hair03_01.uss", and 0 or
			// any other value loads "hair01_01.uss".
			switch ((FACELINE_SHAPE_TYPE)subType)
			{
			case FACELINE_SHAPE_TYPE.ROUND:
			default:
				spr_.LoadShare(assetPathPrefix+"hair01_01.uss", pShareSpr, assetPathPrefix+"hair01_01");
				break;
			case FACELINE_SHAPE_TYPE.OVAL:
				spr_.LoadShare(assetPathPrefix+"hair02_01.uss", pShareSpr, assetPathPrefix+"hair02_01");
				break;
			case FACELINE_SHAPE_TYPE.SQUARE:
				spr_.LoadShare(assetPathPrefix+"hair03_01.uss", pShareSpr, assetPathPrefix+"hair03_01");
				break;
			}
			break;
		case PARTS_TYPE.EYEBROW_L:
		case PARTS_TYPE.EYEBROW_R:
		case PARTS_TYPE.EYE_L:
		case PARTS_TYPE.EYE_R:
		case PARTS_TYPE.NOSE:
		case PARTS_TYPE.MOUTH:
			spr_.LoadShare(assetPathPrefix+"face_parts_01.uss", pShareSpr, string.Empty);
			break;
		case PARTS_TYPE.ACCESSORY:
			// Uses the same face-shape choice as hair: subType 2 loads "acce03.uss", and
			// out-of-range values load "acce01.uss".
			switch ((FACELINE_SHAPE_TYPE)subType)
			{
			case FACELINE_SHAPE_TYPE.ROUND:
			default:
				spr_.LoadShare(assetPathPrefix+"acce01.uss", pShareSpr, assetPathPrefix+"acce01");
				break;
			case FACELINE_SHAPE_TYPE.OVAL:
				spr_.LoadShare(assetPathPrefix+"acce02.uss", pShareSpr, assetPathPrefix+"acce02");
				break;
			case FACELINE_SHAPE_TYPE.SQUARE:
				spr_.LoadShare(assetPathPrefix+"acce03.uss", pShareSpr, assetPathPrefix+"acce03");
				break;
			}
			break;
		}
		const string rootName = "root";
		// The per-type name lets GetRootGameObject find this object later; if no object named
		// "root" is found, nothing is renamed.
		GameObject rootGo = spr_.FindGameObject(rootName);
		if (rootGo != null)
		{
			rootGo.name = g_rootNameList[(int)type];
		}

		spr_.SetEvalAttributeFlags(Sprite.AttrFlag.None);

		// タイプ保存
		type_ = type;

		// デフォルトアニメーション指定
		SetSpriteAnimIndex(0);
	}

	/// <summary>
	/// スプライト破棄
	/// </summary>
	void DestroySprite()
	{
		// スプライト破棄
		if (spr_ != null)
		{
			// Clearing spr_ makes a second Term call a no-op.
			spr_.PreDestroy(false);
			spr_ = null;
		}
	}

	/// <summary>
	/// 表示系セットアップ
	/// </summary>
	void SetupSpriteDisp()
	{
		// After PreDestroy this returns early, so calling Update on a released part does nothing.
		if (spr_ == null)
		{
			return;
		}

		// 表示状態をセット
		spr_.SetDisp(isDisp_);

		// 位置は単純に反映
		// ※始点位置はUIPanelで計算してセット済み
		spr_.SetPos(dispOfs_);

		// 回転は元値に対して加算する
		spr_.SetRot(rot_);

		// 拡大
		spr_.SetScale(scale_);

		// 更新
		spr_.Update();
	}

	/// <summary>
	/// スプライトアニメ
	/// </summary>
	/// <param name="index"></param>
	void SetSpriteAnimIndex(int index)
	{
		if (spr_ != null)
		{
			// The animation is chosen by name; for example, NOSE with index 2 selects "nose_003".
			spr_.SetAnimNo(g_partsAnimNameList[(int)type_][index]);
		}
	}

	/// <summary>
	/// スプライトアニメ再評価（現在指定されているアニメで再評価実行）
	/// ※表情植え込み完了後に使用
	/// </summary>
	void ReevalSpriteAnim()
	{
		if (spr_ != null)
		{
			spr_.ReevalAnim();
		}
	}

	#endregion // privateメソッド (内部処理用)
}
