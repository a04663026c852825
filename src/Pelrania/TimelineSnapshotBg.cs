/*
 * Builds the backdrop for TimelineSnapshotDisplay. The constructor fits the wall texture to the
 * screen, then lays out three header rules of medium, large and small type and five text panels:
 * two side by side near the top and three full-width strips of equal height below. The whole
 * background is placed at a base depth with a depth range. PreDestroy removes the parts first and
 * the backdrop after them.
 */
using UnityEngine;

namespace Pelrania {
// TimelineSnapshotDisplayで使う背景
public class TimelineSnapshotBg : LayoutBg {

	public TimelineSnapshotBg() {
		Init();
	}

    public override void PreDestroy()
    {
		Term();
    }

    //====================================================================
    private void Init() {

        // 背景
        CreateBg("common/common_wall", BackdropBg.FIT_TYPE.FULL_EXC_HOME);

        // レイアウト
		CreateParts(g_layoutInfoList);

		// Same base depth and depth range as TimelineSkillBg, -17 and -0.2.
		SetPosZ(-17.0f);
        SetRangeZ(-0.2f);
    }

    //====================================================================
    private void Term() {

		// パーツ
		DestroyParts();

		// 背景
		DestroyBg();
    }

	//====================================================================
	static LayoutBg.LayoutInfo[] g_layoutInfoList = new LayoutBg.LayoutInfo[] {
		// header
		new LayoutBg.LayoutInfo(LayoutBg.PartsType.HR_M, new Vector3(0.0f, 0.43f, 0.01f), Vector2.one, null),
		new LayoutBg.LayoutInfo(LayoutBg.PartsType.HR_L, new Vector3(0.0f, 0.031f, 0.01f), Vector2.one, null),
		new LayoutBg.LayoutInfo(LayoutBg.PartsType.HR_S, new Vector3(0.0f, -0.042f, 0.01f), new Vector2(0.625f,0.875f), null),

		// top
		new LayoutBg.LayoutInfo(LayoutBg.PartsType.TextArea,  new Vector3(-0.26f, 0.172f, 0.01f),  new Vector2(0.192f,0.215f), null),
		new LayoutBg.LayoutInfo(LayoutBg.PartsType.TextArea,  new Vector3(-0.044f, 0.172f, 0.01f), new Vector2(0.217f,0.215f), null),
		new LayoutBg.LayoutInfo(LayoutBg.PartsType.TextArea,  new Vector3(0.0f, -0.129f, 0.01f),   new Vector2(0.732f,0.128f), null),
		new LayoutBg.LayoutInfo(LayoutBg.PartsType.TextArea,  new Vector3(0.0f, -0.266f, 0.01f),   new Vector2(0.732f,0.128f), null),
		new LayoutBg.LayoutInfo(LayoutBg.PartsType.TextArea,  new Vector3(0.0f, -0.403f, 0.01f),   new Vector2(0.732f,0.128f), null),
	};
}

} // namespace Pelrania
