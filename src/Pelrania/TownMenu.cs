/*
 * Runs a town screen's menu of two sprite buttons, each paired with a "new" marker sprite.
 * Construction registers the static build-info tables with the UIMng singleton and looks up the
 * created controls by name into a per-button array. Term, reached through PreDestroy, unregisters
 * them and nulls that array, after which every per-button method does nothing. Per-button flags
 * set by callers reach the controls only on the next Update, which also recomputes layout from
 * resolution and DPI each frame. SetDisp and SetUIEnable instead write to the controls at once.
 */
using UnityEngine;
using solritor;

namespace Pelrania
{
  public class TownMenu : CommonPartsBase
  {
    //------------------------------------------------
    // 定数
    //------------------------------------------------

    private static UISpriteButtonBuildInfo[] g_infoList = new UISpriteButtonBuildInfo[]
    {
      new UISpriteButtonBuildInfo( "BtnTMAt", Vector3.zero, Vector2.zero, "attendant", "attendant", "attendant", "attendant", "guild_icon/guild_icon.uss", string.Empty),
      new UISpriteButtonBuildInfo( "BtnTMQu", Vector3.zero, Vector2.zero, "guild", "guild", "guild", "guild", "guild_icon/guild_icon.uss", "BtnTMAt")
    };

    /// <summary>
    /// Entry i of this table and of the button table must be the button and icon for BTN_ID i,
    /// because Init pairs them by index.
    /// </summary>
    private static UISpriteBuildInfo[] g_iconInfoList = new UISpriteBuildInfo[]
    {
      new UISpriteBuildInfo( "IcoTMAt", Vector3.zero, Vector2.zero, "new", "guild_icon/guild_icon.uss", "BtnTMAt" ),
      new UISpriteBuildInfo( "IcoTMQu", Vector3.zero, Vector2.zero, "new", "guild_icon/guild_icon.uss", "BtnTMAt" )
    };

    /// <summary>
    /// Offsets in units of the button's display size: x counts widths in from the left screen edge,
    /// y counts heights down from below the navigation bar. With a 96 size, the attendant button
    /// sits 60 right and 192 down, and the quest button 288 down, one button height lower.
    /// </summary>
    private static Vector2[] g_buttonMarginRatio = new Vector2[]
    {
      new Vector2( 0.625f, -2.0f ),
      new Vector2( 0.625f, -3.0f )
    };

    private const float BTN_POS_Z = -16.5f;
    /// <summary>
    /// Icon depth differs from the button's by 0.02 so the two sprites do not share a z value.
    /// </summary>
    private const float ICON_POS_Z = -16.52f;
    /// <summary>
    /// The display size is in reference units; the texture is 128, so the base scale is 96/128 =
    /// 0.75 before resolution and DPI factors.
    /// </summary>
    private const float BTN_DISP_SIZE_X = 96.0f;
    private const float BTN_DISP_SIZE_Y = 96.0f;
    private const float BTN_RES_SIZE_X = 128.0f;
    private const float BTN_RES_SIZE_Y = 128.0f;
    private const float ICON_OFS_RATIO_X = 0.25f;
    private const float ICON_OFS_RATIO_Y = 0.25f;
    
    //------------------------------------------------
    // メンバ変数
    //------------------------------------------------

    private BtnInfo[] btnInfoes_; // ボタン群
    /// <summary>
    /// Kept so Update can reapply it every frame, not only when SetUIEnable is called.
    /// </summary>
    private bool isUIEnable_ = true; // UI有効か


    //------------------------------------------------
    // 列挙体
    //------------------------------------------------

    public enum BTN_ID
    {
      ATTENDANT = 0, /// 出勤簿ボタン
      QUEST,         /// クエストボタン
      NUM
    }

    /// <summary>
    /// ボタン情報
    /// </summary>
    private struct BtnInfo
    {
      /// <summary>
      /// ANDed with the menu-wide isDisp_ to decide visibility.
      /// </summary>
      public bool isDisp;   /// 表示中か
      /// <summary>
      /// ANDed with isOperate_ to decide whether the button takes input.
      /// </summary>
      public bool isOperate; /// 動作中か
      public bool isPress; /// 押されているか
      /// <summary>
      /// When true and the button is visible, Update shows the "new" marker.
      /// </summary>
      public bool isIcoUse;

      public UISpriteButtonCtrl btnCtrl; /// ボタンコントロール
      public UISpriteCtrl icoCtrl;

