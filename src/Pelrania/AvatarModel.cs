/*
 * Builds and drives a battle avatar from player data. The avatar is a body sprite placed under a
 * new "Avatar:" GameObject, plus face, equipment, accessory and shadow parts built on that body
 * sprite, and atari and item-icon objects created through base-class hooks. Equipment and
 * accessories load asynchronously through DataLoader. Their callbacks replace the old part, record
 * which bundles are held and mark the hierarchy changed. SetDisp hides every part until both loads
 * finish. Each Update first pushes position, scale, facing, colour and offsets into the parts
 * through SetupDisp, then updates each part. PreDestroy tears the parts down and destroys the root
 * object, and a load that finishes afterwards then discards its result.
 */
namespace Pelrania
{
	/*================================================================================*/
	public class AvatarModel : BattleModel
	{
		/// <summary>
		/// Height and build scales map BodyHeight and BodyBuild around 63 to 1 plus this range
		/// times the distance divided by 127; see GetHeightScale.
		/// </summary>
		private const float g_heightScaleRange = 0.6f;
		private const float g_buildScaleRange = 0.4f;
		
		/// <summary>
		/// Base shadow scale; SetupSpriteDisp also multiplies the y ratio by the inverse of the
		/// body height scale.
		/// </summary>
		private const float SHADOW_SCALE_RATIO_X = 2.5f;
		private const float SHADOW_SCALE_RATIO_Y = 0.625f;
		
		/// <summary>
		/// The face Z offset is INTV_PER_PRIO times one of these: 1 normally and 0 when the body
		/// equipment covers the face.
		/// </summary>
		private const float FACE_PRIO = 1.0f;
		private const float FACE_BACK_PRIO = 0.0f;
		
		private const float EQUIP_PRIO = 0.0f;
		
		private UnityEngine.GameObject rootGameObject_;

		private AFLFaceData faceData_;

		private AvatarFacePrefab face_;
		private AvatarEquipmentPrefab equip_;
		private AvatarAccessoryPrefab accessory_;
		/// <summary>
		/// Bundle names currently loaded for equipment and accessories, kept so that the Destroy
		/// methods can unload exactly those.
		/// </summary>
		private System.Collections.Generic.List<string> loadedEquipIDs_;
		private System.Collections.Generic.List<string> loadedAcceIDs_;

		/// <summary>
		/// isTwoHanded_ is derived from the hand slots after each equipment load;
		/// isTwoHandedAnimSubst_ lets callers turn off the swap to two-handed animation names.
		/// </summary>
		private bool isTwoHanded_;
		private bool isTwoHandedAnimSubst_;
		/// <summary>
		/// True when the body slot holds face-covering equipment; it lowers the face's depth
		/// priority.
		/// </summary>
		private bool isFaceBack_;
		/// <summary>
		/// Set by each load callback that rebuilds a part; Init and SetHierarchyChanged are the
		/// only places that clear it.
		/// </summary>
		private bool isHierarchyChanged_;

		private UnityEngine.Vector3 faceOfs_;
		private UnityEngine.Vector3 equipOfs_;

		/// <summary>
		/// x comes from build and y from height; both are recomputed when face data is set.
		/// </summary>
		private UnityEngine.Vector2 bodyScale_;

		/// <summary>
		/// Last inverse body scale pushed to the face and shadow; it starts at zero, so the first
		/// SetupSpriteDisp always pushes.
		/// </summary>
		private UnityEngine.Vector2 bodyInvScaleBuf_;

		private float sprHeadPrio_;

		/// <summary>
		/// When true, SetupSpriteDisp stops advancing the body animation.
		/// </summary>
		public bool IsAnimStop { get; set; }

		/*--------------------------------------------------------------------------------------------*/
		public AvatarModel(PlayerData player, AvatarModel shareAvatar = null, int layer = 0)
		{
			Init(player, shareAvatar, layer);
		}

		/*--------------------------------------------------------------------------------------------*/
		public override void PreDestroy()
		{
			Term();
		}

		/*--------------------------------------------------------------------------------------------*/
		public override void Update()
		{
			// Display state is pushed into the parts before their own Update calls, so this
			// frame's values are used.
			SetupDisp();

			if( face_ != null ) {
				face_.Update();
			}

			if( equip_ != null ) {
				equip_.Update();
			}

			if( accessory_ != null ) {
				accessory_.Update();
			}

			if( shadow_ != null ) {
				shadow_.Update();
			}

			if( atari_ != null ) {
				atari_.Update();
			}

			if( itemIcon_ != null ) {
				itemIcon_.Update();
			}
		}

