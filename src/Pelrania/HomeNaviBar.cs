/*
 * Manages a horizontal navigation bar of labelled buttons for the home screens: it registers one
 * window-button control and one text control per BTN_ID with UIMng, and on every layout pass it
 * shows, enables, sizes and positions them from a per-mode bit mask. The Mode enum indexes
 * g_modeInfoList, whose ulong mask has bit n set when button n belongs in that mode. BTN_ID in
 * turn indexes g_infoList, g_msgInfoList and btnInfoes_, so the enum and all three arrays must
 * stay in the same order. The constructor runs Init and then SetupButtonDisp; after that, Update
 * and SetMode re-run the layout, and PreDestroy unregisters the controls. Callers poll
 * IsButtonDecide and IsOperating to react to input, while the sound for a decided button is played
 * during layout. Each button's width follows the measured width of its label, and a label is
 * re-laid and shortened when its canvas size changes.
 */
using UnityEngine;
using solritor;
namespace Pelrania
{
	/// <summary>ホーム系画面に於けるホームナビゲーションバーの管理クラス</summary>
	public class HomeNaviBar : HomePartsBase
	{

		/// <summary>モード定義</summary>
		public enum Mode
		{

			/// <summary>無し</summary>
			None,

			#region ギルドタブ
			/// <summary>ホーム・プロフィール</summary>
			AvatarProfile,
			/// <summary>ホーム・編集</summary>
			AvatarEdit,
			#endregion

			#region ワールドマップタブ
			/// <summary>ホーム・ワールドマップ</summary>
			WorldMap,
			/// <summary>ホーム・ワールドマップ・コマンド</summary>
			WorldMapCommand,
			/// <summary>ホーム・ワールドマップ・アイテム詳細</summary>
			WorldMapItemDetail,
			/// <summary>ホーム・ワールドマップ・アイテム詳細・装備</summary>
			WorldMapItemDetailEquip,
			/// <summary>ホーム・ワールドマップ・パーティ</summary>
			WorldMapParty,
			/// <summary>ホーム・ワールドマップ・現在地情報</summary>
			WorldMapSnapshot,
			/// <summary>ホーム・ワールドマップ・現在地情報（相手形）</summary>
			WorldMapSnapshotFollowing,
			/// <summary>ホーム・ワールドマップ・現在地情報（相手候補）</summary>
			WorldMapSnapshotFollowable,
			/// <summary>ホーム・ワールドマップ・クエスト選択</summary>
			WorldMapQuestSelect,
			/// <summary>ホーム・ワールドマップ・クエスト詳細</summary>
			WorldMapQuestDetail,
			#endregion

			#region タウンタブ
			/// <summary>ホーム・町</summary>
			Town,
			/// <summary>ホーム・町・コマンド</summary>
			TownCommand,
			/// <summary>ホーム・町・コマンド（町離脱可能）</summary>
			TownCommandLeavable,
			/// <summary>ホーム・町・現在地情報</summary>
			TownSnapshot,
			/// <summary>ホーム・町・現在地情報（相手形）</summary>
			TownSnapshotFollowing,
			/// <summary>ホーム・町・現在地情報（相手候補）</summary>
			TownSnapshotFollowable,
			/// <summary>ホーム・町・装備</summary>
			TownEquipment,
			/// <summary>ホーム・町・アイテム詳細</summary>
			TownItemDetail,
			/// <summary>ホーム・町・アイテム詳細・装備</summary>
			TownItemDetailEquip,
			/// <summary>ホーム・町・パーティ</summary>
			TownParty,
			/// <summary>ホーム・町・クエスト選択</summary>
			TownQuestSelect,
			/// <summary>ホーム・町・クエスト詳細</summary>
			TownQuestDetail,
			/// <summary>ホーム・町・ダンジョンモード選択</summary>
			TownDungeonConfig,
			#endregion

			#region ショップタブ
			/// <summary>ホーム・ショップ</summary>
			Shop,
			/// <summary>ホーム・ショップ・コマンド</summary>
			ShopCommand,
			/// <summary>ホーム・ショップ・現在地情報</summary>
			ShopSnapshot,
			/// <summary>ホーム・ショップ・現在地情報（相手形）</summary>
			ShopSnapshotFollowing,
			/// <summary>ホーム・ショップ・現在地情報（相手候補）</summary>
			ShopSnapshotFollowable,
			/// <summary>ホーム・ショップ・アイテム詳細</summary>
			ShopItemDetail,
			/// <summary>ホーム・ショップ・アイテム詳細（出品表示）</summary>
			ShopItemDetailSellerViewable,
			/// <summary>ホーム・ショップ・アイテム詳細・装備</summary>
			ShopItemDetailEquip,
			/// <summary>ホーム・ショップ・アイテム詳細・装備（出品表示）</summary>
			ShopItemDetailEquipSellerViewable,
			/// <summary>ホーム・ショップ・商品ショップ・バラ売り</summary>
			ShopGoodsShopOneSell,
			/// <summary>ホーム・ショップ・商品ショップ・まとめ売り（出品なし）</summary>
			ShopGoodsShopBundleSell,
			/// <summary>ホーム・ショップ・商品ショップ・まとめ売り（出品あり）</summary>
			ShopGoodsShopBundleSellable,
			/// <summary>ホーム・ショップ・鍛冶ショップ・強化</summary>
			ShopBlacksmithEnhance,
			/// <summary>ホーム・ショップ・鍛冶ショップ・分易</summary>
			ShopBlacksmithDecline,
			/// <summary>ホーム・ショップ・鍛冶ショップ・合成</summary>
			ShopBlacksmithSynthesize,
			/// <summary>ホーム・ショップ・鍛冶ショップ・磨き</summary>
			ShopBlacksmithPolish,
			/// <summary>ホーム・ショップ・馬車・入札品選択</summary>
			ShopBazaarBidSelect,
			/// <summary>ホーム・ショップ・馬車・入札品選択（絞込み中）</summary>
			ShopBazaarBidSelectFiltered,
			/// <summary>ホーム・ショップ・馬車・入札品選択（並べ替え中）</summary>
			ShopBazaarBidSortOrder,
			/// <summary>ホーム・ショップ・馬車・入札品絞込み</summary>
			ShopBazaarBidFilter,
			/// <summary>ホーム・ショップ・解読版・クエスト選択（挑戦中）</summary>
			ShopGuildQuestSelectCurrent,
			/// <summary>ホーム・ショップ・解読版・クエスト選択（クリア済）</summary>
			ShopGuildQuestSelectCleared,
			/// <summary>ホーム・ショップ・クエスト募集人数掲示板・周囲冒険者ランキング</summary>
			ShopBoardWorldRanking,
			/// <summary>ホーム・ショップ・クエスト募集人数掲示板・フォロー冒険者ランキング</summary>
			ShopBoardFollowRanking,
			/// <summary>ホーム・ショップ・クエスト募集人数掲示板・先週の周囲冒険者ランキング</summary>
			ShopBoardLastWorldRanking,
			/// <summary>ホーム・ショップ・クエスト募集人数掲示板・先週のフォロー冒険者ランキング</summary>
			ShopBoardLastFollowRanking,
			/// <summary>ホーム・ショップ・クエスト募集人数掲示板・今週の中間報酬一覧</summary>
			ShopBoardRewardsList,
			/// <summary>ホーム・ショップ・クエスト募集人数掲示板・決闘報酬表示</summary>
			ShopBoardBattleLeague,
			/// <summary>ホーム・ショップ・クエスト募集人数掲示板・決闘マッチング中</summary>
			ShopBoardBattleLeagueMatching,
			/// <summary>ホーム・ショップ・安息所宝箱・チェスト選択</summary>
			ShopHidingShopChestSelect,
			/// <summary>ホーム・ショップ・安息所宝箱・景品一覧</summary>
			ShopHidingShopPrizeList,
			#endregion

			#region バトルタブ
			/// <summary>バトル情報表示</summary>
			Battle,
			/// <summary>バトル情報表示・コマンド</summary>
			BattleCommand,
			/// <summary>バトル情報表示・コマンド・オートパイロット</summary>
			BattleCommandAutoPilot,
			/// <summary>バトル情報表示・コマンド・銅像錬成</summary>
			BattleCommandTraining,
			/// <summary>バトル情報表示・コマンド・広場</summary>
			BattleCommandTravel,
			/// <summary>バトル情報表示・コマンド・広場・オートパイロット</summary>
			BattleCommandTravelAutoPilot,
			/// <summary>バトル情報表示・コマンド・広場・銅像錬成</summary>
			BattleCommandTravelTraining,
			/// <summary>バトル情報表示・コマンド・ゲートオープン</summary>
			BattleCommandBattleLeague,
			/// <summary>バトル情報表示・アイテム詳細</summary>
			BattleItemDetail,
			/// <summary>バトル情報表示・アイテム詳細・装備</summary>
			BattleItemDetailEquip,
			#endregion

			#region タイムラインタブ
			/// <summary>タイムライン・トップ</summary>
			TimelineTop,
			/// <summary>タイムライン</summary>
			Timeline,
			/// <summary>タイムライン・現在地情報</summary>
			TimelineSnapshot,
			/// <summary>タイムライン・現在地情報（相手形）</summary>
			TimelineSnapshotFollowing,
			/// <summary>タイムライン・現在地情報（相手候補）</summary>
			TimelineSnapshotFollowable,
			/// <summary>ホーム・タイムライン・現在地情報・クエスト出撃準備</summary>
			TimelineSnapshotPrepare,
			/// <summary>タイムライン・アイテム詳細</summary>
			TimelineItemDetail,
			/// <summary>タイムライン・アイテム詳細・装備</summary>
			TimelineItemDetailEquip,
			/// <summary>タイムライン・敵詳細</summary>
			TimelineEnemyDetail,
			/// <summary>ホーム・タイムライン・ランキング詳細</summary>
			TimelineRankingDetail,
			#endregion

			#region フォロータブ
			/// <summary>ホーム・フォロー・自分がフォローしている人トップ</summary>
			FollowMyFollowListTop,
			/// <summary>ホーム・フォロー・自分をフォローしている人トップ</summary>
			FollowMyFollowerListTop,
			/// <summary>ホーム・フォロー・自分がフォローしている人</summary>
			FollowMyFollowList,
			/// <summary>ホーム・フォロー・自分をフォローしている人</summary>
			FollowMyFollowerList,
			/// <summary>ホーム・フォロー・他の人のフォロー</summary>
			FollowOtherFollowListTop,
			/// <summary>ホーム・フォロー・他の人のフォロワー</summary>
			FollowOtherFollowerListTop,
			/// <summary>ホーム・フォロー・他の人のフォロー</summary>
			FollowOtherFollowList,
			/// <summary>ホーム・フォロー・他の人のフォロワー</summary>
			FollowOtherFollowerList,
			/// <summary>ホーム・フォロー・他の人のフォロー（自分がフォロー中）</summary>
			FollowOtherFollowListTopFollowing,
			/// <summary>ホーム・フォロー・他の人のフォロワー（自分がフォロー中）</summary>
			FollowOtherFollowerListTopFollowing,
			/// <summary>ホーム・フォロー・他の人のフォロー（自分がフォロー可能）</summary>
			FollowOtherFollowListTopFollowable,
			/// <summary>ホーム・フォロー・他の人のフォロワー（自分がフォロー可能）</summary>
			FollowOtherFollowerListTopFollowable,
			/// <summary>ホーム・フォロー・他の人のフォロー（自分がフォロー中）</summary>
			FollowOtherFollowListFollowing,
			/// <summary>ホーム・フォロー・他の人のフォロワー（自分がフォロー中）</summary>
			FollowOtherFollowerListFollowing,
			/// <summary>ホーム・フォロー・他の人のフォロー（自分がフォロー可能）</summary>
			FollowOtherFollowListFollowable,
			/// <summary>ホーム・フォロー・他の人のフォロワー（自分がフォロー可能）</summary>
			FollowOtherFollowerListFollowable,
			/// <summary>ホーム・フォロー・最愛と周囲の人々の編集</summary>
			FollowEdit,
			/// <summary>ホーム・フォロー・最愛と周囲の人々のタイムライン</summary>
			FollowTimeline,
			/// <summary>ホーム・フォロー・最愛と周囲の人々のタイムライン（自分がフォロー中）</summary>
			FollowTimelineFollowing,
			/// <summary>ホーム・フォロー・最愛と周囲の人々のタイムライン（自分がフォロー可能）</summary>
			FollowTimelineFollowable,
			/// <summary>ホーム・フォロー・最愛と周囲の人々のタイムライン（ステータス送信可能）</summary>
			FollowTimelineTransable,
			/// <summary>ホーム・フォロー・最愛と周囲の人々のタイムライン（ステータス送信可能・フォロー中）</summary>
			FollowTimelineTransableFollowing,
			/// <summary>ホーム・フォロー・最愛と周囲の人々のタイムライン（ステータス送信可能・フォロー可能）</summary>
			FollowTimelineTransableFollowable,
			/// <summary>ホーム・フォロー・最愛と周囲の人々のタイムライン（スタンプ送信可能）</summary>
			FollowTimelineSendStamp,
			/// <summary>ホーム・フォロー・最愛と周囲の人々のタイムライン（スタンプ送信可能・フォロー中）</summary>
			FollowTimelineSendStampFollowing,
			/// <summary>ホーム・フォロー・最愛と周囲の人々のタイムライン（スタンプ送信可能・フォロー可能）</summary>
			FollowTimelineSendStampFollowable,
			/// <summary>ホーム・フォロー・検索</summary>
			FollowSearch,
			/// <summary>ホーム・フォロー・コメント一覧</summary>
			FollowStampList,
			/// <summary>ホーム・フォロー・現在地情報</summary>
			FollowSnapshot,
			/// <summary>ホーム・フォロー・現在地情報（相手形）</summary>
			FollowSnapshotFollowing,
			/// <summary>ホーム・フォロー・現在地情報（相手候補）</summary>
			FollowSnapshotFollowable,
			/// <summary>ホーム・フォロー・現在地情報・クエスト出撃準備</summary>
			FollowSnapshotPrepare,
			/// <summary>ホーム・フォロー・アイテム詳細</summary>
			FollowItemDetail,
			/// <summary>ホーム・フォロー・アイテム詳細・装備</summary>
			FollowItemDetailEquip,
			/// <summary>ホーム・フォロー・敵詳細</summary>
			FollowEnemyDetail,
			#endregion

