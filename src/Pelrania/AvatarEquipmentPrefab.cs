/*
 * Builds an avatar's equipment visuals by instantiating each equipped item's prefab, moving its
 * pieces onto named bones under a sprite's "root" transform and destroying the emptied instance.
 * Body pieces are parented to bones with a depth of root z plus a per-part offset times a priority
 * interval. Hand items are parented to the root's parent and re-placed on every Update to follow
 * an attach point, using the mirrored set when that parent's x scale is negative. A constructor
 * sets the root, layer and interval, and Init creates every piece hidden. SetDisp, SetAlpha and
 * the setters then act on the kept pieces until PreDestroy destroys them.
 */
using System.Collections.Generic;
using System.Text;
using solritor;
using UnityEngine;

namespace Pelrania
{
    /// <summary>
    /// アバター装備モデルプレハブクラス.
    /// </summary>
    public class AvatarEquipmentPrefab
    {
        /// <summary>
        /// 装備パーツ種類.
        /// </summary>
        public enum PARTS_TYPE
        {
            /// <summary>
            /// Member order fixes the indexes into g_partsOfs: CHEST is 0 (offset 5.5) and the list
            /// runs to SHIELD_R at 14, so NUM equals 15, the same as PARTS_NUM and the table
            /// length.
            /// </summary>
            CHEST,

            /// <summary>
            /// WAIST is index 1 with offset 4.5; with the constant interval of -0.002 its z is root
            /// z - 0.009, against root z - 0.011 for the chest.
            /// </summary>
            WAIST,
            
            /// <summary>
            /// CLOAK is index 2 with offset -9.5, the lowest in the table, so with the -0.002
            /// interval it gets the largest z of all parts, root z + 0.019.
            /// </summary>
            CLOAK,

            /// <summary>
            /// 左上腕.
            /// </summary>
            UPARM_L,

            /// <summary>
            /// 右上腕.
            /// </summary>
            UPARM_R,

            /// <summary>
            /// 左前腕.
            /// </summary>
            FRARM_L,

            /// <summary>
            /// 右前腕.
            /// </summary>
            FRARM_R,

            /// <summary>
            /// 左腿.
            /// </summary>
            THIGH_L,

            /// <summary>
            /// 右腿.
            /// </summary>
            THIGH_R,

            /// <summary>
            /// 左足.
            /// </summary>
            LEG_L,

            /// <summary>
            /// 右足.
            /// </summary>
            LEG_R,

            /// <summary>
            /// 武器左.
            /// </summary>
            WEAPON_L,

            /// <summary>
            /// 武器右.
            /// </summary>
            WEAPON_R,

            /// <summary>
            /// 盾左.
            /// </summary>
            SHIELD_L,

            /// <summary>
            /// 盾右.
            /// </summary>
            SHIELD_R,

            /// <summary>
            /// パーツ数.
            /// </summary>
            NUM
        };

        /// <summary>
        /// パーツの数.
        /// </summary>
        private const int PARTS_NUM = 15;

        /// <summary>
        /// 出力コンポーネント.
        /// </summary>
        private UnityEngine.Transform parentRootTransform_ = null;

        /// <summary>
        /// Spriteコンポーネント.
        /// </summary>
        private UnityEngine.Transform spriteRootTransform_ = null;


        /// <summary>
        /// 右手武器.
        /// </summary>
        private UnityEngine.Transform rightHand_ = null;

        /// <summary>
        /// 左手武器.
        /// </summary>
        private UnityEngine.Transform leftHand_ = null;

        /// <summary>
        /// 参照位置.
        /// </summary>
        private UnityEngine.Transform[] rightHandRef_ = new UnityEngine.Transform[2];

        /// <summary>
        /// 参照位置.
        /// </summary>
        private UnityEngine.Transform[] leftHandRef_ = new UnityEngine.Transform[2];

        /// <summary>
        /// 優先度送りのオフセット.
        /// </summary>
        private float[] rightHandOfs_ = new float[2];

        /// <summary>
        /// 優先度送りのオフセット.
        /// </summary>
        private float[] leftHandOfs_ = new float[2];

        /// <summary>
        /// レイヤー値.
        /// </summary>
        private int layer_ = 0;

        /// <summary>
        /// 表示フラグ.
        /// </summary>
        private bool isDisp_ = false;
 
        /// <summary>
        /// 武器の表記位置.
        /// </summary>
        private UnityEngine.Vector3 weaponBasePos_ = UnityEngine.Vector3.zero;

        /// <summary>
        /// 優先度送り量.
        /// </summary>
        private float intervalPerPrio_ = 0f;

        /// <summary>
        /// アルファ値.
        /// </summary>
        private float alpha_ = 1.0f;

        /// <summary>
        /// 装備コンポーネント.
        /// </summary>
        private List<GameObject> bodyParts_ = new List<GameObject>();

        /// <summary>
        /// body表示フラグ.
        /// </summary>
        private bool isBodyDisp_ = false;

