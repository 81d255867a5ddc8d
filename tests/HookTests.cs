/*
 * Calls SVInjector hook entry points directly in a fresh game from Host.NewGame and checks their
 * return values or the game state they change. Settings are flipped through Cfg partway through a
 * test to show a hook switching its behaviour off. The master-rank tests post histories to the
 * companion server, which is shared by all tests, through the page hooks. They then fetch its
 * top-ten-thousand figures, so the points they use are computed from whatever the server already
 * holds.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using MeldeRia;
using UnityEngine;
using Wizard;
using Wizard.Scripts.Network.Data.TableData.Ranking;
using Xunit;

public class HookTests
{
	/// <summary>
	/// The live settings object; tests change its fields after NewGame to turn a feature off
	/// mid-test.
	/// </summary>
	static SenCfg Cfg
	{
		get { return SenCfgMgr.GetInstance().getCfg(); }
	}

	[Fact]
	public void FirstEightClassesAreAcquiredAndSkinsMapToTheirClass()
	{
		Host.NewGame();
		for (int c = 1; c <= 9; c++)
		{
			Data.Master.ClassCharacterList.Add(new ClassCharacterMasterData { chara_id = c, skin_id = 300 + c });
		}
		SVInjector.Wizard_UI_Profile_ClassPageItem_Init();
		Assert.All(Data.Master.ClassCharacterList.Take(8), h => Assert.True(h.is_acquired && !h.is_new));
		// The ninth class stays unacquired and new, and its skin 309 comes back unchanged, while
		// skin 303 maps to class 3.
		Assert.True(!Data.Master.ClassCharacterList[8].is_acquired && Data.Master.ClassCharacterList[8].is_new);
		Assert.Equal(3, SVInjector.Wizard_UI_Profile_ClassPageItem_OnClickChangeSkinBtn(303));
		Assert.Equal(309, SVInjector.Wizard_UI_Profile_ClassPageItem_OnClickChangeSkinBtn(309));
	}

	[Fact]
	public void CollectionAnswersFollowAllCollection()
	{
		Host.NewGame(c => c["allConllection"] = 1);
		// With allConllection on, the three hooks give 0, false and -1; with it off they give 1,
		// true and 0.
		Assert.Equal(0, SVInjector.CardAllListUI_GetFilteringIDList());
		Assert.False(SVInjector.CardDetailUI_UpdateCardImage(true));
		Assert.Equal(-1, SVInjector.CardAllListUI_UpdateEvolutionButton());
		Cfg.allConllection = 0;
		Assert.Equal(1, SVInjector.CardAllListUI_GetFilteringIDList());
		Assert.True(SVInjector.CardDetailUI_UpdateCardImage(true));
		Assert.Equal(0, SVInjector.CardAllListUI_UpdateEvolutionButton());
	}

	[Fact]
	public void ReplaysShowCardsOnlyWithReplayShowCardInAReplay()
	{
		Host.NewGame(c => c["replayShowCard"] = 1);
		GameMgr.GetIns().IsReplayBattle = true;
		// A result of 1 and true needs both replayShowCard and a replay battle; dropping either
		// one gives 0 and false.
		Assert.Equal(1, SVInjector.GameMgr_CreateBattleMgr());
		Assert.True(SVInjector.GameMgr_get_IsAdminWatch(false));
		Cfg.replayShowCard = 0;
		Assert.Equal(0, SVInjector.GameMgr_CreateBattleMgr());
		Assert.False(SVInjector.GameMgr_get_IsAdminWatch(false));
		Cfg.replayShowCard = 1;
		GameMgr.GetIns().IsReplayBattle = false;
		Assert.Equal(0, SVInjector.GameMgr_CreateBattleMgr());
		Assert.False(SVInjector.GameMgr_get_IsAdminWatch(false));
	}

	[Fact]
	public void BattleBackgroundIsOneToTenOrOneOfThreeSpecials()
	{
		Host.NewGame();
		HashSet<int> seen = new HashSet<int>();
		// The test relies on 3000 draws reaching each of the thirteen ids, and the seen set must
		// hold exactly those.
		for (int i = 0; i < 3000; i++)
		{
			seen.Add(SVInjector.BattleMgrBase_CreateBackgroundId(0));
		}
		Assert.Equal(new[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 15, 17, 21 }, seen.OrderBy(b => b));
	}

	[Fact]
	public void CardRowsAreKeptByIdFirstRowWins()
	{
		Host.NewGame();
		SVInjector.Wizard_Card_Ctor("900011010,first,0,1,1,0,1,0,10000,0,,,".Split(','));
		SVInjector.Wizard_Card_Ctor("900011010,second,0,1,1,0,1,0,10000,0,,,".Split(','));
		// The second row with the same id is ignored, and an empty row is accepted without
		// throwing.
		SVInjector.Wizard_Card_Ctor(new string[0]);
		// Index 1 of the stored row is the name column.
		Assert.Equal("first", SenResMgr.GetInstance().GetCardParam(900011010)[1]);
	}

	[Fact]
	public void DeckCodeResponseWithoutDataHeadersIsReplacedByTheKeptBytes()
	{
		Host.NewGame();
		byte[] bytes = Encoding.UTF8.GetBytes("{\"deck\":[1,2]}");
		// KeepBytes hands back the very array it was given.
		Assert.Same(bytes, SVInjector.Network_Connect_KeepBytes(bytes));
		// A response without data_headers is replaced by the kept bytes as text, while one with
		// data_headers passes unchanged.
		Assert.Equal("{\"deck\":[1,2]}", SVInjector.Network_Connect("{\"error\":1}"));
		Assert.Equal("{\"data_headers\":{}}", SVInjector.Network_Connect("{\"data_headers\":{}}"));
		Assert.Equal(0, SVInjector.DeckCreateMenuUI_UseJson(1));
	}

	static void Histories(int rank_l, int point_l, int rank_nl, int point_nl)
	{
		// Each call uses a new viewer id because the server keeps one master-rank entry per
		// viewer, so reusing an id would replace the earlier entry.
		PlayerStaticData.UserViewerID++;
		Data.MyMasterPointHistories.Clear();
		// The first history carries the limit figures and the second the no-limit figures,
		// following the argument order.
		Data.MyMasterPointHistories.Add(new MasterPointHistory { rankingHistories = { new RankingHistory { rank = rank_l, score = point_l } } });
		Data.MyMasterPointHistories.Add(new MasterPointHistory { rankingHistories = { new RankingHistory { rank = rank_nl, score = point_nl } } });
		Host.MyPage();
		// Settle lets the requests posted by the page finish before the caller goes on.
		EngineLoop.Settle();
	}

	static Dictionary<string, int> MasterRank()
	{
		return new Dictionary<string, int> { { "IsMasterRank", 1 } };
	}

	// The server is shared by all tests: a point below the lowest it now holds for the format.
	static int BelowServed(bool limit, int by)
	{
		SVInjector.MyPageItemBattle_OnPushRankMatch();
		EngineLoop.Settle();
		int lowest = limit ? SenResMgr.GetInstance().ten_thousand_limit : SenResMgr.GetInstance().ten_thousand_nolimit;
		// Zero means nothing has been served yet, so the base falls back to 30000, which gives
		// 29999 for by = 1.
		return (lowest > 0 ? lowest : 30000) - by;
	}

	[Fact]
	public void MasterRankLineShowsTheServedTopTenThousandPoints()
	{
		Host.NewGame();
		Host.Start();
		// A player with no master ranking entry in either format: the top bar posts nothing.
		Data.MyMasterPointHistories.Add(new MasterPointHistory());
		Data.MyMasterPointHistories.Add(new MasterPointHistory());
		Host.MyPage();
		EngineLoop.Settle();
		int point = BelowServed(true, 1);
		// Rank 5 lies within 1..10000, so the served limit minimum becomes point, one below the
		// earlier lowest.
		Histories(5, point, 0, 0);
		SVInjector.MyPageItemBattle_OnPushRankMatch();
		EngineLoop.Settle();
		PlayerStaticData.Ranks[Format.Rotation] = MasterRank();
		// In Rotation with a master rank, the line shows the limit figure.
		Assert.Equal("R[ffff00][前一萬名分數線:" + point + "][-]", SVInjector.RankMatchUI_RankGage_UpdateStatusWithLoad("R"));
	}

	[Fact]
	public void MasterRankLineTakesLowestInRangeForTheFormatOnlyInMasterRank()
	{
		Host.NewGame();
		Host.Start();
		PlayerStaticData.Ranks[Format.Rotation] = MasterRank();
		// Before any fetch, the line shows 無數據.
		Assert.Equal("R[ffff00][前一萬名分數線:無數據][-]", SVInjector.RankMatchUI_RankGage_UpdateStatusWithLoad("R"));
		int low = BelowServed(false, 5);
		// Rank 10000 counts; ranks 10001 and 0 fall outside 1..10000, so their lower points are
		// ignored; rank 1 counts but is higher, which leaves low as the no-limit minimum.
		Histories(0, 0, 10000, low);
		Histories(0, 0, 10001, low - 1);
		Histories(0, 0, 0, low - 1);
		Histories(0, 0, 1, low + 1);
		SVInjector.MyPageItemBattle_OnPushRankMatch();
		EngineLoop.Settle();
		Data.CurrentFormat = Format.Unlimited;
		// Unlimited without a master-rank entry leaves the text as passed.
		Assert.Equal("R", SVInjector.RankMatchUI_RankGage_UpdateStatusWithLoad("R"));
		PlayerStaticData.Ranks[Format.Unlimited] = MasterRank();
		Assert.Equal("R[ffff00][前一萬名分數線:" + low + "][-]", SVInjector.RankMatchUI_RankGage_UpdateStatusWithLoad("R"));
		Data.CurrentFormat = Format.Rotation;
		// Back in Rotation, removing the rank entry turns the line off as well.
		PlayerStaticData.Ranks.Remove(Format.Rotation);
		Assert.Equal("R", SVInjector.RankMatchUI_RankGage_UpdateStatusWithLoad("R"));
	}

	[Fact]
	public void DismantleCountsSpareCopiesWithAtMostThreeFromThePartner()
	{
		Host.NewGame(c => c["senDestruct"] = 1);
		Dictionary<int, int> own = GameMgr.GetIns().GetDataMgr().UserOwnCardData;
		own[100011010] = 4;
		own[100211010] = 2;
		own[100211011] = 1;
		own[100111010] = 1;
		own[100111011] = 5;
		Assert.Equal(1, SVInjector.CardAllListUI_updateDestructDict(1, 100011010));
		Assert.Equal(0, SVInjector.CardAllListUI_updateDestructDict_3(4, 100011010));
		Assert.Equal(3, SVInjector.CardAllListUI_updateDestructDict(2, 100211010));
		Assert.Equal(999999, SVInjector.CardAllListUI_updateDestructDict_3(2, 100211010));
		// One own copy plus the partner's five, of which at most three count, gives 4.
		Assert.Equal(4, SVInjector.CardAllListUI_updateDestructDict(1, 100111010));
		Assert.Equal(0, SVInjector.CardAllListUI_updateDestructDict_3(1, 100111010));
	}

	[Fact]
	public void DismantleCountsNothingForOddRareUncraftableOrUnownedCardsAndPassesWhenOff()
	{
		Host.NewGame(c => c["senDestruct"] = 1);
		Host.Card("900021010,x,0,1,1,0,1,0,10000,1,,,");
		Dictionary<int, int> own = GameMgr.GetIns().GetDataMgr().UserOwnCardData;
		foreach (int id in new[] { 100011011, 101011010, 900021010 })
		{
			own[id] = 5;
		}
		// An odd id, 101011010, the added row and an unowned card all count 0.
		foreach (int id in new[] { 100011011, 101011010, 900021010, 100011020 })
		{
			Assert.Equal(0, SVInjector.CardAllListUI_updateDestructDict(2, id));
		}
		Cfg.senDestruct = 0;
		// With senDestruct off, both hooks hand back their first argument.
		Assert.Equal(2, SVInjector.CardAllListUI_updateDestructDict(2, 101011010));
		Assert.Equal(2, SVInjector.CardAllListUI_updateDestructDict_3(2, 101011010));
	}

	[Fact]
	public void SenHeaderReplacesTheThreeHeaderValues()
	{
		Host.NewGame(c => c["senHeader"] = 1);
		NetworkTask task = new NetworkTask();
		task.Header["DEVICE_NAME"] = "phone";
		task.Header["APP_VER"] = "1";
		SVInjector.Network_Header_Modify(task);
		// DEVICE_NAME, GRAPHICS_DEVICE_NAME and PLATFORM_OS_VERSION are set, while APP_VER keeps
		// its 1.
		Assert.Equal(new[] { "SenPC", "1", "SenGTX", "WindowsSen" }, new[] { "DEVICE_NAME", "APP_VER", "GRAPHICS_DEVICE_NAME", "PLATFORM_OS_VERSION" }.Select(k => task.Header[k]));
		Cfg.senHeader = 0;
		task.Header["DEVICE_NAME"] = "phone";
		// With senHeader off, the header is left as it was.
		Assert.Equal("phone", SVInjector.Network_Header_Modify(task).Header["DEVICE_NAME"]);
	}

	[Fact]
	public void LabelWithoutStaticTextShowsNotFound()
	{
		Host.NewGame();
		Data.SystemText.Texts["has"] = "text";
		UILabel missing = NGUITools.AddChild<UILabel>(new GameObject("Root"));
		UILabel found = NGUITools.AddChild<UILabel>(missing.gameObject);
		found.text = "kept";
		// A key without text gives NotFound, a label with a known key keeps its own text instead
		// of taking the stored one, and a null label must not throw.
		SVInjector.StaticTextForUILabel_Start(missing, "none");
		SVInjector.StaticTextForUILabel_Start(found, "has");
		SVInjector.StaticTextForUILabel_Start(null, "none");
		Assert.Equal("NotFound", missing.text);
		Assert.Equal("kept", found.text);
	}
}