			#region 持ち物タブ
			/// <summary>持ち物</summary>
			Inventory,
			/// <summary>持ち物・コマンド</summary>
			InventoryCommand,
			/// <summary>持ち物・現在地情報</summary>
			InventorySnapshot,
			/// <summary>持ち物・装備</summary>
			InventoryEquipment,
			/// <summary>持ち物・アイテム詳細</summary>
			InventoryItemDetail,
			/// <summary>持ち物・アイテム詳細・装備</summary>
			InventoryItemDetailEquip,
			#endregion

			#region その他タブ
			/// <summary>その他</summary>
			Misc,
			/// <summary>その他・オプション</summary>
			MiscOption,
			/// <summary>その他・方針</summary>
			MiscPolicy,
			/// <summary>その他・メールボックス</summary>
			Mailbox,
			/// <summary>その他・メールボックス・削除確認</summary>
			MailboxCommand,
			/// <summary>その他・アイテム図鑑</summary>
			ItemView,
			/// <summary>その他・アイテム図鑑・アイテム詳細</summary>
			ItemViewItemDetail,
			/// <summary>その他・アイテム図鑑・アイテム詳細・装備</summary>
			ItemViewItemDetailEquip,
			/// <summary>その他・敵図鑑</summary>
			EnemyEncyc,
			/// <summary>その他・敵図鑑・敵詳細</summary>
			EnemyEncycEnemyDetail,
			/// <summary>その他・特記図鑑</summary>
			SkillEncyc,
			/// <summary>その他・特記図鑑・特記詳細</summary>
			SkillEncycSkillDetail,
			/// <summary>その他・アセットビュー</summary>
			AssetView,
			#endregion

			/// <summary>総数</summary>
			Num,

			/// <summary>
			/// This alias sits after Num, so Num still counts only the real modes. Because it
			/// equals ShopGoodsShopBundleSellable, it selects the same g_modeInfoList entry
			/// (RETURN, ONE_SELL, BUNDLE_SELL_EXE and BAR). An alias placed before Num would make
			/// Num one past the alias's value, and the mode table, whose size is fixed to Num,
			/// would no longer match.
			/// </summary>
			ShopGoodsShopBundleSellChecked = ShopGoodsShopBundleSellable,	// 呼び出し側の名前
		};

		/// <summary>ボタンID定義</summary>
		public enum BTN_ID
		{
			/// <summary>
			/// Each value here is at once an index into g_infoList, g_msgInfoList and btnInfoes_
			/// and the bit position of its BTN_FLAG. A new button must therefore go in at the same
			/// position in both static tables, and existing mode masks shift if it is inserted in
			/// the middle. RETURN is 0, and the aliases BACK and HOME below resolve to it. In
			/// layout, RETURN falls to the default branch and sits at the left end of the bar.
			/// </summary>
			RETURN,                 //もどる
			NEXT,                   //つぎへ
			DECIDE,                 //けってい
			/// <summary>
			/// TO_TOWN, TO_WORLDMAP and TO_AUTOPILOT are not listed in the position switch, so they
			/// take the default branch and sit at the left edge like RETURN. On decide they play
			/// KET01.
			/// </summary>
			TO_TOWN,                //町へ
			TO_WORLDMAP,            //ワールドマップへ
			TO_AUTOPILOT,           //オートパイロットへ
			/// <summary>
			/// PARTY is right-aligned in the bar. EQUIP is not listed in the position switch, so it
			/// goes to the left edge.
			/// </summary>
			PARTY,						//パーティー
			EQUIP,						//装備
			/// <summary>
			/// The four smithing guides are right-aligned, and on decide they play KET02 rather
			/// than KET01. Each one appears only in the matching ShopBlacksmith mode, next to
			/// RETURN.
			/// </summary>
			ENHANCE_GUIDE,				//強化ガイド
			DECLINE_GUIDE,				//解体ガイド
			SYNTHESIZE_GUIDE,			//合成ガイド
			POLISH_GUIDE,				//磨きガイド
			/// <summary>
			/// SELLER and SORT are centred on the bar's x position, and their label canvas is 30%
			/// of the screen width instead of the default 35%.
			/// </summary>
			SELLER,							//出品者
			SORT,							//並び順
			FILTER,							//絞り込み
			SEARCH,							//ガイド検索
			/// <summary>
			/// ASCENDING is right-aligned, and DESCENDING is placed just to its left. Whichever one
			/// matches the current bazaar sort order is made non-operable in SetupButtonDisp and is
			/// therefore drawn pressed.
			/// </summary>
			ASCENDING,						//昇順
			DESCENDING,						//降順
			/// <summary>
			/// In ShopGuildQuestSelectCurrent the mode table shows CLEARED_QUEST, and in
			/// ShopGuildQuestSelectCleared it shows CURRENT_QUEST, so the bar offers a switch to
			/// the other list.
			/// </summary>
			CURRENT_QUEST,					//挑戦中
			CLEARED_QUEST,					//クリア済
			/// <summary>
			/// GIVEUP is right-aligned and is set in each BattleCommand mode, but not in Battle or
			/// the battle item-detail modes.
			/// </summary>
			GIVEUP,							//おあきらめ
			/// <summary>
			/// BATTLE_TURN is one of the four ids that IsButtonHidden reports. Its button graphic
			/// and input are never enabled, and its text entry is built with string.Empty as its
			/// key.
			/// </summary>
			BATTLE_TURN,						//バトル実行
			EDIT,							//編集
			FOLLOW_LIST,						//フォローリスト
			/// <summary>
			/// FOLLOW and FOLLOWING are both centred. The modes ending in Following set FOLLOWING,
			/// and those ending in Followable set FOLLOW.
			/// </summary>
			FOLLOW,							//フォロー
			/// <summary>
			/// FOLLOWING is a hidden id, so only its label is shown, with the smaller 4-unit inner
			/// margin. Its button entry is built with empty UVs.
			/// </summary>
			FOLLOWING,						//フォロー中
			/// <summary>
			/// ICON_GUIDE and MANUAL_GUIDE are hidden ids. They are right-aligned, and their label
			/// canvas is allowed 65% of the screen width, so a longer text fits before it is
			/// shortened.
			/// </summary>
			ICON_GUIDE,						//アイコン説明
			MANUAL_GUIDE,					//マニュアル
			/// <summary>
			/// The four ranking buttons without the _R suffix are not in the position switch, so
			/// they sit at the left edge.
			/// </summary>
			WEEKLY_WORLD_RANKING,			//週刊周囲冒険者ランキング
			WEEKLY_FOLLOW_RANKING,			//週刊フォロー冒険者ランキング
			LAST_WEEKLY_FOLLOW_RANKING,		//先週のフォロー冒険者ランキング
			LAST_WEEKLY_WORLD_RANKING,		//先週の周囲冒険者ランキング
			/// <summary>
			/// The _R buttons are right-aligned. Their text entries reuse the same text keys as the
			/// matching buttons without _R and differ only in position and UVs.
			/// </summary>
			WEEKLY_FOLLOW_RANKING_R,		//報酬獲得の機会を掲示板で確認（フォロー）
			LAST_WEEKLY_FOLLOW_RANKING_R,	//報酬獲得の機会を掲示板で確認（フォロー先週）
			LAST_WEEKLY_WORLD_RANKING_R,	//報酬獲得の機会を掲示板で確認（周囲先週）
			REWARD_LIST,					//今週の報酬一覧
			BATTLE_LEAGUE_GUIDE,			//本日の決闘RANKING報酬
			HIDINGSHOP_GUIDE,				//宝箱開けるよガイド
			HIDINGSHOP_PRIZELIST,			//景品一覧
			/// <summary>
			/// BUNDLE_SELL and ONE_SELL are centred, while BUNDLE_SELL_EXE is right-aligned.
			/// ShopGoodsShopBundleSellable shows ONE_SELL and BUNDLE_SELL_EXE together.
			/// </summary>
			BUNDLE_SELL,				//まとめ売り
			ONE_SELL,					//１つ売り
			BUNDLE_SELL_EXE,			//まとめ売り実行
			/// <summary>
			/// BAR is the last real button, so its flag is bit 42. Every entry of the mode table
			/// sets that bit. Its position and size calls return the bar's own layout, and its text
			/// is built with string.Empty.
			/// </summary>
			BAR,							//バー

			/// <summary>総数</summary>
			NUM,

			/// <summary>
			/// BACK and HOME are declared after NUM, so NUM stays at 43 (RETURN is 0 and BAR is
			/// 42). Both equal 0, so IsButtonDecide(BTN_ID.BACK) reads the RETURN button.
			/// </summary>
			BACK = RETURN,					//もどる (呼び出し側の名前)
			HOME = RETURN,					//もどる (呼び出し側の名前)
		}

		/// <summary>ボタンフラグ定義</summary>
		private enum BTN_FLAG : long
		{
			/// <summary>
			/// Each flag is 1L shifted by its button id, which lets a mode list its buttons as a
			/// single OR. With BAR at id 42, the highest bit is 2^42, well within a long. C# masks
			/// a long shift count to its low six bits, so an id of 64 or more would wrap onto bit
			/// id−64. Example: RETURN|NEXT|BAR = 1 + 2 + 4398046511104.
			/// </summary>
			RETURN = 1L << (int)BTN_ID.RETURN,
			NEXT = 1L << (int)BTN_ID.NEXT,
			DECIDE = 1L << (int)BTN_ID.DECIDE,
			TO_TOWN = 1L << (int)BTN_ID.TO_TOWN,
			TO_WORLDMAP = 1L << (int)BTN_ID.TO_WORLDMAP,
			TO_AUTOPILOT = 1L << (int)BTN_ID.TO_AUTOPILOT,
			PARTY = 1L << (int)BTN_ID.PARTY,
			EQUIP = 1L << (int)BTN_ID.EQUIP,
			ENHANCE_GUIDE = 1L << (int)BTN_ID.ENHANCE_GUIDE,
			DECLINE_GUIDE = 1L << (int)BTN_ID.DECLINE_GUIDE,
			SYNTHESIZE_GUIDE = 1L << (int)BTN_ID.SYNTHESIZE_GUIDE,
			POLISH_GUIDE = 1L << (int)BTN_ID.POLISH_GUIDE,
			SELLER = 1L << (int)BTN_ID.SELLER,
			SORT = 1L << (int)BTN_ID.SORT,
			FILTER = 1L << (int)BTN_ID.FILTER,
			SEARCH = 1L << (int)BTN_ID.SEARCH,
			ASCENDING = 1L << (int)BTN_ID.ASCENDING,
			DESCENDING = 1L << (int)BTN_ID.DESCENDING,
			CURRENT_QUEST = 1L << (int)BTN_ID.CURRENT_QUEST,
			CLEARED_QUEST = 1L << (int)BTN_ID.CLEARED_QUEST,
			GIVEUP = 1L << (int)BTN_ID.GIVEUP,
			BATTLE_TURN = 1L << (int)BTN_ID.BATTLE_TURN,
			EDIT = 1L << (int)BTN_ID.EDIT,
			FOLLOW_LIST = 1L << (int)BTN_ID.FOLLOW_LIST,
			FOLLOW = 1L << (int)BTN_ID.FOLLOW,
			FOLLOWING = 1L << (int)BTN_ID.FOLLOWING,
			ICON_GUIDE = 1L << (int)BTN_ID.ICON_GUIDE,
			MANUAL_GUIDE = 1L << (int)BTN_ID.MANUAL_GUIDE,
			WEEKLY_WORLD_RANKING = 1L << (int)BTN_ID.WEEKLY_WORLD_RANKING,
			WEEKLY_FOLLOW_RANKING = 1L << (int)BTN_ID.WEEKLY_FOLLOW_RANKING,
			LAST_WEEKLY_FOLLOW_RANKING = 1L << (int)BTN_ID.LAST_WEEKLY_FOLLOW_RANKING,
			LAST_WEEKLY_WORLD_RANKING = 1L << (int)BTN_ID.LAST_WEEKLY_WORLD_RANKING,
			WEEKLY_FOLLOW_RANKING_R = 1L << (int)BTN_ID.WEEKLY_FOLLOW_RANKING_R,
			LAST_WEEKLY_FOLLOW_RANKING_R = 1L << (int)BTN_ID.LAST_WEEKLY_FOLLOW_RANKING_R,
			LAST_WEEKLY_WORLD_RANKING_R = 1L << (int)BTN_ID.LAST_WEEKLY_WORLD_RANKING_R,
			REWARD_LIST = 1L << (int)BTN_ID.REWARD_LIST,
			BATTLE_LEAGUE_GUIDE = 1L << (int)BTN_ID.BATTLE_LEAGUE_GUIDE,
			HIDINGSHOP_GUIDE = 1L << (int)BTN_ID.HIDINGSHOP_GUIDE,
			HIDINGSHOP_PRIZELIST = 1L << (int)BTN_ID.HIDINGSHOP_PRIZELIST,
			BUNDLE_SELL = 1L << (int)BTN_ID.BUNDLE_SELL,
			ONE_SELL = 1L << (int)BTN_ID.ONE_SELL,
			BUNDLE_SELL_EXE = 1L << (int)BTN_ID.BUNDLE_SELL_EXE,
			/// <summary>
			/// BAR is 1L &lt;&lt; 42 = 4398046511104. SetupButtonDisp tests it with (ulong)(1L
			/// &lt;&lt; i), which gives the same value as this flag.
			/// </summary>
			BAR = 1L << (int)BTN_ID.BAR,
		}

		/// <summary>モード情報</summary>
		private struct ModeInfo
		{
			/// <summary>ボタンフラグ</summary>
			public ulong btnFlags;

			/// <summary>コンストラクタ</summary>
			/// <param name="_btnFlags">ボタンフラグ</param>
			public ModeInfo(ulong _btnFlags)
			{
				// The flags are the ORed BTN_FLAG values cast to ulong. Bit n set means button n
				// is wanted in that mode; display and input still also depend on the per-button
				// flags and on isDisp_ and isOperate_.
				btnFlags = _btnFlags;
			}
		};