		/*--------------------------------------------------------------------------------------------*/
		public void SetFaceData(AFLFaceData faceData)
		{
			faceData_ = faceData;

			// The scale follows the new face data at once; for example, BodyBuild 63 and
			// BodyHeight 127 give about (1.0, 1.30).
			bodyScale_.x = GetBuildScale();
			bodyScale_.y = GetHeightScale();

			if( face_ != null ) {
				face_.SetFaceData(faceData);
			}
		}

		/*--------------------------------------------------------------------------------------------*/
		public AFLFaceData GetFaceData()
		{
			return faceData_;
		}

		/*--------------------------------------------------------------------------------------------*/
		private void SetEquipment(PlayerData player)
		{
			CreateEquipment(player, null, null);
		}

		/*--------------------------------------------------------------------------------------------*/
		private void SetEquipment(PlayerData player, AvatarModel shareAvatar)
		{
			CreateEquipment(player, shareAvatar, null);
		}

		/*--------------------------------------------------------------------------------------------*/
		private void SetEquipment(PlayerData player, solritor.Sprite shareSpr)
		{
			CreateEquipment(player, null, shareSpr);
		}

		/*--------------------------------------------------------------------------------------------*/
		private void SetAccessory(PlayerData player)
		{
			CreateAccessory(player, null, null);
		}

		/*--------------------------------------------------------------------------------------------*/
		private void SetAccessory(PlayerData player, AvatarModel shareAvatar)
		{
			CreateAccessory(player, shareAvatar, null);
		}

		/*--------------------------------------------------------------------------------------------*/
		private void SetAccessory(PlayerData player, solritor.Sprite shareSpr)
		{
			CreateAccessory(player, null, shareSpr);
		}

		/*--------------------------------------------------------------------------------------------*/
		public void RefreshEquipment(PlayerData player)
		{
			RefreshEquipment(player, (AvatarModel)null);
		}

		/*--------------------------------------------------------------------------------------------*/
		public void RefreshEquipment(PlayerData player, AvatarModel shareAvatar)
		{
			// Under AvatarAtlas the parts share this model's own body sprite instead of another
			// avatar's parts.
			if(DebugConfigService.GetConfig().AvatarAtlas ) {
				SetEquipment(player, spr_);
			} else {
				SetEquipment(player, shareAvatar);
			}

			if( equip_ != null ) {
				// equip_ is whatever part exists when SetEquipment returns; a load that finishes
				// later replaces it through the callback.
				equip_.SetDisp(isDisp_ && IsEquipmentLoaded(), true);

				if( GetAccessory() != null && player != null ) {
					// The inner accessory is hidden when the body equipment is shown and the body
					// slot holds a valid ID, and it is shown otherwise.
					if( equip_.GetBodyDisp() && player.GetEquip(PlayerEquipSlot.Body).IsValidID() ) {
						GetAccessory().SetInnerDisp(false);
					} else {
						GetAccessory().SetInnerDisp(true);
					}
				}
			}
		}

		/*--------------------------------------------------------------------------------------------*/
		public void RefreshAccessory(PlayerData player)
		{
			RefreshAccessory(player, (AvatarModel)null);
		}

		/*--------------------------------------------------------------------------------------------*/
		public void RefreshAccessory(PlayerData player, AvatarModel shareAvatar)
		{
			if( DebugConfigService.GetConfig().AvatarAtlas ) {
				SetAccessory(player, spr_);
			} else {
				SetAccessory(player, shareAvatar);
			}

			if( accessory_ != null ) {
				// Accessories need both loads finished, as in SetDisp.
				accessory_.SetDisp(isDisp_ && IsEquipmentLoaded() && IsAccessoryLoaded(), true);
			}
		}

		/*--------------------------------------------------------------------------------------------*/
		public override void SetDisp(bool isDisp)
		{
			SetDisp(isDisp, false);
		}

		/*--------------------------------------------------------------------------------------------*/
		public override void SetDisp(bool isDisp, bool isImmediately)
		{
			// The parts are shown only when both async loads have finished; the requested flag is
			// kept so later frames show them once loaded.
			isDisp_ = isDisp && IsEquipmentLoaded() && IsAccessoryLoaded();
			
			if( spr_ != null ) {
				spr_.SetDisp(isDisp_, isImmediately);
			}

			if( face_ != null ) {
				face_.SetDisp(isDisp_, isImmediately);
			}

			if( equip_ != null ) {
				equip_.SetDisp(isDisp_, isImmediately);
			}

			if( accessory_ != null ) {
				accessory_.SetDisp(isDisp_, isImmediately);
			}
			
			if( shadow_ != null ) {
				shadow_.SetDisp(isDisp_, isImmediately);
			}

			if( atari_ != null ) {
				atari_.SetDisp(isDisp_, isImmediately);
			}
			
			if( itemIcon_ != null ) {
				// The item icon also needs its own display flag.
				itemIcon_.SetDisp(isDisp_ && isItemIconDisp_, isImmediately);
			}

			isDisp_ = isDisp;
		}

