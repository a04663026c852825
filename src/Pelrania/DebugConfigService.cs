/*
 * Keeps debug toggles in one shared DebugConfig; GetConfig always returns that same object, so a
 * change made through it is seen by every caller.
 */
using Pelrania;

/// <summary>
/// デバッグ設定
/// </summary>
public class DebugConfig
{
	public TownType     TownType     = TownType.town_none;		// town_none: 指定なし
	public bool         AvatarAtlas;
	public bool         BattleAutoAI;
	public bool         FollowCamera;
	public BattleBgType BattleBgType = BattleBgType.Dungeon;	// Dungeon: ダンジョンの背景
}

public static class DebugConfigService
{
	static readonly DebugConfig config_ = new DebugConfig();

	public static DebugConfig GetConfig() { return config_; }
}
