/*
 * Runs a character avatar editor: it owns a preview AvatarModel and six menu objects, and turns
 * their button decisions into changes to face data, accessory slots and equipment visibility. A
 * static mode_ splits the screen into an edit mode and an accessory mode. Edit mode has face
 * parts, body sliders and face accessories, chosen by editMode_; accessory mode has equipment
 * slots and hand/body toggles. Init builds everything, loads either the player's saved face or a
 * built-in default face, and leaves all of it hidden and inoperable until SetDisp and SetOperate
 * are called. Update must run only between Init and Term: it handles input through ProcOperate,
 * then pushes display and operate flags to every menu and repositions the model. Face edits are
 * written to the model through SetFaceData, and accessory choices are written to the player
 * through SetAccessory.
 */
using System.Collections;
using UnityEngine;

namespace Pelrania {
	/// <summary>
	/// Holds no Unity component of its own; a caller creates it with a PlayerData and drives it
	/// through Init, Update, SetDisp, SetOperate and Term.
	/// </summary>
	public class AvatarEditScene {

		//プレイヤーデータ
		private PlayerData player_;
		//再編集かどうか
		private bool isReedit_;
		//初期装備を済ましてきたかどうか
		private bool isAccessorySet_;

		// メニュー表示まわり.
		private AvatarEditMenu menu_;
		/// <summary>
		/// acceMenu_ and acceSet_ are shown and operable only in Mode.Accessory. face_, body_ and
		/// acce_ are shown only in Mode.Edit, and Update further limits each one to the matching
		/// editMode_. All of these stay null between construction and Init, and again after Term.
		/// </summary>
		private AvatarAcceMenu acceMenu_;
		/// <summary>
		/// In edit mode the face_ menu lists parts eight per page, so selection indices across this
		/// class are page * 8 + slot.
		/// </summary>
		private AvatarEditFace face_;
		/// <summary>
		/// body_ stores height and build levels that PreserveAvatarBodyProp copies into the face
		/// data every edit-mode frame.
		/// </summary>
		private AvatarEditBody body_;
		/// <summary>
		/// acce_ is the edit-mode face accessory list; each of its slots has two buttons, id and id
		/// + 8, that act on the same part.
		/// </summary>
		private AvatarEditAccessory acce_;
		/// <summary>
		/// acceSet_ selects one item per accessory slot; its mode value is cast straight to
		/// PlayerAccessorySlot when the player is updated.
		/// </summary>
		private AvatarAcceSetting acceSet_;
		//アバターモデル.
		private AvatarModel model_;
		//表示中フラグ.
		private bool isDisp_;
		//操作可能状態フラグ.
		private bool isOperate_;

		//表情パーツ選択位置.
		private int faceSelect_;
		//アクセサリ選択位置.
		private int acceSelect_;

		//編集モード
		private EditMode editMode_;
		/// <summary>
		/// Picks which of face_, body_ or acce_ is visible and operable while mode_ is Mode.Edit;
		/// it is set only by ChangeToFace, ChangeToBody and ChangeToAccessory.
		/// </summary>
		private enum EditMode {
			/// <summary>
			/// ProcOperate disables the menu_ button matching the current editMode_, so the active
			/// editor's own button cannot be pressed again.
			/// </summary>
			Face = 0,
			Body,
			Acce,
			Num,
		}

		//編集画面の大モード
		public enum Mode {
			/// <summary>
			/// Edit and Accessory decide which of the two button handlers in ProcOperate runs and
			/// which menu group Update shows.
			/// </summary>
			Edit = 0,
			Accessory,
			Num,
		}
		/// <summary>
		/// Static, so the value is shared by every instance and survives Term; Init always resets
		/// it through ChangeMode, and the static GetMode exposes it without an instance.
		/// </summary>
		private static Mode mode_;


		//コンストラクター.
		public AvatarEditScene(PlayerData player) {
			// Only stores the player; every menu and the model stay null until Init, so the null
			// checks in SetDisp, SetOperate, SetUIEnable and Term make those calls no-ops before
			// Init.
			player_ = player;
			isReedit_ = false;
			menu_ = null;
			face_ = null;
			body_ = null;
			acce_ = null;
			model_ = null;
		}

