/*
 * Builds and draws one shop stock icon: a sprite chosen from an item id and several flags, an
 * optional clickable empty button, and an optional avatar face for a player. Callers set data,
 * flags, position and size through the setters, then call Update each frame, which refreshes the
 * button, then the sprite, then the face. The sprite is rebuilt only when the item id, the
 * equipment reference or a medal, checkbox or detail flag differs from the copies kept in the
 * icon* fields. Weapon and shield art arrives through an asset bundle load callback, with a
 * question mark shown until the bundle is ready. Everything created hangs under one GameObject
 * made in the constructor, and PreDestroy must be called to release the button, sprite, face and
 * any loaded face accessory bundle.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace Pelrania
{
	/// <summary>
	/// Visibility, input and tint come from the isDisp_, isOperate_ and isGrayOut_ fields inherited
	/// from ShopPartsBase.
	/// </summary>
	public class ShopStockItemIcon : ShopPartsBase
	{
		//----------------------------------------------------------------
		// 定数.
		//----------------------------------------------------------------
		const float	EQUIP_ICON_RES_SIZE_X	= (96.0f);									// 装備アイコンの元のサイズ(横).
		/// <summary>
		/// Each size pair is the divisor used in SetupSpriteDisp: the requested on-screen size
		/// divided by it gives the sprite scale, so a 96x96 request for an equipment icon gives
		/// scale 1 and a 48x48 request gives 0.5.
		/// </summary>
		const float	EQUIP_ICON_RES_SIZE_Y	= (96.0f);									// 装備アイコンの元のサイズ(縦).
		const float	CONS_ICON_RES_SIZE_X	= (96.0f);									// 消費アイコンの元のサイズ(横).
		const float	CONS_ICON_RES_SIZE_Y	= (96.0f);									// 消費アイコンの元のサイズ(縦).
		const float	ING_ICON_RES_SIZE_X		= (96.0f);									// 素材アイコンの元のサイズ(横).
		const float	ING_ICON_RES_SIZE_Y		= (96.0f);									// 素材アイコンの元のサイズ(縦).
		const float	ENEMY_ICON_RES_SIZE_X	= (96.0f);									// 敵アイコンの元のサイズ(横).
		const float	ENEMY_ICON_RES_SIZE_Y	= (96.0f);									// 敵アイコンの元のサイズ(縦).
		/// <summary>
		/// Skill category art uses half the usual divisor, so a 48x48 request gives scale 1 here,
		/// while the same request gives 0.5 for a 96-based icon.
		/// </summary>
		const float	SKCTG_ICON_RES_SIZE_X	= (48.0f);									// スキルカテゴリアイコンの元のサイズ(横).
		const float	SKCTG_ICON_RES_SIZE_Y	= (48.0f);									// スキルカテゴリアイコンの元のサイズ(縦).
		const float	INFO_ICON_RES_SIZE_X	= (96.0f);									// INFOアイコンの元のサイズ(横).
		const float	INFO_ICON_RES_SIZE_Y	= (96.0f);									// INFOアイコンの元のサイズ(縦).
		const float	NORES_ICON_RES_SIZE_X	= (96.0f);									// NORESアイコンの元のサイズ(横).
		const float	NORES_ICON_RES_SIZE_Y	= (96.0f);									// NORESアイコンの元のサイズ(縦).
		const float	QMARK_ICON_RES_SIZE_X	= (96.0f);									// QMARKアイコンの元のサイズ(横).
		const float	QMARK_ICON_RES_SIZE_Y	= (96.0f);									// QMARKアイコンの元のサイズ(縦).
		const float	STAR_ICON_RES_SIZE_X	= (96.0f);									// STARアイコンの元のサイズ(横).
		const float	STAR_ICON_RES_SIZE_Y	= (96.0f);									// STARアイコンの元のサイズ(縦).
		const float	CLEAR_ICON_RES_SIZE_X	= (64.0f);									// CLEARアイコンの元のサイズ(横).
		const float	CLEAR_ICON_RES_SIZE_Y	= (64.0f);									// CLEARアイコンの元のサイズ(縦).
		const float	CHECK_ICON_RES_SIZE_X	= (64.0f);									// CHECKアイコンの元のサイズ(横).
		const float	CHECK_ICON_RES_SIZE_Y	= (64.0f);									// CHECKアイコンの元のサイズ(縦).
		const float	ORB_ICON_RES_SIZE_X		= (64.0f);									// ORBアイコンの元のサイズ(横).
		const float	ORB_ICON_RES_SIZE_Y		= (64.0f);									// ORBアイコンの元のサイズ(縦).
		/// <summary>
		/// Stamps use a non-square divisor, so a 128x64 request gives scale (1, 1) and a 64x64
		/// request gives (0.5, 1).
		/// </summary>
		const float	STAMP_ICON_RES_SIZE_X	= (128.0f);									// スタンプアイコンの元のサイズ(横).
		const float	STAMP_ICON_RES_SIZE_Y	= (64.0f);									// スタンプアイコンの元のサイズ(縦).
		const float	CHKBOX_ICON_RES_SIZE_X	= (96.0f);									// CHKBOXアイコンの元のサイズ(横).
		const float	CHKBOX_ICON_RES_SIZE_Y	= (96.0f);									// CHKBOXアイコンの元のサイズ(縦).
		const float	MEDAL_ICON_RES_SIZE_X	= (96.0f);									// MEDALアイコンの元のサイズ(横).
		const float	MEDAL_ICON_RES_SIZE_Y	= (96.0f);									// MEDALアイコンの元のサイズ(縦).
		const float	FACE_ICON_RES_SIZE_Y	= (96.0f);									// FACE_ICONアイコンの元のサイズ(縦).
		/// <summary>
		/// Used twice in SetupFaceIconDisp: once to shrink the face scale and once to shorten its
		/// downward offset.
		/// </summary>
		const float FACE_ICON_SCALE			= 0.8f;										//!< 顔アイコンの縮小率.

		const float	AVATAR_INTV_PER_IDX		= (-0.0001f);								// アバターのインデックス毎の間隔.
		const float	AVATAR_INTV_PER_PRIO	= (-0.002f);								// アバターの入力優先度毎の間隔.

		//!< ORBアニメーションの補間時間.
		const int	ORB_ANIM_INTP_TIME		= 18;

		//----------------------------------------------------------------
		// 変数.
		//----------------------------------------------------------------
		GameObject	base_;															//!< 本体.
		int			layer_;															//!< レイヤー.
		string		itemID_;														//!< アイテム.
		EquipmentData	equip_;														//!< 装備.
		bool		isEquipDetail_;													//!< 装備詳細か？.
		PlayerData	player_;														//!< プレイヤー.
		bool		isPlayerMedalUse_;												//!< プレイヤーメダルを使用しているか？.
		FriendshipLevel	playerFriendshipLevel_;										//!< 友好度レベル.
		bool		isCheckBoxUse_;													//!< チェックボックスを使用しているか？.
		bool		isCheckBoxChecked_;												//!< チェックボックスはチェックされているか？.
		bool		isAvailableCheck_;												//!< 装備が利用可能か？.
		/// <summary>
		/// The icon* fields hold the values the current sprite was built from; SetupSpriteDisp
		/// compares them with the live fields to decide whether to rebuild, and iconPlayer_ does
		/// the same for the face in SetupFaceIconDisp.
		/// </summary>
		string		iconItemID_;													//!< アイコンに対するアイテム.
		EquipmentData	iconEquip_;													//!< アイコンに対する装備.
		bool		iconIsEquipDetail_;												//!< アイコンに対する装備詳細か？.
		PlayerData	iconPlayer_;													//!< アイコンに対するプレイヤー.
		bool		iconIsPlayerMedalUse_;											//!< アイコンに対するプレイヤーメダルを使用しているか？.
		FriendshipLevel	iconPlayerFriendshipLevel_;									//!< アイコンに対する友好度レベル.
		bool		iconIsCheckBoxUse_;												//!< アイコンに対するチェックボックスを使用しているか？.
		bool		iconIsCheckBoxChecked_;											//!< アイコンに対するチェックボックスはチェックされているか？.
		/// <summary>
		/// True while a question mark stands in for the requested art; it makes SetupSpriteDisp
		/// place the sprite with the subst position and size instead of the normal ones.
		/// </summary>
		bool		isSubstQMark_;													//!< ？に置き換えか？.
		UIEmptyButtonCtrl	btnCtrl_;												//!< ボタン.
		bool		isButtonUse_;													//!< ボタンを使用するか？.
		solritor.Sprite	spr_;															//!< スプライト.
		/// <summary>
		/// Together with loadedPrefabPath_, this is the cache key that lets CreateAndLoadSprite
		/// skip a reload; DestroySprite sets both to null so the next request always reloads.
		/// </summary>
		string		loadedSpritePath_;												//!< ロード済みスプライトパス.
		string		loadedPrefabPath_;												//!< ロード済みプレハブパス.
		solritor.DispObject	faceIconDispObj_;											//!< 顔アイコン装飾オブジェクト.
		AvatarFacePrefab	face_;													//!< 顔アイコン.
		Vector3		sprPos_;														//!< スプライト位置.
		Vector2		sprSize_;														//!< スプライトサイズ.
		Vector3		sprSubstPos_;													//!< 置き換えスプライト位置.
		Vector2		sprSubstSize_;													//!< 置き換えスプライトサイズ.
		Vector3		sprSubPos_;														//!< サブスプライト位置.
		Vector2		sprSubSize_;													//!< サブスプライトサイズ.
		Vector3		sprRot_;														//!< スプライト回転.
		float		sprAlpha_;														//!< スプライトの透明度.
		bool		isAutoTickAnim_;												//!< アニメーションを自動更新するか？.
		Vector3		btnPos_;														//!< ボタン位置.
		Vector2		btnSize_;														//!< ボタンサイズ.
		/// <summary>
		/// Only entry 0 is read; CreateButton clones it and gives the clone a unique name.
		/// </summary>
		static UIEmptyButtonBuildInfo[]	g_btnInfoList = new UIEmptyButtonBuildInfo[]	// ボタン定義リスト.
		{
			new UIEmptyButtonBuildInfo( "WinSSII", Vector3.zero, Vector2.zero ),		// shopStockItemIcon.
		};
		/// <summary>
		/// Shared by every instance and only ever incremented, so each button name gets a different
		/// numeric suffix for the life of the process.
		/// </summary>
		static private int totalIndex_	= 0;
		bool		isEnemyPlayer_;													//!< プレイヤーが敵か.
		/// <summary>
		/// The raw face accessory id whose bundle was last loaded; UnloadFaceAccessory rebuilds the
		/// bundle name from it and sets it to "" once released. It starts as null because Init does
		/// not set it.
		/// </summary>
		string		loadedFaceAcceID_;												//!< ロード済み顔アクセサリ.

		/// <summary>
		/// Init fills every field and creates the base object and button, so an instance is usable
		/// right after construction.
		/// </summary>
		public	ShopStockItemIcon( GameObject parentObj )
		{
			Init( parentObj );
		}
		/// <summary>
		/// Releases everything through Term; the instance is not meant to be used afterwards, since
		/// base_ and the button are gone.
		/// </summary>
		public	void	PreDestroy()
		{
			Term();
		}
		/// <summary>
		/// Order matters: the button and sprite are refreshed from the current setter values first,
		/// and the face step then reads the same sprPos_ and sprSize_ to place itself below the
		/// icon.
		/// </summary>
		public	void	Update()
		{
			SetupButtonDisp();
			SetupSpriteDisp();
			SetupFaceIconDisp();
		}
		public	override	void	SetDisp( bool isDisp )
		{
			SetDisp( isDisp, false );
		}
		/// <summary>
		/// Pushes visibility to the children at once; the next Update reapplies isDisp_ anyway, and
		/// only then is the button also gated by isButtonUse_.
		/// </summary>
		public	override	void	SetDisp( bool isDisp, bool isImmediately )
		{
			isDisp_	= isDisp;
			if( btnCtrl_ != null ){
				btnCtrl_.SetDisp( isDisp_, isImmediately );
			}
			if( spr_ != null ){
				spr_.SetDisp( isDisp_, isImmediately );
			}
			if( face_ != null ){
				face_.SetDisp( isDisp_, isImmediately );
			}
		}
		/// <summary>
		/// The base object gets the layer now and the button gets it on the next Update; an
		/// existing sprite keeps the layer it was created with, and only a sprite made by a later
		/// CreateSprite uses the new value.
		/// </summary>
		public	void	SetLayer( int layer )
		{
			layer_	= layer;
			if( base_ != null ){
				base_.layer	= layer;
			}
		}
		public	int		GetLayer()	{ return	layer_; }
		public	void	SetItemID( string itemID )
		{
			itemID_	= itemID;
		}
		public	string	GetItemID()
		{
			return	itemID_;
		}
		/// <summary>
		/// Compared by reference in SetupSpriteDisp, so passing a different but equal object still
		/// triggers a rebuild.
		/// </summary>
		public	void	SetEquipmentData( EquipmentData equip )
		{
			equip_	= equip;
		}
		public	EquipmentData	GetEquipmentData()
		{
			return	equip_;
		}
		public	void	SetEquipmentDetail( bool isEquipDetail )
		{
			isEquipDetail_	= isEquipDetail;
		}
		public	bool	IsEquipmentDetail()
		{
			return	isEquipDetail_;
		}
		public	void	SetPlayerData( PlayerData player )
		{
			player_	= player;
		}
		public	PlayerData	GetPlayerData()
		{
			return	player_;
		}
		public	void	SetPlayerMedalUse( bool isUse )
		{
			isPlayerMedalUse_	= isUse;
		}
		public	bool	IsPlayerMedalUse()
		{
			return	isPlayerMedalUse_;
		}
		public	void	SetPlayerFriendshipLevel( FriendshipLevel friendshipLevel )
		{
			playerFriendshipLevel_	= friendshipLevel;
		}
		public	FriendshipLevel	GetPlayerFriendshipLevel()
		{
			return	playerFriendshipLevel_;
		}
		public	void	SetCheckBoxUse( bool isUse )
		{
			isCheckBoxUse_	= isUse;
		}
		public	bool	IsCheckBoxUse()
		{
			return	isCheckBoxUse_;
		}
		public	void	SetCheckBoxChecked( bool isChecked )
		{
			isCheckBoxChecked_	= isChecked;
		}
		public	bool	IsCheckBoxChecked()
		{
			return	isCheckBoxChecked_;
		}
		public	void	SetAvailableCheck( bool isAvailableCheck )
		{
			isAvailableCheck_	= isAvailableCheck;
		}
		public	bool	IsAvailableCheck()
		{
			return	isAvailableCheck_;
		}
		/// <summary>
		/// sprPos_ and sprSize_ are the normal placement for the sprite and also the anchor for the
		/// face icon.
		/// </summary>
		public	void	SetPos( Vector3 pos )
		{
			sprPos_	= pos;
		}
		public	void	SetSize( Vector2 size )
		{
			sprSize_	= size;
		}
		/// <summary>
		/// Used only while a question mark is substituted (isSubstQMark_).
		/// </summary>
		public	void	SetSubstPos( Vector3 pos )
		{
			sprSubstPos_	= pos;
		}
		public	void	SetSubstSize( Vector2 size )
		{
			sprSubstSize_	= size;
		}
		/// <summary>
		/// Used only for the player medal layout.
		/// </summary>
		public	void	SetSubPos( Vector3 pos )
		{
			sprSubPos_	= pos;
		}
		public	void	SetSubSize( Vector2 size )
		{
			sprSubSize_	= size;
		}
		public	void	SetRot( Vector3 rot )
		{
			sprRot_	= rot;
		}
		public	void	SetAlpha( float alpha )
		{
			sprAlpha_	= alpha;
		}
		public	float	GetAlpha()
		{
			return	sprAlpha_;
		}
		/// <summary>
		/// When true, each Update advances the sprite animation by one step.
		/// </summary>
		public	void	SetAutoTickAnim( bool isAutoTickAnim )
		{
			isAutoTickAnim_	= isAutoTickAnim;
		}
		public	void	SetButtonPos( Vector3 pos )
		{
			btnPos_	= pos;
		}
		public	void	SetButtonSize( Vector2 size )
		{
			btnSize_	= size;
		}
		public	void	ResetButton()
		{
			if( btnCtrl_ != null ){
				btnCtrl_.Reset();
			}
		}
		public	bool	IsButtonOperating()
		{
			if( btnCtrl_ != null ){
				return	btnCtrl_.IsOperating();
			}
			return	false;
		}
		public	bool	IsButtonDecide()
		{
			if( btnCtrl_ != null ){
				return	btnCtrl_.IsDecide();
			}
			return	false;
		}
		public	void	SetButtonUse( bool isUse )
		{
			isButtonUse_	= isUse;
		}
		public	bool	IsButtonUse()
		{
			return	isButtonUse_;
		}
		/// <summary>
		/// Forwarded straight to the current button and not stored, so a button made later would
		/// not inherit it.
		/// </summary>
		public	void	SetButtonInputPriority( int inputPrio )
		{
			if( btnCtrl_ != null ){
				btnCtrl_.SetInputPriority( inputPrio );
			}
		}

		/// <summary>
		/// Clears all state before building objects; the base object is created before CreateButton
		/// so that the new button can be parented under it.
		/// </summary>
		void	Init( GameObject parentObj )
		{
			//----------------------------------------------------------------
			// データを初期化.
			//----------------------------------------------------------------
			layer_					= 0;
			itemID_					= "";
			equip_					= null;
			isEquipDetail_			= false;
			player_					= null;
			isPlayerMedalUse_		= false;
			playerFriendshipLevel_	= FriendshipLevel.None;
			isCheckBoxUse_			= false;
			isCheckBoxChecked_		= false;
			isAvailableCheck_		= false;
			iconItemID_				= "";
			iconEquip_				= null;
			iconIsEquipDetail_		= false;
			iconPlayer_				= null;
			iconIsPlayerMedalUse_	= false;
			iconPlayerFriendshipLevel_	= FriendshipLevel.None;
			iconIsCheckBoxUse_		= false;
			iconIsCheckBoxChecked_	= false;
			isSubstQMark_			= false;
			btnCtrl_				= null;
			isButtonUse_			= false;
			spr_					= null;
			isEnemyPlayer_			= false;
			faceIconDispObj_		= null;
			face_					= null;
			sprPos_					= Vector3.zero;
			sprSize_				= Vector2.zero;
			sprSubstPos_			= Vector3.zero;
			sprSubstSize_			= Vector2.zero;
			sprSubPos_				= Vector3.zero;
			sprSubSize_				= Vector2.zero;
			sprRot_					= Vector3.zero;
			sprAlpha_				= 1.0f;
			isAutoTickAnim_			= false;
			btnPos_					= Vector3.zero;
			btnSize_				= Vector2.zero;

			//----------------------------------------------------------------
			// 親オブジェクトを作成.
			//----------------------------------------------------------------
			base_				= new GameObject( "ShopStockItemIcon" );
			solritor.Debug.Assert( base_ != null );
			// A null parent leaves the base object at the scene root.
			if( parentObj != null ){
				base_.transform.parent	= parentObj.transform;
			}
			
			//----------------------------------------------------------------
			// ボタン作成.
			//----------------------------------------------------------------
			CreateButton();
		}
		/// <summary>
		/// Face and accessory are released before the sprite and button, and base_ is destroyed
		/// last because the children are attached under it.
		/// </summary>
		void	Term()
		{
			//----------------------------------------------------------------
			// 実体削除.
			//----------------------------------------------------------------
			DestroyFaceIcon();
			UnloadFaceAccessory();
			DestroySprite();
			DestroyButton();
			if( base_ != null ){
				GameObject.Destroy( base_ );
				base_	= null;
			}
		}
		// ボタン生成.
		void	CreateButton()
		{
			//----------------------------------------------------------------
			// ボタン生成.
			//----------------------------------------------------------------
			int		index	= totalIndex_++;
			// For example, the third button created in the process gets the name "WinSSII_2"; the
			// suffix keeps the lookup by name below from finding another instance's button.
			string	btnName	= g_btnInfoList[0].name_ + "_" + index;
			// The template is cloned so renaming does not change the shared list entry.
			UIEmptyButtonBuildInfo	buildInfo	= g_btnInfoList[0].Clone();
			buildInfo.name_	= btnName;
			UIMng.GetInstance().AddEmptyButton( buildInfo );
			// The control is registered by build info and then fetched back by its unique name to
			// get the control object.
			btnCtrl_	= (UIEmptyButtonCtrl)UIMng.GetInstance().SearchControlByName( btnName );

			//----------------------------------------------------------------
			// ボタンを管理対象に設定.
			//----------------------------------------------------------------
			if( base_ != null ){
				btnCtrl_.SetParentGameObject( base_ );
			}
		}
		// ボタン削除.
		void	DestroyButton()
		{
			if( btnCtrl_ != null ){
				// Removing the control from the UI manager as well as dropping the reference keeps
				// the manager from keeping a dead button.
				UIMng.GetInstance().DeleteControl( btnCtrl_ );
				btnCtrl_	= null;
			}
		}
		// ボタン描画設定.
		void	SetupButtonDisp()
		{
			UIEmptyButtonCtrl	btnCtrl	= btnCtrl_;
			if( btnCtrl == null ){ return; }
		
			btnCtrl.SetEnable( true );
			// The button is shown and accepts input only when the caller has enabled it with
			// SetButtonUse, on top of the inherited display and operate flags.
			btnCtrl.SetDisp( isDisp_ && isButtonUse_ );
			btnCtrl.SetInput( isOperate_ && isButtonUse_ );
			btnCtrl.SetLayer( layer_ );
			btnCtrl.SetPos( btnPos_ );
			btnCtrl.SetSize( btnSize_ );
		}

		// スプライト生成.
		void	CreateSprite()
		{
			// Any previous sprite is released first, which also clears the loaded paths, so only
			// one sprite exists at a time.
			DestroySprite();
			spr_	= new solritor.Sprite( layer_ );
			solritor.Debug.Assert( spr_ != null );
		}
		// スプライト削除.
		void	DestroySprite()
		{
			if( spr_ != null ){
				spr_.PreDestroy( false );
				spr_	= null;
			}
			loadedSpritePath_	= null;
			loadedPrefabPath_	= null;
		}
		//!< スプライト生成＆ロード.
		void	CreateAndLoadSprite( string spritePath, string prefabPath = null )
		{
			// Skips the rebuild when the same sprite and prefab paths are already loaded; two null
			// prefab paths count as equal, so a plain sprite request is cached too.
			if(	spr_ != null
			&&	spritePath == loadedSpritePath_
			&&	prefabPath == loadedPrefabPath_ ){
				return;
			}
			CreateSprite();
			LoadSprite( spritePath, prefabPath );
		}
		//!< スプライトロード.
		void	LoadSprite( string spritePath, string prefabPath = null )
		{
			// An empty sprite path leaves the sprite unloaded and the loaded paths unchanged.
			if( spr_ != null && !string.IsNullOrEmpty( spritePath ) ){
				if( !string.IsNullOrEmpty( prefabPath ) ){
					spr_.Load( spritePath, prefabPath );
				}else{
					spr_.Load( spritePath );
				}
				//親子関係付け.
				if( base_ != null ){
					spr_.SetParentGameObject( base_ );
				}
				// The child named "root" is renamed after loading, so later lookups must use
				// "root_icon".
				var	rootObj	= spr_.FindGameObject( "root" );
				if( rootObj != null ){
					rootObj.name	= "root_icon";
				}
				// Paths are recorded only after a real load, so the cache check never matches a
				// sprite that was not loaded.
				loadedSpritePath_	= spritePath;
				loadedPrefabPath_	= prefabPath;
			}
		}
		//!< スプライトアニメ設定.
		void	SetSpriteAnim( string animName )
		{
			// Does nothing until the sprite has loaded; when IsAnimNoExist returns false for the
			// name, the same sprite object is reloaded with the info icon and shows the question
			// mark instead.
			if( spr_ != null && spr_.IsLoaded() ){
				if( !spr_.IsAnimNoExist( animName ) ){
					// This changes loadedSpritePath_ to the info icon path, so the next
					// CreateAndLoadSprite with the original path no longer matches the cache and
					// rebuilds.
					LoadSprite( "info_icon/info_icon.uss" );
					spr_.SetAnimNo( "question_icon_02" );
					isSubstQMark_	= true;
				}else{
					spr_.SetAnimNo( animName );
				}
			}
		}
		// スプライト描画設定.
		void	SetupSpriteDisp()
		{
			//----------------------------------------------------------------
			// 変更されていたら読み替え.
			//----------------------------------------------------------------
			if(	itemID_					!= iconItemID_
			||	!object.ReferenceEquals( equip_, iconEquip_ )
			||	isEquipDetail_			!= iconIsEquipDetail_
			||	isPlayerMedalUse_		!= iconIsPlayerMedalUse_
			||	playerFriendshipLevel_	!= iconPlayerFriendshipLevel_
			||	isCheckBoxUse_			!= iconIsCheckBoxUse_
			||	isCheckBoxChecked_		!= iconIsCheckBoxChecked_ ){
				//----------------------------------------------------------------
				// とりあえず初期化.
				//----------------------------------------------------------------
				isSubstQMark_	= false;

				// The checks below run in priority order: checkbox over player medal over item id,
				// so with isCheckBoxUse_ set the item id is ignored for the sprite.
				if( isCheckBoxUse_ || isPlayerMedalUse_ || !string.IsNullOrEmpty( itemID_ ) ){
					// Cleared only by the orb_ branch, which keeps the sprite's evaluation
					// attribute flags instead of clearing them to None.
					bool	isEvalAttrReset	= true;											//!< 評価属性フラグをリセットするか？.

					//----------------------------------------------------------------
					// アイテムIDから判定して読み替えを行う.
					//----------------------------------------------------------------
					if( isCheckBoxUse_ ){
						//----------------------------------------------------------------
						// チェックボックス.
						//----------------------------------------------------------------
						CreateAndLoadSprite( "common/button_01.uss" );
						// The checked state picks between the on and off frames of the same sheet,
						// so toggling only changes the animation after the cache check passes.
						SetSpriteAnim( isCheckBoxChecked_ ? "check_01_on" : "check_01_off" );
					}else if( isPlayerMedalUse_ ){
						//----------------------------------------------------------------
						// プレイヤーメダル.
						//----------------------------------------------------------------
						CreateAndLoadSprite( "friend_icon/friend_icon.uss" );
						// The enum name of the friendship level is used as the animation name, for
						// example FriendshipLevel.None becomes "None".
						SetSpriteAnim( playerFriendshipLevel_.ToString() );
					}else if( !string.IsNullOrEmpty( itemID_ ) ){
						if( EquipmentData.IsValidID( itemID_ ) ){
							//----------------------------------------------------------------
							// 装備.
							//----------------------------------------------------------------
							string	prefabPath;
							// Without equipment data from the caller, a temporary object is built
							// from the id so the resource name and kind can still be read.
							EquipmentData	eq	= equip_;
							if( eq == null ){
								eq	= new EquipmentData( itemID_ );
								solritor.Debug.Assert( eq != null );
							}
							//!< 素材名（空白を含むなどのものは、リソース作成時の制約により、スクリプティング・ダイナミック名と
							//!< 乖離があるので、例外的に素材名を独自計算で用意するようにしている）.
							string	resName		= EquipmentData.GetStandardResourceName( eq.ResourceName );
							if( resName != eq.ResourceName ){
								solritor.Debug.Warning( "ShopStockItemIcon: invalid resource name \"" + eq.ResourceName + "\", corrected to \"" + resName + "\"" );
							}
							string	folderPath;
							// For a resource name R, the atlas layout gives prefab "R/prefabs/R"
							// and sprite "R/R.uss"; otherwise the prefab is "equipment/R" and the
							// sprite "equipment/R.uss".
							if( DebugConfigService.GetConfig().AvatarAtlas ){
								folderPath	= resName + "/";
								prefabPath	= folderPath + "prefabs/" + resName;
							}else{
								folderPath	= "equipment/";
								prefabPath	= folderPath + resName;
							}
							if( eq.IsWeapon() || eq.IsShield() ){
								// With availability checking on and no bundle for this resource, a
								// question mark is shown and no load is started.
								if( ( isAvailableCheck_ && !DataLoader.IsAssetBundleAvailable( resName ) ) ){
									//! 武器を使用することができない場合.
									CreateAndLoadSprite( "info_icon/info_icon.uss" );
									SetSpriteAnim( "question_icon_02" );
									isSubstQMark_	= true;
								}else{
									string	sprPath	= folderPath + resName + ".uss";
									// If the art is not ready yet, the question mark shows
									// meanwhile; the load below is still requested either way.
									if( !DataLoader.IsAssetBundleLoadedAndAssetValid( resName, sprPath ) ){
										//! アイコンロード中は "?" を表示する.
										CreateAndLoadSprite( "info_icon/info_icon.uss" );
										SetSpriteAnim( "question_icon_02" );
										isSubstQMark_	= true;
									}
									// The id is captured so the callback can tell whether the icon
									// was given another item while the bundle loaded.
									string	loadItemID	= itemID_;
									DataLoader.LoadAssetBundleIntoMemory( resName, () => {
										// PreDestroy sets base_ to null, so a callback that
										// arrives after destruction does nothing.
										if( base_ == null ){ return; }	// 待ち時間で削除済みなら何もしない.
										if( itemID_ == loadItemID ){	// 非同期待ちの間に違うアイテムIDにされる可能性あるので、確認.
											// The bundle may still lack the asset, in which case
											// the question mark stays.
											if( DataLoader.IsAssetBundleLoadedAndAssetValid( resName, sprPath ) ){
												CreateAndLoadSprite( sprPath, prefabPath );
												// Weapons always use the status or list animation,
												// while shields fall back to "shield" when that
												// animation is missing.
												if( eq.IsWeapon() ){
													if( isEquipDetail_ ){
														spr_.SetAnimNo( "status" );
													}else{
														spr_.SetAnimNo( "list" );
													}
												}else if( eq.IsShield() ){
													if( isEquipDetail_ ){
														if( spr_.IsAnimNoExist( "status" ) ){
															spr_.SetAnimNo( "status" );
														}else{
															spr_.SetAnimNo( "shield" );
														}
													}else{
														if( spr_.IsAnimNoExist( "list" ) ){
															spr_.SetAnimNo( "list" );
														}else{
															spr_.SetAnimNo( "shield" );
														}
													}
												}
												// Reset here again because the outer reset ran on
												// the sprite that existed before this callback
												// replaced it.
												spr_.SetEvalAttributeFlags( solritor.Sprite.AttrFlag.None );
												// Hidden immediately; the next Update sets display
												// from isDisp_ and positions it with the normal size
												// now that isSubstQMark_ is false.
												spr_.SetDisp( false, true );
												isSubstQMark_	= false;
											}
										}else{
											// Clearing the stored id makes the next comparison see
											// a change whenever itemID_ is not empty, so the newer
											// item is rebuilt.
											iconItemID_	= "";
											isSubstQMark_	= false;
										}
									});
								}
							}else if( eq.IsArmor() ){
								//----------------------------------------------------------------
								// 防具.
								//----------------------------------------------------------------
								CreateAndLoadSprite( "armor_icon/armor_icon.uss" );
								// Armor uses the static armor sheet with the corrected resource
								// name as its animation, so no bundle load is needed.
								SetSpriteAnim( resName );
							}
						}else if( ConsumableItemData.IsValidID( itemID_ ) ){
							//----------------------------------------------------------------
							// 消費.
							//----------------------------------------------------------------
							CreateAndLoadSprite( "consumable_icon/consumable_icon_01.uss" );
							// The first 11 characters of the id are dropped to get the animation
							// name; an id shorter than that would throw.
							SetSpriteAnim( itemID_.Substring( 11 ) );
						}else if( IngredientItemData.IsValidID( itemID_ ) ){
							//----------------------------------------------------------------
							// 素材.
							//----------------------------------------------------------------
							CreateAndLoadSprite( "ing_icon/ing_icon.uss" );
							SetSpriteAnim( itemID_ );
						}else if( AccessoryItemData.IsValidID( itemID_ ) ){
							//----------------------------------------------------------------
							// アクセサリー.
							//----------------------------------------------------------------
							CreateAndLoadSprite( "accessory_icon/accessory_icon.uss" );
							// Gendered accessories use a per-gender animation; unisex ones use the
							// id as is.
							AccessoryItemData	data	= DataLoader.GetData<AccessoryItemData>( itemID_ );
							if( !data.IsUnisex ){
								PlayerData	player	= PlayerMng.GetInstance().MyPlayer;
								PlayerGender	gender	= ( player != null ) ? player.Gender : PlayerGender.Male;
								// The first letter of the gender enum name is appended, for
								// example Male gives id + "_M"; without a local player, Male is
								// assumed.
								SetSpriteAnim( itemID_ + "_" + gender.ToString()[ 0 ] );
							}else{
								SetSpriteAnim( itemID_ );
							}
						}else if( EnemyData.IsValidID( itemID_ ) ){
							//----------------------------------------------------------------
							// 敵.
							//----------------------------------------------------------------
							CreateAndLoadSprite( "enemy_icon/enemy_icon.uss" );
							SetSpriteAnim( itemID_ );
						}else if( itemID_.StartsWith( "skillcategory_", System.StringComparison.OrdinalIgnoreCase ) ){
							//----------------------------------------------------------------
							// スキルカテゴリ.
							//----------------------------------------------------------------
							CreateAndLoadSprite( "common_battle/common_battle.uss" );
							// The text after the 14-character "skillcategory_" prefix is parsed
							// case-insensitively as a SkillCategory; text that names no member
							// makes Enum.Parse throw.
							SkillCategory	ctg	= (SkillCategory)System.Enum.Parse( typeof( SkillCategory ), itemID_.Substring( 14 ), true );
							SkillDataHelper.SkillCategoryAnimInfo	info	= SkillDataHelper.SearchSkillCategoryAnimInfoBySkillCategory( ctg );
							// The category's "off" animation is shown.
							SetSpriteAnim( info.offAnimName );
						}else if( itemID_ == "info" ){
							//----------------------------------------------------------------
							// INFO.
							//----------------------------------------------------------------
							CreateAndLoadSprite( "info_icon/info_icon.uss" );
							SetSpriteAnim( "info_icon" );
						}else if( itemID_ == "nores" ){
							//----------------------------------------------------------------
							// NORES.
							//----------------------------------------------------------------
							CreateAndLoadSprite( "info_icon/info_icon.uss" );
							SetSpriteAnim( "question_icon" );
						}else if( itemID_ == "question" ){
							//----------------------------------------------------------------
							// ?.
							//----------------------------------------------------------------
							CreateAndLoadSprite( "info_icon/info_icon.uss" );
							SetSpriteAnim( "question_icon_02" );
						}else if( itemID_ == "star" ){
							//----------------------------------------------------------------
							// 星.
							//----------------------------------------------------------------
							CreateAndLoadSprite( "star_icon/star_icon.uss" );
							SetSpriteAnim( "star_icon" );
						}else if( itemID_ == "clear" ){
							//----------------------------------------------------------------
							// CLEAR.
							//----------------------------------------------------------------
							CreateAndLoadSprite( "result/clear_icon.uss" );
							SetSpriteAnim( "clear_icon" );
						}else if( itemID_ == "check" ){
							//----------------------------------------------------------------
							// CHK.
							//----------------------------------------------------------------
							CreateAndLoadSprite( "common/button_01.uss" );
							SetSpriteAnim( "check_02" );
						}else if( itemID_ == "orb" || itemID_.StartsWith( "orb_", System.StringComparison.OrdinalIgnoreCase ) ){
							//----------------------------------------------------------------
							// オーブ.
							//----------------------------------------------------------------
							CreateAndLoadSprite( "status_icon/aube.uss" );
							//アニメーション.
							if( itemID_ == "orb" ){
								//現在所持数表示用.
								BattleModel.AnimType	animType	= BattleModel.AnimType.Orb_Alive;
								// Plain "orb" shows the Orb_Alive animation; both orb cases call
								// the sprite directly, so there is no question mark fallback and
								// the animation blends in over ORB_ANIM_INTP_TIME.
								BattleDataHelper.OrbAnimInfo	info	= BattleDataHelper.SearchOrbAnimInfoByAnimType( animType );
								spr_.SetAnimNo( info.animName, ORB_ANIM_INTP_TIME );
								spr_.SetAnimLoop( info.isLoop );
							}else{
								//OrbType表示用.
								BattleModel.AnimType	animType	= (BattleModel.AnimType)System.Enum.Parse( typeof( BattleModel.AnimType ), itemID_.Substring( 4 ), true );
								// For ids like "orb_X", the text after the 4-character prefix is
								// parsed case-insensitively as a BattleModel.AnimType.
								BattleDataHelper.OrbAnimInfo	info	= BattleDataHelper.SearchOrbAnimInfoByAnimType( animType );
								spr_.SetAnimNo( info.animName, ORB_ANIM_INTP_TIME );
								spr_.SetAnimLoop( info.isLoop );
								// Keeps the sprite's evaluation attribute flags instead of
								// clearing them below.
								isEvalAttrReset	= false;
							}
						}else if( StampData.IsValidID( itemID_ ) ){
							//----------------------------------------------------------------
							// スタンプ.
							//----------------------------------------------------------------
							CreateAndLoadSprite( "stamp/anim_stamp.uss" );
							SetSpriteAnim( itemID_ );
						}else{
							// An id that matches no known kind gets no sprite.
							DestroySprite();
						}
					}else{
						DestroySprite();
					}
					// Clears evaluation attribute flags on any sprite built or kept above, unless
					// the orb_ branch opted out.
					if( spr_ != null && isEvalAttrReset ){
						spr_.SetEvalAttributeFlags( solritor.Sprite.AttrFlag.None );
					}
				}else{
					// With no checkbox, medal or item id there is nothing to show, so any old
					// sprite is released.
					DestroySprite();
				}

				//----------------------------------------------------------------
				// 最後に使用した値を保持.
				//----------------------------------------------------------------
				iconItemID_				= itemID_;
				// The snapshot is committed after the rebuild, so an unchanged state skips the
				// whole block on later frames.
				iconEquip_				= equip_;
				iconIsEquipDetail_		= isEquipDetail_;
				iconIsPlayerMedalUse_	= isPlayerMedalUse_;
				iconPlayerFriendshipLevel_	= playerFriendshipLevel_;
				iconIsCheckBoxUse_		= isCheckBoxUse_;
				iconIsCheckBoxChecked_	= isCheckBoxChecked_;
			}//!< 変更されていたら読み替え.

			//----------------------------------------------------------------
			// スプライトを更新.
			//----------------------------------------------------------------
			if( spr_ != null ){
				// Runs every frame whether or not a rebuild happened, so position, size, tint and
				// alpha follow the setters immediately.
				spr_.SetDisp( isDisp_ );
				if( isDisp_ ){
					// Cases that match nothing below keep position zero and scale one.
					Vector3		pos	= Vector3.zero;
					Vector3		rot	= sprRot_;
					Vector3		scl	= Vector3.one;
					// Same priority as the build step, so placement always matches the art that
					// was chosen.
					if( isCheckBoxUse_ ){
						//----------------------------------------------------------------
						// チェックボックス.
						//----------------------------------------------------------------
						pos	= sprPos_;
						// For example, a 48x48 checkbox request gives scale 48/96 = 0.5 on both
						// axes.
						scl	= new Vector3( sprSize_.x / CHKBOX_ICON_RES_SIZE_X, sprSize_.y / CHKBOX_ICON_RES_SIZE_Y, 1.0f );
					}else if( isPlayerMedalUse_ ){
						//----------------------------------------------------------------
						// プレイヤーメダル.
						//----------------------------------------------------------------
						pos	= new Vector3( sprSubPos_.x + sprSubSize_.x * -0.45f,
											sprSubPos_.y + sprSubSize_.y *  0.45f,
											sprSubPos_.z );
						// The medal sits at a corner of the sub rectangle: with sub position (0,0)
						// and size 100x100 it is drawn at (-45, 45) with scale 100/96, about 1.04.
						scl	= new Vector3( sprSubSize_.x / MEDAL_ICON_RES_SIZE_X, sprSubSize_.y / MEDAL_ICON_RES_SIZE_Y, 1.0f );
					}else if( isSubstQMark_ ){
						pos	= sprSubstPos_;
						scl	= new Vector3( sprSubstSize_.x / QMARK_ICON_RES_SIZE_X, sprSubstSize_.y / QMARK_ICON_RES_SIZE_Y, 1.0f );
					}else if( !string.IsNullOrEmpty( itemID_ ) ){
						if( EquipmentData.IsValidID( itemID_ ) ){
							//----------------------------------------------------------------
							// 装備.
							//----------------------------------------------------------------
							if( EquipmentData.IsWeapon( itemID_ ) ){
								pos	= sprPos_;
								// Weapons and shields fill the requested size, for example 96x96
								// gives scale 1.
								scl	= new Vector3( sprSize_.x / EQUIP_ICON_RES_SIZE_X, sprSize_.y / EQUIP_ICON_RES_SIZE_Y, 1.0f );
							}else if( EquipmentData.IsShield( itemID_ ) ){
								pos	= sprPos_;
								scl	= new Vector3( sprSize_.x / EQUIP_ICON_RES_SIZE_X, sprSize_.y / EQUIP_ICON_RES_SIZE_Y, 1.0f );
							}else{
								pos	= sprPos_;
								// Other equipment is drawn at 90%: a 96x96 request gives scale
								// 0.9.
								scl	= new Vector3( sprSize_.x / EQUIP_ICON_RES_SIZE_X * 0.9f, sprSize_.y / EQUIP_ICON_RES_SIZE_Y * 0.9f, 1.0f );
							}
						}else if( ConsumableItemData.IsValidID( itemID_ ) ){
							//----------------------------------------------------------------
							// 消費.
							//----------------------------------------------------------------
							pos	= sprPos_;
							scl	= new Vector3( sprSize_.x / CONS_ICON_RES_SIZE_X, sprSize_.y / CONS_ICON_RES_SIZE_Y, 1.0f );
						}else if( IngredientItemData.IsValidID( itemID_ ) ){
							//----------------------------------------------------------------
							// 素材.
							//----------------------------------------------------------------
							pos	= sprPos_;
							scl	= new Vector3( sprSize_.x / ING_ICON_RES_SIZE_X, sprSize_.y / ING_ICON_RES_SIZE_Y, 1.0f );
						}else if( AccessoryItemData.IsValidID( itemID_ ) ){
							//----------------------------------------------------------------
							// アクセサリー.
							//----------------------------------------------------------------
							pos	= sprPos_;
							// Accessories share the equipment divisor.
							scl	= new Vector3( sprSize_.x / EQUIP_ICON_RES_SIZE_X, sprSize_.y / EQUIP_ICON_RES_SIZE_Y, 1.0f );
						}else if( EnemyData.IsValidID( itemID_ ) ){
							//----------------------------------------------------------------
							// 敵.
							//----------------------------------------------------------------
							pos	= sprPos_;
							scl	= new Vector3( sprSize_.x / ENEMY_ICON_RES_SIZE_X, sprSize_.y / ENEMY_ICON_RES_SIZE_Y, 1.0f );
						}else if( itemID_.StartsWith( "skillcategory_", System.StringComparison.OrdinalIgnoreCase ) ){
							//----------------------------------------------------------------
							// スキルカテゴリ.
							//----------------------------------------------------------------
							pos	= sprPos_;
							scl	= new Vector3( sprSize_.x / SKCTG_ICON_RES_SIZE_X, sprSize_.y / SKCTG_ICON_RES_SIZE_Y, 1.0f );
						}else if( itemID_ == "info" ){
							//----------------------------------------------------------------
							// INFO.
							//----------------------------------------------------------------
							pos	= sprPos_;
							scl	= new Vector3( sprSize_.x / INFO_ICON_RES_SIZE_X, sprSize_.y / INFO_ICON_RES_SIZE_Y, 1.0f );
						}else if( itemID_ == "nores" ){
							//----------------------------------------------------------------
							// NORES.
							//----------------------------------------------------------------
							pos	= sprPos_;
							scl	= new Vector3( sprSize_.x / NORES_ICON_RES_SIZE_X, sprSize_.y / NORES_ICON_RES_SIZE_Y, 1.0f );
						}else if( itemID_ == "question" ){
							//----------------------------------------------------------------
							// ?.
							//----------------------------------------------------------------
							pos	= sprPos_;
							scl	= new Vector3( sprSize_.x / QMARK_ICON_RES_SIZE_X, sprSize_.y / QMARK_ICON_RES_SIZE_Y, 1.0f );
						}else if( itemID_ == "star" ){
							//----------------------------------------------------------------
							// 星.
							//----------------------------------------------------------------
							pos	= sprPos_;
							scl	= new Vector3( sprSize_.x / STAR_ICON_RES_SIZE_X, sprSize_.y / STAR_ICON_RES_SIZE_Y, 1.0f );
						}else if( itemID_ == "clear" ){
							//----------------------------------------------------------------
							// CLEAR.
							//----------------------------------------------------------------
							pos	= sprPos_;
							scl	= new Vector3( sprSize_.x / CLEAR_ICON_RES_SIZE_X, sprSize_.y / CLEAR_ICON_RES_SIZE_Y, 1.0f );
						}else if( itemID_ == "check" ){
							//----------------------------------------------------------------
							// CHK.
							//----------------------------------------------------------------
							pos	= sprPos_;
							scl	= new Vector3( sprSize_.x / CHECK_ICON_RES_SIZE_X, sprSize_.y / CHECK_ICON_RES_SIZE_Y, 1.0f );
						}else if( itemID_ == "orb" || itemID_.StartsWith( "orb_", System.StringComparison.OrdinalIgnoreCase ) ){
							//----------------------------------------------------------------
							// オーブ.
							//----------------------------------------------------------------
							pos	= sprPos_;
							scl	= new Vector3( sprSize_.x / ORB_ICON_RES_SIZE_X, sprSize_.y / ORB_ICON_RES_SIZE_Y, 1.0f );
						}else if( StampData.IsValidID( itemID_ ) ){
							//----------------------------------------------------------------
							// スタンプ.
							//----------------------------------------------------------------
							pos	= sprPos_;
							scl	= new Vector3( sprSize_.x / STAMP_ICON_RES_SIZE_X, sprSize_.y / STAMP_ICON_RES_SIZE_Y, 1.0f );
						}
					}
					spr_.SetPos( pos );
					spr_.SetRot( rot );
					spr_.SetScale( scl );
					// Grayed-out icons are tinted with the shared gray color; alpha is applied
					// separately so both can combine.
					spr_.SetVertexColor( isGrayOut_ ? GameConst.GRAY_OUT_COLOR : Color.white );
					spr_.SetVertexAlpha( sprAlpha_ );
				}
				if( isAutoTickAnim_ ){
					// Advances one step per Update call, so animation speed follows the caller's
					// Update rate.
					spr_.TickAnim( 1.0f );
				}
				// Called every frame, even while hidden.
				spr_.Update();
			}
		}

		//! 顔アイコン作成.
		private	void	CreateFaceIcon()
		{
			//----------------------------------------------------------------
			// 顔アイコンの生成.
			//----------------------------------------------------------------
			DestroyFaceIcon();
			// Any previous face is destroyed first; the holder object exists even before the face
			// itself is built in the load callback.
			faceIconDispObj_	= new solritor.DispObject();
			solritor.Debug.Assert( faceIconDispObj_ != null );
			var	faceIconObj	= new GameObject();
			solritor.Debug.Assert( faceIconObj != null );
			faceIconObj.name	= "ShopStockItemIcon_FaceIcon_";
			faceIconDispObj_.SetGameObject( faceIconObj );
			faceIconDispObj_.SetTransform( faceIconObj.transform );
			if( base_ != null ){
				faceIconObj.transform.parent	= base_.transform;
			}

			// Only the face accessory bundle is requested; with no face accessory the list stays
			// empty and the callback still builds the face.
			if( player_ != null ){
				//----------------------------------------------------------------
				// アバターに必要なアセットバンドルのロード.
				//----------------------------------------------------------------
				List<string>	path	= new List<string>();
				string	acceID	= player_.GetAccessory( PlayerAccessorySlot.Face );
				if( !string.IsNullOrEmpty( acceID ) ){
					// The id is rewritten by face outline type: types 0 and 1 add "round", 2 and 3
					// "oval", 4 and 5 "square", so "accessory_a" with type 2 becomes
					// "accessory_oval_a"; other types keep the id, and every "accessory_" in it is
					// replaced.
					StringBuilder	sb	= new StringBuilder().Append( acceID );
					//!< 顔の輪郭による型分け行うように.
					switch( player_.FaceData.FacelineType ){
					case 0:
					case 1:
						sb	= sb.Replace( "accessory_", "accessory_round_" );
						break;
					case 2:
					case 3:
						sb	= sb.Replace( "accessory_", "accessory_oval_" );
						break;
					case 4:
					case 5:
						sb	= sb.Replace( "accessory_", "accessory_square_" );
						break;
					}
					path.Add( sb.ToString() );
				}
				DataLoader.LoadAssetBundlesIntoMemory( path, () => {
					// The previous accessory bundle is released before the new id is recorded, so
					// only one loaded accessory is tracked at a time.
					UnloadFaceAccessory();
					loadedFaceAcceID_	= acceID;
					//!< 待ち時間でオブジェクトが削除されることがあるようなので、そのケアを.
					var	gameObj	= GetGameObject();
					// If Term ran while loading, base_ is null, so the bundle just loaded is
					// released again and no face is built.
					if( gameObj == null ){
						UnloadFaceAccessory();
						return;
					}
					// The face is built under the holder object from the current player_, as it is
					// when the callback runs.
					face_	= new AvatarFacePrefab(
						null,
						faceIconDispObj_.GetGameObject(),
						null,
						null,
						player_,
						true
					);
					solritor.Debug.Assert( face_ != null );
				});
			}
		}
		//! 顔アイコン削除.
		private	void	DestroyFaceIcon()
		{
			// The face is released before its holder object is destroyed.
			if( face_ != null ){
				face_.PreDestroy();
				face_	= null;
			}
			if( faceIconDispObj_ != null ){
				var	faceIconObj	= faceIconDispObj_.GetGameObject();
				if( faceIconObj != null ){
					GameObject.Destroy( faceIconObj );
					faceIconDispObj_.SetGameObject( null );
				}
				faceIconDispObj_	= null;
			}
		}

		//! 顔アイコンアクセサリアセットバンドルのアンロード.
		private	void	UnloadFaceAccessory()
		{
			// The bundle name is rebuilt with the same outline mapping as CreateFaceIcon so the
			// name released matches the one loaded; nothing happens when player_ is null or no
			// accessory was loaded.
			if( player_ != null ){
				//!< アセットバンドルのアンロード.
				List<string>	path	= new List<string>();
				string	acceID	= loadedFaceAcceID_;
				if( !string.IsNullOrEmpty( acceID ) ){
					StringBuilder	sb	= new StringBuilder().Append( acceID );
					//!< 顔の輪郭による型分け行うように.
					switch( player_.FaceData.FacelineType ){
					case 0:
					case 1:
						sb	= sb.Replace( "accessory_", "accessory_round_" );
						break;
					case 2:
					case 3:
						sb	= sb.Replace( "accessory_", "accessory_oval_" );
						break;
					case 4:
					case 5:
						sb	= sb.Replace( "accessory_", "accessory_square_" );
						break;
					}
					path.Add( sb.ToString() );
				}
				if( !string.IsNullOrEmpty( acceID ) ){
					DataLoader.UnloadAssetBundlesFromMemory( path, false );
					loadedFaceAcceID_	= "";
				}
			}
		}

		//! 顔アイコン描画設定.
		private	void	SetupFaceIconDisp()
		{
			//----------------------------------------------------------------
			// プレイヤーに変更があった場合.
			//----------------------------------------------------------------
			if( !object.ReferenceEquals( player_, iconPlayer_ ) ){
				//----------------------------------------------------------------
				// アイコン生成を再生成.
				//----------------------------------------------------------------
				DestroyFaceIcon();
				// A change of player, compared by reference, rebuilds the face; setting player_ to
				// null just removes it.
				if( player_ != null ){
					CreateFaceIcon();
				}
				iconPlayer_	= player_;
			}

			//----------------------------------------------------------------
			// 顔アイコンの更新.
			//----------------------------------------------------------------
			if( faceIconDispObj_ != null ){
				// For example, sprSize_.y of 96 gives scale 0.8, and the face is moved down by 96
				// * 0.5 * 0.8 = 38.4 from sprPos_.
				float	siz		= sprSize_.y / FACE_ICON_RES_SIZE_Y * FACE_ICON_SCALE;
				Vector3	pos		=new Vector3(
					sprPos_.x,
					sprPos_.y + sprSize_.y * -0.5f * FACE_ICON_SCALE,
					sprPos_.z
				);
				Vector3	rot		= Vector3.zero;
				Vector3	scl		= new Vector3( siz, siz, 1.0f );
				// An enemy player's face is mirrored horizontally by negating the x scale.
				if( isEnemyPlayer_ ){
					scl.x	= -scl.x;
				}
				faceIconDispObj_.SetupTransformTRS( pos, rot, scl );
			}
			if( face_ != null ){
				if( player_ != null ){
					// Face data is copied only when its parameters differ, so edits to the same
					// player object show up without rebuilding the face.
					if( !player_.FaceData.IsParamEqual( face_.GetFaceData() ) ){
						face_.SetFaceData( player_.FaceData );
					}
				}
				face_.SetDisp( isDisp_ );
				face_.Update();
			}
		}
		//! プレイヤーが敵かを設定.
		public void	SetIsEnemyPlayer( bool value )	{ isEnemyPlayer_	= value; }
		/// <summary>
		/// Reads the parent through base_, so it needs the base object to exist and have a parent.
		/// </summary>
		public	GameObject	GetParentObj()	{ return	base_.transform.parent.gameObject; }
		public	GameObject	GetGameObject()	{ return	base_; }
	}
}