        /// <summary>
        /// 左手装備表示フラグ.
        /// </summary>
        private bool isLeftHandDisp_ = false;

        /// <summary>
        /// 右手装備表示フラグ.
        /// </summary>
        private bool isRightHandDisp_ = false;
		
		/// <summary>
        /// 武器パーツ.
        /// </summary>
        public sealed class BodyParts
        {
            /// <summary>
            /// Path relative to the sprite's root transform, read only through the implicit string
            /// conversion below.
            /// </summary>
            private readonly string name;
            /// <summary>
            /// Private, so the static instances below are the only values and the class acts like
            /// an enum whose values are strings.
            /// </summary>
            private BodyParts(string s)
            {
                name = s ;
            }

			/// <summary>
			/// Paths follow the bone tree: arms hang from chest, legs from chest/waist, shield
			/// attach points from hand_002 and weapon attach points one level deeper under
			/// hand_003. InstantiateBodyEquip needs each bone it names to exist under the root, and
			/// the attach paths are looked up for hand items.
			/// </summary>
			public static readonly BodyParts Chest = new BodyParts("chest");
            public static readonly BodyParts Waist = new BodyParts("chest/waist");
            public static readonly BodyParts CloakAttach = new BodyParts("chest/cloak_attach");
            public static readonly BodyParts LeftHand1 = new BodyParts("chest/L_hand_001");
            public static readonly BodyParts LeftHand2 = new BodyParts("chest/L_hand_001/L_hand_002");
            public static readonly BodyParts LeftHand3 = new BodyParts("chest/L_hand_001/L_hand_002/L_hand_003");
            public static readonly BodyParts LeftShieldAttach = new BodyParts("chest/L_hand_001/L_hand_002/L_shield_attach");
            public static readonly BodyParts LeftWeaponAttach = new BodyParts("chest/L_hand_001/L_hand_002/L_hand_003/L_weapon_attach");
            public static readonly BodyParts RightHand1 = new BodyParts("chest/R_hand_001");
            public static readonly BodyParts RightHand2 = new BodyParts("chest/R_hand_001/R_hand_002");
            public static readonly BodyParts RightHand3 = new BodyParts("chest/R_hand_001/R_hand_002/R_hand_003");
            public static readonly BodyParts RightShieldAttach = new BodyParts("chest/R_hand_001/R_hand_002/R_shield_attach");
            public static readonly BodyParts RightWeaponAttach = new BodyParts("chest/R_hand_001/R_hand_002/R_hand_003/R_weapon_attach");
            public static readonly BodyParts LeftLeg1 = new BodyParts("chest/waist/L_leg_001");
            public static readonly BodyParts LeftLeg2 = new BodyParts("chest/waist/L_leg_001/L_leg_002");
            public static readonly BodyParts RightLeg1 = new BodyParts("chest/waist/R_leg_001");
            public static readonly BodyParts RightLeg2 = new BodyParts("chest/waist/R_leg_001/R_leg_002");
            /// <summary>
            /// Lets a BodyParts value be passed straight to Transform.Find(string), as in
            /// root.Find(BodyParts.LeftWeaponAttach); a null part throws here when name is read.
            /// </summary>
            public static implicit operator string(BodyParts part)
            {
                return part.name;
            }
        }

        /// <summary>
        /// 装備モデルオフセット.
        /// </summary>
        private static float[] g_partsOfs = new float[]
        {
            5.5f,
            4.5f,
            -9.5f,
            6.5f,
            -6.5f,
            9.5f,
            -2.5f,
            2.4f,
            -0.7f,
            2.5f,
            -0.6f,
            7.5f,
            -2.4f,
            11f,
            -2.4f
        };

        /// <summary>
        /// 優先順位の送り数.
        /// </summary>
        private const float INTV_PER_PRIO = -0.002f;

        /// <summary>
        /// 度数表記位置計算用コールバック.
        /// </summary>
        private static System.Action<UnityEngine.GameObject> ahp = null;

        /// <summary>
        /// コンストラクタ.
        /// </summary>
        /// <param name="player">プレイヤーデータ.</param>
        /// <param name="parentSpr">親のSpriteコンポーネント.</param>
        public AvatarEquipmentPrefab(PlayerData player, solritor.Sprite parentSpr)
        {
            //メモリの確保や初期化
            this.Init(player, parentSpr, null, null);
        }

        /// <summary>
        /// コンストラクタ.
        /// </summary>
        /// <param name="player">プレイヤーデータ.</param>
        /// <param name="parentSpr">親のSpriteコンポーネント.</param>
        /// <param name="shareEquip">共有する装備.</param>
        public AvatarEquipmentPrefab(Pelrania.PlayerData player, solritor.Sprite parentSpr, AvatarEquipmentPrefab shareEquip)
        {
            //メモリの確保や初期化
            this.Init(player, parentSpr, shareEquip, null);
        }