		/// <summary>
		/// Built-in male starting faces, 20 entries, each a JSON object string read by MiniJSON in
		/// SetDefaultFaceData. Each entry gives part names, small integer colour and placement
		/// values, bodyHeight and bodyBuild of 63, and zero to three accessory_N keys. The 63 lies
		/// inside the 0..127 range that the body level conversion uses.
		/// </summary>
		static string[] maleFaceDefault_ = {
			"{\"face\":\"face_square_02\","+
			"\"faceColor\":6,"+
			"\"hairFront\":\"hair_24_front\","+
			"\"hairBack\":\"hair_24_back\","+
			"\"hairColor\":3,"+
			"\"eyebrow\":\"eyeblow_003\","+
			"\"eyebrowScale\":3,"+
			"\"eyebrowRotate\":5,"+
			"\"eyebrowX\":4,"+
			"\"eyebrowY\":4,"+
			"\"eye\":\"eye_016\","+
			"\"eyeScale\":4,"+
			"\"eyeRotate\":4,"+
			"\"eyeX\":4,"+
			"\"eyeY\":3,"+
			"\"nose\":\"nose_005\","+
			"\"noseScale\":2,"+
			"\"noseY\":3,"+
			"\"mouth\":\"mouth_010\","+
			"\"mouthScale\":6,"+
			"\"mouthY\":6,"+
			"\"bodyHeight\":63,"+
			"\"bodyBuild\":63,"+
			"\"accessory_1\":\"scar002\","+
			"\"accessory_2\":\"hige002\"" + "}",
			"{\"face\":\"face_oval_02\","+
			"\"faceColor\":5,"+
			"\"hairFront\":\"hair_00_front\","+
			"\"hairBack\":\"hair_00_back\","+
			"\"hairColor\":4,"+
			"\"eyebrow\":\"eyeblow_011\","+
			"\"eyebrowScale\":3,"+
			"\"eyebrowRotate\":4,"+
			"\"eyebrowX\":4,"+
			"\"eyebrowY\":4,"+
			"\"eye\":\"eye_016\","+
			"\"eyeScale\":4,"+
			"\"eyeRotate\":3,"+
			"\"eyeX\":4,"+
			"\"eyeY\":3,"+
			"\"nose\":\"nose_007\","+
			"\"noseScale\":3,"+
			"\"noseY\":3,"+
			"\"mouth\":\"mouth_004\","+
			"\"mouthScale\":7,"+
			"\"mouthY\":6,"+
			"\"bodyHeight\":63,"+
			"\"bodyBuild\":63,"+
			"\"accessory_1\":\"tatto001\","+
			"\"accessory_2\":\"ear002\"" + "}",
			"{\"face\":\"face_round_01\","+
			"\"faceColor\":0,"+
			"\"hairFront\":\"hair_20_front\","+
			"\"hairBack\":\"hair_20_back\","+
			"\"hairColor\":0,"+
			"\"eyebrow\":\"eyeblow_001\","+
			"\"eyebrowScale\":5,"+
			"\"eyebrowRotate\":5,"+
			"\"eyebrowX\":3,"+
			"\"eyebrowY\":4,"+
			"\"eye\":\"eye_006\","+
			"\"eyeScale\":4,"+
			"\"eyeRotate\":4,"+
			"\"eyeX\":5,"+
			"\"eyeY\":5,"+
			"\"nose\":\"nose_001\","+
			"\"noseScale\":3,"+
			"\"noseY\":5,"+
			"\"mouth\":\"mouth_001\","+
			"\"mouthScale\":7,"+
			"\"mouthY\":7,"+
			"\"bodyHeight\":63,"+
			"\"bodyBuild\":63" + "}",
			"{\"face\":\"face_square_02\","+
			"\"faceColor\":2,"+
			"\"hairFront\":\"hair_11_front\","+
			"\"hairBack\":\"hair_11_back\","+
			"\"hairColor\":6,"+
			"\"eyebrow\":\"eyeblow_007\","+
			"\"eyebrowScale\":4,"+
			"\"eyebrowRotate\":4,"+
			"\"eyebrowX\":3,"+
			"\"eyebrowY\":4,"+
			"\"eye\":\"eye_018\","+
			"\"eyeScale\":5,"+
			"\"eyeRotate\":4,"+
			"\"eyeX\":4,"+
			"\"eyeY\":3,"+
			"\"nose\":\"nose_007\","+
			"\"noseScale\":4,"+
			"\"noseY\":4,"+
			"\"mouth\":\"mouth_015\","+
			"\"mouthScale\":6,"+
			"\"mouthY\":5,"+
			"\"bodyHeight\":63,"+
			"\"bodyBuild\":63" + "}",
			"{\"face\":\"face_oval_01\","+
			"\"faceColor\":0,"+
			"\"hairFront\":\"hair_00_front\","+
			"\"hairBack\":\"hair_00_back\","+
			"\"hairColor\":6,"+
			"\"eyebrow\":\"eyeblow_009\","+
			"\"eyebrowScale\":4,"+
			"\"eyebrowRotate\":4,"+
			"\"eyebrowX\":3,"+
			"\"eyebrowY\":4,"+
			"\"eye\":\"eye_011\","+
			"\"eyeScale\":5,"+
			"\"eyeRotate\":4,"+
			"\"eyeX\":4,"+
			"\"eyeY\":3,"+
			"\"nose\":\"nose_007\","+
			"\"noseScale\":4,"+
			"\"noseY\":4,"+
			"\"mouth\":\"mouth_012\","+
			"\"mouthScale\":6,"+
			"\"mouthY\":5,"+
			"\"bodyHeight\":63,"+
			"\"bodyBuild\":63,"+
			"\"accessory_1\":\"teak001\"" + "}",
			"{\"face\":\"face_round_01\","+
			"\"faceColor\":2,"+
			"\"hairFront\":\"hair_00_front\","+
			"\"hairBack\":\"hair_00_back\","+
			"\"hairColor\":3,"+
			"\"eyebrow\":\"eyeblow_012\","+
			"\"eyebrowScale\":3,"+
			"\"eyebrowRotate\":5,"+
			"\"eyebrowX\":4,"+
			"\"eyebrowY\":4,"+
			"\"eye\":\"eye_021\","+
			"\"eyeScale\":4,"+
			"\"eyeRotate\":4,"+
			"\"eyeX\":4,"+
			"\"eyeY\":3,"+
			"\"nose\":\"nose_002\","+
			"\"noseScale\":2,"+
			"\"noseY\":3,"+
			"\"mouth\":\"mouth_019\","+
			"\"mouthScale\":6,"+
			"\"mouthY\":6,"+
			"\"bodyHeight\":63,"+
			"\"bodyBuild\":63,"+
			"\"accessory_1\":\"teak001\","+
			"\"accessory_2\":\"hige001\","+
			"\"accessory_3\":\"hige002\"" + "}",
			"{\"face\":\"face_oval_02\","+
			"\"faceColor\":2,"+
			"\"hairFront\":\"hair_01_front\","+
			"\"hairBack\":\"hair_01_back\","+
			"\"hairColor\":1,"+
			"\"eyebrow\":\"eyeblow_008\","+
			"\"eyebrowScale\":4,"+
			"\"eyebrowRotate\":5,"+
			"\"eyebrowX\":3,"+
			"\"eyebrowY\":5,"+
			"\"eye\":\"eye_018\","+
			"\"eyeScale\":4,"+
			"\"eyeRotate\":4,"+
			"\"eyeX\":5,"+
			"\"eyeY\":5,"+
			"\"nose\":\"nose_003\","+
			"\"noseScale\":4,"+
			"\"noseY\":5,"+
			"\"mouth\":\"mouth_011\","+
			"\"mouthScale\":6,"+
			"\"mouthY\":5,"+
			"\"bodyHeight\":63,"+
			"\"bodyBuild\":63,"+
			"\"accessory_1\":\"hige001\"" + "}",
			"{\"face\":\"face_oval_01\","+
			"\"faceColor\":3,"+
			"\"hairFront\":\"hair_26_front\","+
			"\"hairBack\":\"hair_26_back\","+
			"\"hairColor\":1,"+
			"\"eyebrow\":\"eyeblow_005\","+
			"\"eyebrowScale\":5,"+
			"\"eyebrowRotate\":5,"+
			"\"eyebrowX\":4,"+
			"\"eyebrowY\":5,"+
			"\"eye\":\"eye_019\","+
			"\"eyeScale\":5,"+
			"\"eyeRotate\":4,"+
			"\"eyeX\":4,"+
			"\"eyeY\":5,"+
			"\"nose\":\"nose_003\","+
			"\"noseScale\":5,"+
			"\"noseY\":5,"+
			"\"mouth\":\"mouth_018\","+
			"\"mouthScale\":5,"+
			"\"mouthY\":5,"+
			"\"bodyHeight\":63,"+
			"\"bodyBuild\":63,"+
			"\"accessory_1\":\"hige004\","+
			"\"accessory_2\":\"hige001\"" + "}",
			"{\"face\":\"face_oval_01\","+
			"\"faceColor\":0,"+
			"\"hairFront\":\"hair_18_front\","+
			"\"hairBack\":\"hair_18_back\","+
			"\"hairColor\":2,"+
			"\"eyebrow\":\"eyeblow_001\","+
			"\"eyebrowScale\":5,"+
			"\"eyebrowRotate\":5,"+
			"\"eyebrowX\":4,"+
			"\"eyebrowY\":5,"+
			"\"eye\":\"eye_009\","+
			"\"eyeScale\":5,"+
			"\"eyeRotate\":4,"+
			"\"eyeX\":4,"+
			"\"eyeY\":5,"+
			"\"nose\":\"nose_001\","+
			"\"noseScale\":5,"+
			"\"noseY\":5,"+
			"\"mouth\":\"mouth_008\","+
			"\"mouthScale\":5,"+
			"\"mouthY\":5,"+
			"\"bodyHeight\":63,"+
			"\"bodyBuild\":63,"+
			"\"accessory_1\":\"tatto001\"" + "}",
			"{\"face\":\"face_square_01\","+
			"\"faceColor\":0,"+
			"\"hairFront\":\"hair_29_front\","+
			"\"hairBack\":\"hair_29_back\","+
			"\"hairColor\":0,"+
			"\"eyebrow\":\"eyeblow_003\","+
			"\"eyebrowScale\":4,"+
			"\"eyebrowRotate\":5,"+
			"\"eyebrowX\":3,"+
			"\"eyebrowY\":4,"+
			"\"eye\":\"eye_021\","+
			"\"eyeScale\":4,"+
			"\"eyeRotate\":3,"+
			"\"eyeX\":4,"+
			"\"eyeY\":3,"+
			"\"nose\":\"nose_006\","+
			"\"noseScale\":4,"+
			"\"noseY\":4,"+
			"\"mouth\":\"mouth_006\","+
			"\"mouthScale\":8,"+
			"\"mouthY\":6,"+
			"\"bodyHeight\":63,"+
			"\"bodyBuild\":63,"+
			"\"accessory_1\":\"hige001\"" + "}",
			"{\"face\":\"face_oval_01\","+
			"\"faceColor\":0,"+
			"\"hairFront\":\"hair_04_front\","+
			"\"hairBack\":\"hair_04_back\","+
			"\"hairColor\":4,"+
			"\"eyebrow\":\"eyeblow_001\","+
			"\"eyebrowScale\":3,"+
			"\"eyebrowRotate\":4,"+
			"\"eyebrowX\":4,"+
			"\"eyebrowY\":4,"+
			"\"eye\":\"eye_011\","+
			"\"eyeScale\":4,"+
			"\"eyeRotate\":3,"+
			"\"eyeX\":4,"+
			"\"eyeY\":3,"+
			"\"nose\":\"nose_012\","+
			"\"noseScale\":3,"+
			"\"noseY\":3,"+
			"\"mouth\":\"mouth_004\","+
			"\"mouthScale\":7,"+
			"\"mouthY\":6,"+
			"\"bodyHeight\":63,"+
			"\"bodyBuild\":63,"+
			"\"accessory_1\":\"tatto002\","+
			"\"accessory_2\":\"ear001\"" + "}",
			"{\"face\":\"face_square_01\","+
			"\"faceColor\":7,"+
			"\"hairFront\":\"hair_17_front\","+
			"\"hairBack\":\"hair_17_back\","+
			"\"hairColor\":5,"+
			"\"eyebrow\":\"eyeblow_010\","+
			"\"eyebrowScale\":5,"+
			"\"eyebrowRotate\":5,"+
			"\"eyebrowX\":3,"+
			"\"eyebrowY\":4,"+
			"\"eye\":\"eye_019\","+
			"\"eyeScale\":4,"+
			"\"eyeRotate\":4,"+
			"\"eyeX\":5,"+
			"\"eyeY\":4,"+
			"\"nose\":\"nose_008\","+
			"\"noseScale\":3,"+
			"\"noseY\":6,"+
			"\"mouth\":\"mouth_013\","+
			"\"mouthScale\":8,"+
			"\"mouthY\":7,"+
			"\"bodyHeight\":63,"+
			"\"bodyBuild\":63" + "}",
			"{\"face\":\"face_square_01\","+
			"\"faceColor\":3,"+
			"\"hairFront\":\"hair_06_front\","+
			"\"hairBack\":\"hair_06_back\","+
			"\"hairColor\":7,"+
			"\"eyebrow\":\"eyeblow_010\","+
			"\"eyebrowScale\":4,"+
			"\"eyebrowRotate\":5,"+
			"\"eyebrowX\":3,"+
			"\"eyebrowY\":5,"+
			"\"eye\":\"eye_008\","+
			"\"eyeScale\":4,"+
			"\"eyeRotate\":4,"+
			"\"eyeX\":5,"+
			"\"eyeY\":5,"+
			"\"nose\":\"nose_006\","+
			"\"noseScale\":4,"+
			"\"noseY\":5,"+
			"\"mouth\":\"mouth_015\","+
			"\"mouthScale\":6,"+
			"\"mouthY\":7,"+
			"\"bodyHeight\":63,"+
			"\"bodyBuild\":63,"+
			"\"accessory_1\":\"teak001\"" + "}",
			"{\"face\":\"face_square_02\","+
			"\"faceColor\":3,"+
			"\"hairFront\":\"hair_03_front\","+
			"\"hairBack\":\"hair_03_back\","+
			"\"hairColor\":6,"+
			"\"eyebrow\":\"eyeblow_003\","+
			"\"eyebrowScale\":4,"+
			"\"eyebrowRotate\":5,"+
			"\"eyebrowX\":3,"+
			"\"eyebrowY\":4,"+
			"\"eye\":\"eye_010\","+
			"\"eyeScale\":4,"+
			"\"eyeRotate\":3,"+
			"\"eyeX\":4,"+
			"\"eyeY\":3,"+
			"\"nose\":\"nose_002\","+
			"\"noseScale\":4,"+
			"\"noseY\":4,"+
			"\"mouth\":\"mouth_007\","+
			"\"mouthScale\":8,"+
			"\"mouthY\":6,"+
			"\"bodyHeight\":63,"+
			"\"bodyBuild\":63,"+
			"\"accessory_1\":\"hige001\","+
			"\"accessory_2\":\"tatto002\"" + "}",
			"{\"face\":\"face_square_01\","+
			"\"faceColor\":0,"+
			"\"hairFront\":\"hair_23_front\","+
			"\"hairBack\":\"hair_23_back\","+
			"\"hairColor\":2,"+
			"\"eyebrow\":\"eyeblow_006\","+
			"\"eyebrowScale\":4,"+
			"\"eyebrowRotate\":4,"+
			"\"eyebrowX\":3,"+
			"\"eyebrowY\":4,"+
			"\"eye\":\"eye_018\","+
			"\"eyeScale\":5,"+
			"\"eyeRotate\":4,"+
			"\"eyeX\":4,"+
			"\"eyeY\":3,"+
			"\"nose\":\"nose_010\","+
			"\"noseScale\":4,"+
			"\"noseY\":4,"+
			"\"mouth\":\"mouth_004\","+
			"\"mouthScale\":6,"+
			"\"mouthY\":5,"+
			"\"bodyHeight\":63,"+
			"\"bodyBuild\":63,"+
			"\"accessory_1\":\"hige004\"" + "}",
			"{\"face\":\"face_oval_02\","+
			"\"faceColor\":3,"+
			"\"hairFront\":\"hair_31_front\","+
			"\"hairBack\":\"hair_31_back\","+
			"\"hairColor\":4,"+
			"\"eyebrow\":\"eyeblow_011\","+
			"\"eyebrowScale\":3,"+
			"\"eyebrowRotate\":4,"+
			"\"eyebrowX\":4,"+
			"\"eyebrowY\":4,"+
			"\"eye\":\"eye_018\","+
			"\"eyeScale\":4,"+
			"\"eyeRotate\":3,"+
			"\"eyeX\":4,"+
			"\"eyeY\":3,"+
			"\"nose\":\"nose_012\","+
			"\"noseScale\":3,"+
			"\"noseY\":3,"+
			"\"mouth\":\"mouth_010\","+
			"\"mouthScale\":7,"+
			"\"mouthY\":6,"+
			"\"bodyHeight\":63,"+
			"\"bodyBuild\":63,"+
			"\"accessory_1\":\"scar001\","+
			"\"accessory_2\":\"ear002\"" + "}",
			"{\"face\":\"face_oval_02\","+
			"\"faceColor\":4,"+
			"\"hairFront\":\"hair_25_front\","+
			"\"hairBack\":\"hair_25_back\","+
			"\"hairColor\":2,"+
			"\"eyebrow\":\"eyeblow_008\","+
			"\"eyebrowScale\":4,"+
			"\"eyebrowRotate\":5,"+
			"\"eyebrowX\":3,"+
			"\"eyebrowY\":5,"+
			"\"eye\":\"eye_012\","+
			"\"eyeScale\":4,"+
			"\"eyeRotate\":4,"+
			"\"eyeX\":5,"+
			"\"eyeY\":5,"+
			"\"nose\":\"nose_002\","+
			"\"noseScale\":4,"+
			"\"noseY\":5,"+
			"\"mouth\":\"mouth_010\","+
			"\"mouthScale\":6,"+
			"\"mouthY\":7,"+
			"\"bodyHeight\":63,"+
			"\"bodyBuild\":63,"+
			"\"accessory_1\":\"scar001\","+
			"\"accessory_2\":\"tatto002\"" + "}",
			"{\"face\":\"face_oval_02\","+
			"\"faceColor\":4,"+
			"\"hairFront\":\"hair_30_front\","+
			"\"hairBack\":\"hair_30_back\","+
			"\"hairColor\":7,"+
			"\"eyebrow\":\"eyeblow_012\","+
			"\"eyebrowScale\":4,"+
			"\"eyebrowRotate\":5,"+
			"\"eyebrowX\":3,"+
			"\"eyebrowY\":5,"+
			"\"eye\":\"eye_008\","+
			"\"eyeScale\":4,"+
			"\"eyeRotate\":4,"+
			"\"eyeX\":5,"+
			"\"eyeY\":5,"+
			"\"nose\":\"nose_007\","+
			"\"noseScale\":4,"+
			"\"noseY\":5,"+
			"\"mouth\":\"mouth_010\","+
			"\"mouthScale\":6,"+
			"\"mouthY\":5,"+
			"\"bodyHeight\":63,"+
			"\"bodyBuild\":63,"+
			"\"accessory_1\":\"scar001\","+
			"\"accessory_2\":\"tatto002\"" + "}",
			"{\"face\":\"face_square_02\","+
			"\"faceColor\":6,"+
			"\"hairFront\":\"hair_10_front\","+
			"\"hairBack\":\"hair_10_back\","+
			"\"hairColor\":0,"+
			"\"eyebrow\":\"eyeblow_011\","+
			"\"eyebrowScale\":4,"+
			"\"eyebrowRotate\":5,"+
			"\"eyebrowX\":3,"+
			"\"eyebrowY\":5,"+
			"\"eye\":\"eye_016\","+
			"\"eyeScale\":4,"+
			"\"eyeRotate\":4,"+
			"\"eyeX\":5,"+
			"\"eyeY\":5,"+
			"\"nose\":\"nose_012\","+
			"\"noseScale\":4,"+
			"\"noseY\":5,"+
			"\"mouth\":\"mouth_009\","+
			"\"mouthScale\":6,"+
			"\"mouthY\":5,"+
			"\"bodyHeight\":63,"+
			"\"bodyBuild\":63,"+
			"\"accessory_1\":\"scar002\","+
			"\"accessory_2\":\"ear003\","+
			"\"accessory_3\":\"hige001\"" + "}",
			"{\"face\":\"face_round_02\","+
			"\"faceColor\":5,"+
			"\"hairFront\":\"hair_06_front\","+
			"\"hairBack\":\"hair_06_back\","+
			"\"hairColor\":3,"+
			"\"eyebrow\":\"eyeblow_007\","+
			"\"eyebrowScale\":4,"+
			"\"eyebrowRotate\":4,"+
			"\"eyebrowX\":3,"+
			"\"eyebrowY\":4,"+
			"\"eye\":\"eye_019\","+
			"\"eyeScale\":5,"+
			"\"eyeRotate\":4,"+
			"\"eyeX\":4,"+
			"\"eyeY\":3,"+
			"\"nose\":\"nose_004\","+
			"\"noseScale\":4,"+
			"\"noseY\":4,"+
			"\"mouth\":\"mouth_011\","+
			"\"mouthScale\":6,"+
			"\"mouthY\":5,"+
			"\"bodyHeight\":63,"+
			"\"bodyBuild\":63,"+
			"\"accessory_1\":\"ear002\"" + "}",
		};