      /// <summary>
      /// The icon starts hidden and both controls start null until Init finds them.
      /// </summary>
      public BtnInfo( bool _isDisp, bool _isOperate, bool _isPress )
      {
        isDisp    = _isDisp;
        isOperate = _isOperate;
        isPress   = _isPress;
        isIcoUse  = false;

        btnCtrl = null;
        icoCtrl = null;
      }
    }

    /// <summary>
    /// コンストラクタ
    /// </summary>
    public TownMenu()
    {
      // 初期化
      Init();
    }

    /// <summary>
    /// 後始末
    /// </summary>
    public void PreDestroy()
    {
      // Once this runs, the array is null and the button methods below return early.
      Term();
    }

    /// <summary>
    /// 更新
    /// </summary>
    public void Update()
    {
      // ボタン表示セットアップ
      SetupButtonDisp();
    }

    /// <summary>
    /// UI有効設定
    /// </summary>
    /// <param name="isUIEnable">UI有効か</param>
    public void SetUIEnable( bool isUIEnable )
    {
      // Stored first so later Updates keep the setting, then pushed to existing controls right
      // away.
      isUIEnable_ = isUIEnable;
      if ( btnInfoes_ != null ) {
        for ( int i=0;i<(int)BTN_ID.NUM;i++ ) {
          {
            UISpriteButtonCtrl btnCtrl = btnInfoes_[i].btnCtrl;
            if ( btnCtrl != null ) {
              btnCtrl.SetEnable( isUIEnable );
            }
          }
          {
            UISpriteCtrl icoCtrl = btnInfoes_[i].icoCtrl;
            if ( icoCtrl != null ) {
              icoCtrl.SetEnable( isUIEnable );
            }
          }
        }
      }
    }

    /// <summary>
    /// 表示設定
    /// </summary>
    /// <param name="isDisp">表示フラグ</param>
    public override void SetDisp( bool isDisp )
    {
      // Defaults to a non-immediate change.
      SetDisp( isDisp, false );
    }

    /// <summary>
    /// 表示設定
    /// </summary>
    /// <param name="isDisp">表示フラグ</param>
    public override void SetDisp( bool isDisp, bool isImmediately )
    {
      // Also read by SetupButtonDisp, so it persists across frames.
      isDisp_ = isDisp;

      if ( btnInfoes_ != null ) {
        for ( int i=0;i<(int)BTN_ID.NUM;i++ ) {
          UISpriteButtonCtrl btnCtrl = btnInfoes_[i].btnCtrl;
          if ( btnCtrl != null ) {
            // A button shows only when the menu and that button are both set to display.
            btnCtrl.SetDisp( isDisp_ && btnInfoes_[i].isDisp, isImmediately );
          }

          UISpriteCtrl icoCtrl = btnInfoes_[i].icoCtrl;
          if ( icoCtrl != null ) {
            icoCtrl.SetDisp( isDisp_ && btnInfoes_[i].isDisp, isImmediately );
          }
        }
      }
    }

    /// <summary>
    /// 操作中か
    /// </summary>
    /// <returns>true:操作中 false:操作中でない</returns>
    public bool IsOperating()
    {
      if ( btnInfoes_ != null ) {
        for ( int i=0;i<(int)BTN_ID.NUM;i++ ) {
          UISpriteButtonCtrl btnCtrl = btnInfoes_[i].btnCtrl;
          if ( btnCtrl != null ) {
            // Returns on the first button still in operation; with no array or no controls the
            // result is false.
            if ( btnCtrl.IsOperating() ) {
              return true;
            }
          }
        }
      }

      return false;
    }

    /// <summary>
    /// 全ボタンリセット
    /// </summary>
    public void ResetAllButton()
    {
      if ( btnInfoes_ != null ) {
        for ( int i=0;i<(int)BTN_ID.NUM;i++ ) {
          UISpriteButtonCtrl btnCtrl = btnInfoes_[i].btnCtrl;
          if ( btnCtrl != null ) {
            // Only buttons are reset; icon sprites are left as they are.
            btnCtrl.Reset();
          }
        }
      }
    }

    /// <summary>
    /// 指定ボタンの表示を設定する
    /// </summary>
    /// <param name="id">設定するボタンのID</param>
    /// <param name="isDisp">指定ボタンの表示状態</param>
    public void SetButtonDisp( BTN_ID id, bool isDisp )
    {
      if ( btnInfoes_ != null ) {
        // Only the flag changes; the control follows on the next Update. An id of NUM falls
        // outside the array and throws.
        btnInfoes_[(int)id].isDisp = isDisp;
      }
    }