		/*--------------------------------------------------------------------------------------------*/
		public void SetTwoHandedAnimSubst(bool isAnimSubst)
		{
			isTwoHandedAnimSubst_ = isAnimSubst;
		}

		/*--------------------------------------------------------------------------------------------*/
		public bool IsTwoHandedAnimSubst()
		{
			return isTwoHandedAnimSubst_;
		}

		/*--------------------------------------------------------------------------------------------*/
		public void SetHierarchyChanged(bool isChanged)
		{
			isHierarchyChanged_ = isChanged;
		}

		/*--------------------------------------------------------------------------------------------*/
		public bool IsHierarchyChanged()
		{
			return isHierarchyChanged_;
		}

		/*--------------------------------------------------------------------------------------------*/
		public void SetFaceOffset(UnityEngine.Vector3 faceOfs)
		{
			faceOfs_ = faceOfs;
		}
		
		/*--------------------------------------------------------------------------------------------*/
		public void SetEquipmentOffset(UnityEngine.Vector3 equipOfs)
		{
			equipOfs_ = equipOfs;
		}

		/*--------------------------------------------------------------------------------------------*/
		public UnityEngine.Vector2 GetBodyScale()
		{
			return bodyScale_;
		}

		/*--------------------------------------------------------------------------------------------*/
		public UnityEngine.GameObject GetGameObject()
		{
			return rootGameObject_;
		}

		/*--------------------------------------------------------------------------------------------*/
		public AvatarFacePrefab GetFace()
		{
			return face_;
		}

		/*--------------------------------------------------------------------------------------------*/
		public AvatarEquipmentPrefab GetEquipment()
		{
			return equip_;
		}

		/*--------------------------------------------------------------------------------------------*/
		public AvatarAccessoryPrefab GetAccessory()
		{
			return accessory_;
		}
		
		/*--------------------------------------------------------------------------------------------*/
		private void Init(PlayerData player, AvatarModel shareAvatar, int layer)
		{
			layer_ = layer;

			isDisp_ = true;
			isOperate_ = false;
			isShadowDisp_ = true;
			isItemIconDisp_ = false;

			isTwoHanded_ = false;
			isTwoHandedAnimSubst_ = true;
			isFaceBack_ = false;
			isHierarchyChanged_ = false;

			curAnimType_ = AnimType.Wait;
			IsAnimStop = false;

			// The lists must exist before any part is created, because the load callbacks and the
			// Destroy methods read them.
			loadedEquipIDs_ = new System.Collections.Generic.List<string>();
            loadedAcceIDs_ = new System.Collections.Generic.List<string>();

			// Random face data is created first so the face part built below can be given it.
			CreateFaceData();

			// The body sprite comes first because face, equipment, accessory and shadow are all
			// built against spr_.
			CreateSprite(shareAvatar, null, layer);
			// AvatarAtlas decides sharing for each part: with it, parts share this model's new
			// body sprite; without it, they share the parts of shareAvatar, which may be null.
			if( DebugConfigService.GetConfig().AvatarAtlas ) {
				CreateFace(null, spr_, player);
			} else {
				CreateFace(shareAvatar, null, player);
			}
			if( DebugConfigService.GetConfig().AvatarAtlas ) {
				CreateEquipment(player, null, spr_);
			} else {
				CreateEquipment(player, shareAvatar, null);
			}
			if( DebugConfigService.GetConfig().AvatarAtlas ) {
				CreateAccessory(player, null, spr_);
			} else {
				CreateAccessory(player, shareAvatar, null);
			}
			if( DebugConfigService.GetConfig().AvatarAtlas ) {
				CreateShadow(null, spr_);
			} else {
				CreateShadow(shareAvatar);	
			}
			atari_ = null;
			itemIcon_ = null;

			if( face_ != null ) {
				face_.SetFaceData(GetFaceData());
			}
	
			pos_ = UnityEngine.Vector3.zero;
			dir_ = UnityEngine.Vector3.zero;
			scale_ = UnityEngine.Vector3.one;

			headPos_ = UnityEngine.Vector3.zero;
			bodyPos_ = UnityEngine.Vector3.zero;

			faceOfs_ = UnityEngine.Vector3.zero;
			equipOfs_ = UnityEngine.Vector3.zero;

			shadowOfs_ = UnityEngine.Vector3.zero;
			atariOfs_ = UnityEngine.Vector3.zero;

			// A body scale of 1 matches the BodyHeight and BodyBuild of 63 set in CreateFaceData;
			// SetFaceData is what applies other values.
			bodyScale_ = UnityEngine.Vector2.one;

			bodyInvScaleBuf_ = UnityEngine.Vector2.zero;

			sprHeadPrio_ = FACE_BACK_PRIO;
		}