		/// <summary>ボタン情報</summary>
		private struct BtnInfo
		{
			/// <summary>表示フラグ</summary>
			public bool isDisp;
			/// <summary>操作可能フラグ</summary>
			public bool isOperate;
			/// <summary>押下中フラグ</summary>
			public bool isPress;
			/// <summary>ボタン・コントロール</summary>
			public UIWindowButtonCtrl btnCtrl;
			/// <summary>メッセージ・コントロール</summary>
			public UIMessageCtrl msgCtrl;
			/// <summary>表示文字列の表示サイズ</summary>
			public Vector2 msgDrawSize;
			/// <summary>表示文字列のキャンバスサイズ判定の為の情報</summary>
			public Vector2 msgCanvasSize;

			/// <summary>コンストラクタ</summary>
			/// <param name="_isDisp">表示フラグ</param>
			/// <param name="_isOperate">操作可能フラグ</param>
			/// <param name="_isPress">押下中フラグ</param>
			public BtnInfo(bool _isDisp, bool _isOperate, bool _isPress)
			{
				// Init passes true, true, false, so by default every button may be shown and
				// operated and is not forced to look pressed. The mode mask then decides which
				// buttons actually appear.
				isDisp = _isDisp;
				isOperate = _isOperate;
				isPress = _isPress;
				// Both controls stay null until Init finds them by name in UIMng.
				btnCtrl = null;
				msgCtrl = null;
				// This is zero until Init measures the label at the font's own size.
				// SetupButtonDisp later replaces it with the size of the possibly shortened text.
				// GetButtonSuitableDispSize reads it to derive the button width.
				msgDrawSize = Vector2.zero;
				// Starting at zero makes the first layout's canvas size differ from this value, so
				// the label is always started once; a canvas of exactly zero would never trigger
				// it.
				msgCanvasSize = Vector2.zero;
			}
		};

		/// <summary>ボタン構築情報のリスト</summary>
		static private UIWindowButtonBuildInfo[] g_infoList =
		{
			//もどる
			new UIWindowButtonBuildInfo("WinNRet", Vector3.zero, Vector2.zero, GameConst.CommonBackwardButtonUvs, true, (int)UIWindowButtonCtrl.AnimTableNo.None, (int)UIWindowButtonCtrl.AnimTableNo.V_1X, (int)UIWindowButtonCtrl.AnimTableNo.V_1X, "common/button_01", string.Empty),
			//つぎへ
			new UIWindowButtonBuildInfo("WinNNex", Vector3.zero, Vector2.zero, GameConst.CommonForwardButtonUvs, true, (int)UIWindowButtonCtrl.AnimTableNo.None, (int)UIWindowButtonCtrl.AnimTableNo.V_1X, (int)UIWindowButtonCtrl.AnimTableNo.V_1X, "common/button_01", "WinNRet"),
			//けってい
			new UIWindowButtonBuildInfo("WinNDec", Vector3.zero, Vector2.zero, GameConst.CommonAffirmativeButtonUvs, true, (int)UIWindowButtonCtrl.AnimTableNo.None, (int)UIWindowButtonCtrl.AnimTableNo.V_1X, (int)UIWindowButtonCtrl.AnimTableNo.V_1X, "common/button_01", "WinNRet"),
			//町へ
			new UIWindowButtonBuildInfo("WinNTow", Vector3.zero, Vector2.zero, GameConst.CommonBackwardButtonUvs, true, (int)UIWindowButtonCtrl.AnimTableNo.None, (int)UIWindowButtonCtrl.AnimTableNo.V_1X, (int)UIWindowButtonCtrl.AnimTableNo.V_1X, "common/button_01", "WinNRet"),
			//ワールドマップへ
			new UIWindowButtonBuildInfo("WinNMap", Vector3.zero, Vector2.zero, GameConst.CommonBackwardButtonUvs, true, (int)UIWindowButtonCtrl.AnimTableNo.None, (int)UIWindowButtonCtrl.AnimTableNo.V_1X, (int)UIWindowButtonCtrl.AnimTableNo.V_1X, "common/button_01", "WinNRet"),
			//オートパイロットへ
			new UIWindowButtonBuildInfo("WinNAut", Vector3.zero, Vector2.zero, GameConst.CommonBackwardButtonUvs, true, (int)UIWindowButtonCtrl.AnimTableNo.None, (int)UIWindowButtonCtrl.AnimTableNo.V_1X, (int)UIWindowButtonCtrl.AnimTableNo.V_1X, "common/button_01", "WinNRet"),
			//パーティ
			new UIWindowButtonBuildInfo("WinNPar", Vector3.zero, Vector2.zero, GameConst.CommonSelectButtonUvs, true, (int)UIWindowButtonCtrl.AnimTableNo.None, (int)UIWindowButtonCtrl.AnimTableNo.V_1X, (int)UIWindowButtonCtrl.AnimTableNo.V_1X, "common/button_01", "WinNRet"),
			//装備
			new UIWindowButtonBuildInfo("WinNEqu", Vector3.zero, Vector2.zero, GameConst.CommonSelectButtonUvs, true, (int)UIWindowButtonCtrl.AnimTableNo.None, (int)UIWindowButtonCtrl.AnimTableNo.V_1X, (int)UIWindowButtonCtrl.AnimTableNo.V_1X, "common/button_01", "WinNRet"),
			//強化のガイド
			new UIWindowButtonBuildInfo("WinNEnG", Vector3.zero, Vector2.zero, GameConst.CommonSelectButtonUvs, true, (int)UIWindowButtonCtrl.AnimTableNo.None, (int)UIWindowButtonCtrl.AnimTableNo.V_1X, (int)UIWindowButtonCtrl.AnimTableNo.V_1X, "common/button_01", "WinNRet"),
			//解体のガイド
			new UIWindowButtonBuildInfo("WinNDeG", Vector3.zero, Vector2.zero, GameConst.CommonSelectButtonUvs, true, (int)UIWindowButtonCtrl.AnimTableNo.None, (int)UIWindowButtonCtrl.AnimTableNo.V_1X, (int)UIWindowButtonCtrl.AnimTableNo.V_1X, "common/button_01", "WinNRet"),
			//合成のガイド
			new UIWindowButtonBuildInfo("WinNSyG", Vector3.zero, Vector2.zero, GameConst.CommonSelectButtonUvs, true, (int)UIWindowButtonCtrl.AnimTableNo.None, (int)UIWindowButtonCtrl.AnimTableNo.V_1X, (int)UIWindowButtonCtrl.AnimTableNo.V_1X, "common/button_01", "WinNRet"),
			//磨きのガイド
			new UIWindowButtonBuildInfo("WinNPoG", Vector3.zero, Vector2.zero, GameConst.CommonSelectButtonUvs, true, (int)UIWindowButtonCtrl.AnimTableNo.None, (int)UIWindowButtonCtrl.AnimTableNo.V_1X, (int)UIWindowButtonCtrl.AnimTableNo.V_1X, "common/button_01", "WinNRet"),
			//出品者
			new UIWindowButtonBuildInfo("WinNSel", Vector3.zero, Vector2.zero, GameConst.CommonSelectButtonUvs, true, (int)UIWindowButtonCtrl.AnimTableNo.None, (int)UIWindowButtonCtrl.AnimTableNo.V_1X, (int)UIWindowButtonCtrl.AnimTableNo.V_1X, "common/button_01", "WinNRet"),
			//並び順
			new UIWindowButtonBuildInfo("WinNSor", Vector3.zero, Vector2.zero, GameConst.CommonSelectButtonUvs, true, (int)UIWindowButtonCtrl.AnimTableNo.None, (int)UIWindowButtonCtrl.AnimTableNo.V_1X, (int)UIWindowButtonCtrl.AnimTableNo.V_1X, "common/button_01", "WinNRet"),
			//絞り込み
			new UIWindowButtonBuildInfo("WinNFil", Vector3.zero, Vector2.zero, GameConst.CommonSelectButtonUvs, true, (int)UIWindowButtonCtrl.AnimTableNo.None, (int)UIWindowButtonCtrl.AnimTableNo.V_1X, (int)UIWindowButtonCtrl.AnimTableNo.V_1X, "common/button_01", "WinNRet"),
			//検索
			new UIWindowButtonBuildInfo("WinNSea", Vector3.zero, Vector2.zero, GameConst.CommonAffirmativeButtonUvs, true, (int)UIWindowButtonCtrl.AnimTableNo.None, (int)UIWindowButtonCtrl.AnimTableNo.V_1X, (int)UIWindowButtonCtrl.AnimTableNo.V_1X, "common/button_01", "WinNRet"),
			//昇順
			new UIWindowButtonBuildInfo("WinNAsc", Vector3.zero, Vector2.zero, GameConst.CommonConnectiveRButtonUvs, true, (int)UIWindowButtonCtrl.AnimTableNo.None, (int)UIWindowButtonCtrl.AnimTableNo.V_1X, (int)UIWindowButtonCtrl.AnimTableNo.V_1X, "common/button_01", "WinNRet"),
			//降順
			new UIWindowButtonBuildInfo("WinNDes", Vector3.zero, Vector2.zero, GameConst.CommonConnectiveLButtonUvs, true, (int)UIWindowButtonCtrl.AnimTableNo.None, (int)UIWindowButtonCtrl.AnimTableNo.V_1X, (int)UIWindowButtonCtrl.AnimTableNo.V_1X, "common/button_01", "WinNRet"),
			//挑戦中
			new UIWindowButtonBuildInfo("WinNCuQ", Vector3.zero, Vector2.zero, GameConst.CommonSelectButtonUvs, true, (int)UIWindowButtonCtrl.AnimTableNo.None, (int)UIWindowButtonCtrl.AnimTableNo.V_1X, (int)UIWindowButtonCtrl.AnimTableNo.V_1X, "common/button_01", "WinNRet"),
			//クリア済
			new UIWindowButtonBuildInfo("WinNClQ", Vector3.zero, Vector2.zero, GameConst.CommonSelectButtonUvs, true, (int)UIWindowButtonCtrl.AnimTableNo.None, (int)UIWindowButtonCtrl.AnimTableNo.V_1X, (int)UIWindowButtonCtrl.AnimTableNo.V_1X, "common/button_01", "WinNRet"),
			//おあきらめ
			new UIWindowButtonBuildInfo("WinNGiv", Vector3.zero, Vector2.zero, GameConst.CommonSelectButtonUvs, true, (int)UIWindowButtonCtrl.AnimTableNo.None, (int)UIWindowButtonCtrl.AnimTableNo.V_1X, (int)UIWindowButtonCtrl.AnimTableNo.V_1X, "common/button_01", "WinNRet"),
			//バトル実行
			new UIWindowButtonBuildInfo("WinNBaT", Vector3.zero, Vector2.zero, GameConst.CommonSelectButtonUvs, true, (int)UIWindowButtonCtrl.AnimTableNo.None, (int)UIWindowButtonCtrl.AnimTableNo.V_1X, (int)UIWindowButtonCtrl.AnimTableNo.V_1X, "common/button_01", "WinNRet"),
			//編集
			new UIWindowButtonBuildInfo("WinNEdi", Vector3.zero, Vector2.zero, GameConst.CommonSelectButtonUvs, true, (int)UIWindowButtonCtrl.AnimTableNo.None, (int)UIWindowButtonCtrl.AnimTableNo.V_1X, (int)UIWindowButtonCtrl.AnimTableNo.V_1X, "common/button_01", "WinNRet"),
			//フォローリスト
			new UIWindowButtonBuildInfo("WinNFLi", Vector3.zero, Vector2.zero, GameConst.CommonSelectButtonUvs, true, (int)UIWindowButtonCtrl.AnimTableNo.None, (int)UIWindowButtonCtrl.AnimTableNo.V_1X, (int)UIWindowButtonCtrl.AnimTableNo.V_1X, "common/button_01", "WinNRet"),
			//フォロー
			new UIWindowButtonBuildInfo("WinNFol", Vector3.zero, Vector2.zero, GameConst.CommonImportantButtonUvs, true, (int)UIWindowButtonCtrl.AnimTableNo.None, (int)UIWindowButtonCtrl.AnimTableNo.V_1X, (int)UIWindowButtonCtrl.AnimTableNo.V_1X, "common/button_01", "WinNRet"),
			//フォロー中
			new UIWindowButtonBuildInfo("WinNFng", Vector3.zero, Vector2.zero, GameConst.CommonEmptyUvs, false, "common/button_01", "WinNRet"),
			//アイコン説明
			new UIWindowButtonBuildInfo("WinNIcG", Vector3.zero, Vector2.zero, GameConst.CommonEmptyUvs, false, "common/button_01", "WinNRet"),
			//マニュアル
			new UIWindowButtonBuildInfo("WinNMaG", Vector3.zero, Vector2.zero, GameConst.CommonEmptyUvs, false, "common/button_01", "WinNRet"),
			//週刊周囲冒険者ランキング
			new UIWindowButtonBuildInfo("WinNWeWR", Vector3.zero, Vector2.zero, GameConst.CommonBackwardButtonUvs, true, (int)UIWindowButtonCtrl.AnimTableNo.None, (int)UIWindowButtonCtrl.AnimTableNo.V_1X, (int)UIWindowButtonCtrl.AnimTableNo.V_1X, "common/button_01", "WinNRet"),
			//週刊フォロー冒険者ランキング
			new UIWindowButtonBuildInfo("WinNWeFR", Vector3.zero, Vector2.zero, GameConst.CommonBackwardButtonUvs, true, (int)UIWindowButtonCtrl.AnimTableNo.None, (int)UIWindowButtonCtrl.AnimTableNo.V_1X, (int)UIWindowButtonCtrl.AnimTableNo.V_1X, "common/button_01", "WinNRet"),
			//先週のフォロー冒険者ランキング
			new UIWindowButtonBuildInfo("WinNLWeFR", Vector3.zero, Vector2.zero, GameConst.CommonBackwardButtonUvs, true, (int)UIWindowButtonCtrl.AnimTableNo.None, (int)UIWindowButtonCtrl.AnimTableNo.V_1X, (int)UIWindowButtonCtrl.AnimTableNo.V_1X, "common/button_01", "WinNRet"),
			//先週の周囲冒険者ランキング
			new UIWindowButtonBuildInfo("WinNLWeWR", Vector3.zero, Vector2.zero, GameConst.CommonBackwardButtonUvs, true, (int)UIWindowButtonCtrl.AnimTableNo.None, (int)UIWindowButtonCtrl.AnimTableNo.V_1X, (int)UIWindowButtonCtrl.AnimTableNo.V_1X, "common/button_01", "WinNRet"),
			//報酬獲得の機会を掲示板で確認（フォロー）
			new UIWindowButtonBuildInfo("WinNWeFR_R", Vector3.zero, Vector2.zero, GameConst.CommonForwardButtonUvs, true, (int)UIWindowButtonCtrl.AnimTableNo.None, (int)UIWindowButtonCtrl.AnimTableNo.V_1X, (int)UIWindowButtonCtrl.AnimTableNo.V_1X, "common/button_01", "WinNRet"),
			//報酬獲得の機会を掲示板で確認（フォロー先週）
			new UIWindowButtonBuildInfo("WinNLWeFR_R", Vector3.zero, Vector2.zero, GameConst.CommonForwardButtonUvs, true, (int)UIWindowButtonCtrl.AnimTableNo.None, (int)UIWindowButtonCtrl.AnimTableNo.V_1X, (int)UIWindowButtonCtrl.AnimTableNo.V_1X, "common/button_01", "WinNRet"),
			//報酬獲得の機会を掲示板で確認（周囲先週）
			new UIWindowButtonBuildInfo("WinNLWeWR_R", Vector3.zero, Vector2.zero, GameConst.CommonForwardButtonUvs, true, (int)UIWindowButtonCtrl.AnimTableNo.None, (int)UIWindowButtonCtrl.AnimTableNo.V_1X, (int)UIWindowButtonCtrl.AnimTableNo.V_1X, "common/button_01", "WinNRet"),
			//今週の報酬一覧
			new UIWindowButtonBuildInfo("WinNReL", Vector3.zero, Vector2.zero, GameConst.CommonForwardButtonUvs, true, (int)UIWindowButtonCtrl.AnimTableNo.None, (int)UIWindowButtonCtrl.AnimTableNo.V_1X, (int)UIWindowButtonCtrl.AnimTableNo.V_1X, "common/button_01", "WinNRet"),
			//今日のランキング決闘報酬
			new UIWindowButtonBuildInfo("WinNBtLe", Vector3.zero, Vector2.zero, GameConst.CommonSelectButtonUvs, true, (int)UIWindowButtonCtrl.AnimTableNo.None, (int)UIWindowButtonCtrl.AnimTableNo.V_1X, (int)UIWindowButtonCtrl.AnimTableNo.V_1X, "common/button_01", "WinNRet"),
			//宝箱開けるよガイド
			new UIWindowButtonBuildInfo("WinNASG", Vector3.zero, Vector2.zero, GameConst.CommonSelectButtonUvs, true, (int)UIWindowButtonCtrl.AnimTableNo.None, (int)UIWindowButtonCtrl.AnimTableNo.V_1X, (int)UIWindowButtonCtrl.AnimTableNo.V_1X, "common/button_01", "WinNRet"),
			//景品一覧
			new UIWindowButtonBuildInfo("WinNASPL", Vector3.zero, Vector2.zero, GameConst.CommonSelectButtonUvs, true, (int)UIWindowButtonCtrl.AnimTableNo.None, (int)UIWindowButtonCtrl.AnimTableNo.V_1X, (int)UIWindowButtonCtrl.AnimTableNo.V_1X, "common/button_01", "WinNRet"),
			//まとめ売り
			new UIWindowButtonBuildInfo("WinNBnSe", Vector3.zero, Vector2.zero, GameConst.CommonSelectButtonUvs, true, (int)UIWindowButtonCtrl.AnimTableNo.None, (int)UIWindowButtonCtrl.AnimTableNo.V_1X, (int)UIWindowButtonCtrl.AnimTableNo.V_1X, "common/button_01", "WinNRet"),
			//1つ売り
			new UIWindowButtonBuildInfo("WinNOnSe", Vector3.zero, Vector2.zero, GameConst.CommonSelectButtonUvs, true, (int)UIWindowButtonCtrl.AnimTableNo.None, (int)UIWindowButtonCtrl.AnimTableNo.V_1X, (int)UIWindowButtonCtrl.AnimTableNo.V_1X, "common/button_01", "WinNRet"),
			//まとめ売り確認
			new UIWindowButtonBuildInfo("WinNBnSeE", Vector3.zero, Vector2.zero, GameConst.CommonAffirmativeButtonUvs, true, (int)UIWindowButtonCtrl.AnimTableNo.None, (int)UIWindowButtonCtrl.AnimTableNo.V_1X, (int)UIWindowButtonCtrl.AnimTableNo.V_1X, "common/button_01", "WinNRet"),

			//バー
			new UIWindowButtonBuildInfo("WinNBar", Vector3.zero, Vector2.zero, GameConst.CommonNaviBarUvs, false, "common/button_01", "WinNRet"),
		};