        /// <summary>
        /// コンストラクタ.
        /// </summary>
        /// <param name="player">プレイヤーデータ.</param>
        /// <param name="parentSpr">親のSpriteコンポーネント.</param>
        /// <param name="shareSpr">共有するスプライト.</param>
        public AvatarEquipmentPrefab(Pelrania.PlayerData player, solritor.Sprite parentSpr, solritor.Sprite shareSpr)
        {
            //メモリの確保や初期化
            this.Init(player, parentSpr, null, shareSpr);
        }

        /// <summary>
        /// コンストラクタ.
        /// </summary>
        /// <param name="player">プレイヤーデータ.</param>
        /// <param name="parentObj">親のGameObjectコンポーネント.</param>
        public AvatarEquipmentPrefab(Pelrania.PlayerData player, GameObject parentObj)
        {
            //メモリの確保や初期化
            this.SetRootObject(parentObj);
            // SetRootObject runs first because Init leads to CreateParts, which, with no sprite
            // given, keeps the root, parent root and layer set here and passes that root to
            // InstantiateEquips; with parentObj null they stay null.
            this.Init(player, null, null, null);
        }

        /// <summary>
        /// コンストラクタ.
        /// </summary>
        /// <param name="player">プレイヤーデータ.</param>
        /// <param name="parentObj">親のGameObjectコンポーネント.</param>
        /// <param name="shareEquip">共有する装備.</param>
        public AvatarEquipmentPrefab(Pelrania.PlayerData player, GameObject parentObj, AvatarEquipmentPrefab shareEquip)
        {
            //メモリの確保や初期化
            this.SetRootObject(parentObj);
            // Same order as the constructor above: the root is set before Init, which builds every
            // piece from it.
            this.Init(player, null, shareEquip, null);
        }

        /// <summary>
        /// コンストラクタ.
        /// </summary>
        /// <param name="player">プレイヤーデータ.</param>
        /// <param name="parentObj">親のGameObjectコンポーネント.</param>
        /// <param name="shareSpr">共有するスプライト.</param>
        public AvatarEquipmentPrefab(Pelrania.PlayerData player, GameObject parentObj, solritor.Sprite shareSpr)
        {
            //メモリの確保や初期化
            this.SetRootObject(parentObj);
            this.Init(player, null, null, shareSpr);
        }

        /// <summary>
        /// The parent object stands in for the sprite's "root" object.
        /// </summary>
        private void SetRootObject(GameObject parentObj)
        {
            // A null parentObj leaves root, parent root and layer at their field defaults (null,
            // null, 0).
            if (parentObj != null)
            {
                this.spriteRootTransform_ = parentObj.transform;
                // The root's parent is where hand items are attached and whose x scale decides
                // mirroring in SetupPartsDisp, so the root needs a parent for Update to run.
                this.parentRootTransform_ = this.spriteRootTransform_.parent;
                this.layer_ = parentObj.layer;
            }
        }

        /// <summary>
        /// 破棄前の描画データ破棄通知.
        /// </summary>
        public void PreDestroy()
        {
            // Destroys every body piece and both hand items this instance created.
            this.Term();
        }

        /// <summary>
        /// 更新.
        /// </summary>
        public void Update()
        {
            // パーツ表示チェック
            this.SetupPartsDisp();
        }

        /// <summary>
        /// 表示・非表示を設定.
        /// </summary>
        /// <param name="isDisp">表示する場合はtrue、非表示にする場合はfalse.</param>
        public void SetDisp(bool isDisp)
        {
            // Never forces a refresh, so a changed body or hand flag is not applied when isDisp
            // already matches the stored value.
            SetDisp(isDisp, false);
        }
        
        /// <summary>
        /// 表示・非表示を設定.
        /// </summary>
        /// <param name="isDisp">表示する場合はtrue、非表示にする場合はfalse.</param>
        /// <param name="isImmediately">コマンド管理を通さずに、即時反映させるならtrue、コマンド管理を通すならfalse.</param>
        public void SetDisp(bool isDisp, bool isImmediately)
        {
            // Pieces are touched only when the overall flag changes or isImmediately is true;
            // isImmediately is the way to apply a changed body or hand flag while the overall flag
            // stays the same.
            if (this.isDisp_ != isDisp || isImmediately)
            {
                int partsNum = this.bodyParts_.Count;
                for (int i = 0; i < partsNum; ++i)
                {
					// The non-short-circuit & on bools is a plain AND: a piece is active only when
					// both the overall flag and its group flag are true, e.g. isDisp true with
					// isBodyDisp_ false hides every body piece.
					this.bodyParts_[i].SetActive(isDisp & isBodyDisp_);
                }
				
                // A hand item is absent when its slot was empty or its prefab was missing; Unity's
                // bool conversion also reads a destroyed object as false.
                if (this.leftHand_)
                {
                    this.leftHand_.gameObject.SetActive(isDisp & isLeftHandDisp_);
                }

                if (this.rightHand_)
                {
                    this.rightHand_.gameObject.SetActive(isDisp & isRightHandDisp_);
                }
            }

            // Stored even when nothing was refreshed, so the next call compares against this
            // value.
            this.isDisp_ = isDisp;
        }