		/*--------------------------------------------------------------------------------------------*/
		private void Term()
		{
			// Face data is detached from the face before the parts are torn down.
			if( face_ != null ) {
				face_.SetFaceData(null);
			}

			DestroyItemIcon();
			DestroyAtari();
			DestroyShadow();
			DestroyEquipment();
			DestroyFace();
			DestroySprite(false);

			DestroyFaceData();
			DestroyAccessory();

			// Destroying and clearing the root also makes a pending equipment or accessory load
			// discard its result, since the callbacks check rootGameObject_.
			if( rootGameObject_ ) {
				UnityEngine.Object.Destroy(rootGameObject_);
				rootGameObject_ = null;
			}
		}

		/*--------------------------------------------------------------------------------------------*/
		protected override void SetupDisp()
		{
			// SetupSpriteDisp sets the face and shadow scale ratios and sprHeadPrio_, which
			// SetupFaceDisp reads next; reordering would delay those by a frame.
			SetupSpriteDisp();
			SetupFaceDisp();
			SetupEquipmentDisp();
			SetupShadowDisp();
			SetupAtariDisp();
			SetupItemIconDisp();
		}

		/*--------------------------------------------------------------------------------------------*/
		private void CreateFaceData()
		{
			faceData_ = new AFLFaceData();
			solritor.Debug.Assert(faceData_ != null);

			// Random.Range with int arguments excludes the upper bound, so FacelineType is 0 to 5,
			// matching the six faceline cases in CreateAccessory.
			faceData_.FacelineType = UnityEngine.Random.Range(0, 6);
			faceData_.HairType = UnityEngine.Random.Range(0, 32);
			faceData_.EyebrowType = UnityEngine.Random.Range(0, 12);
			faceData_.EyeType = UnityEngine.Random.Range(0, 20);
			faceData_.NoseType = UnityEngine.Random.Range(0, 14);
			faceData_.MouthType = UnityEngine.Random.Range(0, 20);
			faceData_.FacelineColor = UnityEngine.Random.Range(0, 8);
			faceData_.HairColor = UnityEngine.Random.Range(0, 8);
			faceData_.EyebrowX = 5;
			faceData_.EyebrowY = 5;
			faceData_.EyebrowRotate = 5;
			faceData_.EyebrowScale = 5;
			faceData_.EyeX = 5;
			faceData_.EyeY = 5;
			faceData_.EyeRotate = 5;
			faceData_.EyeScale = 5;
			faceData_.NoseY = 5;
			faceData_.NoseScale = 5;
			faceData_.MouthY = 5;
			faceData_.MouthScale = 5;
			// 63 is the value at which GetHeightScale and GetBuildScale return exactly 1.
			faceData_.BodyHeight = 63;
			faceData_.BodyBuild = 63;
		}

		/*--------------------------------------------------------------------------------------------*/
		private void DestroyFaceData()
		{
			if( faceData_ != null ) {
				faceData_ = null;
			}
		}

		/*--------------------------------------------------------------------------------------------*/
		protected override void CreateSprite(BattleModel shareModel, string id, int layer)
		{
			string path;
			if( DebugConfigService.GetConfig().AvatarAtlas ) {
				path = "avatar_base/";
			} else {
				path = "avatar/body/";
			}

			// A shared model's body sprite is cloned instead of loaded again; only a freshly
			// loaded sprite gets the Z interval settings here.
			if( shareModel != null ) {
				spr_ = shareModel.GetSprite().Clone();
				solritor.Debug.Assert(spr_ != null);
			} else {
				spr_ = new solritor.Sprite(layer);

				solritor.Debug.Assert(spr_ != null);

				spr_.LoadShare(path + "body_01.uss", null, path + "Avatar");
				spr_.SetPosZIntervalPerIndex(INTV_PER_IDX);
				spr_.SetPosZIntervalPerPriority(INTV_PER_PRIO);
			}

			// Animation 0 is set and the sprite updated before its "root" is looked up and moved
			// under the new root object.
			spr_.SetAnimNo(0);
			spr_.Update();

			// Position, scale and facing are applied to this root object, not to the sprite.
			rootGameObject_ = new UnityEngine.GameObject("Avatar:");
			
			UnityEngine.GameObject bodySprGameObject = spr_.FindGameObject("root");
			
			if( rootGameObject_ && bodySprGameObject ) {
				bodySprGameObject.transform.parent = rootGameObject_.transform;
				rootGameObject_.layer = layer;
			}
		}