		/// <summary>メッセージ構築情報のリスト</summary>
		static private UIMessageBuildInfo[] g_msgInfoList =
		{
			// もどる
			new UIMessageBuildInfo("MsgNRet", Vector3.zero, Vector2.zero, "MES_HomeNaviBar_Return", TextMng.TextSetID.Game),
			// つぎへ
			new UIMessageBuildInfo("MsgNNex", Vector3.zero, Vector2.zero, "MES_HomeNaviBar_Next", TextMng.TextSetID.Game),
			// けってい
			new UIMessageBuildInfo("MsgNDec", Vector3.zero, Vector2.zero, "MES_HomeNaviBar_Decide", TextMng.TextSetID.Game),
			// 町へ
			new UIMessageBuildInfo("MsgNTow", Vector3.zero, Vector2.zero, "MES_HomeNaviBar_ToTown", TextMng.TextSetID.Game),
			// ワールドマップへ
			new UIMessageBuildInfo("MsgNMap", Vector3.zero, Vector2.zero, "MES_HomeNaviBar_ToWorldMap", TextMng.TextSetID.Game),
			// オートパイロットへ
			new UIMessageBuildInfo("MsgNAut", Vector3.zero, Vector2.zero, "MES_HomeNaviBar_ToAutoPilot", TextMng.TextSetID.Game),
			// パーティ
			new UIMessageBuildInfo("MsgNPar", Vector3.zero, Vector2.zero, "MES_HomeNaviBar_Party", TextMng.TextSetID.Game),
			// 装備
			new UIMessageBuildInfo("MsgNEqu", Vector3.zero, Vector2.zero, "MES_HomeNaviBar_Equip", TextMng.TextSetID.Game),
			// 強化のガイド
			new UIMessageBuildInfo("MsgNEnG", Vector3.zero, Vector2.zero, "MES_HomeNaviBar_EnhanceGuide", TextMng.TextSetID.Game),
			// 解体のガイド
			new UIMessageBuildInfo("MsgNDeG", Vector3.zero, Vector2.zero, "MES_HomeNaviBar_DeclineGuide", TextMng.TextSetID.Game),
			// 合成のガイド
			new UIMessageBuildInfo("MsgNSyG", Vector3.zero, Vector2.zero, "MES_HomeNaviBar_SynthesizeGuide", TextMng.TextSetID.Game),
			// 磨きのガイド
			new UIMessageBuildInfo("MsgNPoG", Vector3.zero, Vector2.zero, "MES_HomeNaviBar_PolishGuide", TextMng.TextSetID.Game),
			// 出品者
			new UIMessageBuildInfo("MsgNSel", Vector3.zero, Vector2.zero, "MES_HomeNaviBar_Seller", TextMng.TextSetID.Game),
			// 並び順
			new UIMessageBuildInfo("MsgNSor", Vector3.zero, Vector2.zero, "MES_HomeNaviBar_Sort", TextMng.TextSetID.Game),
			// 絞り込み
			new UIMessageBuildInfo("MsgNFil", Vector3.zero, Vector2.zero, "MES_HomeNaviBar_Filter", TextMng.TextSetID.Game),
			// 検索
			new UIMessageBuildInfo("MsgNSea", Vector3.zero, Vector2.zero, "MES_HomeNaviBar_Search", TextMng.TextSetID.Game),
			// 昇順
			new UIMessageBuildInfo("MsgNAsc", Vector3.zero, Vector2.zero, "MES_HomeNaviBar_Ascending", TextMng.TextSetID.Game),
			// 降順
			new UIMessageBuildInfo("MsgNDes", Vector3.zero, Vector2.zero, "MES_HomeNaviBar_Descending", TextMng.TextSetID.Game),
			// 挑戦中
			new UIMessageBuildInfo("MsgNCuQ", Vector3.zero, Vector2.zero, "MES_HomeNaviBar_CurrentQuest", TextMng.TextSetID.Game),
			// クリア済
			new UIMessageBuildInfo("MsgNClQ", Vector3.zero, Vector2.zero, "MES_HomeNaviBar_ClearedQuest", TextMng.TextSetID.Game),
			// おあきらめ
			new UIMessageBuildInfo("MsgNGiv", Vector3.zero, Vector2.zero, "MES_HomeNaviBar_GiveUp", TextMng.TextSetID.Game),
			// バトル実行
			new UIMessageBuildInfo("MsgNBaT", Vector3.zero, Vector2.zero, string.Empty, TextMng.TextSetID.Game),
			// 編集
			new UIMessageBuildInfo("MsgNEdi", Vector3.zero, Vector2.zero, "MES_HomeNaviBar_Edit", TextMng.TextSetID.Game),
			// フォローリスト
			new UIMessageBuildInfo("MsgNFLi", Vector3.zero, Vector2.zero, "MES_HomeNaviBar_FollowList", TextMng.TextSetID.Game),
			// フォロー
			new UIMessageBuildInfo("MsgNFol", Vector3.zero, Vector2.zero, "MES_HomeNaviBar_Follow", TextMng.TextSetID.Game),
			// フォロー中
			new UIMessageBuildInfo("MsgNFng", Vector3.zero, Vector2.zero, "MES_HomeNaviBar_Following", TextMng.TextSetID.Game),
			// アイコン説明
			new UIMessageBuildInfo("MsgNIcG", Vector3.zero, Vector2.zero, "MES_HomeNaviBar_IconGuide", TextMng.TextSetID.Game),
			// マニュアル
			new UIMessageBuildInfo("MsgNMaG", Vector3.zero, Vector2.zero, "MES_HomeNaviBar_ManualGuide", TextMng.TextSetID.Game),
			// 今週周囲ランキング
			new UIMessageBuildInfo("MsgNWeWR", Vector3.zero, Vector2.zero, "MES_HomeNaviBar_WeeklyWorldRanking", TextMng.TextSetID.Game),
			// 今週フォローランキング
			new UIMessageBuildInfo("MsgNWeFR", Vector3.zero, Vector2.zero, "MES_HomeNaviBar_WeeklyFollowRanking", TextMng.TextSetID.Game),
			// 先週フォローランキング
			new UIMessageBuildInfo("MsgNLWeFR", Vector3.zero, Vector2.zero, "MES_HomeNaviBar_LastWeeklyFollowRanking", TextMng.TextSetID.Game),
			// 先週周囲ランキング
			new UIMessageBuildInfo("MsgNLWeWR", Vector3.zero, Vector2.zero, "MES_HomeNaviBar_LastWeeklyWorldRanking", TextMng.TextSetID.Game),
			// 報酬獲得の機会を掲示板で確認（フォロー）
			new UIMessageBuildInfo("MsgNWeFR_R", Vector3.zero, Vector2.zero, "MES_HomeNaviBar_WeeklyFollowRanking", TextMng.TextSetID.Game),
			// 報酬獲得の機会を掲示板で確認（フォロー先週）
			new UIMessageBuildInfo("MsgNLWeFR_R", Vector3.zero, Vector2.zero, "MES_HomeNaviBar_LastWeeklyFollowRanking", TextMng.TextSetID.Game),
			// 報酬獲得の機会を掲示板で確認（周囲先週）
			new UIMessageBuildInfo("MsgNLWeWR_R", Vector3.zero, Vector2.zero, "MES_HomeNaviBar_LastWeeklyWorldRanking", TextMng.TextSetID.Game),
			// 今週の報酬一覧
			new UIMessageBuildInfo("MsgNReL", Vector3.zero, Vector2.zero, "MES_HomeNaviBar_ThisWeekRewards", TextMng.TextSetID.Game),
			// 決闘RANKING報酬
			new UIMessageBuildInfo("MsgNBtLe", Vector3.zero, Vector2.zero, "MES_HomeNaviBar_BattleLeague", TextMng.TextSetID.Game),
			// 宝箱開けるよガイド
			new UIMessageBuildInfo("MsgNASG", Vector3.zero, Vector2.zero, "MES_HomeNaviBar_HidingShopGuide", TextMng.TextSetID.Game),
			// 景品一覧
			new UIMessageBuildInfo("MsgNASPL", Vector3.zero, Vector2.zero, "MES_HomeNaviBar_PrizeList", TextMng.TextSetID.Game),
			// まとめ売り
			new UIMessageBuildInfo("MsgNBnSe", Vector3.zero, Vector2.zero, "MES_HomeNaviBar_BundleSell", TextMng.TextSetID.Game),
			// 1つ売り
			new UIMessageBuildInfo("MsgNOnSe", Vector3.zero, Vector2.zero, "MES_HomeNaviBar_OneSell", TextMng.TextSetID.Game),
			// まとめ売り実行
			new UIMessageBuildInfo("MsgNBnSeE", Vector3.zero, Vector2.zero, "MES_HomeNaviBar_BundleSellExecute", TextMng.TextSetID.Game),
			// バー
			new UIMessageBuildInfo("MsgNBar", Vector3.zero, Vector2.zero, string.Empty, TextMng.TextSetID.Game),

		};