		//女性プレイヤー用の顔データ.
		static string[] femaleFaceDefault_ = {
			"{\"face\":\"face_oval_01\","+
			"\"faceColor\":1,"+
			"\"hairFront\":\"hair_22_front\","+
			"\"hairBack\":\"hair_22_back\","+
			"\"hairColor\":1,"+
			"\"eyebrow\":\"eyeblow_008\","+
			"\"eyebrowScale\":2,"+
			"\"eyebrowRotate\":3,"+
			"\"eyebrowX\":2,"+
			"\"eyebrowY\":2,"+
			"\"eye\":\"eye_017\","+
			"\"eyeScale\":4,"+
			"\"eyeRotate\":4,"+
			"\"eyeX\":4,"+
			"\"eyeY\":2,"+
			"\"nose\":\"nose_001\","+
			"\"noseScale\":3,"+
			"\"noseY\":1,"+
			"\"mouth\":\"mouth_017\","+
			"\"mouthScale\":5,"+
			"\"mouthY\":5,"+
			"\"bodyHeight\":63,"+
			"\"bodyBuild\":63" + "}",
			"{\"face\":\"face_round_01\","+
			"\"faceColor\":1,"+
			"\"hairFront\":\"hair_19_front\","+
			"\"hairBack\":\"hair_19_back\","+
			"\"hairColor\":0,"+
			"\"eyebrow\":\"eyeblow_009\","+
			"\"eyebrowScale\":3,"+
			"\"eyebrowRotate\":5,"+
			"\"eyebrowX\":2,"+
			"\"eyebrowY\":2,"+
			"\"eye\":\"eye_010\","+
			"\"eyeScale\":4,"+
			"\"eyeRotate\":5,"+
			"\"eyeX\":4,"+
			"\"eyeY\":2,"+
			"\"nose\":\"nose_009\","+
			"\"noseScale\":5,"+
			"\"noseY\":2,"+
			"\"mouth\":\"mouth_011\","+
			"\"mouthScale\":4,"+
			"\"mouthY\":4,"+
			"\"bodyHeight\":63,"+
			"\"bodyBuild\":63,"+
			"\"accessory_1\":\"teak001\"" + "}",
			"{\"face\":\"face_square_01\","+
			"\"faceColor\":6,"+
			"\"hairFront\":\"hair_27_front\","+
			"\"hairBack\":\"hair_27_back\","+
			"\"hairColor\":2,"+
			"\"eyebrow\":\"eyeblow_006\","+
			"\"eyebrowScale\":3,"+
			"\"eyebrowRotate\":5,"+
			"\"eyebrowX\":2,"+
			"\"eyebrowY\":2,"+
			"\"eye\":\"eye_012\","+
			"\"eyeScale\":4,"+
			"\"eyeRotate\":5,"+
			"\"eyeX\":4,"+
			"\"eyeY\":2,"+
			"\"nose\":\"nose_005\","+
			"\"noseScale\":5,"+
			"\"noseY\":2,"+
			"\"mouth\":\"mouth_005\","+
			"\"mouthScale\":4,"+
			"\"mouthY\":4,"+
			"\"bodyHeight\":63,"+
			"\"bodyBuild\":63,"+
			"\"accessory_1\":\"tatto002\","+
			"\"accessory_2\":\"ear002\"" + "}",
			"{\"face\":\"face_oval_01\","+
			"\"faceColor\":5,"+
			"\"hairFront\":\"hair_09_front\","+
			"\"hairBack\":\"hair_09_back\","+
			"\"hairColor\":6,"+
			"\"eyebrow\":\"eyeblow_006\","+
			"\"eyebrowScale\":2,"+
			"\"eyebrowRotate\":5,"+
			"\"eyebrowX\":2,"+
			"\"eyebrowY\":2,"+
			"\"eye\":\"eye_015\","+
			"\"eyeScale\":3,"+
			"\"eyeRotate\":5,"+
			"\"eyeX\":4,"+
			"\"eyeY\":2,"+
			"\"nose\":\"nose_001\","+
			"\"noseScale\":4,"+
			"\"noseY\":2,"+
			"\"mouth\":\"mouth_014\","+
			"\"mouthScale\":3,"+
			"\"mouthY\":5,"+
			"\"bodyHeight\":63,"+
			"\"bodyBuild\":63,"+
			"\"accessory_1\":\"tatto001\","+
			"\"accessory_2\":\"ear002\"" + "}",
			"{\"face\":\"face_square_01\","+
			"\"faceColor\":2,"+
			"\"hairFront\":\"hair_25_front\","+
			"\"hairBack\":\"hair_25_back\","+
			"\"hairColor\":2,"+
			"\"eyebrow\":\"eyeblow_008\","+
			"\"eyebrowScale\":3,"+
			"\"eyebrowRotate\":5,"+
			"\"eyebrowX\":2,"+
			"\"eyebrowY\":2,"+
			"\"eye\":\"eye_019\","+
			"\"eyeScale\":4,"+
			"\"eyeRotate\":4,"+
			"\"eyeX\":4,"+
			"\"eyeY\":2,"+
			"\"nose\":\"nose_002\","+
			"\"noseScale\":3,"+
			"\"noseY\":2,"+
			"\"mouth\":\"mouth_011\","+
			"\"mouthScale\":4,"+
			"\"mouthY\":6,"+
			"\"bodyHeight\":63,"+
			"\"bodyBuild\":63" + "}",
			"{\"face\":\"face_oval_01\","+
			"\"faceColor\":0,"+
			"\"hairFront\":\"hair_16_front\","+
			"\"hairBack\":\"hair_16_back\","+
			"\"hairColor\":2,"+
			"\"eyebrow\":\"eyeblow_001\","+
			"\"eyebrowScale\":3,"+
			"\"eyebrowRotate\":5,"+
			"\"eyebrowX\":3,"+
			"\"eyebrowY\":2,"+
			"\"eye\":\"eye_001\","+
			"\"eyeScale\":4,"+
			"\"eyeRotate\":4,"+
			"\"eyeX\":4,"+
			"\"eyeY\":2,"+
			"\"nose\":\"nose_007\","+
			"\"noseScale\":3,"+
			"\"noseY\":2,"+
			"\"mouth\":\"mouth_004\","+
			"\"mouthScale\":4,"+
			"\"mouthY\":6,"+
			"\"bodyHeight\":63,"+
			"\"bodyBuild\":63" + "}",
			"{\"face\":\"face_round_01\","+
			"\"faceColor\":2,"+
			"\"hairFront\":\"hair_21_front\","+
			"\"hairBack\":\"hair_21_back\","+
			"\"hairColor\":5,"+
			"\"eyebrow\":\"eyeblow_009\","+
			"\"eyebrowScale\":2,"+
			"\"eyebrowRotate\":5,"+
			"\"eyebrowX\":2,"+
			"\"eyebrowY\":2,"+
			"\"eye\":\"eye_014\","+
			"\"eyeScale\":3,"+
			"\"eyeRotate\":5,"+
			"\"eyeX\":3,"+
			"\"eyeY\":2,"+
			"\"nose\":\"nose_009\","+
			"\"noseScale\":4,"+
			"\"noseY\":1,"+
			"\"mouth\":\"mouth_011\","+
			"\"mouthScale\":3,"+
			"\"mouthY\":4,"+
			"\"bodyHeight\":63,"+
			"\"bodyBuild\":63,"+
			"\"accessory_1\":\"ear003\","+
			"\"accessory_2\":\"teak001\"" + "}",
			"{\"face\":\"face_oval_01\","+
			"\"faceColor\":7,"+
			"\"hairFront\":\"hair_08_front\","+
			"\"hairBack\":\"hair_08_back\","+
			"\"hairColor\":4,"+
			"\"eyebrow\":\"eyeblow_009\","+
			"\"eyebrowScale\":2,"+
			"\"eyebrowRotate\":5,"+
			"\"eyebrowX\":2,"+
			"\"eyebrowY\":2,"+
			"\"eye\":\"eye_011\","+
			"\"eyeScale\":3,"+
			"\"eyeRotate\":5,"+
			"\"eyeX\":3,"+
			"\"eyeY\":2,"+
			"\"nose\":\"nose_009\","+
			"\"noseScale\":4,"+
			"\"noseY\":2,"+
			"\"mouth\":\"mouth_015\","+
			"\"mouthScale\":3,"+
			"\"mouthY\":5,"+
			"\"bodyHeight\":63,"+
			"\"bodyBuild\":63" + "}",
			"{\"face\":\"face_oval_01\","+
			"\"faceColor\":6,"+
			"\"hairFront\":\"hair_28_front\","+
			"\"hairBack\":\"hair_28_back\","+
			"\"hairColor\":6,"+
			"\"eyebrow\":\"eyeblow_006\","+
			"\"eyebrowScale\":3,"+
			"\"eyebrowRotate\":5,"+
			"\"eyebrowX\":2,"+
			"\"eyebrowY\":2,"+
			"\"eye\":\"eye_006\","+
			"\"eyeScale\":4,"+
			"\"eyeRotate\":4,"+
			"\"eyeX\":4,"+
			"\"eyeY\":2,"+
			"\"nose\":\"nose_002\","+
			"\"noseScale\":3,"+
			"\"noseY\":2,"+
			"\"mouth\":\"mouth_014\","+
			"\"mouthScale\":4,"+
			"\"mouthY\":6,"+
			"\"bodyHeight\":63,"+
			"\"bodyBuild\":63,"+
			"\"accessory_1\":\"ear001\"" + "}",
			"{\"face\":\"face_round_01\","+
			"\"faceColor\":3,"+
			"\"hairFront\":\"hair_14_front\","+
			"\"hairBack\":\"hair_14_back\","+
			"\"hairColor\":0,"+
			"\"eyebrow\":\"eyeblow_003\","+
			"\"eyebrowScale\":3,"+
			"\"eyebrowRotate\":5,"+
			"\"eyebrowX\":2,"+
			"\"eyebrowY\":2,"+
			"\"eye\":\"eye_012\","+
			"\"eyeScale\":4,"+
			"\"eyeRotate\":4,"+
			"\"eyeX\":4,"+
			"\"eyeY\":2,"+
			"\"nose\":\"nose_007\","+
			"\"noseScale\":3,"+
			"\"noseY\":2,"+
			"\"mouth\":\"mouth_017\","+
			"\"mouthScale\":4,"+
			"\"mouthY\":6,"+
			"\"bodyHeight\":63,"+
			"\"bodyBuild\":63,"+
			"\"accessory_1\":\"ear001\"" + "}",
			"{\"face\":\"face_oval_02\","+
			"\"faceColor\":0,"+
			"\"hairFront\":\"hair_04_front\","+
			"\"hairBack\":\"hair_04_back\","+
			"\"hairColor\":2,"+
			"\"eyebrow\":\"eyeblow_008\","+
			"\"eyebrowScale\":3,"+
			"\"eyebrowRotate\":5,"+
			"\"eyebrowX\":2,"+
			"\"eyebrowY\":2,"+
			"\"eye\":\"eye_021\","+
			"\"eyeScale\":4,"+
			"\"eyeRotate\":5,"+
			"\"eyeX\":4,"+
			"\"eyeY\":2,"+
			"\"nose\":\"nose_004\","+
			"\"noseScale\":5,"+
			"\"noseY\":2,"+
			"\"mouth\":\"mouth_018\","+
			"\"mouthScale\":4,"+
			"\"mouthY\":4,"+
			"\"bodyHeight\":63,"+
			"\"bodyBuild\":63,"+
			"\"accessory_1\":\"ear003\"" + "}",
			"{\"face\":\"face_round_01\","+
			"\"faceColor\":2,"+
			"\"hairFront\":\"hair_13_front\","+
			"\"hairBack\":\"hair_13_back\","+
			"\"hairColor\":6,"+
			"\"eyebrow\":\"eyeblow_009\","+
			"\"eyebrowScale\":2,"+
			"\"eyebrowRotate\":3,"+
			"\"eyebrowX\":2,"+
			"\"eyebrowY\":2,"+
			"\"eye\":\"eye_007\","+
			"\"eyeScale\":3,"+
			"\"eyeRotate\":4,"+
			"\"eyeX\":4,"+
			"\"eyeY\":2,"+
			"\"nose\":\"nose_012\","+
			"\"noseScale\":3,"+
			"\"noseY\":1,"+
			"\"mouth\":\"mouth_004\","+
			"\"mouthScale\":5,"+
			"\"mouthY\":5,"+
			"\"bodyHeight\":63,"+
			"\"bodyBuild\":63,"+
			"\"accessory_1\":\"teak001\","+
			"\"accessory_2\":\"ear003\"" + "}",
			"{\"face\":\"face_oval_02\","+
			"\"faceColor\":1,"+
			"\"hairFront\":\"hair_07_front\","+
			"\"hairBack\":\"hair_07_back\","+
			"\"hairColor\":3,"+
			"\"eyebrow\":\"eyeblow_001\","+
			"\"eyebrowScale\":2,"+
			"\"eyebrowRotate\":5,"+
			"\"eyebrowX\":2,"+
			"\"eyebrowY\":2,"+
			"\"eye\":\"eye_001\","+
			"\"eyeScale\":3,"+
			"\"eyeRotate\":5,"+
			"\"eyeX\":3,"+
			"\"eyeY\":2,"+
			"\"nose\":\"nose_001\","+
			"\"noseScale\":4,"+
			"\"noseY\":2,"+
			"\"mouth\":\"mouth_007\","+
			"\"mouthScale\":3,"+
			"\"mouthY\":4,"+
			"\"bodyHeight\":63,"+
			"\"bodyBuild\":63,"+
			"\"accessory_1\":\"ear001\"" + "}",
			"{\"face\":\"face_oval_01\","+
			"\"faceColor\":3,"+
			"\"hairFront\":\"hair_22_front\","+
			"\"hairBack\":\"hair_22_back\","+
			"\"hairColor\":0,"+
			"\"eyebrow\":\"eyeblow_008\","+
			"\"eyebrowScale\":2,"+
			"\"eyebrowRotate\":5,"+
			"\"eyebrowX\":2,"+
			"\"eyebrowY\":2,"+
			"\"eye\":\"eye_015\","+
			"\"eyeScale\":3,"+
			"\"eyeRotate\":5,"+
			"\"eyeX\":4,"+
			"\"eyeY\":2,"+
			"\"nose\":\"nose_010\","+
			"\"noseScale\":4,"+
			"\"noseY\":2,"+
			"\"mouth\":\"mouth_016\","+
			"\"mouthScale\":3,"+
			"\"mouthY\":5,"+
			"\"bodyHeight\":63,"+
			"\"bodyBuild\":63,"+
			"\"accessory_1\":\"ear002\"" + "}",
			"{\"face\":\"face_round_01\","+
			"\"faceColor\":1,"+
			"\"hairFront\":\"hair_15_front\","+
			"\"hairBack\":\"hair_15_back\","+
			"\"hairColor\":0,"+
			"\"eyebrow\":\"eyeblow_009\","+
			"\"eyebrowScale\":3,"+
			"\"eyebrowRotate\":5,"+
			"\"eyebrowX\":2,"+
			"\"eyebrowY\":2,"+
			"\"eye\":\"eye_008\","+
			"\"eyeScale\":4,"+
			"\"eyeRotate\":5,"+
			"\"eyeX\":4,"+
			"\"eyeY\":2,"+
			"\"nose\":\"nose_009\","+
			"\"noseScale\":4,"+
			"\"noseY\":2,"+
			"\"mouth\":\"mouth_012\","+
			"\"mouthScale\":3,"+
			"\"mouthY\":5,"+
			"\"bodyHeight\":63,"+
			"\"bodyBuild\":63,"+
			"\"accessory_1\":\"teak001\"" + "}",
			"{\"face\":\"face_oval_02\","+
			"\"faceColor\":3,"+
			"\"hairFront\":\"hair_04_front\","+
			"\"hairBack\":\"hair_04_back\","+
			"\"hairColor\":0,"+
			"\"eyebrow\":\"eyeblow_001\","+
			"\"eyebrowScale\":2,"+
			"\"eyebrowRotate\":5,"+
			"\"eyebrowX\":2,"+
			"\"eyebrowY\":2,"+
			"\"eye\":\"eye_017\","+
			"\"eyeScale\":4,"+
			"\"eyeRotate\":5,"+
			"\"eyeX\":5,"+
			"\"eyeY\":2,"+
			"\"nose\":\"nose_001\","+
			"\"noseScale\":4,"+
			"\"noseY\":2,"+
			"\"mouth\":\"mouth_010\","+
			"\"mouthScale\":4,"+
			"\"mouthY\":4,"+
			"\"bodyHeight\":63,"+
			"\"bodyBuild\":63,"+
			"\"accessory_1\":\"ear001\","+
			"\"accessory_2\":\"scar001\"" + "}",
			"{\"face\":\"face_oval_02\","+
			"\"faceColor\":0,"+
			"\"hairFront\":\"hair_19_front\","+
			"\"hairBack\":\"hair_19_back\","+
			"\"hairColor\":7,"+
			"\"eyebrow\":\"eyeblow_006\","+
			"\"eyebrowScale\":2,"+
			"\"eyebrowRotate\":5,"+
			"\"eyebrowX\":3,"+
			"\"eyebrowY\":2,"+
			"\"eye\":\"eye_017\","+
			"\"eyeScale\":4,"+
			"\"eyeRotate\":5,"+
			"\"eyeX\":5,"+
			"\"eyeY\":2,"+
			"\"nose\":\"nose_005\","+
			"\"noseScale\":3,"+
			"\"noseY\":2,"+
			"\"mouth\":\"mouth_008\","+
			"\"mouthScale\":4,"+
			"\"mouthY\":5,"+
			"\"bodyHeight\":63,"+
			"\"bodyBuild\":63,"+
			"\"accessory_1\":\"ear003\"" + "}",
			"{\"face\":\"face_square_01\","+
			"\"faceColor\":3,"+
			"\"hairFront\":\"hair_18_front\","+
			"\"hairBack\":\"hair_18_back\","+
			"\"hairColor\":7,"+
			"\"eyebrow\":\"eyeblow_006\","+
			"\"eyebrowScale\":3,"+
			"\"eyebrowRotate\":5,"+
			"\"eyebrowX\":2,"+
			"\"eyebrowY\":2,"+
			"\"eye\":\"eye_014\","+
			"\"eyeScale\":4,"+
			"\"eyeRotate\":4,"+
			"\"eyeX\":4,"+
			"\"eyeY\":2,"+
			"\"nose\":\"nose_006\","+
			"\"noseScale\":3,"+
			"\"noseY\":2,"+
			"\"mouth\":\"mouth_012\","+
			"\"mouthScale\":4,"+
			"\"mouthY\":6,"+
			"\"bodyHeight\":63,"+
			"\"bodyBuild\":63,"+
			"\"accessory_1\":\"teak001\","+
			"\"accessory_2\":\"ear003\"" + "}",
			"{\"face\":\"face_oval_01\","+
			"\"faceColor\":2,"+
			"\"hairFront\":\"hair_27_front\","+
			"\"hairBack\":\"hair_27_back\","+
			"\"hairColor\":1,"+
			"\"eyebrow\":\"eyeblow_008\","+
			"\"eyebrowScale\":3,"+
			"\"eyebrowRotate\":5,"+
			"\"eyebrowX\":2,"+
			"\"eyebrowY\":2,"+
			"\"eye\":\"eye_010\","+
			"\"eyeScale\":4,"+
			"\"eyeRotate\":4,"+
			"\"eyeX\":4,"+
			"\"eyeY\":2,"+
			"\"nose\":\"nose_002\","+
			"\"noseScale\":3,"+
			"\"noseY\":2,"+
			"\"mouth\":\"mouth_007\","+
			"\"mouthScale\":4,"+
			"\"mouthY\":5,"+
			"\"bodyHeight\":63,"+
			"\"bodyBuild\":63,"+
			"\"accessory_1\":\"teak001\"" + "}",
			"{\"face\":\"face_oval_01\","+
			"\"faceColor\":4,"+
			"\"hairFront\":\"hair_27_front\","+
			"\"hairBack\":\"hair_27_back\","+
			"\"hairColor\":5,"+
			"\"eyebrow\":\"eyeblow_008\","+
			"\"eyebrowScale\":3,"+
			"\"eyebrowRotate\":5,"+
			"\"eyebrowX\":2,"+
			"\"eyebrowY\":2,"+
			"\"eye\":\"eye_012\","+
			"\"eyeScale\":4,"+
			"\"eyeRotate\":4,"+
			"\"eyeX\":4,"+
			"\"eyeY\":2,"+
			"\"nose\":\"nose_001\","+
			"\"noseScale\":3,"+
			"\"noseY\":2,"+
			"\"mouth\":\"mouth_017\","+
			"\"mouthScale\":4,"+
			"\"mouthY\":5,"+
			"\"bodyHeight\":63,"+
			"\"bodyBuild\":63,"+
			"\"accessory_1\":\"tatto002\","+
			"\"accessory_2\":\"ear002\"" + "}",
		};


