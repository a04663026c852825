/*
 * Builds the backdrop for TimelineSkillDisplay. The constructor fits the wall texture to the
 * screen, lays out header rules, text panels and a title strip from the static table, and pins the
 * background's base depth and depth range. PreDestroy tears down in reverse order, parts before
 * the backdrop. Each table entry gives a part type, a position, a scale and a null final argument.
 */
using UnityEngine;

namespace Pelrania {
// TimelineSkillDisplayで使う背景
public class TimelineSkillBg : LayoutBg {

	public TimelineSkillBg() {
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

		// -17 equals WIN_POS_Z in TimelineSkillDisplay, and -0.2 equals the dispRangeZ_ that the
		// display sets each Update, so this backdrop shares the depth base of the text and icon it
		// frames.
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
		new LayoutBg.LayoutInfo(LayoutBg.PartsType.HR_M, new Vector3(0.0f, 0.426f, 0.01f), new Vector2(0.750f,1.00f), null),
		new LayoutBg.LayoutInfo(LayoutBg.PartsType.HR_L, new Vector3(0.0f, 0.029f, 0.01f), Vector2.one, null),

		// skill
		new LayoutBg.LayoutInfo(LayoutBg.PartsType.TextArea,  new Vector3(0.0f, 0.321f, 0.01f), new Vector2(0.668f, 0.107f), null),
		new LayoutBg.LayoutInfo(LayoutBg.PartsType.TextArea,  new Vector3(0.0f, 0.158f, 0.01f), new Vector2(0.668f, 0.203f), null),
		new LayoutBg.LayoutInfo(LayoutBg.PartsType.TextArea,  new Vector3(0.0f, -0.228f, 0.01f), new Vector2(0.668f, 0.467f), null),
		new LayoutBg.LayoutInfo(LayoutBg.PartsType.TextTitle,  new Vector3(0.0f, -0.028f, 0.02f), new Vector2(0.668f, 0.067f), null),
	};
}

} // namespace Pelrania