		/// <summary>モード情報</summary>
		static private ModeInfo[] g_modeInfoList = new ModeInfo[((int)Mode.Num)]
		{
			new ModeInfo(((ulong)BTN_FLAG.BAR)), // 無し
			new ModeInfo(((ulong)BTN_FLAG.RETURN) | ((ulong)BTN_FLAG.NEXT) | ((ulong)BTN_FLAG.BAR)), // プロフィール
			new ModeInfo(((ulong)BTN_FLAG.RETURN) | ((ulong)BTN_FLAG.DECIDE) | ((ulong)BTN_FLAG.BAR)), // 編集
			new ModeInfo(((ulong)BTN_FLAG.BAR)), // ワールドマップ
			new ModeInfo(((ulong)BTN_FLAG.PARTY) | ((ulong)BTN_FLAG.BAR)), // ワールドマップ・コマンド
			new ModeInfo(((ulong)BTN_FLAG.RETURN) | ((ulong)BTN_FLAG.BAR)), // ワールドマップ・アイテム詳細
			new ModeInfo(((ulong)BTN_FLAG.RETURN) | ((ulong)BTN_FLAG.MANUAL_GUIDE) | ((ulong)BTN_FLAG.BAR)), // ワールドマップ・アイテム詳細・装備
			new ModeInfo(((ulong)BTN_FLAG.RETURN) | ((ulong)BTN_FLAG.BAR)), // ワールドマップ・パーティ
			new ModeInfo(((ulong)BTN_FLAG.RETURN) | ((ulong)BTN_FLAG.MANUAL_GUIDE) | ((ulong)BTN_FLAG.BAR)), // ワールドマップ・現在地情報
			new ModeInfo(((ulong)BTN_FLAG.RETURN) | ((ulong)BTN_FLAG.FOLLOWING) | ((ulong)BTN_FLAG.BAR)), // ワールドマップ・現在地情報（相手形）
			new ModeInfo(((ulong)BTN_FLAG.RETURN) | ((ulong)BTN_FLAG.FOLLOW) | ((ulong)BTN_FLAG.BAR)), // ワールドマップ・現在地情報（相手候補）
			new ModeInfo(((ulong)BTN_FLAG.RETURN) | ((ulong)BTN_FLAG.BAR)), // ワールドマップ・クエスト選択
			new ModeInfo(((ulong)BTN_FLAG.RETURN) | ((ulong)BTN_FLAG.BAR)), // ワールドマップ・クエスト詳細
			new ModeInfo(((ulong)BTN_FLAG.BAR)), // 町
			new ModeInfo(((ulong)BTN_FLAG.PARTY) | ((ulong)BTN_FLAG.BAR)), // 町・コマンド
			new ModeInfo(((ulong)BTN_FLAG.TO_WORLDMAP) | ((ulong)BTN_FLAG.PARTY) | ((ulong)BTN_FLAG.BAR)), // 町・コマンド（町離脱可能）
			new ModeInfo(((ulong)BTN_FLAG.RETURN) | ((ulong)BTN_FLAG.MANUAL_GUIDE) | ((ulong)BTN_FLAG.BAR)), // 町・現在地情報
			new ModeInfo(((ulong)BTN_FLAG.RETURN) | ((ulong)BTN_FLAG.FOLLOWING) | ((ulong)BTN_FLAG.BAR)), // 町・現在地情報（相手形）
			new ModeInfo(((ulong)BTN_FLAG.RETURN) | ((ulong)BTN_FLAG.FOLLOW) | ((ulong)BTN_FLAG.BAR)), // 町・現在地情報（相手候補）
			new ModeInfo(((ulong)BTN_FLAG.RETURN) | ((ulong)BTN_FLAG.BAR)), // 町・装備
			new ModeInfo(((ulong)BTN_FLAG.RETURN) | ((ulong)BTN_FLAG.BAR)), // 町・アイテム詳細
			new ModeInfo(((ulong)BTN_FLAG.RETURN) | ((ulong)BTN_FLAG.MANUAL_GUIDE) | ((ulong)BTN_FLAG.BAR)), // 町・アイテム詳細・装備
			new ModeInfo(((ulong)BTN_FLAG.RETURN) | ((ulong)BTN_FLAG.BAR)), // 町・パーティ
			new ModeInfo(((ulong)BTN_FLAG.RETURN) | ((ulong)BTN_FLAG.BAR)), // 町・クエスト選択
			new ModeInfo(((ulong)BTN_FLAG.RETURN) | ((ulong)BTN_FLAG.BAR)), // 町・クエスト詳細
			new ModeInfo(((ulong)BTN_FLAG.RETURN) | ((ulong)BTN_FLAG.BAR)), // 町・ダンジョンモード選択
			new ModeInfo(((ulong)BTN_FLAG.BAR)), // ショップ
			new ModeInfo(((ulong)BTN_FLAG.RETURN) | ((ulong)BTN_FLAG.BAR)), // ショップ・コマンド
			new ModeInfo(((ulong)BTN_FLAG.RETURN) | ((ulong)BTN_FLAG.MANUAL_GUIDE) | ((ulong)BTN_FLAG.BAR)), // ショップ・現在地情報
			new ModeInfo(((ulong)BTN_FLAG.RETURN) | ((ulong)BTN_FLAG.FOLLOWING) | ((ulong)BTN_FLAG.BAR)), // ショップ・現在地情報（相手形）
			new ModeInfo(((ulong)BTN_FLAG.RETURN) | ((ulong)BTN_FLAG.FOLLOW) | ((ulong)BTN_FLAG.BAR)), // ショップ・現在地情報（相手候補）
			new ModeInfo(((ulong)BTN_FLAG.RETURN) | ((ulong)BTN_FLAG.BAR)), // ショップ・アイテム詳細
			new ModeInfo(((ulong)BTN_FLAG.RETURN) | ((ulong)BTN_FLAG.SELLER) | ((ulong)BTN_FLAG.BAR)), // ショップ・アイテム詳細（出品表示）
			new ModeInfo(((ulong)BTN_FLAG.RETURN) | ((ulong)BTN_FLAG.MANUAL_GUIDE) | ((ulong)BTN_FLAG.BAR)), // ショップ・アイテム詳細・装備
			new ModeInfo(((ulong)BTN_FLAG.RETURN) | ((ulong)BTN_FLAG.SELLER) | ((ulong)BTN_FLAG.BAR)), // ショップ・アイテム詳細・装備（出品表示）
			new ModeInfo(((ulong)BTN_FLAG.RETURN) | ((ulong)BTN_FLAG.BUNDLE_SELL) | ((ulong)BTN_FLAG.BAR)), // ショップ・商品ショップ・バラ売り
			new ModeInfo(((ulong)BTN_FLAG.RETURN) | ((ulong)BTN_FLAG.ONE_SELL) | ((ulong)BTN_FLAG.BAR)), // ショップ・商品ショップ・まとめ売り（出品なし）
			new ModeInfo(((ulong)BTN_FLAG.RETURN) | ((ulong)BTN_FLAG.ONE_SELL) | ((ulong)BTN_FLAG.BUNDLE_SELL_EXE) | ((ulong)BTN_FLAG.BAR)), // ショップ・商品ショップ・まとめ売り（出品あり）
			new ModeInfo(((ulong)BTN_FLAG.RETURN) | ((ulong)BTN_FLAG.ENHANCE_GUIDE) | ((ulong)BTN_FLAG.BAR)), // ショップ・鍛冶ショップ・強化
			new ModeInfo(((ulong)BTN_FLAG.RETURN) | ((ulong)BTN_FLAG.DECLINE_GUIDE) | ((ulong)BTN_FLAG.BAR)), // ショップ・鍛冶ショップ・分易
			new ModeInfo(((ulong)BTN_FLAG.RETURN) | ((ulong)BTN_FLAG.SYNTHESIZE_GUIDE) | ((ulong)BTN_FLAG.BAR)), // ショップ・鍛冶ショップ・合成
			new ModeInfo(((ulong)BTN_FLAG.RETURN) | ((ulong)BTN_FLAG.POLISH_GUIDE) | ((ulong)BTN_FLAG.BAR)), // ショップ・鍛冶ショップ・磨き
			new ModeInfo(((ulong)BTN_FLAG.RETURN) | ((ulong)BTN_FLAG.SORT) | ((ulong)BTN_FLAG.BAR)), // ショップ・馬車・入札品選択
			new ModeInfo(((ulong)BTN_FLAG.RETURN) | ((ulong)BTN_FLAG.SORT) | ((ulong)BTN_FLAG.BAR)), // ショップ・馬車・入札品選択（絞込み中）
			new ModeInfo(((ulong)BTN_FLAG.RETURN) | ((ulong)BTN_FLAG.ASCENDING) | ((ulong)BTN_FLAG.DESCENDING) | ((ulong)BTN_FLAG.BAR)), // ショップ・馬車・入札品選択（並べ替え中）
			new ModeInfo(((ulong)BTN_FLAG.RETURN) | ((ulong)BTN_FLAG.SEARCH) | ((ulong)BTN_FLAG.BAR)), // ショップ・馬車・入札品絞込み
			new ModeInfo(((ulong)BTN_FLAG.RETURN) | ((ulong)BTN_FLAG.CLEARED_QUEST) | ((ulong)BTN_FLAG.BAR)), // ショップ・解読版・クエスト選択（挑戦中）
			new ModeInfo(((ulong)BTN_FLAG.RETURN) | ((ulong)BTN_FLAG.CURRENT_QUEST) | ((ulong)BTN_FLAG.BAR)), // ショップ・解読版・クエスト選択（クリア済）
			new ModeInfo(((ulong)BTN_FLAG.RETURN) | ((ulong)BTN_FLAG.WEEKLY_FOLLOW_RANKING_R) | ((ulong)BTN_FLAG.BAR)), // ショップ・クエスト募集人数掲示板・周囲冒険者ランキング
			new ModeInfo(((ulong)BTN_FLAG.WEEKLY_WORLD_RANKING) | ((ulong)BTN_FLAG.LAST_WEEKLY_WORLD_RANKING_R) | ((ulong)BTN_FLAG.BAR)), // ショップ・クエスト募集人数掲示板・フォロー冒険者ランキング
			new ModeInfo(((ulong)BTN_FLAG.WEEKLY_FOLLOW_RANKING) | ((ulong)BTN_FLAG.LAST_WEEKLY_FOLLOW_RANKING_R) | ((ulong)BTN_FLAG.BAR)), // ショップ・クエスト募集人数掲示板・先週の周囲冒険者ランキング
			new ModeInfo(((ulong)BTN_FLAG.LAST_WEEKLY_WORLD_RANKING) | ((ulong)BTN_FLAG.REWARD_LIST) | ((ulong)BTN_FLAG.BAR)), // ショップ・クエスト募集人数掲示板・先週のフォロー冒険者ランキング
			new ModeInfo(((ulong)BTN_FLAG.LAST_WEEKLY_FOLLOW_RANKING) | ((ulong)BTN_FLAG.BAR)), // ショップ・クエスト募集人数掲示板・今週の中間報酬一覧
			new ModeInfo(((ulong)BTN_FLAG.RETURN) | ((ulong)BTN_FLAG.BATTLE_LEAGUE_GUIDE) | ((ulong)BTN_FLAG.BAR)), // ショップ・クエスト募集人数掲示板・決闘報酬表示
			new ModeInfo(((ulong)BTN_FLAG.RETURN) | ((ulong)BTN_FLAG.BAR)), // ショップ・クエスト募集人数掲示板・決闘マッチング中
			new ModeInfo(((ulong)BTN_FLAG.RETURN) | ((ulong)BTN_FLAG.HIDINGSHOP_GUIDE) | ((ulong)BTN_FLAG.HIDINGSHOP_PRIZELIST) | ((ulong)BTN_FLAG.BAR)), // ショップ・安息所宝箱・チェスト選択
			new ModeInfo(((ulong)BTN_FLAG.RETURN) | ((ulong)BTN_FLAG.HIDINGSHOP_GUIDE) | ((ulong)BTN_FLAG.BAR)), // ショップ・安息所宝箱・景品一覧
			new ModeInfo(((ulong)BTN_FLAG.BAR)), // バトル情報表示
			new ModeInfo(((ulong)BTN_FLAG.TO_TOWN) | ((ulong)BTN_FLAG.GIVEUP) | ((ulong)BTN_FLAG.BAR)), // バトル情報表示・コマンド
			new ModeInfo(((ulong)BTN_FLAG.TO_AUTOPILOT) | ((ulong)BTN_FLAG.GIVEUP) | ((ulong)BTN_FLAG.BAR)), // バトル情報表示・コマンド・オートパイロット
			new ModeInfo(((ulong)BTN_FLAG.GIVEUP) | ((ulong)BTN_FLAG.BAR)), // バトル情報表示・コマンド・銅像錬成
			new ModeInfo(((ulong)BTN_FLAG.TO_WORLDMAP) | ((ulong)BTN_FLAG.GIVEUP) | ((ulong)BTN_FLAG.BAR)), // バトル情報表示・コマンド・広場
			new ModeInfo(((ulong)BTN_FLAG.TO_AUTOPILOT) | ((ulong)BTN_FLAG.GIVEUP) | ((ulong)BTN_FLAG.BAR)), // バトル情報表示・コマンド・広場・オートパイロット
			new ModeInfo(((ulong)BTN_FLAG.GIVEUP) | ((ulong)BTN_FLAG.BAR)), // バトル情報表示・コマンド・広場・銅像錬成
			new ModeInfo(((ulong)BTN_FLAG.GIVEUP) | ((ulong)BTN_FLAG.BAR)), // バトル情報表示・コマンド・ゲートオープン
			new ModeInfo(((ulong)BTN_FLAG.RETURN) | ((ulong)BTN_FLAG.BAR)), // バトル情報表示・アイテム詳細
			new ModeInfo(((ulong)BTN_FLAG.RETURN) | ((ulong)BTN_FLAG.MANUAL_GUIDE) | ((ulong)BTN_FLAG.BAR)), // バトル情報表示・アイテム詳細・装備
			new ModeInfo(((ulong)BTN_FLAG.BAR)), // タイムライン・トップ
			new ModeInfo(((ulong)BTN_FLAG.RETURN) | ((ulong)BTN_FLAG.BAR)), // タイムライン
			new ModeInfo(((ulong)BTN_FLAG.RETURN) | ((ulong)BTN_FLAG.MANUAL_GUIDE) | ((ulong)BTN_FLAG.BAR)), // タイムライン・現在地情報
			new ModeInfo(((ulong)BTN_FLAG.RETURN) | ((ulong)BTN_FLAG.FOLLOWING) | ((ulong)BTN_FLAG.BAR)), // タイムライン・現在地情報（相手形）
			new ModeInfo(((ulong)BTN_FLAG.RETURN) | ((ulong)BTN_FLAG.FOLLOW) | ((ulong)BTN_FLAG.BAR)), // タイムライン・現在地情報（相手候補）
			new ModeInfo(((ulong)BTN_FLAG.BAR)), // タイムライン・現在地情報・クエスト出撃準備
			new ModeInfo(((ulong)BTN_FLAG.RETURN) | ((ulong)BTN_FLAG.BAR)), // タイムライン・アイテム詳細
			new ModeInfo(((ulong)BTN_FLAG.RETURN) | ((ulong)BTN_FLAG.MANUAL_GUIDE) | ((ulong)BTN_FLAG.BAR)), // タイムライン・アイテム詳細・装備
			new ModeInfo(((ulong)BTN_FLAG.RETURN) | ((ulong)BTN_FLAG.MANUAL_GUIDE) | ((ulong)BTN_FLAG.BAR)), // タイムライン・敵詳細
			new ModeInfo(((ulong)BTN_FLAG.RETURN) | ((ulong)BTN_FLAG.BAR)), // タイムライン・ランキング詳細
			new ModeInfo(((ulong)BTN_FLAG.EDIT) | ((ulong)BTN_FLAG.BAR)), // フォロー・自分がフォローしている人トップ
			new ModeInfo(((ulong)BTN_FLAG.BAR)), // フォロー・自分をフォローしている人トップ
			new ModeInfo(((ulong)BTN_FLAG.RETURN) | ((ulong)BTN_FLAG.EDIT) | ((ulong)BTN_FLAG.BAR)), // フォロー・自分がフォローしている人
			new ModeInfo(((ulong)BTN_FLAG.RETURN) | ((ulong)BTN_FLAG.BAR)), // フォロー・自分をフォローしている人
			new ModeInfo(((ulong)BTN_FLAG.BAR)), // フォロー・他の人のフォロー（トップ）
			new ModeInfo(((ulong)BTN_FLAG.BAR)), // フォロー・他の人のフォロワー（トップ）
			new ModeInfo(((ulong)BTN_FLAG.RETURN) | ((ulong)BTN_FLAG.BAR)), // フォロー・他の人のフォロー
			new ModeInfo(((ulong)BTN_FLAG.RETURN) | ((ulong)BTN_FLAG.BAR)), // フォロー・他の人のフォロワー
			new ModeInfo(((ulong)BTN_FLAG.FOLLOWING) | ((ulong)BTN_FLAG.BAR)), // フォロー・他の人のフォロー（トップ・自分がフォロー中）
			new ModeInfo(((ulong)BTN_FLAG.FOLLOWING) | ((ulong)BTN_FLAG.BAR)), // フォロー・他の人のフォロワー（トップ・自分がフォロー中）
			new ModeInfo(((ulong)BTN_FLAG.FOLLOW) | ((ulong)BTN_FLAG.BAR)), // フォロー・他の人のフォロー（トップ・自分がフォロー可能）
			new ModeInfo(((ulong)BTN_FLAG.FOLLOW) | ((ulong)BTN_FLAG.BAR)), // フォロー・他の人のフォロワー（トップ・自分がフォロー可能）
			new ModeInfo(((ulong)BTN_FLAG.RETURN) | ((ulong)BTN_FLAG.FOLLOWING) | ((ulong)BTN_FLAG.BAR)), // フォロー・他の人のフォロー（自分がフォロー中）
			new ModeInfo(((ulong)BTN_FLAG.RETURN) | ((ulong)BTN_FLAG.FOLLOWING) | ((ulong)BTN_FLAG.BAR)), // フォロー・他の人のフォロワー（自分がフォロー中）
			new ModeInfo(((ulong)BTN_FLAG.RETURN) | ((ulong)BTN_FLAG.FOLLOW) | ((ulong)BTN_FLAG.BAR)), // フォロー・他の人のフォロー（自分がフォロー可能）
			new ModeInfo(((ulong)BTN_FLAG.RETURN) | ((ulong)BTN_FLAG.FOLLOW) | ((ulong)BTN_FLAG.BAR)), // フォロー・他の人のフォロワー（自分がフォロー可能）
			new ModeInfo(((ulong)BTN_FLAG.RETURN) | ((ulong)BTN_FLAG.BAR)), // フォロー・最愛と周囲の人々の編集
			new ModeInfo(((ulong)BTN_FLAG.RETURN) | ((ulong)BTN_FLAG.BAR)), // フォロー・最愛と周囲の人々のタイムライン
			new ModeInfo(((ulong)BTN_FLAG.RETURN) | ((ulong)BTN_FLAG.FOLLOWING) | ((ulong)BTN_FLAG.BAR)), // フォロー・最愛と周囲の人々のタイムライン（自分がフォロー中）
			new ModeInfo(((ulong)BTN_FLAG.RETURN) | ((ulong)BTN_FLAG.FOLLOW) | ((ulong)BTN_FLAG.BAR)), // フォロー・最愛と周囲の人々のタイムライン（自分がフォロー可能）
			new ModeInfo(((ulong)BTN_FLAG.RETURN) | ((ulong)BTN_FLAG.FOLLOW_LIST) | ((ulong)BTN_FLAG.BAR)), // フォロー・最愛と周囲の人々のタイムライン（ステータス送信可能）
			new ModeInfo(((ulong)BTN_FLAG.RETURN) | ((ulong)BTN_FLAG.FOLLOW_LIST) | ((ulong)BTN_FLAG.FOLLOWING) | ((ulong)BTN_FLAG.BAR)), // フォロー・最愛と周囲の人々のタイムライン（ステータス送信可能・フォロー中）
			new ModeInfo(((ulong)BTN_FLAG.RETURN) | ((ulong)BTN_FLAG.FOLLOW_LIST) | ((ulong)BTN_FLAG.FOLLOW) | ((ulong)BTN_FLAG.BAR)), // フォロー・最愛と周囲の人々のタイムライン（ステータス送信可能・フォロー可能）
			new ModeInfo(((ulong)BTN_FLAG.RETURN) | ((ulong)BTN_FLAG.BAR)), // フォロー・最愛と周囲の人々のタイムライン（スタンプ送信可能）
			new ModeInfo(((ulong)BTN_FLAG.RETURN) | ((ulong)BTN_FLAG.FOLLOWING) | ((ulong)BTN_FLAG.BAR)), // フォロー・最愛と周囲の人々のタイムライン（スタンプ送信可能・フォロー中）
			new ModeInfo(((ulong)BTN_FLAG.RETURN) | ((ulong)BTN_FLAG.FOLLOW) | ((ulong)BTN_FLAG.BAR)), // フォロー・最愛と周囲の人々のタイムライン（スタンプ送信可能・フォロー可能）
			new ModeInfo(((ulong)BTN_FLAG.RETURN) | ((ulong)BTN_FLAG.BAR)), // フォロー・検索
			new ModeInfo(((ulong)BTN_FLAG.RETURN) | ((ulong)BTN_FLAG.BAR)), // フォロー・コメント一覧
			new ModeInfo(((ulong)BTN_FLAG.RETURN) | ((ulong)BTN_FLAG.MANUAL_GUIDE) | ((ulong)BTN_FLAG.BAR)), // フォロー・現在地情報
			new ModeInfo(((ulong)BTN_FLAG.RETURN) | ((ulong)BTN_FLAG.FOLLOWING) | ((ulong)BTN_FLAG.BAR)), // フォロー・現在地情報（相手形）
			new ModeInfo(((ulong)BTN_FLAG.RETURN) | ((ulong)BTN_FLAG.FOLLOW) | ((ulong)BTN_FLAG.BAR)), // フォロー・現在地情報（相手候補）
			new ModeInfo(((ulong)BTN_FLAG.BAR)), // フォロー・現在地情報・クエスト出撃準備
			new ModeInfo(((ulong)BTN_FLAG.RETURN) | ((ulong)BTN_FLAG.BAR)), // フォロー・アイテム詳細
			new ModeInfo(((ulong)BTN_FLAG.RETURN) | ((ulong)BTN_FLAG.MANUAL_GUIDE) | ((ulong)BTN_FLAG.BAR)), // フォロー・アイテム詳細・装備
			new ModeInfo(((ulong)BTN_FLAG.RETURN) | ((ulong)BTN_FLAG.MANUAL_GUIDE) | ((ulong)BTN_FLAG.BAR)), // フォロー・敵詳細
			new ModeInfo(((ulong)BTN_FLAG.BAR)), // 持ち物
			new ModeInfo(((ulong)BTN_FLAG.EQUIP) | ((ulong)BTN_FLAG.ICON_GUIDE) | ((ulong)BTN_FLAG.BAR)), // 持ち物・コマンド
			new ModeInfo(((ulong)BTN_FLAG.RETURN) | ((ulong)BTN_FLAG.MANUAL_GUIDE) | ((ulong)BTN_FLAG.BAR)), // 持ち物・現在地情報
			new ModeInfo(((ulong)BTN_FLAG.RETURN) | ((ulong)BTN_FLAG.BAR)), // 持ち物・装備
			new ModeInfo(((ulong)BTN_FLAG.RETURN) | ((ulong)BTN_FLAG.BAR)), // 持ち物・アイテム詳細
			new ModeInfo(((ulong)BTN_FLAG.RETURN) | ((ulong)BTN_FLAG.MANUAL_GUIDE) | ((ulong)BTN_FLAG.BAR)), // 持ち物・アイテム詳細・装備
			new ModeInfo(((ulong)BTN_FLAG.BAR)), // その他
			new ModeInfo(((ulong)BTN_FLAG.RETURN) | ((ulong)BTN_FLAG.BAR)), // その他・オプション
			new ModeInfo(((ulong)BTN_FLAG.RETURN) | ((ulong)BTN_FLAG.BAR)), // その他・方針
			new ModeInfo(((ulong)BTN_FLAG.BAR)), // その他・メールボックス
			new ModeInfo(((ulong)BTN_FLAG.RETURN) | ((ulong)BTN_FLAG.BAR)), // その他・メールボックス・削除確認
			new ModeInfo(((ulong)BTN_FLAG.BAR)), // その他・アイテム図鑑
			new ModeInfo(((ulong)BTN_FLAG.RETURN) | ((ulong)BTN_FLAG.BAR)), // その他・アイテム図鑑・アイテム詳細
			new ModeInfo(((ulong)BTN_FLAG.RETURN) | ((ulong)BTN_FLAG.MANUAL_GUIDE) | ((ulong)BTN_FLAG.BAR)), // その他・アイテム図鑑・アイテム詳細・装備
			new ModeInfo(((ulong)BTN_FLAG.BAR)), // その他・敵図鑑
			new ModeInfo(((ulong)BTN_FLAG.RETURN) | ((ulong)BTN_FLAG.MANUAL_GUIDE) | ((ulong)BTN_FLAG.BAR)), // その他・敵図鑑・敵詳細
			new ModeInfo(((ulong)BTN_FLAG.BAR)), // その他・スキル図鑑
			new ModeInfo(((ulong)BTN_FLAG.RETURN) | ((ulong)BTN_FLAG.MANUAL_GUIDE) | ((ulong)BTN_FLAG.BAR)), // その他・スキル図鑑・スキル詳細
			new ModeInfo(((ulong)BTN_FLAG.BAR)), // その他・アセットビュー
		};