		/*--------------------------------------------------------------------------------------------*/
		protected override void SetupSpriteDisp()
		{
			if( spr_ == null ) {
				return;
			}

			// The body stays hidden until equipment has loaded.
			spr_.SetDisp(isDisp_ && IsEquipmentLoaded());

			spr_.SetScale(new UnityEngine.Vector3(bodyScale_.x, bodyScale_.y, 1.0f));

			if( face_ != null ) {
				// The body is tinted with the face part's faceline colour.
				spr_.SetVertexColor(face_.GetFacelineColor());
			}

			if( !IsAnimStop ) {
				// The animation advances by fps_ × animSpeedRatio_ × frame time; for example, 30 ×
				// 1 × 0.016 gives about 0.48 per frame.
				spr_.TickAnim(fps_ * animSpeedRatio_ * UnityEngine.Time.deltaTime);
			}

			spr_.Update();

			// Transform values are written only when they differ.
			if( rootGameObject_.transform.localPosition != pos_ ) {
				rootGameObject_.transform.localPosition = pos_;
			}

			UnityEngine.Vector3 newScale = scale_;

			// A positive dir_.x mirrors the avatar by negating the x scale; zero or negative keeps
			// it as is.
			if( dir_.x > 0.0f ) {
				newScale.x *= -1.0f;
			}

			if( rootGameObject_.transform.localScale != newScale ) {
				rootGameObject_.transform.localScale = newScale;
			}
			
			// Example: a bodyScale_ of (1.0, 1.3) gives an inverse of (1, 0.769); the face gets
			// that ratio and the shadow gets (2.5, 0.625 × 0.769 ≈ 0.48). The cached value skips
			// this work while the scale is unchanged.
			UnityEngine.Vector2 bodyInvScale = new UnityEngine.Vector2(1.0f / bodyScale_.x, 1.0f / bodyScale_.y);
			if( bodyInvScale != bodyInvScaleBuf_ ) {
				if( face_ != null ) {
					face_.SetScaleRatio(new UnityEngine.Vector3(bodyInvScale.x, bodyInvScale.y, 1.0f));
				}
				if( shadow_ != null ) {
					shadow_.SetScaleRatio(new UnityEngine.Vector3(SHADOW_SCALE_RATIO_X, SHADOW_SCALE_RATIO_Y * bodyInvScale.y, 1.0f));
				}
				bodyInvScaleBuf_ = bodyInvScale;
			}

			sprHeadPrio_ = (isFaceBack_ ? FACE_BACK_PRIO : FACE_PRIO);
		}

		/*--------------------------------------------------------------------------------------------*/
		protected override void StartSpriteAnim(AnimType type, int intpTime)
		{
			if( spr_ == null ) {
				return;
			}

			// Types with no entry in the model animation table leave the current animation running
			// and curAnimType_ unchanged.
			if( !PlayerDataHelper.IsModelAnimInfoExistByAnimType(type) ) {
				return;
			}

			PlayerDataHelper.ModelAnimInfo modelAnimInfo = PlayerDataHelper.SearchModelAnimInfoByAnimType(type);

			// The two-handed clip is chosen only when the equipment is two-handed and substitution
			// is enabled.
			spr_.SetAnimNo(isTwoHanded_ && isTwoHandedAnimSubst_ ? modelAnimInfo.twoHandedAnimName : modelAnimInfo.animName, intpTime);
			spr_.SetAnimLoop(modelAnimInfo.isLoop);
			spr_.RestartAnim();
			curAnimType_ = type;
		}

		/*--------------------------------------------------------------------------------------------*/
		private void CreateFace(AvatarModel shareAvatar, solritor.Sprite shareSpr, PlayerData _player)
		{
			face_ = new AvatarFacePrefab(spr_, null, shareAvatar != null ? shareAvatar.face_ : null, shareSpr, _player);
			solritor.Debug.Assert(face_ != null);
		}

		/*--------------------------------------------------------------------------------------------*/
		private void DestroyFace()
		{
			if( face_ != null ) {
				face_.PreDestroy();
				face_ = null;
			}
		}
		
		/*--------------------------------------------------------------------------------------------*/
		private void SetupFaceDisp()
		{
			if( face_ != null ) {
				UnityEngine.Vector3 scale = GetScale();
				// Offsets are divided by GetScale(), so a faceOfs_ of (10, 20) at scale (2, 2)
				// becomes (5, 10); Z is INTV_PER_PRIO when the face is in front and 0 when it is
				// behind.
				face_.SetDispOffset(new UnityEngine.Vector3(faceOfs_.x / scale.x, faceOfs_.y / scale.y, INTV_PER_PRIO * sprHeadPrio_));
			}
		}