        /// <summary>
        /// 表示位置オフセットを設定.
        /// </summary>
        /// <param name="dispOfs">表示位置オフセット.</param>
        public void SetDispOffset(UnityEngine.Vector3 dispOfs)
        {
        }

        /// <summary>
        /// 武器の基準位置設定.
        /// </summary>
        /// <param name="basePos">武器の基準位置.</param>
        public void SetWeaponBasePos(UnityEngine.Vector3 basePos)
        {
            // Only the z of this position is read, in SetupPartsTransform, as the base depth of
            // both hand items; x and y are not read in this class.
            this.weaponBasePos_ = basePos;
        }

        /// <summary>
        /// アルファ値を設定.
        /// </summary>
        /// <param name="alpha">アルファ設定値.</param>
        public void SetAlpha(float alpha)
        {
            // 値が同じだったら処理しない.
            if (this.alpha_ == alpha)
            {
                // Exact float comparison; an equal value skips the walk over every piece.
                return;
            }
            // 値を保持.
            this.alpha_ = alpha;

            int partsNum = this.bodyParts_.Count;
            for (int i = 0; i < partsNum; ++i)
            {
                // The helper is called with a GameObject for body pieces and with a Transform for
                // hand items below.
                Util.SetSpriteAlphaImpl(this.bodyParts_[i], this.alpha_);
            }
            
            if (this.leftHand_)
            {
                Util.SetSpriteAlphaImpl(this.leftHand_, this.alpha_);
            }

            if (this.rightHand_)
            {
                Util.SetSpriteAlphaImpl(this.rightHand_, this.alpha_);
            }
        }

        /// <summary>
        /// 初期化.
        /// </summary>
        /// <param name="player">プレイヤーデータ.</param>
        /// <param name="parentSpr">親のスプライトオブジェクト.</param>
        /// <param name="shareEquip">共有する装備.</param>
        /// <param name="shareSpr">共有するスプライト.</param>
        private void Init(PlayerData player, solritor.Sprite parentSpr, AvatarEquipmentPrefab shareEquip, solritor.Sprite shareSpr)
        {
            // Reset before CreateParts because the Instantiate methods read isDisp_ when
            // activating pieces, so every piece starts inactive; intervalPerPrio_ is set again
            // inside CreateParts before any offset uses it.
            this.isDisp_ = false;
            this.weaponBasePos_ = UnityEngine.Vector3.zero;
            this.intervalPerPrio_ = 0f;
            this.alpha_ = 1.0f;

            // InstantiateEquips accepts a null player and falls back to default equipment, but the
            // next line reads player.BodyEquipDisp, which throws on null after the pieces exist.
            this.CreateParts(player, parentSpr);

            // These flags are set after creation, so they reach the pieces only once SetDisp
            // changes the overall flag or is called with isImmediately.
            this.SetBodyDisp(player.BodyEquipDisp);
            this.SetLeftHandDisp(true);
            this.SetRightHandDisp(true);
        }

        /// <summary>
        /// 終了.
        /// </summary>
        private void Term()
        {
			this.DestroyParts();
        }

        /// <summary>
        /// プレハブ準備.
        /// </summary>
        /// <param name="player">プレイヤーデータ.</param>
        /// <param name="parentSpr">親のスプライトオブジェクト.</param>
        private void CreateParts(PlayerData player, solritor.Sprite parentSpr)
        {
            // With a parent sprite, the layer stays 0 unless its root is found. Every created
            // piece copies this layer.
            if (parentSpr != null)
            {
                this.layer_ = 0;
                this.spriteRootTransform_ = null;
                this.parentRootTransform_ = null;
                // When the sprite has no "root" object, both transforms stay null. InstantiateEquips
                // then receives a null root, and Update dereferences parentRootTransform_.
                var spriteRoot = parentSpr.FindGameObject("root");
                if (spriteRoot != null)
                {
                    this.spriteRootTransform_ = spriteRoot.transform;
                    this.parentRootTransform_ = this.spriteRootTransform_.parent;
                    this.layer_ = spriteRoot.layer;
                }
            }
            
            if (parentSpr != null)
            {
                // The sprite's own spacing between priorities becomes the unit by which every
                // g_partsOfs entry is scaled into a z distance.
                this.intervalPerPrio_ = parentSpr.GetPosZIntervalPerPriority();
            }
            else
            {
                // コンストラクタで実行時のコンポーネントが取れないため.
                this.intervalPerPrio_ = INTV_PER_PRIO;
            }

            // The root is either the sprite's "root" object found above or the GameObject given to
            // a constructor; it is passed as a parameter while hand items use the
            // parentRootTransform_ field.
            this.InstantiateEquips(this.spriteRootTransform_, player);
        }
		