		/// <summary>モード</summary>
		private Mode mode_;

		/// <summary>ボタンの情報</summary>
		private BtnInfo[] btnInfoes_;

		/// <summary>ベースとなるＹ位置</summary>
		private const float POS_Y_BASE = 400.0f;

		/// <summary>バーの描画情報の奥行き位置</summary>
		private const float BAR_POS_Z = -18.75f;

		/// <summary>ボタンの描画情報の奥行き位置</summary>
		private const float BTN_POS_Z = -18.77f;

		/// <summary>テキストの描画情報の奥行き位置</summary>
		private const float MSG_POS_Z = -18.79f;

		/// <summary>バーの描画サイズＸ</summary>
		public const float BAR_DISP_SIZE_X = 256.0f;

		/// <summary>バーの描画サイズＹ</summary>
		public const float BAR_DISP_SIZE_Y = 64.0f;

		/// <summary>ボタンの内側マージンＸ</summary>
		private const float BTN_INSIDE_MARGIN_X = 32.0f;

		/// <summary>ボタンの内側マージンＸ（ボタン非表示時）</summary>
		private const float BTN_INSIDE_MARGIN_HIDDEN_X = 4.0f;

		/// <summary>ボタンの描画比Ｙ</summary>
		private const float BTN_DISP_RATIO_Y = 0.875f;

		/// <summary>メッセージの原寸Ｙ</summary>
		private const float MSG_RES_SIZE_Y = 64.0f;

		/// <summary>コンストラクタ</summary>
		public HomeNaviBar()
		{
			// Init has to run first, because SetupButtonDisp reads btnInfoes_, mode_ and the
			// controls that Init looks up.
			Init();
			// An immediate layout puts the bar in its None state (only BAR set in the mask) before
			// the first Update.
			SetupButtonDisp();
		}

		/// <summary>破棄</summary>
		public void PreDestroy()
		{
			// Term unregisters both control lists and drops btnInfoes_. Afterwards, every method
			// that indexes btnInfoes_ would throw, so PreDestroy must be the last call on this
			// object.
			Term();
		}

		/// <summary>更新</summary>
		public void Update()
		{
			// This recomputes visibility, input, positions, sizes, colours and decide sounds on
			// every call. The label text is restarted only when its canvas size changes.
			SetupButtonDisp();
		}

