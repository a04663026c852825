/*
 * Sequence step for the item viewing screen. It owns the shared home scene with its nav bar and
 * the item view scene; both are created in OnInit and released in OnTerm. Each Update sets the nav
 * bar mode from the scene's state, updates the home scene, and forwards at most one decided nav
 * button. It then updates the item view, so a command takes effect in the same frame.
 */
using UnityEngine;
using solritor;

namespace Pelrania {
public class ItemViewSeqObj : SequenceObj
{
	public ItemViewSeqObj(SEQID seqID)
	{
        Init(seqID);
	}

    private void Init(SEQID seqID)
    {
        seqID_ = seqID;
        isPause_ = false;
    }

    private void Term()
    {
    }
    
    public override void Update()
    {
        HomeNaviBar.Mode navBarMode;
        if (scene_.IsItemDetailViewing()) {
            if (scene_.IsItemDetailEquipmentViewing()) {
                navBarMode = HomeNaviBar.Mode.ItemViewItemDetailEquip;
            }
            else {
                navBarMode = HomeNaviBar.Mode.ItemViewItemDetail;
            }
        }
        else {
            navBarMode = HomeNaviBar.Mode.ItemView;
        }
        homeScene_.GetHomeNaviBar().SetMode(navBarMode);

        homeScene_.Update();
        DispatchHomeNaviBarResult();

        scene_.Update();
    }

	public override void OnInit(SEQID prevSeqID, int param)
	{
        FadeMng.GetInstance().Reset();

        homeScene_ = new AvatarHomeScene();
        homeScene_.Init();
        homeScene_.SetDisp(true);
        homeScene_.SetOperate(true);

        scene_ = new ItemViewScene();
        scene_.Init();
    }

	/// <summary>
	/// Released in the reverse order of creation.
	/// </summary>
	public override void OnTerm(bool isAbort)
	{
        scene_.Term();
        scene_ = null;
        homeScene_.Term();
        homeScene_ = null;
    }

    public override void OnReturn(SEQID retSeqID, int param)
    {
    }

    /// <summary>
    /// Read by the item view scene to reach the manual popup.
    /// </summary>
    public AvatarHomeScene GetHomeScene()
    {
        return homeScene_;
    }

    private void DispatchHomeNaviBarResult()
    {
        // On Android, the hardware Escape key counts as a tap on the back button.
        bool isESC = false;
        if (Application.platform == RuntimePlatform.Android &&
            Input.GetKeyDown(KeyCode.Escape))
        {
            isESC = true;
        }

        // Buttons are checked in ID order. Only the first decided one is forwarded, after all nav
        // buttons are reset.
        for (int i = 0; i < (int)HomeNaviBar.BTN_ID.NUM; ++i) {
            bool isDecide = homeScene_.GetHomeNaviBar().IsButtonDecide((HomeNaviBar.BTN_ID)i);
            if (i == (int)HomeNaviBar.BTN_ID.BACK && isESC) {
                isDecide = true;
            }
            if (isDecide) {
                homeScene_.GetHomeNaviBar().ResetAllButton();
                scene_.DoHomeNaviBarButtonCommand((HomeNaviBar.BTN_ID)i);
                break;
            }
        }
    }

// 変数
    private AvatarHomeScene homeScene_;
    private ItemViewScene scene_;
};

}