		/// <summary>
        /// 装備プレハブ生成.
        /// </summary>
        /// <param name="root">大元の装備objレンダー.</param>
        /// <param name="player">プレイヤーデータ.</param>
        private void InstantiateEquips(UnityEngine.Transform root, PlayerData player)
        {
            // An empty string means no item, since each Instantiate method returns at once on
            // string.Empty; the defaults treat a hand with no item as a one-handed weapon.
            string bodyResource = string.Empty;
            string leftHandResource = string.Empty;
            string rightHandResource = string.Empty;
            bool leftHandisWeapon = true;
            bool rightHandisWeapon = true;
            bool leftHandTwoHanded = false;
            bool rightHandTwoHanded = false;

            if (player != null)
            {
                // A slot counts only when its key exists and its value is non-null; otherwise its
                // resource stays empty and nothing is created for it.
                if (player.Equips.ContainsKey(PlayerEquipSlot.Body))
                {
                    if (player.Equips[PlayerEquipSlot.Body] != null)
                    {
                        bodyResource = player.Equips[PlayerEquipSlot.Body].ResourceName;
                    }
                }

                if (player.Equips.ContainsKey(PlayerEquipSlot.LeftHand))
                {
                    if (player.Equips[PlayerEquipSlot.LeftHand] != null)
                    {
                        leftHandResource = player.Equips[PlayerEquipSlot.LeftHand].ResourceName;
                        leftHandisWeapon = player.Equips[PlayerEquipSlot.LeftHand].IsWeapon();
                        leftHandTwoHanded = player.Equips[PlayerEquipSlot.LeftHand].TwoHanded;
                    }
                }

                if (player.Equips.ContainsKey(PlayerEquipSlot.RightHand))
                {
                    if (player.Equips[PlayerEquipSlot.RightHand] != null)
                    {
                        rightHandResource = player.Equips[PlayerEquipSlot.RightHand].ResourceName;
                        rightHandisWeapon = player.Equips[PlayerEquipSlot.RightHand].IsWeapon();
                        rightHandTwoHanded = player.Equips[PlayerEquipSlot.RightHand].TwoHanded;
                    }
                }
            }
            else
            {
                // Without player data the Warrior job's starting equipment is shown; each returned
                // ID serves both as a DataLoader data key and as a prefab resource name.
                bodyResource = PlayerDataHelper.GetInitialEquipmentIDByJob(PlayerJob.Warrior, PlayerEquipSlot.Body);
                leftHandResource = PlayerDataHelper.GetInitialEquipmentIDByJob(PlayerJob.Warrior, PlayerEquipSlot.LeftHand);
                rightHandResource = PlayerDataHelper.GetInitialEquipmentIDByJob(PlayerJob.Warrior, PlayerEquipSlot.RightHand);

                // Each lookup must return data for the ID, since IsWeapon and TwoHanded are read
                // from it without a null check.
                leftHandisWeapon = DataLoader.GetData<EquipmentItemData>(leftHandResource).IsWeapon();
                rightHandisWeapon = DataLoader.GetData<EquipmentItemData>(rightHandResource).IsWeapon();
                leftHandTwoHanded = DataLoader.GetData<EquipmentItemData>(leftHandResource).TwoHanded;
                rightHandTwoHanded = DataLoader.GetData<EquipmentItemData>(rightHandResource).TwoHanded;
            }

            // Body first, then hands; each hand call fills index 0 of its Ref/Ofs arrays with its
            // own side and index 1 with the opposite side.
            this.InstantiateBodyEquip(root, bodyResource);

            this.InstantiateLeftHandEquip(root, leftHandResource, leftHandisWeapon);
            this.InstantiateRightHandEquip(root, rightHandResource, rightHandisWeapon);

            // A two-handed left item copies its own-side entry over the mirrored one, so it
            // follows the left attach point whichever way the avatar faces.
            if (leftHandTwoHanded)
            {
                this.leftHandRef_[1] = this.leftHandRef_[0];
                this.leftHandOfs_[1] = this.leftHandOfs_[0];
            }
			
            // A two-handed right item copies the mirrored entry over its own-side one; index 1
            // holds the left attach point and left offset, so this item also follows the left
            // attach point in both facings.
            if (rightHandTwoHanded)
            {
                this.rightHandRef_[0] = this.rightHandRef_[1];
                this.rightHandOfs_[0] = this.rightHandOfs_[1];
            }
        }
		