		/// <summary>初期化</summary>
		private void Init()
		{
			// There is one BtnInfo per real button id; the aliases after NUM take no slot.
			btnInfoes_ = new BtnInfo[((int)BTN_ID.NUM)];

			//各ボタンの情報をデフォルトに設定
			for (int i = 0; i < ((int)BTN_ID.NUM); i++)
			{
				// BtnInfo is a struct, so the array already holds defaults, but the constructor
				// sets visible and operable to true, which the defaults would not.
				btnInfoes_[i] = new BtnInfo(true, true, false);
			}

			// The buttons must be registered before they are looked up, since SearchControlByName
			// finds them by the name_ given in g_infoList.
			UIMng.GetInstance().AddWindowButtonList(g_infoList);

			//各ボタンのコントロールを検索して登録
			for (int i = 0; i < ((int)BTN_ID.NUM); i++)
			{
				// This is a direct cast: a null result passes through, but a control of another
				// type under the same name would throw InvalidCastException.
				UIWindowButtonCtrl btnCtrl = (UIWindowButtonCtrl)UIMng.GetInstance().SearchControlByName(g_infoList[i].name_);
				// A control that is not found leaves btnCtrl null. IsButtonDecide, ResetAllButton
				// and IsFocusOnButton check for that, while SetupButtonDisp calls methods on it
				// directly, so each name in g_infoList has to resolve.
				if (btnCtrl != null)
				{
					btnInfoes_[i].btnCtrl = btnCtrl;
				}
			}

			// The text controls are registered after the buttons, and Term deletes them in the
			// reverse order.
			UIMng.GetInstance().AddMessageList(g_msgInfoList);

			//各ボタンに付随するメッセージのコントロールを検索して登録
			for (int i = 0; i < ((int)BTN_ID.NUM); i++)
			{
				// The same index i pairs each text control with the button of that BTN_ID, so
				// g_msgInfoList must follow the enum order just as g_infoList does.
				UIMessageCtrl msgCtrl = (UIMessageCtrl)UIMng.GetInstance().SearchControlByName(g_msgInfoList[i].name_);
				if (msgCtrl != null)
				{
					btnInfoes_[i].msgCtrl = msgCtrl;

					//原寸の表示サイズを取得しておく
					solritor.Font font = msgCtrl.GetMessage().GetFont();
					// This measures the full label at the font's own size, in the same units as
					// MSG_RES_SIZE_Y (64). Before use, GetButtonSuitableDispSize scales the width
					// by the display height divided by 64.
					Vector2 msgDrawSize = font.GetStringDrawSize(g_msgInfoList[i].dispString_);
					// The width is stored now so the button has a size before the first text
					// layout. Example: a label measuring 200 gives a 175-wide text area on a
					// 56-high button.
					btnInfoes_[i].msgDrawSize = msgDrawSize;
				}
			}

			//初期モードを設定
			mode_ = HomeNaviBar.Mode.None;
		}

		/// <summary>解放</summary>
		private void Term()
		{
			// The messages are removed before the buttons, mirroring the registration order in
			// Init.
			UIMng.GetInstance().DeleteMessageList(g_msgInfoList);

			// The same static list is passed back here, so UIMng can match what
			// AddWindowButtonList added.
			UIMng.GetInstance().DeleteWindowButtonList(g_infoList);

			// Dropping the array makes any later call that indexes btnInfoes_ fail at once rather
			// than touch unregistered controls.
			if (btnInfoes_ != null)
			{
				// Only the reference is cleared; the controls themselves were handed back to UIMng
				// above.
				btnInfoes_ = null;
			}
		}

		/// <summary>モードの設定</summary>
		/// <param name="mode">モード</param>
		public void SetMode(Mode mode)
		{
			//モードの変更が必要か判定
			bool dirty = false;
			// The new mode is compared before it is stored; after the assignment the two would
			// always be equal.
			if (mode_ != mode)
			{
				// A repeated SetMode with the same mode skips the layout, since Update lays out on
				// every call anyway.
				dirty = true;
			}

			//モードを反映
			mode_ = mode;

			//描画状態の更新
			if (dirty)
			{
				// Laying out right away makes a new mode take effect within the same frame instead
				// of waiting for the next Update.
				SetupButtonDisp();
			}
		}

		/// <summary>現在のモードの取得</summary>
		/// <returns>現在のモード</returns>
		public Mode GetMode()
		{
			// This returns the value last passed to SetMode, or None after construction.
			return mode_;
		}

		/// <summary>ボタンの状態を全てリセットする</summary>
		public void ResetAllButton()
		{
			// This covers every real button, including BAR and the hidden ids. It calls
			// UIWindowButtonCtrl.Reset on each one, the same call SetupButtonDisp makes on a
			// decided hidden button.
			for (int i = 0; i < ((int)BTN_ID.NUM); i++)
			{
				// A struct array element is read by value here, but btnCtrl is a reference, so
				// Reset acts on the registered control.
				UIWindowButtonCtrl btnCtrl = btnInfoes_[i].btnCtrl;
				// Controls that Init could not find are skipped.
				if (btnCtrl != null)
				{
					// The reset is done per control; the BtnInfo flags and the mode are left as
					// they are.
					btnCtrl.Reset();
				}
			}
		}

		/// <summary>指定したボタンが決定されたか判定</summary>
		/// <param name="id">ボタンＩＤ</param>
		/// <returns>指定したボタンが決定された場合はtrue／それ以外はfalse</returns>
		public bool IsButtonDecide(BTN_ID id)
		{
			//指定したボタンを操作しているか判定
			UIWindowButtonCtrl btnCtrl = btnInfoes_[((int)id)].btnCtrl;
			// The id indexes btnInfoes_ directly, so a value outside 0 to 42 throws
			// IndexOutOfRangeException, while BACK and HOME read RETURN.
			if (btnCtrl != null)
			{
				// The decide state belongs to the control; this method only relays it, and the
				// matching sound has already been played in SetupButtonDisp.
				return btnCtrl.IsDecide();
			}

			// A button whose control was not found never counts as decided.
			return false;
		}

		/// <summary>操作中かを判定</summary>
		/// <returns>操作中の場合はtrue／それ以外はfalse</returns>
		public bool IsOperating()
		{
			// This returns true as soon as UIMng's focused control is any of the 43 buttons,
			// including BAR and the hidden ids.
			for (int i = 0; i < ((int)BTN_ID.NUM); i++)
			{
				//指定したボタンを操作しているか判定
				if (IsFocusOnButton((BTN_ID)i))
				{
					// The search stops at the first match; at most one control can be the focus.
					return true;
				}
			}

			// Focus elsewhere, or no focus at all, counts as not operating.
			return false;
		}

		/// <summary>指定したボタンにフォーカスが当たっているか判定</summary>
		/// <param name="id">ボタンＩＤ</param>
		/// <returns>指定したボタンにフォーカスが当たっている場合はtrue／それ以外はfalse</returns>
		private bool IsFocusOnButton(BTN_ID id)
		{
			// The range check accepts BACK and HOME, since both equal RETURN.
			solritor.Debug.Assert(((id >= BTN_ID.RETURN) && (id < BTN_ID.NUM)));

			// The focus is read fresh from UIMng on each call; nothing is cached in this class.
			UICtrl focusCtrl = UIMng.GetInstance().GetFocusControl();
			// This early return is needed because a button whose control was not found has a null
			// btnCtrl, which would otherwise compare equal to a null focus.
			if (focusCtrl == null)
			{
				// With nothing focused, no button can be focused.
				return false;
			}

			// The control is held as UICtrl so it can be compared with the focus returned by
			// GetFocusControl.
			UICtrl btnCtrl = btnInfoes_[((int)id)].btnCtrl;
			// This compares the focused control with this button's registered control.
			if (focusCtrl == btnCtrl)
			{
				// The focused control is this button's own control.
				return true;
			}

			// Some other control, or another button, has the focus.
			return false;
		}

		#region 配置

		/// <summary>バーの適切な表示パターンを取得する</summary>
		/// <returns>位置</returns>
		static public Vector3 GetSuitableDispPos()
		{
			//バー自体のサイズを取得
			Vector2 dispSize = GetSuitableDispSize();

			//位置計算
			return new Vector3(0.0f, POS_Y_BASE + (dispSize.y * (-0.5f)), BAR_POS_Z);
		}

		/// <summary>バーの適切な表示パターンを取得する</summary>
		/// <returns>サイズ</returns>
		static public Vector2 GetSuitableDispSize()
		{
			// Each field is assigned before the return, as C# requires for a struct local declared
			// without an initializer.
			Vector2 dispSize;

			// The width is the full screen width from GameConst converted by the resolution ratio,
			// so the bar spans the screen.
			Vector2 workDispSize = GameConst.GetResolution();
			// The DPI ratio scales only the height, so a denser screen makes the bar taller but
			// never wider than the screen.
			float workDpiRatio = GameConst.GetDpiRatio();
			float workResRatio = GameConst.GetResolutionRatio();
			// Example: a resolution x of 1080 with a resolution ratio of 1.5 gives a bar width of
			// 720.
			dispSize.x = workDispSize.x / workResRatio;
			// With the same 1.5 ratio and a DPI ratio of 1, the 64-unit design height becomes
			// 42.67.
			dispSize.y = (BAR_DISP_SIZE_Y / workResRatio) * workDpiRatio;
			// The screen-inch scale is applied last and only to the height; with a scale of 1 the
			// example stays 42.67.
			dispSize.y *= GameConst.scaleByScreenInch;

			// GetSuitableDispPos reads this height to place the bar, and the button and text sizes
			// are derived from it.
			return dispSize;
		}

		/// <summary>ボタンの適切な表示パターンを取得する</summary>
		/// <param name="id">ボタンＩＤ</param>
		/// <returns>位置</returns>
		public Vector3 GetButtonSuitableDispPos(BTN_ID id)
		{
			// BAR is placed as the bar itself, so its button lines up with the background.
			if (id == BTN_ID.BAR)
			{
				return GetSuitableDispPos();
			}

			// Every switch branch sets x, and y and z are set after it, so the struct is fully
			// assigned before the return.
			Vector3 dispPos;

			// The button's own size is needed first, because every alignment below offsets by half
			// its width.
			Vector2 btnDispSize = GetButtonSuitableDispSize(id);
			Vector3 barDispPos = GetSuitableDispPos();
			Vector2 barDispSize = GetSuitableDispSize();

			// The switch chooses one of four placements: flush left, flush right, centred, or just
			// left of ASCENDING.
			switch (id)
			{
			case BTN_ID.RETURN:
			default:
				// Flush left: the bar's left edge plus half the button width. Example: bar x 0,
				// width 720, button width 239 gives 0 − 360 + 119.5 = −240.5. This covers RETURN
				// and every id not listed elsewhere.
				dispPos.x = barDispPos.x + (barDispSize.x * (-0.5f)) + (btnDispSize.x * 0.5f);
				break;
			case BTN_ID.NEXT:
			case BTN_ID.DECIDE:
			case BTN_ID.PARTY:
			case BTN_ID.ENHANCE_GUIDE:
			case BTN_ID.DECLINE_GUIDE:
			case BTN_ID.SYNTHESIZE_GUIDE:
			case BTN_ID.POLISH_GUIDE:
			case BTN_ID.FILTER:
			case BTN_ID.SEARCH:
			case BTN_ID.ASCENDING:
			case BTN_ID.CURRENT_QUEST:
			case BTN_ID.CLEARED_QUEST:
			case BTN_ID.GIVEUP:
			case BTN_ID.EDIT:
			case BTN_ID.FOLLOW_LIST:
			case BTN_ID.ICON_GUIDE:
			case BTN_ID.MANUAL_GUIDE:
			case BTN_ID.WEEKLY_FOLLOW_RANKING_R:
			case BTN_ID.LAST_WEEKLY_FOLLOW_RANKING_R:
			case BTN_ID.LAST_WEEKLY_WORLD_RANKING_R:
			case BTN_ID.REWARD_LIST:
			case BTN_ID.BATTLE_LEAGUE_GUIDE:
			case BTN_ID.HIDINGSHOP_GUIDE:
			case BTN_ID.BUNDLE_SELL_EXE:
				// Flush right: the bar's right edge minus half the button width. With the same
				// numbers, x = 360 − 119.5 = 240.5.
				dispPos.x = barDispPos.x + (barDispSize.x * 0.5f) + (btnDispSize.x * (-0.5f));
				break;
			case BTN_ID.SELLER:
			case BTN_ID.SORT:
			case BTN_ID.BATTLE_TURN:
			case BTN_ID.FOLLOW:
			case BTN_ID.FOLLOWING:
			case BTN_ID.HIDINGSHOP_PRIZELIST:
			case BTN_ID.BUNDLE_SELL:
			case BTN_ID.ONE_SELL:
				// These ids are centred on the bar, whatever their width.
				dispPos.x = barDispPos.x;
				break;
			case BTN_ID.DESCENDING:
				// DESCENDING needs ASCENDING's width so it can sit directly to its left.
				Vector2 prevBtnDispSize = GetButtonSuitableDispSize(BTN_ID.ASCENDING);
				// Example: bar x 0, width 720, ASCENDING width 150, DESCENDING width 160 gives 360
				// − 150 − 80 = 130. DESCENDING then spans 50 to 210, and ASCENDING spans 210 to
				// 360.
				dispPos.x = barDispPos.x + (barDispSize.x * 0.5f) + (prevBtnDispSize.x * (-1.0f)) + (btnDispSize.x * (-0.5f));
				break;
			}

			// All buttons share the bar's vertical centre, so their height of 87.5% of the bar
			// leaves an equal gap above and below.
			dispPos.y = barDispPos.y;
			// -18.77 places the buttons between the bar at -18.75 and the text at -18.79 in depth.
			dispPos.z = BTN_POS_Z;

			return dispPos;
		}

		/// <summary>ボタンの適切な表示パターンを取得する</summary>
		/// <param name="id">ボタンＩＤ</param>
		/// <returns>サイズ</returns>
		public Vector2 GetButtonSuitableDispSize(BTN_ID id)
		{
			// BAR takes the full bar size rather than a text-based width.
			if (id == BTN_ID.BAR)
			{
				return GetSuitableDispSize();
			}

			Vector2 dispSize;

			Vector2 barDispSize = GetSuitableDispSize();
			float workResRatio = GameConst.GetResolutionRatio();
			float workDpiRatio = GameConst.GetDpiRatio();
			// The hidden ids get a 4-unit margin instead of 32, since no button frame is drawn
			// around their text.
			float inMgnX = IsButtonHidden(id) ? BTN_INSIDE_MARGIN_HIDDEN_X : BTN_INSIDE_MARGIN_X;

			// Example: a bar 64 high gives buttons 56 high.
			dispSize.y = barDispSize.y * BTN_DISP_RATIO_Y;
			// This ratio converts text measured at the 64-unit native size to the displayed
			// height; 56 / 64 = 0.875.
			float msgResYPerDispYRatio = dispSize.y / MSG_RES_SIZE_Y;
			// Example: a measured width of 200 at ratio 0.875 gives 175, plus 2 × 32 / 1 × 1 = 64
			// of margin, for a width of 239. The width therefore tracks msgDrawSize, which
			// SetupButtonDisp updates after shortening.
			dispSize.x = (btnInfoes_[((int)id)].msgDrawSize.x * msgResYPerDispYRatio) + (((inMgnX * 2.0f) / workResRatio) * workDpiRatio);

			return dispSize;
		}