		/// <summary>
		/// Order matters here: ProcOperate applies any button decision and mode switch first, so
		/// the flags pushed below already match the new mode_ and editMode_ in the same frame.
		/// </summary>
		public void Update() {

			//　操作対象を決定する.
			ProcOperate();

			//ボディーパーツメニュー.
			if (menu_ != null) {
				// Display and operate flags are pushed again every frame, so a change to mode_ or
				// editMode_ takes effect on the next Update without an explicit SetDisp call.
				menu_.SetDisp(isDisp_ && mode_ == Mode.Edit);
				menu_.SetOperate(isOperate_ && mode_ == Mode.Edit);
				menu_.Update();
			}

			//アクセサリメニュー.
			if (acceMenu_ != null) {
				acceMenu_.SetDisp(isDisp_ && mode_ == Mode.Accessory);
				acceMenu_.SetOperate(isOperate_ && mode_ == Mode.Accessory);
				acceMenu_.Update();
			}

			//フェイス編集メニュー.
			if (face_ != null) {
				// Unlike SetDisp and SetOperate, this per-frame pass also requires mode_ ==
				// Mode.Edit for the three edit submenus, so these are the values that hold in
				// steady state.
				face_.SetDisp(isDisp_ && editMode_ == EditMode.Face && mode_ == Mode.Edit);
				face_.SetOperate(isOperate_ && editMode_ == EditMode.Face && mode_ == Mode.Edit);
				face_.Update();
			}

			//ボディー編集メニュー.
			if (body_ != null) {
				body_.SetDisp(isDisp_ && editMode_ == EditMode.Body && mode_ == Mode.Edit);
				body_.SetOperate(isOperate_ && editMode_ == EditMode.Body && mode_ == Mode.Edit);
				body_.Update();
			}

			//アクセサリ編集メニュー.
			if (acce_ != null) {
				acce_.SetDisp(isDisp_ && editMode_ == EditMode.Acce && mode_ == Mode.Edit);
				acce_.SetOperate(isOperate_ && editMode_ == EditMode.Acce && mode_ == Mode.Edit);
				acce_.Update();
			}

			//アクセサリ選択メニュー.
			if (acceSet_ != null) {
				acceSet_.SetDisp(isDisp_ && mode_ == Mode.Accessory);
				acceSet_.SetOperate(isOperate_ && mode_ == Mode.Accessory);
				acceSet_.Update();
			}

			//シーン内モデルを毎フレーム表示状態に反映する.
			SetupDisp();
		}