		/*--------------------------------------------------------------------------------------------*/
		private void CreateEquipment(PlayerData player, AvatarModel shareAvatar, solritor.Sprite shareSpr)
		{
			// A null player creates nothing and leaves the current equipment in place.
			if( player != null ) {
				System.Collections.Generic.List<string> equipIDs = new System.Collections.Generic.List<string>();

				EquipmentData equipData = player.GetEquip(PlayerEquipSlot.Body);
				if( equipData != null && !string.IsNullOrEmpty(equipData.ResourceName) ) {
					equipIDs.Add(equipData.ResourceName);
				}
				equipData = player.GetEquip(PlayerEquipSlot.LeftHand);
				if( equipData != null && !string.IsNullOrEmpty(equipData.ResourceName) ) {
					equipIDs.Add(equipData.ResourceName);
				}
				equipData = player.GetEquip(PlayerEquipSlot.RightHand);
				if( equipData != null && !string.IsNullOrEmpty(equipData.ResourceName) ) {
					equipIDs.Add(equipData.ResourceName);
				}

				DataLoader.LoadAssetBundlesIntoMemory(equipIDs, () => {
					// The callback first drops the previous part and unloads its bundles, then
					// records the new bundle names as held.
					DestroyEquipment();

					solritor.Debug.Assert(loadedEquipIDs_.Count <= 0);
					loadedEquipIDs_.Clear();
					loadedEquipIDs_.AddRange(equipIDs);

					// If the model was destroyed while loading, the bundles just recorded are
					// unloaded and no part is built.
					if( rootGameObject_ == null ) {
						DestroyEquipment();
						return;
					}

					// Sharing order: another avatar's equipment first, then a given sprite, then
					// none.
					if( shareAvatar != null ) {
						equip_ = new AvatarEquipmentPrefab(player, spr_, shareAvatar.equip_);
					} else if( shareSpr != null ) {
						equip_ = new AvatarEquipmentPrefab(player, spr_, shareSpr);
					} else {
						equip_ = new AvatarEquipmentPrefab(player, spr_);
					}
					solritor.Debug.Assert(equip_ != null);

					SetHierarchyChanged(true);

					// The two-handed and face-back flags are recomputed only after the part
					// exists; this may restart the current animation.
					SetupTwoHandedProperty(player);
				});
			}
		}

		/*--------------------------------------------------------------------------------------------*/
		private void DestroyEquipment()
		{
			if( equip_ != null ) {
				equip_.PreDestroy();
				equip_ = null;
			}

			// Unloads exactly the bundles this model recorded, then forgets them.
			DataLoader.UnloadAssetBundlesFromMemory(loadedEquipIDs_, false);
			loadedEquipIDs_.Clear();
		}

		/*--------------------------------------------------------------------------------------------*/
		public bool IsEquipmentLoaded()
		{
            return equip_ != null;
		}