		/// <summary>
        /// 体装備プレハブ生成.
        /// </summary>
        /// <param name="root">大元の装備objレンダー.</param>
        /// <param name="bodyRes">体の装備リソース名.</param>
        private void InstantiateBodyEquip(UnityEngine.Transform root, string bodyRes)
        {
            // An empty name means an empty slot: nothing is created and bodyParts_ stays empty.
            if (bodyRes == string.Empty)
            {
                return;
            }

            // The prefab path repeats the resource name around "/prefabs/", e.g. "sword_a" gives
            // "sword_a/prefabs/sword_a".
            var path = new StringBuilder().Append(bodyRes).Append("/prefabs/").Append(bodyRes).ToString();
            var original = DataLoader.GetAsset<UnityEngine.Object>(path);
            if (original == null)
            {
                // A missing asset only logs in red through rich text and returns; the hand slots
                // are still built afterwards.
                UnityEngine.Debug.Log("<color=red>AvatarEquipmentPrefab: No Equipment Prefab \"" + path + "\"</color>");
                return;
            }

            // The asset must be a GameObject prefab; any other type makes the cast null and the
            // next line throws.
            GameObject equipment = UnityEngine.Object.Instantiate(original) as GameObject;

            UnityEngine.Transform resultParts = equipment.transform;

            // Parented under root only for a moment; each part found below is moved out to its own
            // bone.
            equipment.transform.parent = root;

            // Offsets are chosen by PARTS_TYPE index, not by call order: L_hand_02 uses index 5
            // (FRARM_L, 9.5) while R_hand_01 uses index 4 (UPARM_R, -6.5). A child name missing
            // from the prefab is skipped.
            this.ApplyBodyPart(root, AvatarEquipmentPrefab.BodyParts.Chest, resultParts, "chest", g_partsOfs[0]);
            this.ApplyBodyPart(root, AvatarEquipmentPrefab.BodyParts.Waist, resultParts, "waist", g_partsOfs[1]);
            this.ApplyBodyPart(root, AvatarEquipmentPrefab.BodyParts.CloakAttach, resultParts, "cloak", g_partsOfs[2]);
            this.ApplyBodyPart(root, AvatarEquipmentPrefab.BodyParts.LeftHand1, resultParts, "L_hand_01", g_partsOfs[3]);
            this.ApplyBodyPart(root, AvatarEquipmentPrefab.BodyParts.LeftHand2, resultParts, "L_hand_02", g_partsOfs[5]);
            this.ApplyBodyPart(root, AvatarEquipmentPrefab.BodyParts.RightHand1, resultParts, "R_hand_01", g_partsOfs[4]);
            this.ApplyBodyPart(root, AvatarEquipmentPrefab.BodyParts.RightHand2, resultParts, "R_hand_02", g_partsOfs[6]);
            this.ApplyBodyPart(root, AvatarEquipmentPrefab.BodyParts.LeftLeg1, resultParts, "L_leg_01", g_partsOfs[7]);
            this.ApplyBodyPart(root, AvatarEquipmentPrefab.BodyParts.LeftLeg2, resultParts, "L_leg_02", g_partsOfs[9]);
            this.ApplyBodyPart(root, AvatarEquipmentPrefab.BodyParts.RightLeg1, resultParts, "R_leg_01", g_partsOfs[8]);
            this.ApplyBodyPart(root, AvatarEquipmentPrefab.BodyParts.RightLeg2, resultParts, "R_leg_02", g_partsOfs[10]);

            // Every matched part has already been reparented, so destroying the instance removes
            // only what was left in it; Unity defers Destroy to the end of the frame.
            if (equipment)
            {
                UnityEngine.Object.Destroy(equipment);
            }
        }
		
		/// <summary>
        /// 体装備パーツ追加.
        /// </summary>
        /// <param name="root">大元の装備objレンダー.</param>
        /// <param name="modelPart">モデルのパーツ名.</param>
        /// <param name="body">体の装備パーツルート.</param>
        /// <param name="bodyPartName">体の装備に相対的なパーツ名.</param>
        /// <param name="zOffset">Yの値に対するパーツごとの値.</param>
        private void ApplyBodyPart(UnityEngine.Transform root, AvatarEquipmentPrefab.BodyParts modelPart, UnityEngine.Transform body, string bodyPartName, float zOffset)
        {
            // Looks the name up under the prefab instance; a prefab lacking this piece adds
            // nothing.
            UnityEngine.Transform part = body.Find(bodyPartName);
            if (!part)
            {
                return;
            }
            // With isDisp_ reset to false by Init, every new part starts inactive.
            part.gameObject.SetActive(this.isDisp_ & isBodyDisp_);
            part.gameObject.layer = this.layer_;
            // The bone must exist under root: a null from root.Find leaves the part without a
            // parent and the next line throws.
            part.parent = root.Find(modelPart);
            UnityEngine.Vector3 pos = part.parent.position;
            // x and y come from the bone's world position while z comes from the root, e.g. root z
            // 0, interval -0.002 and chest offset 5.5 give z -0.011.
            pos.z = root.position.z + this.intervalPerPrio_ * zOffset;
			part.position = pos;
			// Rotation and scale are reset relative to the new bone parent so the part takes on
			// the bone's pose.
			part.localRotation = UnityEngine.Quaternion.identity;
			part.localScale = Vector3.one;
			
			// Kept so SetDisp, SetAlpha and DestroyParts reach it; this list owns the part from
			// here on.
			this.bodyParts_.Add(part.gameObject);
			
        }
		