		/// <summary>メッセージの適切な表示パターンを取得する</summary>
		/// <param name="id">ボタンＩＤ</param>
		/// <returns>位置</returns>
		public Vector3 GetMessageSuitableDispPos(BTN_ID id)
		{
			// The text reuses the button's x and y, so each label is centred on its button; only
			// the depth differs.
			Vector3 btnDispPos = GetButtonSuitableDispPos(id);

			//位置設定
            return new Vector3(btnDispPos.x, btnDispPos.y, MSG_POS_Z);
		}

		/// <summary>メッセージの適切な表示パターンを取得する</summary>
		/// <param name="id">ボタンＩＤ</param>
		/// <returns>サイズ</returns>
		public Vector2 GetMessageSuitableDispSize(BTN_ID id)
		{
			// BAR passes through GetButtonSuitableDispSize, which also returns the bar's own size.
			if (id == BTN_ID.BAR)
			{
				return GetButtonSuitableDispSize(id);
			}

			// The x cases below set a width cap for the label canvas, not the button's width; the
			// button width comes from the measured text.
			Vector2 dispSize;

			// Only the button height is used from this size, so the text height matches the
			// button.
			Vector2 btnDispSize = GetButtonSuitableDispSize(id);
			Vector2 workDispSize = GameConst.GetResolution();
			float workResRatio = GameConst.GetResolutionRatio();
			float workDpiRatio = GameConst.GetDpiRatio();

			// The cap is a fraction of the screen width converted by the resolution ratio, so it
			// does not depend on the text.
			switch (id)
			{
			case BTN_ID.SELLER:
			case BTN_ID.SORT:
			case BTN_ID.ASCENDING:
			case BTN_ID.DESCENDING:
			case BTN_ID.BATTLE_TURN:
			case BTN_ID.FOLLOW:
			case BTN_ID.FOLLOWING:
				// Example: a screen x of 1080 and a ratio of 1.5 give 1080 × 0.30 / 1.5 = 216 for
				// the centred and sort ids.
				dispSize.x = (workDispSize.x * 0.30f) / workResRatio;
				break;
			case BTN_ID.ICON_GUIDE:
			case BTN_ID.MANUAL_GUIDE:
				// ICON_GUIDE and MANUAL_GUIDE get 1080 × 0.65 / 1.5 = 468 in the same example.
				dispSize.x = (workDispSize.x * 0.65f) / workResRatio;
				break;
			default:
				// All other ids get 1080 × 0.35 / 1.5 = 252.
				dispSize.x = (workDispSize.x * 0.35f) / workResRatio;
				break;
			}
			// The height is taken from the button, 87.5% of the bar height.
			dispSize.y = btnDispSize.y;
			// The same margin rule as the button width is used, so the label leaves the same inner
			// margin that the button adds.
			float inMgnX = IsButtonHidden(id) ? BTN_INSIDE_MARGIN_HIDDEN_X : BTN_INSIDE_MARGIN_X;
			// Example: 252 − (2 × 32 / 1.5) × 1 = 209.33. A hidden id would lose only 5.33.
			dispSize.x -= ((inMgnX * 2.0f) / workResRatio) * workDpiRatio;

			return dispSize;
		}

		/// <summary>指定のボタンが非表示機能へ移行するか判定</summary>
		/// <param name="id">ボタンＩＤ</param>
		/// <returns>非表示機能へ移行する場合はtrue／それ以外はfalse</returns>
		private bool IsButtonHidden(BTN_ID id)
		{
			// Exactly four ids are listed. For them SetupButtonDisp turns off the button graphic
			// and input but still shows the text, and both size methods use the smaller margin.
			switch (id)
			{
			case BTN_ID.BATTLE_TURN:
			case BTN_ID.FOLLOWING:
			case BTN_ID.ICON_GUIDE:
			case BTN_ID.MANUAL_GUIDE:
				// The listed ids act as text-only labels on the bar.
				return true;
			}

			// Every other id, BAR included, is drawn and operated as a normal button.
			return false;
		}

		#endregion

		#region 描画

		/// <summary>ボタン類の配置計算</summary>
		private void SetupButtonDisp()
		{
			//モード情報の指し先を保持
			ModeInfo modeInfo = g_modeInfoList[((int)mode_)];

			// For each button, the display flag is isDisp_ AND the button's own isDisp AND the
			// mode's bit for that index. The operate flag is built the same way from isOperate_,
			// isOperate and the same bit. Example: in AvatarProfile only bits 0, 1 and 42 pass, so
			// only RETURN, NEXT and BAR appear.
			for (int i = 0; i < ((int)BTN_ID.NUM); i++)
			{
				//描画コントロールの指し先
				UIWindowButtonCtrl winButtonCtrl = btnInfoes_[i].btnCtrl;
				//描画テキストコントロールの指し先
				UIMessageCtrl msgCtrl = btnInfoes_[i].msgCtrl;

				//表示フラグを計算
				bool dispFlag = ((isDisp_ == true) && (btnInfoes_[i].isDisp == true) && (((ulong)(1L << i) & modeInfo.btnFlags) > 0));

				//操作フラグを計算
				bool operateFlag = ((isOperate_ == true) && (btnInfoes_[i].isOperate == true) && (((ulong)(1L << i) & modeInfo.btnFlags) > 0));
				// This reads the shared bazaar sort setting on every layout pass, whatever the
				// current mode, but it matters only where ASCENDING or DESCENDING is displayed.
				if (i == ((int)BTN_ID.ASCENDING)) {
					// When ascending order is already active, the ASCENDING button cannot be
					// operated. Being non-operable also makes it count as pressed, so it shows as
					// the current choice.
					if (BazaarData.Bazaar.SortSetting.SortOrderType == BazaarSortOrderType.Ascending) {
						// Only operation is cleared; dispFlag is unchanged, so the button stays
						// visible.
						operateFlag = false;
					}
				}
				else if (i == ((int)BTN_ID.DESCENDING)) {
					// DESCENDING follows the same rule for descending order, so only one of the
					// pair is operable at a time.
					if (BazaarData.Bazaar.SortSetting.SortOrderType == BazaarSortOrderType.Descending) {
						// Both buttons are re-evaluated on every call, so changing the sort order
						// flips which one is locked on the next layout.
						operateFlag = false;
					}
				}

				//押下フラグを計算
				//※フォーカスが当たっている場合は強制的に押下扱い
				bool pressFlag = ((UIMng.GetInstance().GetFocusControl() == winButtonCtrl) || (btnInfoes_[i].isPress == true) || (winButtonCtrl.IsDecide() == true) || !operateFlag);

				//非表示機能へ移行するボタンか判定
				bool forcedHiddenFlag = IsButtonHidden((BTN_ID)i);

				//ボタンの配置と状態
				winButtonCtrl.SetEnable(true);
				// A button is pressed-looking when it has the focus, when its isPress flag is set,
				// when it is decided, or when it cannot be operated. The four hidden ids never
				// show their button graphic, even when the mode sets them.
				winButtonCtrl.SetDisp(dispFlag && !forcedHiddenFlag);
				// Input follows the same rule, so a hidden id or a button locked by the sort
				// setting cannot be pressed.
				winButtonCtrl.SetInput(operateFlag && !forcedHiddenFlag);
				// Size and position are computed only for displayed buttons; a hidden id with its
				// mode bit set still gets them, because its text is placed from them.
				if (dispFlag == true)
				{
					//表示設定
					Vector3 dispPos = GetButtonSuitableDispPos((BTN_ID)i);
					Vector2 dispSize = GetButtonSuitableDispSize((BTN_ID)i);
					// The position comes from the alignment rules in GetButtonSuitableDispPos, so
					// a width change moves flush-left and flush-right buttons as well.
					winButtonCtrl.SetPos(dispPos);
					// The width here comes from msgDrawSize as it stood before this pass; if the
					// text is shortened below, the button adopts the new width on the next call.
					winButtonCtrl.SetSize(dispSize);
					// The on or off animation from g_infoList gives the pressed look, using the
					// pressFlag described above.
					winButtonCtrl.SetOffAnimNo(pressFlag ? g_infoList[i].animNoOn_ : g_infoList[i].animNoOff_);

					//決定状態か判定
					if (winButtonCtrl.IsDecide() == true)
					{
						// The decide sound is played here during layout, so it depends on this
						// method running while the button is displayed; a decided button that is
						// not displayed plays nothing.
						switch ((BTN_ID)i)
						{
						case BTN_ID.RETURN:
							// RETURN, and so BACK and HOME, plays CANCEL01.
							SoundManager.Play("CANCEL01", null, 0f);
							break;
						case BTN_ID.NEXT:
						case BTN_ID.DECIDE:
						case BTN_ID.ENHANCE_GUIDE:
						case BTN_ID.DECLINE_GUIDE:
						case BTN_ID.SYNTHESIZE_GUIDE:
						case BTN_ID.POLISH_GUIDE:
						case BTN_ID.SEARCH:
						case BTN_ID.FOLLOW:
							// The next, decide, guide, search and follow buttons play KET02.
							SoundManager.Play("KET02", null, 0f);
							break;
						case BTN_ID.TO_TOWN:
						case BTN_ID.TO_WORLDMAP:
						case BTN_ID.TO_AUTOPILOT:
						case BTN_ID.PARTY:
						case BTN_ID.EQUIP:
						case BTN_ID.SELLER:
						case BTN_ID.SORT:
						case BTN_ID.FILTER:
						case BTN_ID.ASCENDING:
						case BTN_ID.DESCENDING:
						case BTN_ID.CURRENT_QUEST:
						case BTN_ID.CLEARED_QUEST:
						case BTN_ID.GIVEUP:
						case BTN_ID.EDIT:
						case BTN_ID.FOLLOW_LIST:
						case BTN_ID.WEEKLY_WORLD_RANKING:
						case BTN_ID.WEEKLY_FOLLOW_RANKING:
						case BTN_ID.LAST_WEEKLY_FOLLOW_RANKING:
						case BTN_ID.LAST_WEEKLY_WORLD_RANKING:
						case BTN_ID.WEEKLY_FOLLOW_RANKING_R:
						case BTN_ID.LAST_WEEKLY_FOLLOW_RANKING_R:
						case BTN_ID.LAST_WEEKLY_WORLD_RANKING_R:
						case BTN_ID.REWARD_LIST:
						case BTN_ID.BATTLE_LEAGUE_GUIDE:
						case BTN_ID.HIDINGSHOP_GUIDE:
						case BTN_ID.HIDINGSHOP_PRIZELIST:
						case BTN_ID.BUNDLE_SELL:
						case BTN_ID.ONE_SELL:
						case BTN_ID.BUNDLE_SELL_EXE:
							// The navigation, selection and ranking buttons play KET01.
							SoundManager.Play("KET01", null, 0f);
							break;
						// The hidden ids and BAR play no sound; their control is reset at once, so
						// their decide state is cleared as soon as a displayed pass sees it.
						case BTN_ID.BATTLE_TURN:
						case BTN_ID.FOLLOWING:
						case BTN_ID.ICON_GUIDE:
						case BTN_ID.MANUAL_GUIDE:
						case BTN_ID.BAR:
							//常にボタンは先頭へ戻す
							winButtonCtrl.Reset();
							break;
						default:
							//なし
							break;
						}
					}
				}

				//テキスト描画の配置と状態
				msgCtrl.SetEnable(true);
				// The text's visibility follows dispFlag alone, not forcedHiddenFlag, which is
				// what lets the hidden ids show as labels.
				msgCtrl.SetDisp(dispFlag);
				// Position and scale are computed only when the text is shown.
				if (dispFlag == true)
				{
					//表示設定
					Vector3 dispPos = GetMessageSuitableDispPos((BTN_ID)i);
					Vector2 dispSize = GetMessageSuitableDispSize((BTN_ID)i);
					// Example: a text height of 56 gives 56 / 64 = 0.875.
					float msgResYPerDispYRatio = dispSize.y / MSG_RES_SIZE_Y;
					// This converts the displayed canvas back to native font units. Example:
					// (209.33, 56) / 0.875 gives about (239.2, 64), which is compared with the
					// stored canvas.
					Vector2 restoredDispSize = dispSize / msgResYPerDispYRatio;

					// The text sits at its button's x and y, at depth -18.79.
					msgCtrl.SetPos(dispPos);
					// The control is scaled rather than re-measured, so the text keeps native-size
					// metrics while it is drawn at the button's height.
					msgCtrl.SetScale(new Vector3(msgResYPerDispYRatio, msgResYPerDispYRatio, 1.0f));
					// The text colour follows pressFlag, matching the on or off animation on the
					// button.
					msgCtrl.SetColor(pressFlag ? GameConst.HOME_MSG_COLOR_ON : GameConst.HOME_MSG_COLOR);

					//キャンバスサイズが変更になった場合は文字列を再配置
					if (restoredDispSize != btnInfoes_[i].msgCanvasSize)
					{
						//描画サイズを余裕を持たせた大きさに変更した上で
						//さらに幅が足りなければ縮小
						solritor.Font font = msgCtrl.GetMessage().GetFont();
						// The shortening always starts from the full string in the table, not from
						// a previously shortened one, so a wider canvas can bring the full label
						// back.
						string dispStr = g_msgInfoList[i].dispString_;
						// Measuring the full string gives the width that is passed in alongside
						// the available canvas width.
						Vector2 msgDrawSize = font.GetStringDrawSize(dispStr);
						// TimelineDataHelper.GetSizeReducedString receives the string, its
						// measured width and the native canvas width, and returns the string to
						// display.
						dispStr = TimelineDataHelper.GetSizeReducedString(dispStr, msgDrawSize.x, restoredDispSize.x);
						// The returned string is measured again, because its width can differ from
						// the original.
						msgDrawSize = font.GetStringDrawSize(dispStr);

						// The label is restarted only when the canvas changes, not on every
						// Update.
						msgCtrl.StartMessage(dispStr);
						// Storing the new width changes the button size that
						// GetButtonSuitableDispSize reports on the next layout pass.
						btnInfoes_[i].msgDrawSize = msgDrawSize;
						// Unity's Vector2 inequality treats nearly equal vectors as equal, so
						// small floating-point drift in the canvas size does not restart the text.
						btnInfoes_[i].msgCanvasSize = restoredDispSize;
					}
				}
			}
		}

		#endregion

	}

}	//Pelrania