    /// <summary>
    /// 指定ボタンの操作を設定する
    /// </summary>
    /// <param name="id">設定するボタンのID</param>
    /// <param name="isOperate">操作中か</param>
    public void SetButtonOperate( BTN_ID id, bool isOperate )
    {
      if ( btnInfoes_ != null ) {
        btnInfoes_[(int)id].isOperate = isOperate;
      }
    }

    /// <summary>
    /// 指定ボタンの新着アイコンを設定する
    /// </summary>
    /// <param name="id">設定するボタンのID</param>
    /// <param name="isIconUse">新着アイコンを使用するか</param>
    public void SetButtonNewArrivalIconUse( BTN_ID id, bool isIconUse )
    {
      if ( btnInfoes_ != null ) {
        btnInfoes_[(int)id].isIcoUse = isIconUse;
      }
    }

    /// <summary>
    /// ボタンが押されたか
    /// </summary>
    /// <param name="id">設定するボタンのID</param>
    /// <returns>true:押された false:押されていない</returns>
    public bool IsButtonDecide( BTN_ID id )
    {
      if ( btnInfoes_ != null ) {
        UISpriteButtonCtrl btnCtrl = btnInfoes_[(int)id].btnCtrl;
        if ( btnCtrl != null ) {
          // The decision state comes straight from the control, so polling order relative to
          // Update does not matter here.
          if ( btnCtrl.IsDecide() ) {
            return true;
          }
        }
      }
      return false;
    }

    /// <summary>
    /// 初期化
    /// </summary>
    private void Init()
    {
      // メンバ初期化
      isDisp_    = false;
      // Inherited flag; starts true so buttons accept input unless turned off.
      isOperate_ = true;

      btnInfoes_ = new BtnInfo[(int)BTN_ID.NUM];
      for ( int i=0;i<(int)BTN_ID.NUM;i++ ) {
        // Every button starts shown and operable, with no icon.
        btnInfoes_[i] = new BtnInfo( true, true, false );
      }

      // リストに積む
      UIMng.GetInstance().AddSpriteButtonList( g_infoList );
      // Both lists must be registered before the name lookups below can find their controls.
      UIMng.GetInstance().AddSpriteList( g_iconInfoList );

      // コントロール取得
      for ( int i=0;i<(int)BTN_ID.NUM;i++ ) {
        {
          // A name that is not found leaves btnCtrl null, and that button is then skipped
          // everywhere.
          UISpriteButtonCtrl btnCtrl = (UISpriteButtonCtrl)UIMng.GetInstance().SearchControlByName( g_infoList[i].name_ );
          if ( btnCtrl != null ) {
            btnInfoes_[i].btnCtrl = btnCtrl;
            btnCtrl.GetSprite().SetEvalAttributeFlags( solritor.Sprite.AttrFlag.Cell );
          }
        }
        {
          UISpriteCtrl icoCtrl = (UISpriteCtrl)UIMng.GetInstance().SearchControlByName( g_iconInfoList[i].name_ );
          if ( icoCtrl != null ) {
            btnInfoes_[i].icoCtrl = icoCtrl;
          }
        }
      }
    }

    /// <summary>
    /// 解放
    /// </summary>
    private void Term()
    {
      // コントロールから削除
      UIMng.GetInstance().DeleteSpriteList( g_iconInfoList );
      // Removal runs in the reverse order of registration.
      UIMng.GetInstance().DeleteSpriteButtonList( g_infoList );

      // メンバ解放
      if ( btnInfoes_ != null ) {
        btnInfoes_ = null;
      }
    }