		/// <summary>
		/// isReedit chooses between the player's saved face and a default face, and isAccessorySet
		/// chooses the starting mode. Every menu is created and initialised before the model,
		/// because RestoreAvatarProp and RestoreAvatarBodyProp read face_, body_ and the model's
		/// face data together.
		/// </summary>
		public void Init(bool isReedit, bool isAccessorySet) {
			isReedit_ = isReedit;
			isAccessorySet_ = isAccessorySet;

			//ボディーパーツメニュー.
			menu_ = new AvatarEditMenu();
			// This asserts right after a constructor call, which in C# never yields null, so the
			// check cannot fail.
			solritor.Debug.Assert(menu_ != null);
			menu_.Init();

			//アクセサリメニュー.
			acceMenu_ = new AvatarAcceMenu();
			solritor.Debug.Assert(acceMenu_ != null);
			acceMenu_.Init(player_);

			//フェイス編集メニュー.
			face_ = new AvatarEditFace();
			solritor.Debug.Assert(face_ != null);
			face_.Init();

			//ボディー編集メニュー.
			body_ = new AvatarEditBody();
			solritor.Debug.Assert(body_ != null);
			body_.Init();

			//アクセサリ編集メニュー.
			acce_ = new AvatarEditAccessory();
			solritor.Debug.Assert(acce_ != null);
			acce_.Init();

			//アクセサリ選択メニュー.
			acceSet_ = new AvatarAcceSetting();
			solritor.Debug.Assert(acceSet_ != null);
			acceSet_.Init();

			//アバターモデル.
			model_ = new AvatarModel(player_, null, 0);
			solritor.Debug.Assert(model_ != null);
			//編集中ならアバター顔データセット設定された物をモデルへセットアップ.
			if (isReedit_) {
				//保有しているアバター顔データをセットアップ.
				model_.SetFaceData(player_.FaceData);
			}
			else {
				//初期アバター顔データをセットアップ.
				SetDefaultFaceData();
			}
			//待機アニメーションさせる.
			model_.StartAnim(BattleModel.AnimType.Wait);

			//フェイス編集メニュー選択位置.
			faceSelect_ = 0;

			// Sets faceSelect_ from the model's current part for face_'s mode, replacing the 0
			// assigned just above.
			RestoreAvatarProp();
			// Copies the model's BodyHeight and BodyBuild into the body_ sliders, so a re-edit
			// starts from the saved body values.
			RestoreAvatarBodyProp();

			// Puts the editor on the face-line page with the cursor on the current part, and sets
			// editMode_ to Face.
			ChangeToFace(AvatarEditFace.MODE.FACE);

			//初期装備を済ましていれば装備メニューにする.
			if (!isAccessorySet_)
			{
				// Without the accessory step done the editor starts in Mode.Edit; otherwise it
				// opens directly in Mode.Accessory.
				ChangeMode(Mode.Edit);
			}
			else
			{
				ChangeMode(Mode.Accessory);
			}

			//初期設定.
			SetDisp(false);
			// The scene starts hidden and inoperable; SetupDisp still places the model, so a later
			// SetDisp(true) shows it already in position.
			SetOperate(false);
			SetupDisp();
			// Starts the background music as the last step of Init; Term stops it first.
			PlayBGM(true);
		}

		/// <summary>
		/// Stops the music, then releases the model and every menu and sets each field to null, so
		/// a second Term call does nothing. Update dereferences menu_, face_ and model_ inside
		/// ProcOperate, so it must not run after Term.
		/// </summary>
		public void Term() {
			PlayBGM(false);

			//アバターモデル.
			if (model_ != null) {
				// PreDestroy is called on the model, while the menus are released through their
				// own Term.
				model_.PreDestroy();
				model_ = null;
			}

			//アクセサリ編集メニュー.
			if (acce_ != null) {
				acce_.Term();
				acce_ = null;
			}

			//ボディー編集メニュー.
			if (body_ != null) {
				body_.Term();
				body_ = null;
			}

			//フェイス編集メニュー.
			if (face_ != null) {
				face_.Term();
				face_ = null;
			}

			//ボディーパーツメニュー.
			if (menu_ != null) {
				menu_.Term();
				menu_ = null;
			}

			//アクセサリメニュー.
			if (acceMenu_ != null)
			{
				acceMenu_.Term();
				acceMenu_ = null;
			}

			//アクセサリ選択メニュー.
			if (acceSet_ != null)
			{
				acceSet_.Term();
				acceSet_ = null;
			}
		}
		
		//BGM再生.
		public void PlayBGM(bool isPlay) {
			// The saved BGM_OFF option overrides a play request, so PlayBGM(true) with that option
			// set takes the stop branch.
			isPlay = isPlay && !GameSave.GetOption("BGM_OFF");
			if (isPlay) {
				// Plays SD_BGM08 looping at volume 0.5; the third argument is 0.0f on play, while
				// stop below passes 0.2f.
				SoundManager.Play("SD_BGM08", null, 0.0f).Loop(true).Volume(0.5f);
			}
			else {
				SoundManager.Stop("SD_BGM08", 0.2f);
			}
		}

		//UI操作禁止.
		public void SetUIEnable(bool isUIEnable) {

			//ボディーパーツメニュー.
			if (menu_ != null) {
				// Every edit-mode submenu gets the same flag regardless of editMode_; only mode_
				// splits the two groups.
				menu_.SetUIEnable(isUIEnable && mode_ == Mode.Edit);
			}

			//アクセサリメニュー.
			if (acceMenu_ != null)
			{
				acceMenu_.SetUIEnable(isUIEnable && mode_ == Mode.Accessory);
			}

			//フェイス編集メニュー.
			if (face_ != null) {
				face_.SetUIEnable(isUIEnable && mode_ == Mode.Edit);
			}

			//ボディー編集メニュー.
			if (body_ != null) {
				body_.SetUIEnable(isUIEnable && mode_ == Mode.Edit);
			}

			//アクセサリ編集メニュー.
			if (acce_ != null) {
				acce_.SetUIEnable(isUIEnable && mode_ == Mode.Edit);
			}

			//アクセサリ選択メニュー.
			if (acceSet_ != null) {
				acceSet_.SetUIEnable(isUIEnable && mode_ == Mode.Accessory);
			}
		}

		//表示中フラグを設定.
		public void SetDisp(bool isDisp) {
			// Delegates with isImmediately = false, which each menu and the model receive
			// unchanged.
			SetDisp(isDisp, false);
		}

		/// <summary>
		/// Stores isDisp_ and pushes it to every menu and to the model. face_, body_ and acce_ are
		/// gated here only by editMode_; Update adds the mode_ check on the next frame.
		/// </summary>
		public void SetDisp(bool isDisp, bool isImmediately) {
			isDisp_ = isDisp;

			//ボディーパーツメニュー.
			if (menu_ != null) {
				menu_.SetDisp(isDisp_ && mode_ == Mode.Edit, isImmediately);
			}

			//アクセサリメニュー.
			if (acceMenu_ != null) {
				acceMenu_.SetDisp(isDisp_ && mode_ == Mode.Accessory, isImmediately);
			}

			//フェイス編集メニュー.
			if (face_ != null) {
				face_.SetDisp(isDisp_ && editMode_ == EditMode.Face, isImmediately);
			}

			//ボディー編集メニュー.
			if (body_ != null) {
				body_.SetDisp(isDisp_ && editMode_ == EditMode.Body, isImmediately);
			}

			//アクセサリ編集メニュー.
			if (acce_ != null) {
				acce_.SetDisp(isDisp_ && editMode_ == EditMode.Acce, isImmediately);
			}

			//アクセサリ選択メニュー.
			if (acceSet_ != null) {
				acceSet_.SetDisp(isDisp_ && mode_ == Mode.Accessory, isImmediately);
			}
			//アバターモデル.
			if (model_ != null) {
				// The model follows isDisp_ directly, with no mode gating, so it is visible in
				// both modes.
				model_.SetDisp(isDisp_, isImmediately);
			}
		}

		//操作可能状態フラグを設定.
		public void SetOperate(bool isOperate) {
			// Stores isOperate_ for Update and pushes it now. Submenus are gated the same way as
			// in SetDisp: by mode_ for the top menus and acceSet_, and by editMode_ alone for the
			// edit submenus.
			isOperate_ = isOperate;

			//ボディーパーツメニュー.
			if (menu_ != null) {
				menu_.SetOperate(isOperate_ && mode_ == Mode.Edit);
			}

			//アクセサリメニュー.
			if (acceMenu_ != null)
			{
				acceMenu_.SetOperate(isOperate_ && mode_ == Mode.Accessory);
			}

			//フェイス編集メニュー.
			if (face_ != null) {
				face_.SetOperate(isOperate_ && editMode_ == EditMode.Face);
			}

			//ボディー編集メニュー.
			if (body_ != null) {
				body_.SetOperate(isOperate_ && editMode_ == EditMode.Body);
			}

			//アクセサリ編集メニュー.
			if (acce_ != null) {
				acce_.SetOperate(isOperate_ && editMode_ == EditMode.Acce);
			}

			//アクセサリ選択メニュー.
			if (acceSet_ != null) {
				acceSet_.SetOperate(isOperate_ && mode_ == Mode.Accessory);
			}
		}

		/// <summary>
		/// Maps navigation bar buttons to sequence transitions. The current sequence is cast to
		/// AvatarEditSeqObj, which throws InvalidCastException if another sequence is current.
		/// Buttons other than BACK and DECIDE are ignored.
		/// </summary>
		public void DoHomeNaviBarButtonCommand(HomeNaviBar.BTN_ID id) {
			if (id == HomeNaviBar.BTN_ID.BACK) {
				// Going back from a re-edit ends the editor, while going back from a first-time
				// edit returns to the profile step.
				if (isReedit_) {
					AvatarEditSeqObj avatarEditSeqObj = (AvatarEditSeqObj)SequenceMng.GetInstance().GetCurrentSequence();
					avatarEditSeqObj.ChangeToEnd();
				}
				else {
					AvatarEditSeqObj avatarEditSeqObj = (AvatarEditSeqObj)SequenceMng.GetInstance().GetCurrentSequence();
					avatarEditSeqObj.ChangeToProfile();
				}
			}
			else if (id == HomeNaviBar.BTN_ID.DECIDE) {
				// DECIDE moves to the confirmation step in both edit cases.
				AvatarEditSeqObj avatarEditSeqObj = (AvatarEditSeqObj)SequenceMng.GetInstance().GetCurrentSequence();
				avatarEditSeqObj.ChangeToConfirm();
			}
		}

		//アバターモデルの状態をチェック.
		public void ObserveAvatarModel() {
			if (model_ != null && model_.IsHierarchyChanged()) {
				model_.SetDisp(isDisp_, true);
				model_.SetHierarchyChanged(false);
			}
		}

		//職業に応じた初期装備をアバターへ反映する.
		public void ApplyPlayerJobToAvatarEquipment() {
			// Sets up the player's initial equipment by job, passing true as the second argument,
			// then has the model reload equipment from the player. Nothing happens while player_
			// or model_ is null.
			if (player_ != null && model_ != null) {
				PlayerDataHelper.SetupInitialEquipmentByJob(player_, true);
				model_.RefreshEquipment(player_);
			}
		}

		//アバター初期データ作成.
		public void SetDefaultFaceData() {
			// Picks a starting face and writes it into both player_.FaceData and the model. A face
			// string supplied by the AvatarProfileName object wins; next comes its faceNo if that
			// is flagged and in range; otherwise a random table entry is used.
			if (player_ != null && model_ != null) {
				string face = string.Empty;
				int faceNo = -1;
				// The lookup is by GameObject name; when no object has that name, both face and
				// faceNo keep their defaults and a random entry is used.
				GameObject avatarProfileName = GameObject.Find("AvatarProfileName_");
				if (avatarProfileName) {
					AvatarProfileName profileName = avatarProfileName.GetComponent<AvatarProfileName>();
					if (profileName) {
						if (profileName.isFaceNo) {
							faceNo = profileName.faceNo;
						}
						// An empty faceData on the component is treated as not supplied.
						if (profileName.faceData != string.Empty) {
							face = profileName.faceData;
						}
					}
				}
				// A supplied face string skips both default tables and is parsed as is.
				if (face != string.Empty) {
				}
				else if (player_.Gender == PlayerGender.Male) {
					// Out-of-range numbers fall back to random, e.g. faceNo 25 with 20 male
					// entries gives Random.Range(0, 20), whose int form returns 0..19 with the
					// upper bound excluded. Any gender other than Male takes the female table.
					if (faceNo < 0 || faceNo >= maleFaceDefault_.Length) {
						faceNo = UnityEngine.Random.Range(0, maleFaceDefault_.Length);
					}
					face = maleFaceDefault_[faceNo];
					Debug.Log("maleFaceDefault:" + faceNo);
				}
				else {
					if (faceNo < 0 || faceNo >= femaleFaceDefault_.Length) {
						faceNo = UnityEngine.Random.Range(0, femaleFaceDefault_.Length);
					}
					face = femaleFaceDefault_[faceNo];
					Debug.Log("femaleFaceDefault:" + faceNo);
				}
				Debug.Log(face);
				// MiniJSON turns the string into a dictionary, ParseFace fills player_.FaceData
				// from it, and the model is then given that same face data.
				PlayerDataHelper.ParseFace(player_.FaceData, (IDictionary)MiniJSON.Json.Deserialize(face));
				model_.SetFaceData(player_.FaceData);
			}
		}

		//アバター顔データ取得.
		public AFLFaceData GetAvatarFaceData() {
			// Returns null before Init or after Term, when there is no model.
			if (model_ != null) {
				return model_.GetFaceData();
			}
			return null;
		}

		/// <summary>
		/// Returns the PlayerData passed to the constructor; it is never replaced.
		/// </summary>
		public PlayerData GetPlayer()
		{
			return player_;
		}

