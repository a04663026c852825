/*
 * Drives a town NPC. On first activation it builds either an attendant sprite (when spritePath_ is
 * set) or a full avatar from equipment and face JSON, parents it under the world object, and
 * attaches a speech window. Each frame, Update feeds ProcCommand, a small interpreter over
 * commands_ that shows balloons and messages, sets or uploads event flags, branches, waits, walks,
 * offers choices and calls labels. index_, messageIndex_, indexWait_ and indexReturn_ carry its
 * position across frames, and InitCommand rewinds them. A static list of live townsmen lets one
 * NPC reset or lock the others.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using FullInspector;
using MiniJSON;

namespace Pelrania
{
	public class Townsman :BaseBehavior
	{
		/// <summary>
		/// Facing saved by ComeOnPlayer before turning toward the player; ByePlayer restores it.
		/// </summary>
		Vector2				keepDir_;
		AvatarModel			avm_;
		AttendantModel		atm_;
		AvatarController	ac_;
		MessageWindow		mw_;
		/// <summary>
		/// needInit_ is set when OnDisable tore down models and window; needEnable_ is set when
		/// they were only hidden.
		/// </summary>
		bool				needInit_;
		bool				needEnable_;
		/// <summary>
		/// True while this townsman is holding a conversation, so SetOperate keeps its window
		/// usable even when the others are locked.
		/// </summary>
		[SerializeField,ShowInInspector]bool			isFocus_;
		[SerializeField,ShowInInspector]bool			isBusyWindow_;
		/// <summary>
		/// Busy state from the previous frame, so the balloon stays hidden for one extra frame
		/// after a dialog closes.
		/// </summary>
		bool				isBusyWindowOnce_;
		[SerializeField,ShowInInspector]int				index_;
		/// <summary>
		/// Index of the most recent Wait_* command; EndWait jumps back here so the condition is
		/// tested again next frame.
		/// </summary>
		int					indexWait_;
		/// <summary>
		/// Return point for the single pending Call, or -1 when none is pending.
		/// </summary>
		int					indexReturn_ = -1;
		/// <summary>
		/// -1 when no message is running; otherwise the position in the current command's message
		/// keys, or 1 while a Select waits for its answer.
		/// </summary>
		int					messageIndex_ = -1;
		[SerializeField,ShowInInspector]TownsmanCommand[]	commands_;
		TownsmanCommand.Type commandType_ = TownsmanCommand.Type.Message;
		string[]			parameters_;
		[ShowInInspector]
		[SerializeField]
		string				spritePath_ = string.Empty;
		[ShowInInspector]
		[SerializeField]
		string				serializedFaceData_ = string.Empty;
		[ShowInInspector]
		[SerializeField]
		string				equipmentID_ = string.Empty;
		[ShowInInspector]
		[SerializeField]
		Vector3				shadowScale_ = new Vector3(2.5f, 0.625f, 1.0f);
		[ShowInInspector]
		[SerializeField]
		Vector3				mwOffset_ = new Vector3(0.0f, 110.0f, 0.0f);
		[ShowInInspector]
		[SerializeField]
		bool				isCommand_ = true;

		/// <summary>
		/// Filled in Awake and emptied in OnDestroy, so it holds every townsman that has awoken and
		/// not been destroyed.
		/// </summary>
		static List<Townsman>	townsmen_ = new List<Townsman>();
		/// <summary>
		/// Looked up by name once in ComeOnPlayer and then shared by all townsmen.
		/// </summary>
		static ScrollBg			scrollBg_ = null;

		// 全員にResetを発行（excludeManは除く）
		public static void ResetAll(Townsman excludeMan = null)
		{
			// Called after flag changes so the other townsmen restart their scripts and
			// re-evaluate their flag branches.
			foreach (Townsman man in townsmen_) {
				if (excludeMan != null && excludeMan == man)	continue;
				man.Reset();
			}
		}
		// リセット
		public void Reset()
		{
			// Only rewinds the script; models and window are kept.
			InitCommand();
		}
		// 全員の会話ウィンドウの操作を有効/無効にする
		public static void SetOperateAll(bool isOperate)
		{
			foreach (Townsman man in townsmen_) {
				man.SetOperate(isOperate);
			}
		}
		public void SetOperate(bool isOperate)
		{
			if (mw_) {
				mw_.SetOperate(isOperate || isFocus_);
			}
		}
		/// <summary>
		/// After activation, either rebuilds everything that OnDisable destroyed or just re-shows
		/// the avatar and window.
		/// </summary>
		public void SetActive(bool active)
		{
			gameObject.SetActive(active);
			if (active) {
				if (needInit_) {
					Init();
				} else {
					DoEnable();
				}
			}
		}
		public void SetInitPos()
		{
			// The avatar controller lives on the model's root under the world object, not under
			// this transform, so its position has to be copied.
			if (ac_) {
				ac_.transform.localPosition = transform.localPosition;
			}
		}
		public void SetEventMode(bool isEventMode = true)
		{
			// In event mode the script stops and the townsman counts as focused; turning event
			// mode off re-enables the script and clears focus but does not deactivate the object.
			isCommand_ = (isEventMode == false);
			isFocus_ = isEventMode;
			if (isEventMode) {
				SetActive(true);
			}
		}
		public AvatarController		avatarController	{ get { return ac_; } }
		public AvatarController		ac					{ get { return ac_; } }
		public MessageWindow		messageWindow		{ get { return mw_; } }
		public MessageWindow		mw					{ get { return mw_; } }

		/// <summary>
		/// Registering in Awake means ResetAll and SetOperateAll also reach townsmen whose Start
		/// has not run yet.
		/// </summary>
		protected override void Awake()
		{
			base.Awake();
			townsmen_.Add(this);
		}
		void Start()
		{
			Init();
		}
		// Start()の遅延を使って初期化
		// 同階層に初期化してない村人がいると、予想外に遅れることがある
		void Init()
		{
			// ac_ guards the model build so it runs once per initialization. A non-empty
			// spritePath_ selects an attendant model; otherwise an avatar is built from
			// PlayerData.
			if (!ac_) {
				if (spritePath_ != string.Empty) {
					atm_ = new AttendantModel(spritePath_, null, 8);
					if (atm_ == null) {
						Debug.Log("Error:cannot create AttendantModel in Townsman");
						return;
					}
					// The model root is moved under the world object when one exists, so it is
					// positioned in world space rather than under this townsman.
					GameObject go = atm_.GetSprite().FindGameObject("root");
					if (WorldController.GetGameObject()) {
						go.transform.parent = WorldController.GetGameObject().transform;
					}
					atm_.SetScale(new Vector3(0.375f, 0.375f, 1.0f));
					atm_.StartAnim(AttendantModel.AnimType.Wait);
					atm_.SetPos(transform.localPosition);
					// The facing comes from the x component of this transform's scale.
					atm_.SetDir(new Vector3(transform.localScale.x, 0.0f, 0.0f));
					atm_.SetScale(new Vector3(0.375f, 0.375f, 1.0f));
					atm_.GetShadow().SetScaleRatio(shadowScale_);
					atm_.Update();

					go = atm_.GetSprite().FindGameObject("root");
					ac_ = go.AddComponent<AvatarController>();
					if (ac_) {
						ac_.SetAvatarModel(atm_);
					}
				} else {
					// A fresh PlayerData is the appearance source; only the Body slot is filled,
					// and only when equipmentID_ is set.
					PlayerData playerData = new PlayerData();
					if (equipmentID_ != string.Empty) {
						playerData.SetEquip(PlayerEquipSlot.Body, new EquipmentData(equipmentID_, string.Empty));
					}
					AvatarController aC = null;
					AvatarModel aM = null;
					if (aC)	aM = aC.GetAvatarModel();
					avm_ = new AvatarModel(playerData, aM, 8);
					if (avm_ == null) {
						Debug.Log("Error:cannot create AvatarModel in Townsman");
						return;
					}
					GameObject go = avm_.GetGameObject();
					if (WorldController.GetGameObject()) {
						go.transform.parent = WorldController.GetGameObject().transform;
					}
					if (serializedFaceData_ != string.Empty) {
						// The face JSON is parsed with MiniJSON into the PlayerData's face before
						// it is applied to the model.
						PlayerDataHelper.ParseFace(playerData.FaceData, (IDictionary)Json.Deserialize(serializedFaceData_));
						avm_.SetFaceData(playerData.FaceData);
					}
					avm_.StartAnim(BattleModel.AnimType.Wait);
					// Advances the wait animation by a random 0 to 59 ticks, so townsmen sharing
					// an animation do not move in step.
					avm_.GetSprite().TickAnim(Random.Range(0, 60), false);
					avm_.SetPos(transform.localPosition);
					avm_.SetDir(new Vector3(transform.localScale.x, 0.0f, 0.0f));
					avm_.SetScale(new Vector3(0.375f, 0.375f, 1.0f));
					avm_.SetFaceOffset(Vector3.zero);
					avm_.SetShadowOffset(Vector3.zero);
					avm_.Update();

					go = avm_.GetSprite().FindGameObject("root");
					ac_ = go.AddComponent<AvatarController>();
					if (ac_) {
						ac_.SetAvatarModel(avm_);
					}
				}
			}
			if (!mw_) {
				mw_ = MessageWindow.Create(ac_, mwOffset_, string.Empty, null, 13, 3, true, false, string.Empty);
				// ↑depthはNorapy.prefabより奥
				if (!mw_) {
					Debug.Log("Error:cannot create MessageWindow in Townsman");
					return;
				}
				// needInit_ is cleared only after every step succeeds; the early returns above
				// leave it as it was.
				mw_.SetInputPriority(1);
			}
			InitCommand();
			needInit_ = false;
		}
		void InitCommand()
		{
			// Hides the window, re-enables its input, and points every interpreter index back at
			// the start of commands_.
			isCommand_ = true;
			isFocus_ = false;
			if (mw_) {
				mw_.SetDisp(false);
				mw_.SetOperate(true);
			}
			index_ = 0;
			indexWait_ = 0;
			indexReturn_ = -1;
			messageIndex_ = -1;
			isBusyWindowOnce_ = false;
		}
		void OnDestroy()
		{
			townsmen_.Remove(this);
		}
		void OnEnable()
		{
		}
		void OnDisable()
		{
			// If the parent was deactivated, the models and window are destroyed and rebuilt on
			// the next activation. If only this object was deactivated, they are hidden and Update
			// re-shows them. This needs the townsman to have a parent transform.
			if (transform.parent.gameObject.activeSelf == false) {
				Term();
				needInit_ = true;
			} else if (gameObject.activeSelf == false) {
				DoDisable();
			}
		}
		void Term()
		{
			// PreDestroy releases each model. ac_ is simply dropped because it sits on the model's
			// root.
			if (avm_ != null) {
				avm_.PreDestroy();
				avm_ = null;
			}
			if (atm_ != null) {
				atm_.PreDestroy();
				atm_ = null;
			}
			ac_ = null;
			if (mw_) {
				MessageWindow.Destroy(mw_);
				mw_ = null;
			}
		}
		void DoEnable()
		{
			if (ac_) {
				ac_.gameObject.SetActive(true);
			}
			if (mw_) {
				mw_.gameObject.SetActive(true);
			}
			needEnable_ = false;
		}
		void DoDisable()
		{
			if (ac_) {
				ac_.gameObject.SetActive(false);
			}
			if (mw_) {
				mw_.gameObject.SetActive(false);
			}
			needEnable_ = true;
		}
		void Update()
		{
			// 初期化がまだならここで初期化
			if (needInit_) {
				Init();
			}
			if (needEnable_) {
				DoEnable();
			}
			// Init can fail and return early, so the script needs both the controller and the
			// window before it runs.
			if (!ac_ || !mw_) {
				return;
			}
			if (isCommand_) {
				// The script advances only when no window is shown or the shown one has ended, and
				// the townsman is not walking.
				if (!mw_.isDisp || mw_.isEnd) {
					if (!ac_.isMoving) {
						ProcCommand();
					}
				}
			}
			// The always-on balloon is hidden while DialogWindowMng is busy and for one frame
			// after, so it stays out of the way of dialogs.
			if (mw_.isDisp && !mw_.isEnd && mw_.GetMessage() == "MES_Balloon") {
				isBusyWindow_ = DialogWindowMng.GetInstance().IsBusy();
				if (isBusyWindow_ || isBusyWindowOnce_) {
					mw_.gameObject.SetActive(false); // 吹き出しは常時表示なのでダイアログウィンドウの表示中は消して表示順を直す
				} else {
					mw_.gameObject.SetActive(true);
				}
				isBusyWindowOnce_ = isBusyWindow_;
			} else {
				mw_.gameObject.SetActive(true);
				isBusyWindowOnce_ = false;
			}
		}
		/// <summary>
		/// Runs commands one after another within a single frame until one returns: a message
		/// waiting, EndWait, Loop or an unknown type. Commands that only change state fall through
		/// to the next command in the same frame. Reaching the end sets index_ back to 0, so the
		/// script repeats.
		/// </summary>
		void ProcCommand()
		{
			while (index_ < commands_.Length) {
				commandType_ = commands_[index_].type;
				parameters_ = commands_[index_].parameters;
				switch (commandType_) {
				case TownsmanCommand.Type.MessageImm:
					// Opens the window and shows the first message at once, without a balloon.
					if (messageIndex_ < 0) {
						mw_.SetDisp(true);
						messageIndex_ = 0;
					}
					if (CommandMessage()) {
						return;
					}
					++index_;
					break;
				case TownsmanCommand.Type.Message:
					// The first pass shows the "MES_Balloon" prompt and returns. When Update finds
					// the window ended, the next pass steps through the message keys with
					// CommandMessage. The icon popup is used only for the object named
					// "Townsman_Sailor" while the ship is for sale.
					if (messageIndex_ < 0) {
						mw_.SetDisp(true);
						mw_.SetReference(ac_, mwOffset_);
						if (ShipData.Ship.IsShipSell && name.Equals("Townsman_Sailor")) {
							mw_.IconPopup("MES_Balloon", false, true);
						} else {
							mw_.Message("MES_Balloon", null, 0, 0, true, false, true);
						}
						messageIndex_ = 0;
						return;
					} else {
						if (CommandMessage()) {
							return;
						}
					}
					++index_;
					break;
				case TownsmanCommand.Type.FlagOn:
					// Sets each flag that is off, and uploads the whole parameter list only if at
					// least one changed. For example, with {A, B} where A is already on, B is set
					// and {A, B} is uploaded. Other townsmen are reset either way.
					bool loadFlag = false;
					for (int _i = 0; _i < parameters_.Length; ++_i) {
						if (!EventFlag.Get(parameters_[_i])) {
							EventFlag.Set(parameters_[_i], true);
							loadFlag = true;
						}
					}
					if (loadFlag) {
						EventFlag.Upload(new List<string>(parameters_));
					}
					ResetAll(this);
					++index_;
					break;
				case TownsmanCommand.Type.FlagOff:
					loadFlag = false;
					for (int _i = 0; _i < parameters_.Length; ++_i) {
						if (EventFlag.Get(parameters_[_i])) {
							EventFlag.Set(parameters_[_i], false);
							loadFlag = true;
						}
					}
					if (loadFlag) {
						EventFlag.Upload(new List<string>(parameters_));
					}
					ResetAll(this);
					++index_;
					break;
				case TownsmanCommand.Type.FlagOnNoSave:
					// Changes local flags only: no upload and no reset of other townsmen.
					for (int _i = 0; _i < parameters_.Length; ++_i) {
						if (!EventFlag.Get(parameters_[_i])) {
							EventFlag.Set(parameters_[_i], true);
						}
					}
					++index_;
					break;
				case TownsmanCommand.Type.FlagOffNoSave:
					for (int _i = 0; _i < parameters_.Length; ++_i) {
						if (EventFlag.Get(parameters_[_i])) {
							EventFlag.Set(parameters_[_i], false);
						}
					}
					++index_;
					break;
				case TownsmanCommand.Type.Wait_FlagOn_and:
					// Wait blocks: if the condition holds, execution jumps past the next EndWait.
					// Otherwise the body runs, and EndWait sends index_ back to this Wait for the
					// next frame. With [Wait X, Walk_Start, EndWait, Message], the walk is
					// reissued each frame until X is on, then execution continues at the Message.
					indexWait_ = index_;
					if (If_FlagOn_and(parameters_)) {
						index_ = GetIndexNextCommand(TownsmanCommand.Type.EndWait) + 1;
					} else {
						++index_;
					}
					break;
				case TownsmanCommand.Type.Wait_FlagOn_or:
					indexWait_ = index_;
					if (If_FlagOn_or(parameters_)) {
						index_ = GetIndexNextCommand(TownsmanCommand.Type.EndWait) + 1;
					} else {
						++index_;
					}
					break;
				case TownsmanCommand.Type.Wait_FlagOff_and:
					indexWait_ = index_;
					if (If_FlagOff_and(parameters_)) {
						index_ = GetIndexNextCommand(TownsmanCommand.Type.EndWait) + 1;
					} else {
						++index_;
					}
					break;
				case TownsmanCommand.Type.Wait_FlagOff_or:
					indexWait_ = index_;
					if (If_FlagOff_or(parameters_)) {
						index_ = GetIndexNextCommand(TownsmanCommand.Type.EndWait) + 1;
					} else {
						++index_;
					}
					break;
				case TownsmanCommand.Type.Wait_Arrive:
					indexWait_ = index_;
					if (ac_.isArrived) {
						index_ = GetIndexNextCommand(TownsmanCommand.Type.EndWait) + 1;
					} else {
						++index_;
					}
					break;
				case TownsmanCommand.Type.EndWait:
					index_ = indexWait_;
					return;	//フレーム頭からの開始になる
				case TownsmanCommand.Type.If_FlagOn_and:
					// If blocks: a false condition jumps to just after the first later command
					// whose type lies between Else and EndIf in enum order.
					if (If_FlagOn_and(parameters_)) {
						++index_;
					} else {
						index_ = GetIndexNextCommandRange(TownsmanCommand.Type.Else, TownsmanCommand.Type.EndIf) + 1;
					}
					break;
				case TownsmanCommand.Type.If_FlagOn_or:
					if (If_FlagOn_or(parameters_)) {
						++index_;
					} else {
						index_ = GetIndexNextCommandRange(TownsmanCommand.Type.Else, TownsmanCommand.Type.EndIf) + 1;
					}
					break;
				case TownsmanCommand.Type.If_FlagOff_and:
					if (If_FlagOff_and(parameters_)) {
						++index_;
					} else {
						index_ = GetIndexNextCommandRange(TownsmanCommand.Type.Else, TownsmanCommand.Type.EndIf) + 1;
					}
					break;
				case TownsmanCommand.Type.If_FlagOff_or:
					if (If_FlagOff_or(parameters_)) {
						++index_;
					} else {
						index_ = GetIndexNextCommandRange(TownsmanCommand.Type.Else, TownsmanCommand.Type.EndIf) + 1;
					}
					break;
				case TownsmanCommand.Type.Else:
					// Reached only at the end of a then-branch, so the else-branch is skipped up
					// to its EndIf.
					index_ = GetIndexNextCommand(TownsmanCommand.Type.EndIf) + 1;
					break;
				case TownsmanCommand.Type.EndIf:
					++index_;
					break;
				case TownsmanCommand.Type.Walk_Start:
					// Walks to the position of the named object; when there is no name or no such
					// object, falls back to AutoWalk.
					if (parameters_.Length > 0) {
						GameObject go = GameObject.Find(parameters_[0]);
						if (go) {
							ac_.Walk(go.transform.localPosition, true);
							++index_;
							break;
						}
					}
					ac_.AutoWalk();
					++index_;
					break;
				case TownsmanCommand.Type.Walk_Stop:
					ac_.StopWalking();
					++index_;
					break;
				case TownsmanCommand.Type.Send:
					// Sends the method named by parameter 1 to the object named by parameter 0.
					// The third parameter is passed as the argument only when there are exactly
					// three parameters. A missing object or fewer than two parameters just skips
					// the command.
					if (parameters_.Length >= 2) {
						GameObject go = GameObject.Find(parameters_[0]);
						if (go) {
							if (parameters_.Length == 3) {
								go.SendMessage(parameters_[1], parameters_[2]);
							} else {
								go.SendMessage(parameters_[1]);
							}
							++index_;
							break;
						}
					}
					++index_;
					break;
				case TownsmanCommand.Type.Select:
					if (parameters_.Length >= 2) {
						// The first pass shows a choice window anchored on the player's avatar, or
						// on the attendant in attendant mode, pauses the townsman and returns. The
						// pass after the window ends restores the window and falls through to the
						// Case_Choice_* commands.
						if (messageIndex_ < 0) {
							TownSeqObj seq = (TownSeqObj)SequenceMng.GetInstance().GetCurrentSequence();
							mw_.SetDisp(true);
							mw_.SetReference(seq.GetTownScene().GetOpeMode() != TownScene.OpeMode.Attendant ? AvatarController.myAvatar : AvatarController.myAttendant, seq.GetTownScene().GetOpeMode() != TownScene.OpeMode.Attendant ? EventUty.mwOffsetAvatar : EventUty.mwOffsetAttendant);
							mw_.Selector(parameters_[0], null, parameters_[1], true, true);
							ComeOnPlayer();
							ac_.Pause(true);
							messageIndex_ = 1;
							return;
						} else {
							mw_.SetDisp(false);
							mw_.SetReference(ac_, mwOffset_);
							ac_.Pause(false);
							ByePlayer();
							messageIndex_ = -1;
						}
					}
					++index_;
					break;
				case TownsmanCommand.Type.Case_Choice_0:
					// A case that does not match jumps to the next command in the
					// Case_Choice_0..EndCase range. With result Choice_0, Case_Choice_0's body
					// runs, Case_Choice_1 and Case_Choice_2 then fail and skip ahead, and
					// execution ends at EndCase.
					if (mw_.dlgResult != DialogWindow.DlgResult.Choice_0) {
						index_ = GetIndexNextCommandRange(TownsmanCommand.Type.Case_Choice_0, TownsmanCommand.Type.EndCase);
					} else {
						++index_;
					}
					break;
				case TownsmanCommand.Type.Case_Choice_1:
					if (mw_.dlgResult != DialogWindow.DlgResult.Choice_1) {
						index_ = GetIndexNextCommandRange(TownsmanCommand.Type.Case_Choice_0, TownsmanCommand.Type.EndCase);
					} else {
						++index_;
					}
					break;
				case TownsmanCommand.Type.Case_Choice_2:
					if (mw_.dlgResult != DialogWindow.DlgResult.Choice_2) {
						index_ = GetIndexNextCommandRange(TownsmanCommand.Type.Case_Choice_0, TownsmanCommand.Type.EndCase);
					} else {
						++index_;
					}
					break;
				case TownsmanCommand.Type.EndCase:
					++index_;
					break;
				case TownsmanCommand.Type.OpenURL:
					if (parameters_.Length > 0) {
						// The parameter is a key that EventUty.GetURL resolves to the address to
						// open.
						Application.OpenURL(EventUty.GetURL(parameters_[0]));
					}
					++index_;
					break;
				case TownsmanCommand.Type.Stand:
					if (parameters_.Length > 0) {
						GameObject go = GameObject.Find(parameters_[0]);
						if (go) {
							ac_.Stand(go.transform.localPosition, true);
							ac_.SetDir(go.transform.localScale);
							++index_;
							break;
						}
					}
					++index_;
					break;
				case TownsmanCommand.Type.Call:			// 指定したラベルに遷移して、呼び出し部に戻る処理は一つのTownsmanに2箇所以上で実現できない
					if (indexReturn_ >= 0) {
						Debug.Log("Error:syntax error Type.Call in Townsman");
					}
					// If no Label has a matching name, GetIndexCommandPrm returns index_ + 1, so
					// execution resumes two commands after the Call.
					indexReturn_ = index_ + 1;
					if (parameters_.Length > 0) {
						index_ = GetIndexCommandPrm(TownsmanCommand.Type.Label, parameters_[0]) + 1;
					} else {
						++index_;
					}
					break;
				case TownsmanCommand.Type.Label:
					++index_;
					break;
				case TownsmanCommand.Type.Return:
					index_ = indexReturn_;
					indexReturn_ = -1;
					break;
				case TownsmanCommand.Type.Loop:
					index_ = 0;
					return;
				case TownsmanCommand.Type.DisableGameObject:
					foreach (string p in parameters_) {
						GameObject go = GameObject.Find(p);
						if (go) {
							go.SetActive(false);
						}
					}
					++index_;
					break;
				case TownsmanCommand.Type.TurnLeft:
					AvatarController aC = ac_;
					// A parameter starting with "BuBu" targets the attendant, one starting with
					// "Player" targets the player avatar, and anything else targets this townsman;
					// the target then takes a 25-unit walk to the left.
					if (parameters_.Length > 0) {
						if (parameters_[0].StartsWith("BuBu")) {
							aC = AvatarController.myAttendant;
						} else if (parameters_[0].StartsWith("Player")) {
							aC = AvatarController.myAvatar;
						}
					}
					if (aC) aC.Walk(aC.transform.localPosition + new Vector3(-25.0f, 0.0f, 0.0f), true);
					++index_;
					break;
				case TownsmanCommand.Type.TurnRight:
					aC = ac_;
					if (parameters_.Length > 0) {
						if (parameters_[0].StartsWith("BuBu")) {
							aC = AvatarController.myAttendant;
						} else if (parameters_[0].StartsWith("Player")) {
							aC = AvatarController.myAvatar;
						}
					}
					if (aC) aC.Walk(aC.transform.localPosition + new Vector3( 25.0f, 0.0f, 0.0f), true);
					++index_;
					break;
				default:
					// An unknown type is skipped, and the frame ends.
					++index_;
					return;
				}
			}
			index_ = 0;
		}
		bool CommandMessage()
		{
			// Shows one message key per call and returns true while keys remain. Keys starting
			// with "MES_BuBu_" anchor the window on the attendant. Keys ending with
			// "_PlayerGender" get "Male" or "Female" appended, so "MES_Hi_PlayerGender" becomes
			// "MES_Hi_PlayerGenderMale" for a male lead. Once the keys run out, control is
			// restored and false tells the caller to move on.
			if (messageIndex_ < parameters_.Length) {
				if (messageIndex_ == 0) {
					// Only the first message turns the player and townsman toward each other and
					// pauses the townsman.
					ComeOnPlayer();
					ac_.Pause(true);
				}
				if (parameters_[messageIndex_].StartsWith("MES_BuBu_")) {
					if (AvatarController.myAttendant) {
						mw_.SetReference(AvatarController.myAttendant, EventUty.mwOffsetAttendant);
					}
				} else {
					mw_.SetReference(ac_, mwOffset_);
				}
				if (parameters_[messageIndex_].EndsWith("_PlayerGender")) {
					if (IsPlayerMale()) {
						mw_.Message(parameters_[messageIndex_] + "Male", null, -1, -1, true, true, true);
					} else {
						mw_.Message(parameters_[messageIndex_] + "Female", null, -1, -1, true, true, true);
					}
				} else {
					mw_.Message(parameters_[messageIndex_], null, -1, -1, true, true, true);
				}
				++messageIndex_;
				return true;
			}
			mw_.SetReference(ac_, mwOffset_);
			mw_.SetDisp(false);
			ac_.Pause(false);
			ByePlayer();
			messageIndex_ = -1;
			return false;
		}
		/// <summary>
		/// Names starting with "dungeon_" test that dungeon's clear count instead of an event flag.
		/// An empty list gives true for the "and" helpers and false for the "or" helpers.
		/// </summary>
		bool If_FlagOn_and(string[] flags)
		{
			for (int _i = 0; _i < flags.Length; ++_i) {
				if (flags[_i].StartsWith("dungeon_")) {
					if (PlayerMng.GetInstance().MyPlayer.GetDungeonClearTimes(flags[_i]) == 0) {
						return false;
					}
				} else if (!EventFlag.Get(flags[_i])) {
					return false;
				}
			}
			return true;
		}
		bool If_FlagOn_or(string[] flags)
		{
			for (int _i = 0; _i < flags.Length; ++_i) {
				if (flags[_i].StartsWith("dungeon_")) {
					if (PlayerMng.GetInstance().MyPlayer.GetDungeonClearTimes(flags[_i]) > 0) {
						return true;
					}
				} else if (EventFlag.Get(flags[_i])) {
					return true;
				}
			}
			return false;
		}
		bool If_FlagOff_and(string[] flags)
		{
			for (int _i = 0; _i < flags.Length; ++_i) {
				if (flags[_i].StartsWith("dungeon_")) {
					if (PlayerMng.GetInstance().MyPlayer.GetDungeonClearTimes(flags[_i]) > 0) {
						return false;
					}
				} else if (EventFlag.Get(flags[_i])) {
					return false;
				}
			}
			return true;
		}
		bool If_FlagOff_or(string[] flags)
		{
			for (int _i = 0; _i < flags.Length; ++_i) {
				if (flags[_i].StartsWith("dungeon_")) {
					if (PlayerMng.GetInstance().MyPlayer.GetDungeonClearTimes(flags[_i]) == 0) {
						return true;
					}
				} else if (!EventFlag.Get(flags[_i])) {
					return true;
				}
			}
			return false;
		}
		int GetIndexNextCommand(TownsmanCommand.Type commandType)
		{
			// Finds the first later command of the given type, so nested blocks of the same kind
			// are not matched. The search has no end bound, so a missing marker runs past the
			// array and throws.
			int i = index_ + 1;
			for (; commands_[i].type != commandType; ++i) ;
			return i;
		}
		int GetIndexNextCommandRange(TownsmanCommand.Type fromCommandType, TownsmanCommand.Type toCommandType)
		{
			int i = index_ + 1;
			// Matches any type from fromCommandType to toCommandType inclusive in enum order, so
			// the enum declaration order defines these ranges.
			for (; commands_[i].type < fromCommandType || toCommandType < commands_[i].type; ++i) ;
			return i;
		}
		int GetIndexCommandPrm(TownsmanCommand.Type commandType, string prm)
		{
			for (int i = 0; i < commands_.Length; ++i) {
				if (commands_[i].type == commandType && commands_[i].parameters[0] == prm) {
					return i;
				}
			}
			return index_ + 1;
		}
		void ComeOnPlayer()
		{
			isFocus_ = true;
			EventManager.SetTownOperate(false);
			if (!scrollBg_) {
				GameObject go = GameObject.Find("ScrollBg_");
				if (go) {
					scrollBg_ = go.GetComponent<ScrollBg>();
				}
			}
			AvatarController player;
			if (AvatarController.myAvatar) {
				player = AvatarController.myAvatar;
			} else if (AvatarController.myAttendant) {
				player = AvatarController.myAttendant;
			} else {
				return;
			}
			Vector3 diff = player.transform.localPosition - ac_.transform.localPosition;
			keepDir_ = ac_.GetDir();
			ac_.SetDir(diff);
			if (diff.sqrMagnitude < 100.0f * 100.0f) {
				player.SetDir(new Vector2(-diff.x, 0.0f));
			} else {
				player.Walk(diff.normalized * 100.0f + ac_.transform.localPosition, true);
				if (scrollBg_) {
					if (EventManager.GetTownScene() != null) EventManager.GetTownScene().FollowingCamera(false);
					scrollBg_.MoveScrollPos(ac_.transform.localPosition, 1.0f);
				}
			}
		}
		void ByePlayer()
		{
			isFocus_ = false;
			EventManager.SetTownOperate(true);
			ac_.SetDir(keepDir_);
		}
		bool IsPlayerMale()
		{
			// Falls back to male when there is no player manager or no first party member.
			if (PlayerMng.GetInstance() == null) {
				return true;
			}
			PlayerData pd = PlayerMng.GetInstance().PartyPlayers.GetPlayerByIndex(0);
			if (pd == null) {
				return true;
			}
			if (pd.Gender == PlayerGender.Male) {
				return true;
			}
			return false;
		}
		/// <summary>
		/// Lets other code read or replace the facing that ByePlayer will restore.
		/// </summary>
		public Vector2 GetKeepDir()
		{
			return keepDir_;
		}
		public void SetKeepDir(Vector2 dir)
		{
			keepDir_ = dir;
		}
	}
}