		/*--------------------------------------------------------------------------------------------*/
		private void CreateAccessory(PlayerData player, AvatarModel shareAvatar, solritor.Sprite shareSpr)
		{
			if( player != null ) {
				System.Collections.Generic.List<string> equipIDs = new System.Collections.Generic.List<string>();

				// Head and face accessories take a shape variant from the player's FacelineType: 0
				// to 1 round, 2 to 3 oval, 4 to 5 square; other values keep the name. Replace acts
				// on every "accessory_" in the ID.
				string dataID = player.GetAccessory(PlayerAccessorySlot.Head);
                if( !string.IsNullOrEmpty(dataID) ) {
                    System.Text.StringBuilder textBuilder = new System.Text.StringBuilder().Append(dataID);
					switch( player.FaceData.FacelineType ) {
						case 0:
						case 1:
							textBuilder = textBuilder.Replace("accessory_", "accessory_round_");
							break;
						case 2:
						case 3:
							textBuilder = textBuilder.Replace("accessory_", "accessory_oval_");
							break;
						case 4:
						case 5:
							textBuilder = textBuilder.Replace("accessory_", "accessory_square_");
							break;
					}
					// Gendered items get "_" plus the gender name, and the unisex lookup uses the
					// unmodified ID; for example, "accessory_hat" with FacelineType 3 and not
					// unisex becomes "accessory_oval_hat_" followed by the gender.
					if( !DataLoader.GetData<AccessoryItemData>(dataID).IsUnisex ) {
						equipIDs.Add(textBuilder + "_" + player.Gender.ToString());
					} else {
						equipIDs.Add(textBuilder.ToString());
					}
                }

				dataID = player.GetAccessory(PlayerAccessorySlot.Face);
                if( !string.IsNullOrEmpty(dataID) ) {
                    System.Text.StringBuilder textBuilder = new System.Text.StringBuilder().Append(dataID);
					switch( player.FaceData.FacelineType ) {
						case 0:
						case 1:
							textBuilder = textBuilder.Replace("accessory_", "accessory_round_");
							break;
						case 2:
						case 3:
							textBuilder = textBuilder.Replace("accessory_", "accessory_oval_");
							break;
						case 4:
						case 5:
							textBuilder = textBuilder.Replace("accessory_", "accessory_square_");
							break;
					}
					if( !DataLoader.GetData<AccessoryItemData>(dataID).IsUnisex ) {
						equipIDs.Add(textBuilder + "_" + player.Gender.ToString());
					} else {
						equipIDs.Add(textBuilder.ToString());
					}
                }

				// Back, neck and inner accessories use the ID as given, with only the gender
				// suffix rule applied.
				dataID = player.GetAccessory(PlayerAccessorySlot.Back);
                if( !string.IsNullOrEmpty(dataID) ) {
					if( !DataLoader.GetData<AccessoryItemData>(dataID).IsUnisex ) {
						equipIDs.Add(dataID + "_" + player.Gender.ToString());
					} else {
						equipIDs.Add(dataID);
					}
                }

				dataID = player.GetAccessory(PlayerAccessorySlot.Neck);
                if( !string.IsNullOrEmpty(dataID) ) {
					if( !DataLoader.GetData<AccessoryItemData>(dataID).IsUnisex ) {
						equipIDs.Add(dataID + "_" + player.Gender.ToString());
					} else {
						equipIDs.Add(dataID);
					}
                }

				dataID = player.GetAccessory(PlayerAccessorySlot.Inner);
                if( !string.IsNullOrEmpty(dataID) ) {
					if( !DataLoader.GetData<AccessoryItemData>(dataID).IsUnisex ) {
						equipIDs.Add(dataID + "_" + player.Gender.ToString());
					} else {
						equipIDs.Add(dataID);
					}
                }

				DataLoader.LoadAssetBundlesIntoMemory(equipIDs, () => {
					// Same replace-then-record order as the equipment callback, so loadedAcceIDs_
					// names the bundles this part holds.
					DestroyAccessory();

					solritor.Debug.Assert(loadedAcceIDs_.Count <= 0);
					loadedAcceIDs_.Clear();
					loadedAcceIDs_.AddRange(equipIDs);

					if( rootGameObject_ == null ) {
						DestroyAccessory();
						return;
					}

					if( shareAvatar != null ) {
						accessory_ = new AvatarAccessoryPrefab(player, spr_, shareAvatar.accessory_);
					} else if( shareSpr != null ) {
						accessory_ = new AvatarAccessoryPrefab(player, spr_, shareSpr);
					} else {
						accessory_ = new AvatarAccessoryPrefab(player, spr_);
					}
					solritor.Debug.Assert(accessory_ != null);

					// Face accessories are rebuilt against the body sprite once the accessory part
					// exists.
					ReCreateFaceAcce(player);

					SetHierarchyChanged(true);
				});
			}
		}

		/*--------------------------------------------------------------------------------------------*/
		private void DestroyAccessory()
		{
			if( accessory_ != null ) {
				accessory_.PreDestroy();
				accessory_ = null;
			}

			DataLoader.UnloadAssetBundlesFromMemory(loadedAcceIDs_, false);
			loadedAcceIDs_.Clear();
		}

		/*--------------------------------------------------------------------------------------------*/
		public bool IsAccessoryLoaded()
		{
            return accessory_ != null;
		}

		/*--------------------------------------------------------------------------------------------*/
		private void SetupEquipmentDisp()
		{
			if( equip_ != null ) {
				equip_.SetDisp(isDisp_);
				UnityEngine.Vector3 scale = GetScale();
				equip_.SetDispOffset(new UnityEngine.Vector3(equipOfs_.x / scale.x, equipOfs_.y / scale.y, EQUIP_PRIO));
				equip_.SetWeaponBasePos(pos_);
			}
		}

		/*--------------------------------------------------------------------------------------------*/
		private void SetupAccessoryDisp()
		{
			if( accessory_ != null ) {
				accessory_.SetDisp(isDisp_);
			}
		}