		//フェイス編集メニュー　操作内容の決定.
		private void ProcOperate() {

			// isFound is shared by both handlers. The accessory handler runs only if the edit
			// handler found nothing, and each handler returns early outside its own mode, so only
			// one of them acts per frame.
			bool isFound = false;

			//編集メインメニュー　ボタン決定処理.
			EditModeButtonDecideProc(ref isFound);
			if(!isFound)
			{
				//アクセサリメインメニュー　ボタン決定処理.
				AccessoryModeButtonDecideProc(ref isFound);
			}

			//編集メインメニュー　ボタン操作不可設定処理.
			if (mode_ == Mode.Edit)
			{
				// The menu_ button for the current face part mode is disabled. Its id is MODE_FACE
				// plus the numeric face mode, e.g. face mode 2 disables MODE_FACE + 2, and the
				// body and accessory buttons stay enabled.
				if (editMode_ == EditMode.Face)
				{
					for (int ii = (int)AvatarEditMenu.BTN_ID.MODE_FACE; ii <= (int)AvatarEditMenu.BTN_ID.MODE_MOUTH; ii++)
					{
						menu_.SetButtonOperate((AvatarEditMenu.BTN_ID)ii, ii != (int)AvatarEditMenu.BTN_ID.MODE_FACE + (int)face_.GetMode());
					}
					menu_.SetButtonOperate(AvatarEditMenu.BTN_ID.MODE_BODY, true);
					menu_.SetButtonOperate(AvatarEditMenu.BTN_ID.MODE_ACCE, true);
				}
				else if (editMode_ == EditMode.Body)
				{
					// In body editing all face part buttons are enabled and only MODE_BODY is
					// disabled; accessory editing mirrors this with MODE_ACCE.
					for (int ii = (int)AvatarEditMenu.BTN_ID.MODE_FACE; ii <= (int)AvatarEditMenu.BTN_ID.MODE_MOUTH; ii++)
					{
						menu_.SetButtonOperate((AvatarEditMenu.BTN_ID)ii, true);
					}
					menu_.SetButtonOperate(AvatarEditMenu.BTN_ID.MODE_BODY, false);
					menu_.SetButtonOperate(AvatarEditMenu.BTN_ID.MODE_ACCE, true);
				}
				else if (editMode_ == EditMode.Acce)
				{
					for (int ii = (int)AvatarEditMenu.BTN_ID.MODE_FACE; ii <= (int)AvatarEditMenu.BTN_ID.MODE_MOUTH; ii++)
					{
						menu_.SetButtonOperate((AvatarEditMenu.BTN_ID)ii, true);
					}
					menu_.SetButtonOperate(AvatarEditMenu.BTN_ID.MODE_BODY, true);
					menu_.SetButtonOperate(AvatarEditMenu.BTN_ID.MODE_ACCE, false);
				}

				//フェイスメインメニュー　ボタン操作不可設定処理.
				if (editMode_ == EditMode.Face)
				{
					//現在の選択位置とボタンが一致していれば選択済みにする.
					int selectPage = faceSelect_ / 8;
					// faceSelect_ is a global index with 8 slots per page, e.g. 11 gives page 1
					// and offset 3. The button whose raw id equals the offset is disabled only
					// while the face menu shows that same page.
					int selectOffset = faceSelect_ % 8;
					int currentPage = face_.GetPage();
					for (int ii = (int)AvatarEditFace.BTN_ID.PART_1; ii <= (int)AvatarEditFace.BTN_ID.PART_8; ii++)
					{
						face_.SetButtonOperate((AvatarEditFace.BTN_ID)ii, !(currentPage == selectPage && ii == selectOffset));
					}

					//現在の顔に対する状態を参照.
					AFLFaceData faceData = model_.GetFaceData();
					// Only face-line and hair modes have colour rows; the colour button COLOR_1 +
					// colour number is disabled, e.g. HairColor 3 disables COLOR_1 + 3.
					switch (face_.GetMode())
					{
						case AvatarEditFace.MODE.FACE:
							{
								int colorNo = faceData.FacelineColor;
								for (int ii = (int)AvatarEditFace.BTN_ID.COLOR_1; ii <= (int)AvatarEditFace.BTN_ID.COLOR_8; ii++)
								{
									face_.SetButtonOperate((AvatarEditFace.BTN_ID)ii, ii != (int)AvatarEditFace.BTN_ID.COLOR_1 + colorNo);
								}
							}
							break;
						case AvatarEditFace.MODE.HAIR:
							{
								int colorNo = faceData.HairColor;
								for (int ii = (int)AvatarEditFace.BTN_ID.COLOR_1; ii <= (int)AvatarEditFace.BTN_ID.COLOR_8; ii++)
								{
									face_.SetButtonOperate((AvatarEditFace.BTN_ID)ii, ii != (int)AvatarEditFace.BTN_ID.COLOR_1 + colorNo);
								}
							}
							break;
					}
				}

				//ボディーの設定を覚える.
				PreserveAvatarBodyProp();

				//アクセサリーメニュー　表示設定.
				if (editMode_ == EditMode.Acce)
				{
					//各アイコンの表示状態を更新.
					AFLFaceData faceData = model_.GetFaceData();
					// For each of the 8 slots on the shown accessory page, the part at index page
					// * 8 + slot is checked against the worn list, e.g. page 1, slot 2 looks up
					// index 10. Both buttons of the slot, ii and ii + 8, then show that state.
					for (int ii = 0; ii <= (int)AvatarEditAccessory.BTN_ID.ACCE_8 - (int)AvatarEditAccessory.BTN_ID.ACCE_1; ii++)
					{
						int accessoryIndex = ii + 8;
						int page = acce_.GetPage();
						int accessoryNumber = acce_.GetSelectPartsNo(8 * page + ii);
						bool valid = faceData.AccessoryTypes.Contains(accessoryNumber);
						acce_.SetButtonPress((AvatarEditAccessory.BTN_ID)ii, valid);
						acce_.SetButtonPress((AvatarEditAccessory.BTN_ID)accessoryIndex, valid);
					}
				}
			}
			//アクセサリメインメニュー　ボタン操作不可設定処理.
			else if(mode_ == Mode.Accessory)
			{
				// Disables the accessory menu button for acceSet_'s current mode, counted from
				// MODE_HEAD in the same way as the face mode buttons.
				for (int ii = (int)AvatarAcceMenu.BTN_ID.MODE_HEAD; ii <= (int)AvatarAcceMenu.BTN_ID.MODE_INNER; ii++)
				{
					acceMenu_.SetButtonOperate((AvatarAcceMenu.BTN_ID)ii, ii != (int)AvatarAcceMenu.BTN_ID.MODE_HEAD + (int)acceSet_.GetMode());
				}
			}
		}