		/// <summary>
        /// 左手武器追加.
        /// </summary>
        /// <param name="root">大元の装備objレンダー.</param>
        /// <param name="leftHandRes">左手の装備リソース名.</param>
        /// <param name="leftHandisWeapon">左手の武器なのか.</param>
        private void InstantiateLeftHandEquip(UnityEngine.Transform root, string leftHandRes, bool leftHandisWeapon)
        {
            if (leftHandRes == string.Empty)
            {
                return;
            }

            var path = new StringBuilder().Append(leftHandRes).Append("/prefabs/").Append(leftHandRes).ToString();
            var original = DataLoader.GetAsset<UnityEngine.Object>(path);
            if (original == null)
            {
                UnityEngine.Debug.Log("<color=red>AvatarEquipmentPrefab: No Equipment Prefab \"" + path + "\"</color>");
                return;
            }
			
            GameObject equipment = UnityEngine.Object.Instantiate(original) as GameObject;
			
			// Only the first child of the prefab instance is kept as the hand item; any other
			// children are destroyed with the instance below.
			this.leftHand_ = equipment.transform.GetChild(0);
            this.leftHand_.gameObject.SetActive(this.isDisp_ & this.isLeftHandDisp_);
            this.leftHand_.gameObject.layer = this.layer_;
            if (leftHandisWeapon)
            {
                // Index 0 is the attach point on the item's own side and index 1 the opposite
                // side's, used when SetupPartsDisp sees a mirrored parent root; a missing attach
                // bone is stored as null and SetupPartsTransform then leaves the item in place.
                this.leftHandRef_[0] = root.Find(AvatarEquipmentPrefab.BodyParts.LeftWeaponAttach);
                this.leftHandRef_[1] = root.Find(AvatarEquipmentPrefab.BodyParts.RightWeaponAttach);
                // Parented to the root's parent rather than to a bone, so it does not follow the
                // bone on its own and relies on Update to track the attach point.
                this.leftHand_.parent = this.parentRootTransform_;
                // Offsets are stored as ready z distances, e.g. with interval -0.002: WEAPON_L 7.5
                // gives -0.015 and WEAPON_R -2.4 gives 0.0048.
                this.leftHandOfs_[0] = this.intervalPerPrio_ * g_partsOfs[(int)PARTS_TYPE.WEAPON_L];
                this.leftHandOfs_[1] = this.intervalPerPrio_ * g_partsOfs[(int)PARTS_TYPE.WEAPON_R];
            }
            else
            {
                this.leftHandRef_[0] = root.Find(AvatarEquipmentPrefab.BodyParts.LeftShieldAttach);
                this.leftHandRef_[1] = root.Find(AvatarEquipmentPrefab.BodyParts.RightShieldAttach);
                this.leftHand_.parent = this.parentRootTransform_;
                // With interval -0.002: SHIELD_L 11 gives -0.022 and SHIELD_R -2.4 gives 0.0048.
                this.leftHandOfs_[0] = this.intervalPerPrio_ * g_partsOfs[(int)PARTS_TYPE.SHIELD_L];
                this.leftHandOfs_[1] = this.intervalPerPrio_ * g_partsOfs[(int)PARTS_TYPE.SHIELD_R];
			}
			
			// The hand item was moved out above, so it survives destruction of the emptied
			// instance.
			if (equipment)
            {
	            UnityEngine.Object.Destroy(equipment);
            }
        }
		
		/// <summary>
        /// 右手武器追加.
        /// </summary>
        /// <param name="root">大元の装備objレンダー.</param>
        /// <param name="rightHandRes">右手の装備リソース名.</param>
        /// <param name="rightHandisWeapon">右手の武器なのか.</param>
        private void InstantiateRightHandEquip(UnityEngine.Transform root, string rightHandRes, bool rightHandisWeapon)
        {
            if (rightHandRes == string.Empty)
            {
                return;
            }

            var path = new StringBuilder().Append(rightHandRes).Append("/prefabs/").Append(rightHandRes).ToString();
            var original = DataLoader.GetAsset<UnityEngine.Object>(path);
            if (original == null)
            {
                UnityEngine.Debug.Log("<color=red>AvatarEquipmentPrefab: No Equipment Prefab \"" + path + "\"</color>");
                return;
            }
			
            GameObject equipment = UnityEngine.Object.Instantiate(original) as GameObject;
				
			// Works like the left-hand method with sides swapped: index 0 uses the right attach
			// point and right offset, index 1 the left ones.
			this.rightHand_ = equipment.transform.GetChild(0);
            this.rightHand_.gameObject.SetActive(this.isDisp_ & this.isRightHandDisp_);
            this.rightHand_.gameObject.layer = this.layer_;
            if (rightHandisWeapon)
            {
				this.rightHandRef_[0] = root.Find(AvatarEquipmentPrefab.BodyParts.RightWeaponAttach);
                this.rightHandRef_[1] = root.Find(AvatarEquipmentPrefab.BodyParts.LeftWeaponAttach);
                this.rightHand_.parent = this.parentRootTransform_;
                this.rightHandOfs_[0] = this.intervalPerPrio_ * g_partsOfs[(int)PARTS_TYPE.WEAPON_R];
                this.rightHandOfs_[1] = this.intervalPerPrio_ * g_partsOfs[(int)PARTS_TYPE.WEAPON_L];
            }
            else
            {
                this.rightHandRef_[0] = root.Find(AvatarEquipmentPrefab.BodyParts.RightShieldAttach);
                this.rightHandRef_[1] = root.Find(AvatarEquipmentPrefab.BodyParts.LeftShieldAttach);
                this.rightHand_.parent = this.parentRootTransform_;
                this.rightHandOfs_[0] = this.intervalPerPrio_ * g_partsOfs[(int)PARTS_TYPE.SHIELD_R];
                this.rightHandOfs_[1] = this.intervalPerPrio_ * g_partsOfs[(int)PARTS_TYPE.SHIELD_L];
			}
			
			if (equipment)
            {
	            UnityEngine.Object.Destroy(equipment);
            }
        }