		/*--------------------------------------------------------------------------------------------*/
		private void SetupTwoHandedProperty(PlayerData player)
		{
			bool oldIsTwoHanded = isTwoHanded_;

			bool newIsTwoHanded = false;

			if( player != null) {
                EquipmentData leftHandEquipData = player.GetEquip(PlayerEquipSlot.LeftHand);
                // Two-handed equipment in either hand makes the avatar two-handed.
                if (leftHandEquipData != null && leftHandEquipData.TwoHanded) {
					newIsTwoHanded = true;
				}

                EquipmentData rightHandEquipData = player.GetEquip(PlayerEquipSlot.RightHand);
                if (rightHandEquipData != null && rightHandEquipData.TwoHanded) {
					newIsTwoHanded = true;
				}
			}

			isTwoHanded_ = newIsTwoHanded;

			// The current animation restarts only when the flag flips and substitution is on, so
			// the swapped clip takes effect at once.
			if( isTwoHandedAnimSubst_ && newIsTwoHanded != oldIsTwoHanded ) {
				StartAnim(curAnimType_);
			}

			bool newIsFaceBack = false;

			if( player != null ) {
                EquipmentData bodyEquipData = player.GetEquip(PlayerEquipSlot.Body);
                if (bodyEquipData != null) {
                    if (BattleUty.IsFaceCoveringEquipmentID(bodyEquipData.EquipmentID)) {
						newIsFaceBack = true;
					}
				}
			}

			isFaceBack_ = newIsFaceBack;
		}
		
		/*--------------------------------------------------------------------------------------------*/
		protected override void CreateShadow(BattleModel shareModel, solritor.Sprite shareSpr = null)
		{
			if( shareModel != null ) {
				shadow_ = new AvatarShadow(spr_, shareModel.GetShadow());
			} else if( shareSpr != null ) {
				shadow_ = new AvatarShadow(spr_, shareSpr);
			} else {
				shadow_ = new AvatarShadow(spr_);
			}
			solritor.Debug.Assert(shadow_ != null);
			// This starting ratio applies before any body scale is known; SetupSpriteDisp replaces
			// it on its first call because bodyInvScaleBuf_ starts at zero.
			shadow_.SetScaleRatio(new UnityEngine.Vector3(SHADOW_SCALE_RATIO_X, SHADOW_SCALE_RATIO_Y, 1.0f));
		}
		
		/*--------------------------------------------------------------------------------------------*/
		protected override void CreateAtari(BattleModel shareModel, int layer)
		{
			// Any existing object is destroyed first, so creating again does not leave the old one
			// behind.
			DestroyAtari();
			
			atari_ = new AvatarAtari(spr_, (shareModel != null ? shareModel.GetAtari() : null), layer);
			solritor.Debug.Assert(atari_ != null);

			atari_.SetPos(new UnityEngine.Vector3(0.0f, 144.0f, 0.0f));
			atari_.SetSize(new UnityEngine.Vector2(128.0f, 288.0f));
		}

		/*--------------------------------------------------------------------------------------------*/
		protected override void CreateItemIcon(int layer)
		{
			// As with CreateAtari, any previous icon is destroyed before the new one is made.
			DestroyItemIcon();

			itemIcon_ = new ShopStockItemIcon(null);
			solritor.Debug.Assert(itemIcon_ != null);
			itemIcon_.SetLayer(layer);
			itemIcon_.SetSize(new UnityEngine.Vector2(32, 32));
			itemIcon_.SetButtonUse(true);
		}

		/*--------------------------------------------------------------------------------------------*/
		private float GetHeightScale()
		{
			// With a range of 0.6, BodyHeight 127 gives 1 + 0.6 × 64 / 127 ≈ 1.30, 63 gives 1.0,
			// and 0 gives 1 − 0.6 × 63 / 127 ≈ 0.70. It reads faceData_, which must therefore be
			// non-null.
			return 1.0f + g_heightScaleRange * (faceData_.BodyHeight - 63) / 127.0f;
		}

		/*--------------------------------------------------------------------------------------------*/
		private float GetBuildScale()
		{
			// The same mapping with a range of 0.4: BodyBuild 127 gives about 1.20 and 0 gives
			// about 0.80.
			return 1.0f + g_buildScaleRange * (faceData_.BodyBuild - 63) / 127.0f;
		}

		/*--------------------------------------------------------------------------------------------*/
		public bool GetDisp()
		{
			// Returns the requested flag, not the load-gated value, because SetDisp restores it
			// before returning.
			return isDisp_;
		}

		/*--------------------------------------------------------------------------------------------*/
		private void ReCreateFaceAcce(PlayerData player)
		{
			// Relies on face_ existing; it is called from the accessory load callback after the
			// part is built.
			face_.ReCreateFaceAcce(player, spr_);
		}
	}
}