		//　編集メインメニュー　ボタン決定処理.
		private void EditModeButtonDecideProc(ref bool isFound)
		{
			// Handles at most one decided button per call, in a fixed order: mode buttons, part
			// buttons, colour buttons, adjust buttons, face page buttons, accessory buttons,
			// accessory page buttons. Each group sets isFound and returns, so later groups are not
			// checked in that frame.
			if (mode_ != Mode.Edit)
			{
				return;
			}
			for (int ii = 0; ii < (int)AvatarEditMenu.BTN_ID.BTN_MAX; ii++)
			{
				//ボタンが決定したか.
				if (menu_.IsButtonDecide((AvatarEditMenu.BTN_ID)ii))
				{
					//ボタン表示の回復.
					menu_.ResetAllButton();
					isFound = true;
					SoundManager.Play("KET01");

					//選択モード切替.
					if (ii >= (int)AvatarEditMenu.BTN_ID.MODE_FACE && ii <= (int)AvatarEditMenu.BTN_ID.MODE_MOUTH)
					{
						// Mode buttons map to face modes by offset, e.g. MODE_FACE + 3 opens
						// AvatarEditFace.MODE.FACE + 3; MODE_BODY and MODE_ACCE switch editors
						// instead.
						ChangeToFace((AvatarEditFace.MODE)((int)AvatarEditFace.MODE.FACE + ii - (int)AvatarEditMenu.BTN_ID.MODE_FACE));
					}
					else if (ii == (int)AvatarEditMenu.BTN_ID.MODE_BODY)
					{
						ChangeToBody();
					}
					else if (ii == (int)AvatarEditMenu.BTN_ID.MODE_ACCE)
					{
						ChangeToAccessory();
					}

					break;
				}
			}
			if (isFound)
			{
				return;
			}

			//フェイスメインメニュー　ボタン決定処理.
			for (int ii = (int)AvatarEditFace.BTN_ID.PART_1; ii <= (int)AvatarEditFace.BTN_ID.PART_8; ii++)
			{
				//ボタンが決定したか.
				if (face_.IsButtonDecide((AvatarEditFace.BTN_ID)ii))
				{
					//ボタン表示の回復.
					face_.ResetAllButton();
					isFound = true;
					SoundManager.Play("KET01");

					//パーツ操作.
					AFLFaceData faceData = model_.GetFaceData();
					// The chosen part index combines page and slot, e.g. page 2 and the third part
					// button give 8 * 2 + 2 = 18. GetSelectPartsNo then turns that index into the
					// part number stored in the face data.
					int selectIndex = 8 * face_.GetPage() + ii - (int)AvatarEditFace.BTN_ID.PART_1;
					int partsNo = face_.GetSelectPartsNo(selectIndex);
					switch (face_.GetMode())
					{
						case AvatarEditFace.MODE.FACE:
							faceData.FacelineType = partsNo;
							break;
						case AvatarEditFace.MODE.HAIR:
							faceData.HairType = partsNo;
							break;
						case AvatarEditFace.MODE.EYEBROW:
							faceData.EyebrowType = partsNo;
							break;
						case AvatarEditFace.MODE.EYE:
							faceData.EyeType = partsNo;
							break;
						case AvatarEditFace.MODE.NOSE:
							faceData.NoseType = partsNo;
							break;
						case AvatarEditFace.MODE.MOUTH:
							faceData.MouthType = partsNo;
							break;
					}
					// The edited face data goes back to the model at once; player_.FaceData is not
					// written here.
					model_.SetFaceData(faceData);
					//　パーツの切り替えによって髪の毛バックの有無が変わっている可能性があるので、アクセサリを入れ替える.
					if (face_.GetMode() == AvatarEditFace.MODE.FACE)
					{
						//　現在の選択状態でアクセサリを入れ替える.
						model_.RefreshAccessory(player_);
					}
					face_.SetSelectToCursor(selectIndex);
					// Remembering the index lets the per-frame pass in ProcOperate disable this
					// part's button, and lets ChangeToFace reopen the same page later.
					faceSelect_ = selectIndex;

					break;
				}
			}
			if (isFound)
			{
				return;
			}

			//フィールド・髪色編集メニュー　ボタン決定処理.
			for (int ii = (int)AvatarEditFace.BTN_ID.COLOR_1; ii <= (int)AvatarEditFace.BTN_ID.COLOR_8; ii++)
			{
				//ボタンが決定したか.
				if (face_.IsButtonDecide((AvatarEditFace.BTN_ID)ii))
				{
					//ボタン表示の回復.
					face_.ResetAllButton();
					isFound = true;
					SoundManager.Play("KET01");

					//カラー切り替え.
					AFLFaceData faceData = model_.GetFaceData();
					switch (face_.GetMode())
					{
						case AvatarEditFace.MODE.FACE:
							// The colour number is the button's offset from COLOR_1, e.g. the
							// third colour button sets 2; face-line and hair colours are the only
							// ones changed.
							faceData.FacelineColor = ii - (int)AvatarEditFace.BTN_ID.COLOR_1;
							break;
						case AvatarEditFace.MODE.HAIR:
							faceData.HairColor = ii - (int)AvatarEditFace.BTN_ID.COLOR_1;
							break;
					}
					model_.SetFaceData(faceData);

					break;
				}
			}
			if (isFound)
			{
				return;
			}

			//パーツ調整メニュー　ボタン決定処理.
			for (int ii = (int)AvatarEditFace.BTN_ID.TRS_TOP; ii <= (int)AvatarEditFace.BTN_ID.TRS_WIDTH_NEXT; ii++)
			{
				//ボタンが決定したか.
				if (face_.IsButtonDecide((AvatarEditFace.BTN_ID)ii))
				{
					//ボタン表示の回復.
					face_.ResetAllButton();
					isFound = true;
					SoundManager.Play("KET01");

					//パーツ操作.
					AFLFaceData faceData = model_.GetFaceData();
					// Each adjust button moves one value by 1 and clamps it to 0..10, e.g.
					// EyebrowY 10 stays 10 on TRS_Y_NEXT and 0 stays 0 on TRS_Y_PREV. Nose and
					// mouth handle only the Y and scale buttons; other modes leave the face data
					// unchanged.
					switch (face_.GetMode())
					{
						case AvatarEditFace.MODE.EYEBROW:
							switch ((AvatarEditFace.BTN_ID)ii)
							{
								case AvatarEditFace.BTN_ID.TRS_Y_PREV:
									faceData.EyebrowY--;
									if (faceData.EyebrowY < 0)
									{
										faceData.EyebrowY = 0;
									}
									break;
								case AvatarEditFace.BTN_ID.TRS_Y_NEXT:
									faceData.EyebrowY++;
									if (faceData.EyebrowY > 10)
									{
										faceData.EyebrowY = 10;
									}
									break;
								case AvatarEditFace.BTN_ID.TRS_SCALE_PREV:
									faceData.EyebrowScale--;
									if (faceData.EyebrowScale < 0)
									{
										faceData.EyebrowScale = 0;
									}
									break;
								case AvatarEditFace.BTN_ID.TRS_SCALE_NEXT:
									faceData.EyebrowScale++;
									if (faceData.EyebrowScale > 10)
									{
										faceData.EyebrowScale = 10;
									}
									break;
								case AvatarEditFace.BTN_ID.TRS_ROTATE_PREV:
									faceData.EyebrowRotate--;
									if (faceData.EyebrowRotate < 0)
									{
										faceData.EyebrowRotate = 0;
									}
									break;
								case AvatarEditFace.BTN_ID.TRS_ROTATE_NEXT:
									faceData.EyebrowRotate++;
									if (faceData.EyebrowRotate > 10)
									{
										faceData.EyebrowRotate = 10;
									}
									break;
								case AvatarEditFace.BTN_ID.TRS_WIDTH_PREV:
									faceData.EyebrowX--;
									if (faceData.EyebrowX < 0)
									{
										faceData.EyebrowX = 0;
									}
									break;
								case AvatarEditFace.BTN_ID.TRS_WIDTH_NEXT:
									faceData.EyebrowX++;
									if (faceData.EyebrowX > 10)
									{
										faceData.EyebrowX = 10;
									}
									break;
							}
							break;
						case AvatarEditFace.MODE.EYE:
							switch ((AvatarEditFace.BTN_ID)ii)
							{
								case AvatarEditFace.BTN_ID.TRS_Y_PREV:
									faceData.EyeY--;
									if (faceData.EyeY < 0)
									{
										faceData.EyeY = 0;
									}
									break;
								case AvatarEditFace.BTN_ID.TRS_Y_NEXT:
									faceData.EyeY++;
									if (faceData.EyeY > 10)
									{
										faceData.EyeY = 10;
									}
									break;
								case AvatarEditFace.BTN_ID.TRS_SCALE_PREV:
									faceData.EyeScale--;
									if (faceData.EyeScale < 0)
									{
										faceData.EyeScale = 0;
									}
									break;
								case AvatarEditFace.BTN_ID.TRS_SCALE_NEXT:
									faceData.EyeScale++;
									if (faceData.EyeScale > 10)
									{
										faceData.EyeScale = 10;
									}
									break;
								case AvatarEditFace.BTN_ID.TRS_ROTATE_PREV:
									faceData.EyeRotate--;
									if (faceData.EyeRotate < 0)
									{
										faceData.EyeRotate = 0;
									}
									break;
								case AvatarEditFace.BTN_ID.TRS_ROTATE_NEXT:
									faceData.EyeRotate++;
									if (faceData.EyeRotate > 10)
									{
										faceData.EyeRotate = 10;
									}
									break;
								case AvatarEditFace.BTN_ID.TRS_WIDTH_PREV:
									faceData.EyeX--;
									if (faceData.EyeX < 0)
									{
										faceData.EyeX = 0;
									}
									break;
								case AvatarEditFace.BTN_ID.TRS_WIDTH_NEXT:
									faceData.EyeX++;
									if (faceData.EyeX > 10)
									{
										faceData.EyeX = 10;
									}
									break;
							}
							break;
						case AvatarEditFace.MODE.NOSE:
							switch ((AvatarEditFace.BTN_ID)ii)
							{
								case AvatarEditFace.BTN_ID.TRS_Y_PREV:
									faceData.NoseY--;
									if (faceData.NoseY < 0)
									{
										faceData.NoseY = 0;
									}
									break;
								case AvatarEditFace.BTN_ID.TRS_Y_NEXT:
									faceData.NoseY++;
									if (faceData.NoseY > 10)
									{
										faceData.NoseY = 10;
									}
									break;
								case AvatarEditFace.BTN_ID.TRS_SCALE_PREV:
									faceData.NoseScale--;
									if (faceData.NoseScale < 0)
									{
										faceData.NoseScale = 0;
									}
									break;
								case AvatarEditFace.BTN_ID.TRS_SCALE_NEXT:
									faceData.NoseScale++;
									if (faceData.NoseScale > 10)
									{
										faceData.NoseScale = 10;
									}
									break;
							}
							break;
						case AvatarEditFace.MODE.MOUTH:
							switch ((AvatarEditFace.BTN_ID)ii)
							{
								case AvatarEditFace.BTN_ID.TRS_Y_PREV:
									faceData.MouthY--;
									if (faceData.MouthY < 0)
									{
										faceData.MouthY = 0;
									}
									break;
								case AvatarEditFace.BTN_ID.TRS_Y_NEXT:
									faceData.MouthY++;
									if (faceData.MouthY > 10)
									{
										faceData.MouthY = 10;
									}
									break;
								case AvatarEditFace.BTN_ID.TRS_SCALE_PREV:
									faceData.MouthScale--;
									if (faceData.MouthScale < 0)
									{
										faceData.MouthScale = 0;
									}
									break;
								case AvatarEditFace.BTN_ID.TRS_SCALE_NEXT:
									faceData.MouthScale++;
									if (faceData.MouthScale > 10)
									{
										faceData.MouthScale = 10;
									}
									break;
							}
							break;
					}
					model_.SetFaceData(faceData);

					break;
				}
			}
			if (isFound)
			{
				return;
			}

			//パーツページ切り替え　ボタン決定処理.
			for (int ii = (int)AvatarEditFace.BTN_ID.PAGE_PREV; ii <= (int)AvatarEditFace.BTN_ID.PAGE_NEXT; ii++)
			{
				//ボタンが決定したか.
				if (face_.IsButtonDecide((AvatarEditFace.BTN_ID)ii))
				{
					//ボタン表示の回復.
					face_.ResetAllButton();
					isFound = true;
					SoundManager.Play("KET01");

					//ページ切り替え.
					int page = face_.GetPage();
					// Page numbers wrap around, e.g. with 3 pages PAGE_PREV on page 0 goes to page
					// 2 and PAGE_NEXT on page 2 goes to page 0.
					int pageMax = face_.GetPageNum();
					if (ii == (int)AvatarEditFace.BTN_ID.PAGE_PREV)
					{
						if (--page < 0)
						{
							page = pageMax - 1;
						}
					}
					else if (ii == (int)AvatarEditFace.BTN_ID.PAGE_NEXT)
					{
						if (++page >= pageMax)
						{
							page = 0;
						}
					}
					face_.SetPage(page);

					break;
				}
			}
			if (isFound)
			{
				return;
			}

			//　アクセサリメニュー　ボタン決定処理.
			for (int ii = (int)AvatarEditAccessory.BTN_ID.ACCE_1; ii <= (int)AvatarEditAccessory.BTN_ID.ACCE_8; ii++)
			{
				// Each accessory slot has a second button at id + 8, and deciding either one
				// toggles the same part.
				int accessoryIndex = ii + 8;
				//ボタンが決定したか.
				if (acce_.IsButtonDecide((AvatarEditAccessory.BTN_ID)ii) ||
					acce_.IsButtonDecide((AvatarEditAccessory.BTN_ID)accessoryIndex) )
				{
					//ボタン表示の回復.
					acce_.ResetAllButton();
					isFound = true;
					SoundManager.Play("KET01");

					AFLFaceData faceData = model_.GetFaceData();

					//　パーツ操作.
					int selectIndex = 8 * acce_.GetPage() + ii - (int)AvatarEditAccessory.BTN_ID.ACCE_1;
					int accessoryNumber = acce_.GetSelectPartsNo(selectIndex);

					//　i番目のパーツ保持状況によって、パーツがついている状態かそうでないかをセットしなおす.
					if (faceData.AccessoryTypes.Contains(accessoryNumber))
					{
						faceData.AccessoryTypes.Remove(accessoryNumber);
					}
					else
					{
						if (faceData.AccessoryTypes.Count < 8)
						{
							faceData.AccessoryTypes.Add(accessoryNumber);
						}
					}

					model_.SetFaceData(faceData);
					// ChangeToAccessory reopens the page holding this index, e.g. 13 / 8 = page 1.
					acceSelect_ = selectIndex;

					break;
				}
			}
			if (isFound)
			{
				return;
			}

			//　アクセサリメニュー　ページボタン操作.
			for (int ii = (int)AvatarEditAccessory.BTN_ID.PAGE_PREV; ii <= (int)AvatarEditAccessory.BTN_ID.PAGE_NEXT; ii++)
			{
				if (acce_.IsButtonDecide((AvatarEditAccessory.BTN_ID)ii))
				{
					//ボタン表示の回復.
					acce_.ResetAllButton();
					isFound = true;
					SoundManager.Play("KET01");

					//ページ切り替え.
					int page = acce_.GetPage();
					// Wraps pages the same way as the face page buttons.
					int pageMax = acce_.GetPageNum();
					if (ii == (int)AvatarEditAccessory.BTN_ID.PAGE_PREV)
					{
						if (--page < 0)
						{
							page = pageMax - 1;
						}
					}
					else if (ii == (int)AvatarEditAccessory.BTN_ID.PAGE_NEXT)
					{
						if (++page >= pageMax)
						{
							page = 0;
						}
					}
					acce_.SetPage(page);

					break;
				}
			}
			if (isFound)
			{
				return;
			}
		}