		/// <summary>
        /// パーツ後片付け.
        /// </summary>
		private void DestroyParts()
        {
			// Body pieces now live under the sprite's bones, not under any prefab instance, so
			// each is destroyed one by one.
			this.bodyParts_.ForEach(part => {
				UnityEngine.Object.Destroy(part);
			});
            // Hand items live under the root's parent, so they are destroyed explicitly as well.
            if (this.leftHand_)
            {
                UnityEngine.Object.Destroy(this.leftHand_.gameObject);
            }

            if (this.rightHand_)
            {
                UnityEngine.Object.Destroy(this.rightHand_.gameObject);
            }
        }

        /// <summary>
        /// 現在のX/Yの値から、パーツの参照先と座標をチェック.
        /// </summary>
        private void SetupPartsDisp()
        {
            int refDir = 0;
            // A negative local x scale on the root's parent is read as a mirrored avatar, so
            // refDir 1 selects the opposite-side attach point and offset stored at index 1.
            if (this.parentRootTransform_.localScale.x < 0)
            {
                refDir = 1;
            }
            if (this.leftHand_)
            {
                // Run on every Update because hand items are not children of the bones they
                // follow.
                this.SetupPartsTransform(this.leftHand_, this.leftHandRef_[refDir], this.leftHandOfs_[refDir]);
            }

            if (this.rightHand_)
            {
                this.SetupPartsTransform(this.rightHand_, this.rightHandRef_[refDir], this.rightHandOfs_[refDir]);
            }
        }

        /// <summary>
        /// パーツの位置・回転を再設定.
        /// </summary>
        /// <param name="trf">再設定の基となるトランスフォーム.</param>
        /// <param name="refTransform">参照先のトランスフォーム.</param>
        /// <param name="ofsZ">Z軸のオフセット.</param>
        private void SetupPartsTransform(UnityEngine.Transform trf, UnityEngine.Transform refTransform, float ofsZ)
        {
            // A missing hand item or attach bone (null from root.Find) leaves the item where it
            // is.
            if (!trf || !refTransform)
            {
                return;
            }

            // Converts the attach point's world position into the parent root's local space by
            // subtracting its world position and dividing by its lossy scale per axis, without
            // applying the parent's rotation. E.g. parent at (10,0,0) with lossy scale (-2,2,1)
            // and attach point at (8,4,5) give local x = (8-10)/-2 = 1 and y = 4/2 = 2. A zero
            // scale component yields an infinite or NaN coordinate.
            UnityEngine.Vector3 tempWorldPos = this.parentRootTransform_.position;
            UnityEngine.Vector3 tempWorldScale = this.parentRootTransform_.lossyScale;
            // z ignores the attach point: it is weaponBasePos_.z plus the side's offset, made
            // local, e.g. base z 0, offset -0.015, parent z 0 and scale z 1 give -0.015.
            UnityEngine.Vector3 localPos = new UnityEngine.Vector3(
                (refTransform.position.x - tempWorldPos.x) / tempWorldScale.x,
                (refTransform.position.y - tempWorldPos.y) / tempWorldScale.y,
                (weaponBasePos_.z + ofsZ - tempWorldPos.z) / tempWorldScale.z
                );
            		
            trf.localPosition = localPos;
            // World rotation is copied from the attach point so the item turns with the hand, and
            // scale is reset to one relative to the parent root.
            trf.rotation = refTransform.rotation;
            trf.localScale = UnityEngine.Vector3.one;
        }
		
		#region getter/setter
		
		/// <summary>
		/// Only stored; it takes effect on the next SetDisp that changes the overall flag or uses
		/// isImmediately.
		/// </summary>
		public void SetBodyDisp(bool value)
        {
            this.isBodyDisp_ = value;
        }

        public bool GetBodyDisp()
        {
            return this.isBodyDisp_;
        }

        /// <summary>
        /// Same rule as SetBodyDisp; Init sets both hand flags to true after creating the pieces.
        /// </summary>
        public void SetLeftHandDisp(bool value)
        {
            this.isLeftHandDisp_ = value;
        }

        public bool GetLeftHandDisp()
        {
            return this.isLeftHandDisp_;
        }

        public void SetRightHandDisp(bool value)
        {
            this.isRightHandDisp_ = value;
        }

        public bool GetRightHandDisp()
        {
            return this.isRightHandDisp_;
        }

        #endregion
    }
}
