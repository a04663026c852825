/*
 * Builds avatar accessory pieces from prefab assets and attaches them to the bones under a sprite
 * root. A constructor sets the root, either from a GameObject or from the sprite's "root" child in
 * CreateParts. Init then reads the player's accessory slots and instantiates each prefab. It moves
 * the named child pieces under the bone paths given by BodyParts, sets each z from g_partsOfs, and
 * destroys the emptied prefab instance. Moved pieces are kept in two lists, with inner-wear pieces
 * held separately, so that SetDisp, SetAlpha and PreDestroy can act on them later.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Pelrania {
	/// <summary>
	/// アバターのアクセサリパーツ
	/// </summary>
	public class AvatarAccessoryPrefab
	{
		/// <summary>
		/// パーツタイプ
		/// </summary>
		public sealed class BodyParts
		{
			/// <summary>
			/// BodyParts is a closed set of bone paths relative to the root transform; the private
			/// constructor means only the static instances below exist, and name holds the path
			/// that Transform.Find walks.
			/// </summary>
			private readonly string name;
			private BodyParts(string s)
			{
				name = s;
			}

		    /// <summary>
		    /// Several entries share a path: Head, Face and Head_B all resolve to the face bone,
		    /// and Back, Neck and Chest to the chest bone, so those pieces differ only in which
		    /// prefab child and z factor they use.
		    /// </summary>
		    public static readonly BodyParts Head 			= new BodyParts("chest/head_attach/face");
			public static readonly BodyParts Face 			= new BodyParts("chest/head_attach/face");
			public static readonly BodyParts Back 			= new BodyParts("chest");
			public static readonly BodyParts Neck 			= new BodyParts("chest");
			public static readonly BodyParts Chest 			= new BodyParts("chest");
			public static readonly BodyParts Waist 			= new BodyParts("chest/waist");
			public static readonly BodyParts LeftHand1 		= new BodyParts("chest/L_hand_001");
			public static readonly BodyParts LeftHand2 		= new BodyParts("chest/L_hand_001/L_hand_002");
			public static readonly BodyParts LeftHand3 		= new BodyParts("chest/L_hand_001/L_hand_002/L_hand_003");
			public static readonly BodyParts RightHand1 	= new BodyParts("chest/R_hand_001");
			public static readonly BodyParts RightHand2 	= new BodyParts("chest/R_hand_001/R_hand_002");
			public static readonly BodyParts RightHand3 	= new BodyParts("chest/R_hand_001/R_hand_002/R_hand_003");
			public static readonly BodyParts LeftLeg1 		= new BodyParts("chest/waist/L_leg_001");
			public static readonly BodyParts LeftLeg2 		= new BodyParts("chest/waist/L_leg_001/L_leg_002");
			public static readonly BodyParts RightLeg1 		= new BodyParts("chest/waist/R_leg_001");
			public static readonly BodyParts RightLeg2 		= new BodyParts("chest/waist/R_leg_001/R_leg_002");
			public static readonly BodyParts Head_B 		= new BodyParts("chest/head_attach/face");

			/// <summary>
			/// Lets a BodyParts be passed wherever a string is expected, as in root.Find(modelPart)
			/// in ApplyAccePart.
			/// </summary>
			public static implicit operator string (BodyParts part)
			{
				return part.name;
			}
		}

		/// <summary>
		/// Indexes g_partsOfs; NUM counts the real entries (15) and is not itself a part.
		/// </summary>
		public enum PARTS_TYPE
		{
			HEAD = 0, FACE, BACK, NECK, CHEST, WAIST,
			UPARM_L, UPARM_R,
			FRARM_L, FRARM_R,
			THIGH_L, THIGH_R,
			LEG_L, LEG_R,
			HEAD_B, //帽子を2重表示対象にする為
			NUM,
		};

		private const int PARTS_NUM = (int)PARTS_TYPE.NUM;
		/// <summary>
		/// Per-part z factors indexed by PARTS_TYPE, one per entry before NUM; a piece's final
		/// local z is intervalPerPrio_ times its factor, e.g. HEAD with the default -0.002 gives
		/// -0.0116 and BACK gives 0.026.
		/// </summary>
		private static float[] g_partsOfs = {
			5.8f, 5.52f, -13.0f, 2.0f, 0.5f, 0.5f, 0.52f, 0.1f, 0.51f, 0.1f, 2.4f, 1.6f, 2.5f, 1.5f, 2.0f,
		};

		/// <summary>
		/// Bone hierarchy root that pieces are reparented under; set by SetRootObject, or
		/// overwritten in CreateParts when a sprite is given.
		/// </summary>
		private Transform spriteRootTransform_;
		private int layer_;
		private bool isDisp_;
		/// <summary>
		/// Z step per draw priority; every g_partsOfs factor is scaled by it.
		/// </summary>
		private float intervalPerPrio_;
		private const float INTV_PER_PRIO = -0.002f;
		private float alpha_;
		/// <summary>
		/// False when body equipment is displayed and a valid body item is equipped, so inner-wear
		/// pieces stay hidden under it.
		/// </summary>
		private bool isInnerDisp_;

		/// <summary>
		/// Pieces moved out of their prefab instance; they outlive that instance and are destroyed
		/// only by DestroyParts.
		/// </summary>
		private List<GameObject> bodyParts_ = new List<GameObject>();
		private List<GameObject> innerParts_ = new List<GameObject>();

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="player">参照するプレイヤーデータ</param>
		/// <param name="parentSpr">親となるスプライト</param>
		public AvatarAccessoryPrefab(PlayerData player, solritor.Sprite parentSpr) {
			Init(player, parentSpr, null, null);
		}

		public AvatarAccessoryPrefab(PlayerData player, solritor.Sprite parentSpr, AvatarAccessoryPrefab shareAccessory) {
			Init(player, parentSpr, shareAccessory, null);
		}

		public AvatarAccessoryPrefab(PlayerData player, solritor.Sprite parentSpr, solritor.Sprite shareSpr) {
			Init(player, parentSpr, null, shareSpr);
		}

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="player">参照するプレイヤーデータ</param>
		/// <param name="parentObj">親となるオブジェクト</param>
		public AvatarAccessoryPrefab(PlayerData player, GameObject parentObj) {
			// The parentObj transform is used as the root that parts built here are attached to.
			SetRootObject(parentObj);
			// SetRootObject must run first, because Init calls CreateParts, which relies on
			// spriteRootTransform_ and layer_ when no sprite is passed.
			Init(player, null, null, null);
		}

		public AvatarAccessoryPrefab(PlayerData player, GameObject parentObj, AvatarAccessoryPrefab shareAccessory) {
			SetRootObject(parentObj);
			Init(player, null, shareAccessory, null);
		}
		
		public AvatarAccessoryPrefab(PlayerData player, GameObject parentObj, solritor.Sprite shareSpr) {
			SetRootObject(parentObj);
			Init(player, null, null, shareSpr);
		}

		/// <summary>
		/// A null parentObj leaves the root null and the layer at 0.
		/// </summary>
		private void SetRootObject(GameObject parentObj) {
			if(parentObj != null) {
				spriteRootTransform_ = parentObj.transform;
				layer_ = parentObj.layer;
			}
		}

		/// <summary>
		/// 破棄前の処理
		/// </summary>
		public void PreDestroy() {
			Term();
		}

		/// <summary>
		/// 更新処理
		/// </summary>
		public void Update() {
			SetupPartsDisp();
		}

		/// <summary>
		/// 表示ON/OFFの設定
		/// </summary>
		/// <param name="isDisp">表示ならtrue、非表示ならfalse</param>
		public void SetDisp(bool isDisp) {
			SetDisp(isDisp, false);
		}

		/// <summary>
		/// 表示ON/OFFの設定
		/// </summary>
		/// <param name="isDisp">表示ならtrue、非表示ならfalse</param>
		/// <param name="isImmediately">即時反映するかどうか</param>
		public void SetDisp(bool isDisp, bool isImmediately) {
			// Objects are touched only when the state changes or isImmediately is set; Init uses
			// the immediate form so activation matches isDisp_ right after creation.
			if(isDisp_ != isDisp || isImmediately == true) {
				int num = bodyParts_.Count;
				for(int i = 0; i < num; ++i) {
					bodyParts_[i].SetActive(isDisp);
				}
				num = innerParts_.Count;
				for(int i = 0; i < num; ++i) {
					// Inner pieces are active only when both the overall display flag and
					// isInnerDisp_ are true.
					innerParts_[i].SetActive(isDisp && isInnerDisp_);
				}
			}
			isDisp_ = isDisp;
		}
		
		public void SetAlpha(float alpha) {
			// alpha_ starts at 1.0, so setting 1.0 on a fresh instance does nothing, and repeating
			// the same value is skipped.
			if(alpha_ != alpha) {
				alpha_ = alpha;
				int num = bodyParts_.Count;
				for(int i = 0; i < num; ++i) {
					solritor.Util.SetSpriteAlphaImpl(bodyParts_[i], alpha_);
				}
				num = innerParts_.Count;
				for(int i = 0; i < num; ++i) {
					solritor.Util.SetSpriteAlphaImpl(innerParts_[i], alpha_);
				}
			}
		}

		/// <summary>
		/// 初期化
		/// </summary>
		/// <param name="player">参照するプレイヤーデータ</param>
		/// <param name="parentSpr">親となるスプライト</param>
		private void Init(PlayerData player, solritor.Sprite parentSpr, AvatarAccessoryPrefab shareAccessory, solritor.Sprite shareSpr) {
			isDisp_ = true;
			intervalPerPrio_ = 0.0f;
			alpha_ = 1.0f;

			//胴装備を表示しているかどうか
			AvatarEditSeqObj editSeq = (AvatarEditSeqObj)SequenceMng.GetSeqObj(SEQID.AVATAR_EDIT);
			if(editSeq != null) {
				// While the avatar edit sequence exists, its body-equip display setting takes
				// precedence over the player's stored one; display on with a valid body item gives
				// false, while display off or no valid item gives true.
				isInnerDisp_ = !(editSeq.GetAvatarEditScene().GetBodyEquipDisp() && player.GetEquip(PlayerEquipSlot.Body).IsValidID());
			} else {
				isInnerDisp_ = !(player.BodyEquipDisp && player.GetEquip(PlayerEquipSlot.Body).IsValidID());
			}

			// isInnerDisp_ must be decided before CreateParts, since ApplyInnerPart reads it when
			// activating each inner piece.
			CreateParts(player, parentSpr);
			SetDisp(isDisp_, true);
		}

		/// <summary>
		/// 破棄処理
		/// </summary>
		private void Term() {
			DestroyParts();
		}

		/// <summary>
		/// アクセサリパーツの作成
		/// </summary>
		/// <param name="player">参照するプレイヤーデータ</param>
		/// <param name="parentSpr">親となるスプライト</param>
		private void CreateParts(PlayerData player, solritor.Sprite parentSpr) {
			// A sprite overrides any root set by SetRootObject; if the sprite has no "root"
			// object, the root becomes null and the layer 0.
			if(parentSpr != null) {
				layer_ = 0;
				spriteRootTransform_ = null;
				GameObject rootObj = parentSpr.FindGameObject("root");
				if(rootObj != null) {
					spriteRootTransform_ = rootObj.transform;
					layer_ = rootObj.layer;
				}
			}

			if(parentSpr != null) {
				// The sprite's own priority interval is used; without a sprite INTV_PER_PRIO
				// applies, as with the GameObject constructors.
				intervalPerPrio_ = parentSpr.GetPosZIntervalPerPriority();
			} else {
				intervalPerPrio_ = INTV_PER_PRIO;
			}

			//アクセサリパーツ用のGameObjectをインスタンス化
			InstantiateAccessories(spriteRootTransform_, player);
		}
		
		#region アクセサリインスタンス化
		private void InstantiateAccessories(Transform root, PlayerData player) {
			string headRes = string.Empty;
			string backRes = string.Empty;
			string neckRes = string.Empty;
			string innerRes = string.Empty;

			//参照先のデータがあれば
			if(player != null) {
				// A missing key or a null value leaves the name empty, which each Instantiate
				// method treats as an empty slot; with a null player nothing is created.
				if(player.Accessories.ContainsKey(PlayerAccessorySlot.Head) == true && player.Accessories[PlayerAccessorySlot.Head] != null) {
					headRes = player.Accessories[PlayerAccessorySlot.Head];
				}
				if(player.Accessories.ContainsKey(PlayerAccessorySlot.Back) == true && player.Accessories[PlayerAccessorySlot.Back] != null) {
					backRes = player.Accessories[PlayerAccessorySlot.Back];
				}
				if(player.Accessories.ContainsKey(PlayerAccessorySlot.Neck) == true && player.Accessories[PlayerAccessorySlot.Neck] != null) {
					neckRes = player.Accessories[PlayerAccessorySlot.Neck];
				}
				if(player.Accessories.ContainsKey(PlayerAccessorySlot.Inner) == true && player.Accessories[PlayerAccessorySlot.Inner] != null) {
					innerRes = player.Accessories[PlayerAccessorySlot.Inner];
				}
			}

			//各装備枠パーツの作成
			InstantiateHeadAccessory(root, headRes, player);
			InstantiateBackAccessory(root, backRes, player);
			InstantiateNeckAccessory(root, neckRes, player);
			InstantiateInnerAccessory(root, innerRes, player);
		}

		/// <summary>
		/// 頭装備の作成
		/// </summary>
		/// <param name="root">親となるルートオブジェクトのTransform</param>
		/// <param name="headRes">参照する頭装備のリソース名</param>
		/// <param name="player">参照するプレイヤーデータ</param>
		private void InstantiateHeadAccessory(Transform root, string headRes, PlayerData player) {
			// An empty name means no head item, so nothing is loaded.
			if(headRes == string.Empty) {
				return;
			}

			#region 性別で振り分け
			System.Text.StringBuilder sbMF = new System.Text.StringBuilder().Append(headRes);
			if(!DataLoader.GetData<AccessoryItemData>(headRes).IsUnisex) {
				sbMF.Append(player.Gender == PlayerGender.Male ? "_Male" : "_Female");
			}
			#endregion

			#region 顔の形状で振り分け
			System.Text.StringBuilder sbPath = new System.Text.StringBuilder().Append(headRes);
			// Face line types 0-1, 2-3 and 4-5 select round, oval and square variants by inserting
			// the shape after "accessory_"; any other type leaves the name unchanged. E.g.
			// "accessory_x" with type 2 becomes "accessory_oval_x".
			switch(player.FaceData.FacelineType) {
				case 0:
				case 1:
					sbPath = sbPath.Replace("accessory_", "accessory_round_");
					break;
				case 2:
				case 3:
					sbPath = sbPath.Replace("accessory_", "accessory_oval_");
					break;
				case 4:
				case 5:
					sbPath = sbPath.Replace("accessory_", "accessory_square_");
					break;
			}
			#endregion

			// Asset path is name/prefabs/name, e.g. "accessory_oval_x/prefabs/accessory_oval_x".
			string path = new System.Text.StringBuilder()
				.Append(sbPath.ToString())
				.Append("/prefabs/").Append(sbPath.ToString())
				.ToString();
			Object headRsc = DataLoader.GetAsset<Object>(path);
			// A missing asset is logged and skipped, so the avatar simply lacks that piece.
			if(headRsc == null) {
				Debug.Log("<color=red>AvatarAccessoryPrefab: No Accessory Prefab \"" + path + "\"</color>");
				return;
			}

			GameObject headPrefab = Object.Instantiate(headRsc) as GameObject;
			Transform headAttr = headPrefab.transform;

			//ペアレンントの設定
			headPrefab.transform.parent = root;

			// Removes every "accessory_" in place, so the child names become e.g. "oval_x_F" and
			// "oval_x_B"; both front and back pieces go to the face bone with different z factors.
			sbPath.Replace("accessory_", string.Empty);
			// Each found child is moved under its bone before the prefab instance is destroyed
			// below; a child left inside the instance would be destroyed along with it.
			ApplyAccePart(root, AvatarAccessoryPrefab.BodyParts.Head, headAttr, sbPath + "_F", g_partsOfs[(int)PARTS_TYPE.HEAD]);
			ApplyAccePart(root, AvatarAccessoryPrefab.BodyParts.Head_B, headAttr, sbPath + "_B", g_partsOfs[(int)PARTS_TYPE.HEAD_B]); /* 帽子を2重表示する為 */

			//アクセサリのプレファブはもう不要なので削除しておく
			if(headPrefab)
				Object.Destroy(headPrefab);
		}

		/// <summary>
		/// 顔装備の作成
		/// </summary>
		/// <param name="root">親となるルートオブジェクトのTransform</param>
		/// <param name="faceRes">参照する顔装備のリソース名</param>
		/// <param name="player">参照するプレイヤーデータ</param>
		private void InstantiateFaceAccessory(Transform root, string faceRes, PlayerData player) {
			if(faceRes == string.Empty) {
				return;
			}

			#region 性別で振り分け
			System.Text.StringBuilder sbMF = new System.Text.StringBuilder().Append(faceRes);
			if(!DataLoader.GetData<AccessoryItemData>(faceRes).IsUnisex) {
				sbMF.Append(player.Gender == PlayerGender.Male ? "_Male" : "_Female");
			}
			#endregion

			#region 顔の形状で振り分け
			System.Text.StringBuilder sbPath = new System.Text.StringBuilder().Append(faceRes);
			switch(player.FaceData.FacelineType) {
				case 0:
				case 1:
					sbPath = sbPath.Replace("accessory_", "accessory_round_");
					break;
				case 2:
				case 3:
					sbPath = sbPath.Replace("accessory_", "accessory_oval_");
					break;
				case 4:
				case 5:
					sbPath = sbPath.Replace("accessory_", "accessory_square_");
					break;
			}
			#endregion

			string path = new System.Text.StringBuilder()
				.Append(sbPath.ToString())
				.Append("/prefabs/").Append(sbPath.ToString())
				.ToString();
			Object faceRsc = DataLoader.GetAsset<Object>(path);
			if(faceRsc == null) {
				Debug.Log("<color=red>AvatarAccessoryPrefab: No Accessory Prefab \"" + path + "\"</color>");
				return;
			}

			GameObject facePrefab = Object.Instantiate(faceRsc) as GameObject;
			Transform faceAttr = facePrefab.transform;

			//ペアレンントの設定
			facePrefab.transform.parent = root;

			sbPath.Replace("accessory_", string.Empty);
			// Unlike the head, a single child named by the stripped path itself (e.g. "oval_x")
			// goes onto the face bone.
			ApplyAccePart(root, AvatarAccessoryPrefab.BodyParts.Face, faceAttr, sbPath.ToString(), g_partsOfs[(int)PARTS_TYPE.FACE]);

			//アクセサリのプレファブはもう不要なので削除しておく
			if(facePrefab)
				Object.Destroy(facePrefab);
		}
		
		/// <summary>
		/// 背中装備の作成
		/// </summary>
		/// <param name="root">親となるルートオブジェクトのTransform</param>
		/// <param name="backRes">参照する背中装備のリソース名</param>
		/// <param name="player">参照するプレイヤーデータ</param>
		private void InstantiateBackAccessory(Transform root, string backRes, PlayerData player) {
			if(backRes == string.Empty) {
				return;
			}

			#region 性別で振り分け
			System.Text.StringBuilder sbMF = new System.Text.StringBuilder().Append(backRes);
			if(!DataLoader.GetData<AccessoryItemData>(backRes).IsUnisex) {
				sbMF.Append(player.Gender == PlayerGender.Male ? "_Male" : "_Female");
			}
			#endregion

			// Back and neck items use the resource name as is, with no face-shape variant and no
			// gender suffix in the path.
			string path = new System.Text.StringBuilder()
				.Append(backRes)
				.Append("/prefabs/").Append(backRes)
				.ToString();
			Object backRsc = DataLoader.GetAsset<Object>(path);
			if(backRsc == null) {
				Debug.Log("<color=red>AvatarAccessoryPrefab: No Accessory Prefab \"" + path + "\"</color>");
				return;
			}

			GameObject backPrefab = Object.Instantiate(backRsc) as GameObject;
			Transform backAttr = backPrefab.transform;

			//ペアレンントの設定
			backPrefab.transform.parent = root;

			// The prefab child named exactly like the resource is moved to the chest bone.
			ApplyAccePart(root, AvatarAccessoryPrefab.BodyParts.Back, backAttr, backRes, g_partsOfs[(int)PARTS_TYPE.BACK]);

			//アクセサリのプレファブはもう不要なので削除しておく
			if(backPrefab)
				Object.Destroy(backPrefab);
		}

		/// <summary>
		/// 首装備の作成
		/// </summary>
		/// <param name="root">親となるルートオブジェクトのTransform</param>
		/// <param name="neckRes">参照する首装備のリソース名</param>
		/// <param name="player">参照するプレイヤーデータ</param>
		private void InstantiateNeckAccessory(Transform root, string neckRes, PlayerData player) {
			if(neckRes == string.Empty) {
				return;
			}

			#region 性別で振り分け
			System.Text.StringBuilder sbMF = new System.Text.StringBuilder().Append(neckRes);
			if(!DataLoader.GetData<AccessoryItemData>(neckRes).IsUnisex) {
				sbMF.Append(player.Gender == PlayerGender.Male ? "_Male" : "_Female");
			}
			#endregion

			string path = new System.Text.StringBuilder()
				.Append(neckRes)
				.Append("/prefabs/").Append(neckRes)
				.ToString();
			Object neckRsc = DataLoader.GetAsset<Object>(path);
			if(neckRsc == null) {
				Debug.Log("<color=red>AvatarAccessoryPrefab: No Accessory Prefab \"" + path + "\"</color>");
				return;
			}

			GameObject neckPrefab = Object.Instantiate(neckRsc) as GameObject;
			Transform neckAttr = neckPrefab.transform;

			//ペアレンントの設定
			neckPrefab.transform.parent = root;

			// The neck piece also attaches at the chest bone, the same path as Back, but with its
			// own z factor.
			ApplyAccePart(root, AvatarAccessoryPrefab.BodyParts.Neck, neckAttr, neckRes, g_partsOfs[(int)PARTS_TYPE.NECK]);

			//アクセサリのプレファブはもう不要なので削除しておく
			if(neckPrefab)
				Object.Destroy(neckPrefab);
		}

		/// <summary>
		/// 中に着る装備の作成
		/// </summary>
		/// <param name="root">親となるルートオブジェクトのTransform</param>
		/// <param name="innerRes">参照する中に着る装備のリソース名</param>
		/// <param name="player">参照するプレイヤーデータ</param>
		private void InstantiateInnerAccessory(Transform root, string innerRes, PlayerData player) {
			if(innerRes == string.Empty) {
				return;
			}

			#region 性別で振り分け
			System.Text.StringBuilder sbMF = new System.Text.StringBuilder().Append(innerRes);
			if(!DataLoader.GetData<AccessoryItemData>(innerRes).IsUnisex) {
				sbMF.Append(player.Gender == PlayerGender.Male ? "_Male" : "_Female");
			}
			#endregion

			// Inner wear uses the gender-suffixed name for its path: a non-unisex "y" for a male
			// player loads "y_Male/prefabs/y_Male".
			string path = new System.Text.StringBuilder()
				.Append(sbMF.ToString())
				.Append("/prefabs/").Append(sbMF.ToString())
				.ToString();
			Object innerRsc = DataLoader.GetAsset<Object>(path);
			if(innerRsc == null) {
				Debug.Log("<color=red>AvatarAccessoryPrefab: No Accessory Prefab \"" + path + "\"</color>");
				return;
			}

			GameObject innerPrefab = Object.Instantiate(innerRsc) as GameObject;
			Transform innerAttr = innerPrefab.transform;

			//ペアレンントの設定
			innerPrefab.transform.parent = root;

			// Fixed child names map onto bone paths; the forearm and hand pieces on each side
			// share that side's FRARM factor, and any name missing from the prefab is skipped.
			ApplyInnerPart(root, AvatarAccessoryPrefab.BodyParts.Chest, innerAttr, "chest", g_partsOfs[(int)PARTS_TYPE.CHEST]);
			ApplyInnerPart(root, AvatarAccessoryPrefab.BodyParts.Waist, innerAttr, "waist", g_partsOfs[(int)PARTS_TYPE.WAIST]);
			ApplyInnerPart(root, AvatarAccessoryPrefab.BodyParts.LeftHand1, innerAttr, "L_hand_01", g_partsOfs[(int)PARTS_TYPE.UPARM_L]);
			ApplyInnerPart(root, AvatarAccessoryPrefab.BodyParts.LeftHand2, innerAttr, "L_hand_02", g_partsOfs[(int)PARTS_TYPE.FRARM_L]);
			ApplyInnerPart(root, AvatarAccessoryPrefab.BodyParts.LeftHand3, innerAttr, "L_hand_03", g_partsOfs[(int)PARTS_TYPE.FRARM_L]);
			ApplyInnerPart(root, AvatarAccessoryPrefab.BodyParts.RightHand1, innerAttr, "R_hand_01", g_partsOfs[(int)PARTS_TYPE.UPARM_R]);
			ApplyInnerPart(root, AvatarAccessoryPrefab.BodyParts.RightHand2, innerAttr, "R_hand_02", g_partsOfs[(int)PARTS_TYPE.FRARM_R]);
			ApplyInnerPart(root, AvatarAccessoryPrefab.BodyParts.RightHand3, innerAttr, "R_hand_03", g_partsOfs[(int)PARTS_TYPE.FRARM_R]);
			ApplyInnerPart(root, AvatarAccessoryPrefab.BodyParts.LeftLeg1, innerAttr, "L_leg_01", g_partsOfs[(int)PARTS_TYPE.THIGH_L]);
			ApplyInnerPart(root, AvatarAccessoryPrefab.BodyParts.LeftLeg2, innerAttr, "L_leg_02", g_partsOfs[(int)PARTS_TYPE.LEG_L]);
			ApplyInnerPart(root, AvatarAccessoryPrefab.BodyParts.RightLeg1, innerAttr, "R_leg_01", g_partsOfs[(int)PARTS_TYPE.THIGH_R]);
			ApplyInnerPart(root, AvatarAccessoryPrefab.BodyParts.RightLeg2, innerAttr, "R_leg_02", g_partsOfs[(int)PARTS_TYPE.LEG_R]);

			//アクセサリのプレファブはもう不要なので削除しておく
			if(innerPrefab)
				Object.Destroy(innerPrefab);
		}
		#endregion

		/// <summary>
		/// 装備をフレームに割り当ていく
		/// </summary>
		/// <param name="root">親となるルートオブジェクトのTransform</param>
		/// <param name="modelPart">モデルを割り当てる相手</param>
		/// <param name="acce">割り当て元のオブジェクト</param>
		/// <param name="bodyPartName">アクセサリのボーン名</param>
		private void ApplyAccePart(Transform root, BodyParts modelPart, Transform acce, string bodyPartName, float zOffset) {
			// A missing child means the prefab has no piece for this part.
			Transform parts = acce.Find(bodyPartName);
			if(parts == null) {
				return;
			}
			// Pieces take the current visibility and the root's layer so they render with the
			// avatar.
			parts.gameObject.SetActive(isDisp_);
			parts.gameObject.layer = layer_;

			Vector3 dspPos = parts.localPosition;

			// If the bone path is not found, Find returns null and the piece is placed at the
			// scene root.
			parts.parent = root.Find(modelPart);

			// The piece keeps the x and y of its local position from the prefab; only z is
			// replaced.
			dspPos.z = intervalPerPrio_ * zOffset;
			parts.localPosition = dspPos;
			// Rotation and scale are reset so the piece follows the bone's transform exactly.
			parts.localRotation = Quaternion.identity;
			parts.localScale = Vector3.one;

			//仕方なしにインスタンス作成した身体アクセサリ(ゲームオブジェクト)を覚えておいて
			//あとでデストロイさせる
			bodyParts_.Add(parts.gameObject);
		}
		private void ApplyInnerPart(Transform root, BodyParts modelPart, Transform inner, string bodyPartName, float zOffset) {
			Transform parts = inner.Find(bodyPartName);
			if(parts == null) {
				return;
			}
			// Same steps as ApplyAccePart, except that visibility also needs isInnerDisp_ and the
			// piece is tracked in innerParts_.
			parts.gameObject.SetActive(isDisp_ && isInnerDisp_);
			parts.gameObject.layer = layer_;

			Vector3 dspPos = parts.localPosition;

			parts.parent = root.Find(modelPart);

			dspPos.z = intervalPerPrio_ * zOffset;
			parts.localPosition = dspPos;
			parts.localRotation = Quaternion.identity;
			parts.localScale = Vector3.one;

			//仕方なしにインスタンス作成した身体アクセサリ(ゲームオブジェクト)を覚えておいて
			//あとでデストロイさせる
			innerParts_.Add(parts.gameObject);
		}

		/// <summary>
		/// アクセサリのGameObjectを破棄
		/// </summary>
		private void DestroyParts() {
			//ここで破棄しておかないと画面から消えない事象を修正
			bodyParts_.ForEach((x) => {
				// The pieces sit under the avatar's bones rather than under anything this class
				// destroys, so each one has to be destroyed explicitly.
				UnityEngine.Object.Destroy(x);
			});
			innerParts_.ForEach((x) => {
				UnityEngine.Object.Destroy(x);
			});
		}

		/// <summary>
		/// パーツごとの表示ON/OFFを設定する
		/// </summary>
		private void SetupPartsDisp() {
		}
		/// <summary>
		/// Only stores the flag; it reaches the inner pieces on the next SetDisp call that changes
		/// state or is immediate.
		/// </summary>
		public void SetInnerDisp(bool value) {
			isInnerDisp_ = value;
		}
		public bool GetInnerDisp() {
			return isInnerDisp_;
		}
	} // class AvatarAccessoryPrefab

} // namespace Pelrania