		//アクセサリメインメニュー　ボタン決定処理.
		private void AccessoryModeButtonDecideProc(ref bool isFound)
		{
			// Same first-match order as the edit handler: mode buttons, slot part buttons, page
			// buttons, then equipment toggles.
			if(mode_ != Mode.Accessory)
			{
				return;
			}

			//ヘッド・フェイス・バック・ネック・インナー メインメニュー　ボタン決定処理.
			for(int ii=0; ii < (int)AvatarAcceMenu.BTN_ID.BTN_MAX; ii++)
			{
				//ボタンが決定したか.
				if(acceMenu_.IsButtonDecide((AvatarAcceMenu.BTN_ID)ii))
				{
					//ボタン表示の回復.
					acceMenu_.ResetAllButton();
					isFound = true;
					SoundManager.Play("KET01");

					//選択モード切替.
					if(ii == (int)AvatarAcceMenu.BTN_ID.MODE_HEAD)
					{
						// Each menu button opens the matching slot list; ChangeToAcceSetting also
						// moves to a start page worked out from the mode.
						ChangeToAcceSetting(AvatarAcceSetting.MODE.HEAD);
					}
					else if(ii == (int)AvatarAcceMenu.BTN_ID.MODE_FACE)
					{
						ChangeToAcceSetting(AvatarAcceSetting.MODE.FACE);
					}
					else if(ii == (int)AvatarAcceMenu.BTN_ID.MODE_BACK)
					{
						ChangeToAcceSetting(AvatarAcceSetting.MODE.BACK);
					}
					else if(ii == (int)AvatarAcceMenu.BTN_ID.MODE_NECK)
					{
						ChangeToAcceSetting(AvatarAcceSetting.MODE.NECK);
					}
					else if (ii == (int)AvatarAcceMenu.BTN_ID.MODE_INNER)
					{
						ChangeToAcceSetting(AvatarAcceSetting.MODE.INNER);
					}
					break;
				}
			}
			if(isFound)
			{
				return;
			}


			//ヘッド・フェイス・バック・ネック・インナー選択メニュー　ボタン決定処理.
			for (int ii = (int)AvatarAcceSetting.BTN_ID.PART_1; ii <= (int)AvatarAcceSetting.BTN_ID.PART_8; ii++)
			{
				//ボタンが決定したか.
				if (acceSet_.IsButtonDecide((AvatarAcceSetting.BTN_ID)ii))
				{
					//ボタン表示の回復.
					acceSet_.ResetAllButton();
					isFound = true;

					// The selected item's index is page * 8 + slot, as in the other part lists.
					int selectIndex = 8 * acceSet_.GetPage() + ii - (int)AvatarAcceSetting.BTN_ID.PART_1;

					//選択済みにする.
					if (acceSet_.GetSelectButtonIsPress((AvatarAcceSetting.BTN_ID)ii) == false)
					{
						SoundManager.Play("KET01");

						acceSet_.SetButtonPress((AvatarAcceSetting.BTN_ID)ii, true);
						acceSet_.SetSelectToCursor(selectIndex);

						//アクセサリ決定.
						player_.SetAccessory((PlayerAccessorySlot)acceSet_.GetMode(), acceSet_.GetItemID((AvatarAcceSetting.BTN_ID)ii));
					}
					else
					{
						SoundManager.Play("CANCEL01");

						acceSet_.SetButtonPress((AvatarAcceSetting.BTN_ID)ii, false);
						acceSet_.ResetCursor();

						//アクセサリ決定.
						player_.SetAccessory((PlayerAccessorySlot)acceSet_.GetMode(), string.Empty);
					}
					//アクセサリ付け替え.
					model_.RefreshAccessory(player_);

					break;
				}
			}
			if (isFound)
			{
				return;
			}

			//ヘッド・フェイス・バック・ネック・インナー ページボタン操作.
			for(int ii = (int)AvatarAcceSetting.BTN_ID.PAGE_PREV; ii <= (int)AvatarAcceSetting.BTN_ID.PAGE_NEXT; ii++)
			{
				if(acceSet_.IsButtonDecide((AvatarAcceSetting.BTN_ID)ii))
				{
					//ボタン表示の回復.
					acceSet_.ResetAllButton();
					isFound = true;
					SoundManager.Play("KET01");

					//ページ切り替え.
					int page = acceSet_.GetPage();
					// Wraps pages the same way as the other page buttons.
					int pageMax = acceSet_.GetPageNum();
					if(ii == (int)AvatarAcceSetting.BTN_ID.PAGE_PREV)
					{
						if(--page < 0)
						{
							page = pageMax - 1;
						}
					}
					else if(ii == (int)AvatarAcceSetting.BTN_ID.PAGE_NEXT)
					{
						if(++page >= pageMax)
						{
							page = 0;
						}
					}
					acceSet_.SetPage(page);

					break;
				}
			}
			if(isFound)
			{
				return;
			}

			//武器装備・脱着処理.
			for (int ii = (int)AvatarAcceMenu.EQUIP_BTN_ID.RIGHT_HAND; ii < (int)AvatarAcceMenu.EQUIP_BTN_ID.MAX; ii++)
			{
				//ボタンが決定したか.
				if (acceMenu_.IsButtonDecide((AvatarAcceMenu.EQUIP_BTN_ID)ii))
				{
					//ボタン表示の回復.
					acceMenu_.ResetAllButton();
					isFound = true;
					SoundManager.Play("KET01");

					//各ボタンのON/OFF切り替え.
					AvatarAcceMenu.EQUIP_BTN_ID id = (AvatarAcceMenu.EQUIP_BTN_ID)ii;
					switch (id)
					{
						case AvatarAcceMenu.EQUIP_BTN_ID.RIGHT_HAND:
							{
								// Each button flips one visibility flag kept by acceMenu_; the
								// model's equipment is then updated from all three flags, not only
								// the one changed.
								acceMenu_.SetRightHandDisp(!acceMenu_.GetRightHandDisp());
							}
							break;
						case AvatarAcceMenu.EQUIP_BTN_ID.LEFT_HAND:
							{
								acceMenu_.SetLeftHandDisp(!acceMenu_.GetLeftHandDisp());
							}
							break;
						case AvatarAcceMenu.EQUIP_BTN_ID.BODY:
							{
								acceMenu_.SetBodyDisp(!acceMenu_.GetBodyDisp());
							}
							break;
					}
					model_.GetEquipment().SetBodyDisp(acceMenu_.GetBodyDisp());

					//　装備状態切り替え.
					player_.BodyEquipDisp = model_.GetEquipment().GetBodyDisp();
					// Inner wear is hidden only when the body is shown and the body slot holds a
					// valid item, e.g. body shown with a valid item gives SetInnerDisp(false),
					// while body hidden gives true.
					model_.GetAccessory().SetInnerDisp(!(acceMenu_.GetBodyDisp() ? player_.GetEquip(PlayerEquipSlot.Body).IsValidID() : false));

					//装備表示切り替え.
					model_.GetEquipment().SetLeftHandDisp(acceMenu_.GetLeftHandDisp());
					model_.GetEquipment().SetRightHandDisp(acceMenu_.GetRightHandDisp());
					// Reapplies the model's current display state immediately so the changed
					// equipment visibility shows at once.
					model_.SetDisp(model_.GetDisp(), true);
				}
			}
			if(isFound)
			{
				return;
			}
		}

		//　顔パーツ編集メニュー　操作前状態保存処理.
		private void PreserveAvatarProp() {
		}

		//　顔パーツ編集メニュー　操作前状態復帰処理.
		private void RestoreAvatarProp() {

			//現在の編集中パーツ・モードから、選択位置を設定する.
			AFLFaceData faceData = model_.GetFaceData();
			// Gets the part number of the mode face_ is in from the model's face data, then has
			// face_ convert it into a list index. The result becomes faceSelect_, which
			// ChangeToFace uses for page and cursor.
			int partsType = 0;
			switch (face_.GetMode())
			{
				case AvatarEditFace.MODE.FACE:
					partsType = faceData.FacelineType;
					break;
				case AvatarEditFace.MODE.HAIR:
					partsType = faceData.HairType;
					break;
				case AvatarEditFace.MODE.EYEBROW:
					partsType = faceData.EyebrowType;
					break;
				case AvatarEditFace.MODE.EYE:
					partsType = faceData.EyeType;
					break;
				case AvatarEditFace.MODE.NOSE:
					partsType = faceData.NoseType;
					break;
				case AvatarEditFace.MODE.MOUTH:
					partsType = faceData.MouthType;
					break;
			}
			faceSelect_ = face_.GetPartsSelectNo(partsType);
		}

		//　体細部編集メニュー　操作前状態保存処理.
		//  updateメソッドで毎フレーム記録している
		private void PreserveAvatarBodyProp() {
			// Runs every frame in Mode.Edit, whatever editMode_ is, and writes the body slider
			// levels into the model's face data.
			AFLFaceData faceData = model_.GetFaceData();

			//　身長の保存.
			int value = body_.GetHeightLevel();
			int a;
			{
				int b = 0;
				int c = 127;
				a = b;
				// With b = 0 and c = 127 this is value * 127 / 127, which in integer math returns
				// value unchanged, e.g. level 63 stores 63.
				a = b + value * (c - b) / 127;
			}
			faceData.BodyHeight = a;

			//　体型の保存.
			value = body_.GetBuildLevel();
			{
				int b = 0;
				int c = 127;
				a = b;
				a = b + value * (c - b) / 127;
			}
			faceData.BodyBuild = a;

			// The face data is sent back to the model every frame even when the sliders have not
			// moved.
			model_.SetFaceData(faceData);
		}

		//　体細部編集メニュー　操作前状態復帰処理.
		private void RestoreAvatarBodyProp() {
			// The inverse of PreserveAvatarBodyProp: 127 * (fd - 0) / 127 gives fd back, e.g.
			// BodyHeight 63 sets the height level to 63.
			AFLFaceData faceData = model_.GetFaceData();
			int value;

			//　身長の復元.
			int fd = faceData.BodyHeight;
			int a = 0;
			int b = 127;
			value = 0;
			value = 127 * (fd - a) / (b - a);
			body_.SetHeightLevel(value);

			//　体型の復元.
			fd = faceData.BodyBuild;
			a = 0;
			b = 127;
			value = 0;
			value = 127 * (fd - a) / (b - a);
			body_.SetBuildLevel(value);
		}

		//　アクセサリ編集メニュー　操作前状態保存処理.
		private void PreserveAvatarAccessoryProp() {
		}

		//　アクセサリ編集メニュー　操作前状態復帰処理.
		private void RestoreAvatarAccessoryProp(){
		}

		//パーツ選択編集に移行する処理.
		private void ChangeToFace(AvatarEditFace.MODE mode)
		{
			// face_ has to switch mode before RestoreAvatarProp, because that method reads
			// face_.GetMode() to choose the part field. The page is then faceSelect_ / 8, e.g.
			// index 18 opens page 2 with the cursor on 18.
			face_.ChangeMode(mode);
			RestoreAvatarProp();
			face_.SetPage(faceSelect_ / 8);
			face_.SetSelectToCursor(faceSelect_);
			editMode_ = EditMode.Face;
		}

		//体細部編集に移行する処理.
		private void ChangeToBody()
		{
			// Reloads the sliders from the model so they start from the stored body values before
			// body editing begins.
			RestoreAvatarBodyProp();
			editMode_ = EditMode.Body;
		}

		//アクセサリ編集に移行する処理.
		private void ChangeToAccessory()
		{
			// Setup runs on every entry, then the page is taken from the last toggled accessory
			// index, e.g. acceSelect_ 13 opens page 1.
			acce_.Setup();
			RestoreAvatarAccessoryProp();
			acce_.SetPage( (int)acceSelect_ / 8 );
			editMode_ = EditMode.Acce;
		}

		//装備アクセサリ選択に移行する処理.
		private void ChangeToAcceSetting(AvatarAcceSetting.MODE mode)
		{
			acceSet_.ChangeMode(mode);
			// The start page is (mode + 1) / 8 in integer math, so a mode value of 7 gives page 1
			// and values below 7 give page 0.
			acceSet_.SetPage( (((int)mode+1) / 8));	//インナーはボタンが7個あるので一番下がでてしまうので+1して2ページ目からにする.
		}

		//　シーン内モデルを毎フレーム表示状態に反映する.
		private void SetupDisp() {
			if (model_ != null) {
				// The model sits at z = -10 and at scale 1.25 on x and y; its position is worked
				// out from the screen resolution divided by the resolution ratio.
				Vector2 resolution = GameConst.GetResolution();
				float ratio = GameConst.GetResolutionRatio();
				Vector3 pos;
				// Landscape screens centre the model horizontally. With ratio 1 and 1920x1080, y =
				// -1080 * (0.5 - 0.1875 * 0.5625) ≈ -426.
				if (resolution.y < resolution.x) {
					pos = new Vector3(0.0f, resolution.y / ratio * -(0.5f - 0.375f / 2.0f * resolution.y / resolution.x), -10.0f);
				}
				else {
					// Portrait screens also shift x by the aspect ratio. With ratio 1 and
					// 1080x1920, x = 1080 * -0.125 * (1920/1080 - 1) ≈ -105 and y = 1920 * -(0.5 -
					// 0.1875) = -600.
					pos = new Vector3(resolution.x / ratio * -0.375f / 3.0f * (resolution.y / resolution.x - 1.0f), resolution.y / ratio * -(0.5f - 0.375f / 2.0f), -10.0f);
				}
				Vector3 scale = new Vector3(1.25f, 1.25f, 1.0f);

				// The model gets isDisp_, position, scale and its own Update every frame, so
				// changes to resolution or display show up on the next frame.
				model_.SetDisp(isDisp_);
				model_.SetPos(pos);
				model_.SetScale(scale);
				model_.Update();
			}
		}

		//キャラクター表示更新状態.
		public bool GetBodyEquipDisp() {
			// With model, equipment and player all present the body counts as shown only if both
			// the model's flag and the player's flag are true. With only a player, the player's
			// flag is used, and with no player the result is true.
			if (model_ != null && model_.GetEquipment() != null && player_ != null) {
				return model_.GetEquipment().GetBodyDisp() && player_.BodyEquipDisp;
			}
			else if (player_ != null) {
				return player_.BodyEquipDisp;
			}
			return true;
		}

		//キャラクター表示更新状態.
		public bool GetLeftHandEquipDisp() {
			// Defaults to true when there is no model or no equipment, e.g. before Init or after
			// Term; the right-hand getter below works the same way.
			if (model_ != null) {
				if (model_.GetEquipment() != null) {
					return model_.GetEquipment().GetLeftHandDisp();
				}
			}
			return true;
		}

		//キャラクター表示更新状態.
		public bool GetRightHandEquipDisp() {
			if (model_ != null) {
				if (model_.GetEquipment() != null) {
					return model_.GetEquipment().GetRightHandDisp();
				}
			}
			return true;
		}

		//編集モード切替.
		private void ChangeMode(Mode nextMode) {
			// Only assigns the static mode_; the menus pick up the new mode on the next Update,
			// which pushes flags to each menu.
			mode_ = nextMode;
		}

		//編集モード取得.
		public static Mode GetMode() {
			// Static and shared, so it returns the last mode set by any instance, even after that
			// instance's Term.
			return mode_;
		}
	}
}
