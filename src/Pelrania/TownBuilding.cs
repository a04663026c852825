using UnityEngine;

namespace Pelrania
{
	/// <summary>
	/// 家.
	/// </summary>
	public class TownBuilding
	{
		/// <summary>
		/// スプライト
		/// </summary>
		private solritor.Sprite	spr_;

		/// <summary>
		/// 表示
		/// </summary>
		private bool		isDisp_;

		/// <summary>
		/// 座標
		/// </summary>
		private Vector3		pos_;

		/// <summary>
		/// スケール
		/// </summary>
		private Vector3		scale_;

		/// <summary>
		/// 内部更新
		/// </summary>
		private bool		isUpdate_ = true;



		/// <summary>
		/// コンストラクタ
		/// </summary>
		public TownBuilding( string resPath )
		{
			Init( resPath, null, null );
		}

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public TownBuilding( string resPath, string animName )
		{
			Init( resPath, animName, null );
		}

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public TownBuilding( string resPath, string animName, TownBuilding shareBuilding )
		{
			Init( resPath, animName, shareBuilding );
		}

		/// <summary>
		/// 事前破棄
		/// </summary>
		public void	PreDestroy()
		{
			Term();
		}

		/// <summary>
		/// 更新.
		/// </summary>
		public void	Update()
		{
			// 表示設定.
			SetupDisp();
		}

		/// <summary>
		/// 表示設定.
		/// </summary>
		public void	SetDisp( bool isDisp )
		{
			SetDisp( isDisp, false );
		}

		/// <summary>
		/// 表示設定.
		/// </summary>
		public void	SetDisp( bool isDisp, bool isImmediately )
		{
			// Only a real change in visibility sets the redraw flag. isImmediately is passed
			// straight to the sprite.
			if( isDisp != isDisp_ ){
				isUpdate_ = true;
			}
			isDisp_ = isDisp;
			spr_.SetDisp( isDisp_, isImmediately );
		}

		/// <summary>
		/// 座標設定.
		/// </summary>
		public void	SetPos( Vector3 pos )
		{
			// This is only stored; the sprite picks it up on the next Update.
			pos_ = pos;
		}

		/// <summary>
		/// 座標取得
		/// </summary>
		public Vector3	GetPos()
		{
			return pos_;
		}

		/// <summary>
		/// スケール設定
		/// </summary>
		public void	SetScale( Vector3 scale )
		{
			scale_ = scale;
		}

		/// <summary>
		/// スケール取得
		/// </summary>
		public Vector3	GetScale()
		{
			return scale_;
		}

		public solritor.Sprite GetSprite(){
			return spr_;
		}
		/// <summary>
		/// 初期化.
		/// </summary>
		private void	Init( string resPath, string animName, TownBuilding shareBuilding )
		{
			// スプライト生成.
			CreateSprite( resPath, animName, shareBuilding );

			// The defaults are origin and unit scale, set after the sprite exists and applied on
			// the next Update.
			pos_	= Vector3.zero;
			scale_	= Vector3.one;
		}

		/// <summary>
		/// 終了.
		/// </summary>
		private void	Term()
		{
			DestroySprite();
		}

		/// <summary>
		/// 表示設定.
		/// </summary>
		private void	SetupDisp()
		{
			// スプライトの表示設定
			SetupSpriteDisp();
		}

		/// <summary>
		/// スプライト生成
		/// </summary>
		private void	CreateSprite( string resPath, string animName, TownBuilding shareBuilding )
		{
			spr_ = new solritor.Sprite( solritor.BlendMode.NORMAL );
			solritor.Debug.Assert( spr_ != null );

			if( shareBuilding != null )
			{
				// shareBuilding must not have been PreDestroyed, because its sprite is null after
				// that.
				spr_.LoadShare( resPath, shareBuilding.GetSprite() );
			}
			else
			{
				spr_.Load( resPath );
			}

			if( animName != null )
			{
				spr_.SetAnimNo( animName );
			}
			else
			{
				// Without an anim name, animation 0 plays.
				spr_.SetAnimNo( 0 );
			}
		}

		/// <summary>
		/// スプライト破棄
		/// </summary>
		private void	DestroySprite()
		{
			if( spr_ != null )
			{
				spr_.PreDestroy();
				spr_ = null;
			}
		}

		/// <summary>
		/// スプライトの表示設定
		/// </summary>
		private	void	SetupSpriteDisp()
		{
			// After PreDestroy the sprite is null, and Update does nothing.
			if( spr_ == null ){
				return;
			}

			// Each Update ticks the animation by a fixed 1.0, regardless of frame time.
			spr_.SetDisp( isDisp_ );
			spr_.SetPos( pos_ );
			spr_.SetScale( scale_ );

			// アニメを更新
			spr_.TickAnim( 1.0f );

			// スプライト更新
			spr_.Update();

			// アニメが動いている場合は毎回描画更新する
			if( spr_.GetAnimFrame() > 1 ){
				// Both branches overwrite any true left by SetDisp. After Update, the flag is true
				// only while the animation frame is above 1.
				isUpdate_ = true;
			}else{
				isUpdate_ = false;
			}
		}

		public bool isUpdate{
			get {
				// This reads true from construction until the first Update.
				return isUpdate_;
			}
		}
	}
}