    /// <summary>
    /// ボタン表示セットアップ
    /// </summary>
    private void SetupButtonDisp()
    {
      // 存在チェック
      if ( btnInfoes_==null ) {
        return;
      }

      // ボタンの表示セットアップ
      for ( int i=0;i<(int)BTN_ID.NUM;i++ ) {
        UISpriteButtonCtrl btnCtrl = btnInfoes_[i].btnCtrl;
        UISpriteCtrl icoCtrl = btnInfoes_[i].icoCtrl;

        // A button whose button or icon control is missing gets no per-frame update at all.
        if ( btnCtrl == null || icoCtrl == null ) {
          continue;
        }

        bool isDisp    = (isDisp_    && btnInfoes_[i].isDisp);
        bool isOperate = (isOperate_ && btnInfoes_[i].isOperate);
          
        // 表示状態設定
        btnCtrl.SetEnable( isUIEnable_ );
        // Visibility is reapplied each frame without the immediate flag.
        btnCtrl.SetDisp( isDisp );
        btnCtrl.SetInput( isOperate );

        // 変形
        Vector3 btnPosition = GetButtonSuitableDispPos( (BTN_ID)i );
        Vector2 btnSize     = GetButtonSuitableDispSize( (BTN_ID)i );
        // Position, size and scale are recomputed every frame, so resolution or DPI changes take
        // effect without rebuilding.
        Vector3 btnScale    = GetButtonSuitableDispScale( (BTN_ID)i );

        btnCtrl.SetPos( btnPosition );
        btnCtrl.SetScale( btnScale );


        bool icoIsDisp = (isDisp && btnInfoes_[i].isIcoUse);
        // The icon sits a quarter of the button size toward the top right of the button's
        // position; at size 96 that is +24 on each axis.
        Vector3 icoPosition = new Vector3( btnPosition.x + (btnSize.x*ICON_OFS_RATIO_X),
                                           btnPosition.y + (btnSize.y*ICON_OFS_RATIO_Y),
                                           ICON_POS_Z );

        icoCtrl.SetEnable( isUIEnable_ );
        icoCtrl.SetDisp( icoIsDisp);
        icoCtrl.SetPos( icoPosition );
        // The icon uses the button's scale so both grow and shrink together.
        icoCtrl.SetScale( btnScale);
      }
    }

    /// <summary>
    /// ボタン適性表示座標を取得
    /// </summary>
    /// <param name="id">計算するボタンID</param>
    /// <returns>適性表示座標</returns>
    private Vector3 GetButtonSuitableDispPos( BTN_ID id )
    {
      Vector2 naviBarDispSize = HomeNaviBar.GetSuitableDispSize();
      Vector2 buttonDispSize  = GetButtonSuitableDispSize( id );

      Vector3 ret;
      {
        Vector2 resolution = GameConst.GetResolution();
        float resolutionRatio = GameConst.GetResolutionRatio();

        // The origin is the screen centre, so the left edge is -width/2 in reference units. With a
        // 1080x1920 resolution, ratio 1 and size 96, x = -540 + 60 = -480.
        ret.x = ( resolution.x * ( -0.5f ) / resolutionRatio ) + (buttonDispSize.x * g_buttonMarginRatio[(int)id].x);
        // The top edge is +height/2, minus the navigation bar height, minus the margin; for the
        // attendant button at size 96 that is 960 - bar - 192.
        ret.y = ( resolution.y * 0.5f / resolutionRatio ) + ( -naviBarDispSize.y ) + (buttonDispSize.y * g_buttonMarginRatio[(int)id].y);
        ret.z = BTN_POS_Z;
      }

      return ret;
    }

    /// <summary>
    /// ボタン適性表示サイズを取得
    /// </summary>
    /// <param name="id">計算するボタンID</param>
    /// <returns>適性表示サイズ</returns>
    private Vector2 GetButtonSuitableDispSize( BTN_ID id )
    {
      Vector2 ret;
      {
        float resolutionRatio = GameConst.GetResolutionRatio();
        float dpiRatio = GameConst.GetDpiRatio();

        // Divides by the resolution ratio, multiplies by the DPI ratio, then by the screen-inch
        // factor; with all three at 1 the result is 96x96.
        ret.x = ( BTN_DISP_SIZE_X / resolutionRatio ) * dpiRatio;
        ret.y = ( BTN_DISP_SIZE_Y / resolutionRatio ) * dpiRatio;

        ret = ret * GameConst.scaleByScreenInch;
      }

      return ret;
    }

    /// <summary>
    /// ボタン適性表示スケールを取得
    /// </summary>
    /// <param name="id">計算するボタンID</param>
    /// <returns>適性表示スケール</returns>
    private Vector3 GetButtonSuitableDispScale( BTN_ID id )
    {
      Vector3 ret;
      {
        // Same inputs as Update's own size call, so the scale and the icon offset agree.
        Vector2 buttonDispSize  = GetButtonSuitableDispSize( id );

        // Display size over texture size; 96 / 128 gives 0.75.
        ret.x = buttonDispSize.x / BTN_RES_SIZE_X;
        ret.y = buttonDispSize.y / BTN_RES_SIZE_Y;
        ret.z = 1.0f;
      }

      return ret;
    }
  }
}
