/*
 * Tests the game's exchanges with the companion server and its local record files. Get and Post
 * share one HttpClient to read JSON from and send forms to Host.ServerUrl, and PanelTests reuses
 * Post and ClearRooms to seed rooms. RankBattle sets the static game state of a finished rank
 * battle so the deck-select and finish hooks can be driven. The tests then check server battle
 * records, the battles_<viewer id>.sav file, per-class first-move counts, the deck list label,
 * pack totals and posted rooms. Background requests finish only after EngineLoop.Settle, so every
 * check of server or file state follows one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Threading;
using LitJson;
using MeldeRia;
using UnityEngine;
using Wizard;
using Wizard.RoomMatch;
using Wizard.Scripts.Network.Data.TableData.Ranking;
using Xunit;

public class ServerJobTests
{
	/// <summary>
	/// One client serves every call, and each call blocks on .Result, so a request has completed
	/// before the next test step runs.
	/// </summary>
	static readonly HttpClient client = new HttpClient();

	internal static JsonData Get(string path)
	{
		// The whole body is parsed as JSON, so HTTP errors and bad JSON surface as exceptions that
		// fail the test.
		return JsonMapper.ToObject(client.GetStringAsync(Host.ServerUrl + path).Result);
	}

	/// <summary>
	/// Posts a form of name, value pairs to the companion server.
	/// </summary>
	internal static void Post(string path, params string[] pairs)
	{
		Dictionary<string, string> form = new Dictionary<string, string>();
		// Arguments are read as name, value pairs, so an odd count makes pairs[i + 1] throw, and a
		// repeated name keeps its last value.
		for (int i = 0; i < pairs.Length; i += 2)
		{
			form[pairs[i]] = pairs[i + 1];
		}
		// A non-success status becomes an exception.
		client.PostAsync(Host.ServerUrl + path, new FormUrlEncodedContent(form)).Result.EnsureSuccessStatusCode();
	}

	internal static void ClearRooms()
	{
		// ToList snapshots the list before rooms are removed one by one.
		foreach (JsonData room in Get("rooms").Cast<JsonData>().ToList())
		{
			Post("rooms", "RequestType", "Remove", "RoomId", room["RoomId"].ToString());
		}
	}

	static JsonData Room(int id)
	{
		// Returns null when no room has this id, which the tests use to prove a removal.
		return Get("rooms").Cast<JsonData>().FirstOrDefault(r => (int)r["RoomId"] == id);
	}

	static JsonData Records(string file)
	{
		// Record files live in the persistent data path and are parsed whole.
		return JsonMapper.ToObject(File.ReadAllText(Application.persistentDataPath + "/" + file));
	}

	/// <summary>
	/// The game's state for a rank battle of class 1 against class 3 played first, with the replay
	/// list (the battle's replay is the first against this opponent, not the first of all) and
	/// the replay detail the game fetches; gives the deck.
	/// </summary>
	internal static DeckData RankBattle()
	{
		int id = PlayerStaticData.UserViewerID;
		DataMgr data_mgr = GameMgr.GetIns().GetDataMgr();
		// Only FREE_OR_RANK battles are selected and counted, as OtherBattleTypes shows.
		data_mgr.m_BattleType = DataMgr.BattleType.FREE_OR_RANK;
		data_mgr.PlayerClassId = 1;
		data_mgr.EnemyClassId = 3;
		BattleMgrBase.GetIns().IsFirst = true;
		GameMgr.GetIns().GetNetworkUserInfoData().OpponentName = "对手";
		// The battle's own replay "b" + id sits between one against another opponent and an older
		// one against the same opponent, and its start time goes into the record.
		Data.ReplayInfo.Items.Add(new ReplayInfoItem { battle_id = "a", opponent_name = "别人", battle_start_time = new DateTime(2020, 1, 1) });
		Data.ReplayInfo.Items.Add(new ReplayInfoItem { battle_id = "b" + id, opponent_name = "对手", battle_start_time = new DateTime(2024, 5, 6, 7, 8, 9) });
		Data.ReplayInfo.Items.Add(new ReplayInfoItem { battle_id = "c", opponent_name = "对手", battle_start_time = new DateTime(2021, 1, 1) });
		Data.ReplayBattleInfo = new ReplayDetailInfo { battle_id = "b" + id, deck_format = Format.Unlimited, chara_id = 101, opponent_name = "对手", opponent_chara_id = 103 };
		// The detail's single card id appears in the sent record's PlayerDeck field.
		Data.ReplayBattleInfo.deck = new List<object> { new Dictionary<string, object> { { "card_id", 100111010 } } };
		return new DeckData { DeckName = "甲", CardIdList = { 100111010, 100011011 } };
	}

	/// <summary>
	/// The deck list's name label for deck, with its texts joined by "|".
	/// </summary>
	static string DeckFrame(string name, DeckData deck)
	{
		// The hook fills a label under a fresh parent, and all texts below it are joined for
		// comparison.
		UILabel label = NGUITools.AddChild<UILabel>(new GameObject("DeckList"));
		SVInjector.DeckListMenuUI_CreateDeckFrame(label, name, deck);
		return string.Join("|", Host.Texts(label.gameObject));
	}

	[Fact]
	public void TopBarSignsInPostsTheMasterRanksAndDownloadsTheBattleRecords()
	{
		Host.NewGame();
		int id = PlayerStaticData.UserViewerID;
		PlayerStaticData.Ranks[Format.Unlimited] = new Dictionary<string, int> { { "IsMasterRank", 1 }, { "UserRank", 25 } };
		// Seeds a server record for this viewer before start-up, so sign-in downloads it into the
		// local records file.
		Post("battlerecord", "BattleID", "Sold", "PlayerViewerID", "I" + id);
		// Only the unlimited rank is in the top 10,000, and its point becomes the server's lowest.
		JsonData limits = Get("mastertenthousand");
		// If the server has no unlimited lowest point yet, 20000 is used.
		int point = limits.Keys.Contains("Point_noLimit") ? (int)limits["Point_noLimit"] - 1 : 20000;
		Data.MyMasterPointHistories.Add(new MasterPointHistory { rankingHistories = { new RankingHistory() } });
		Data.MyMasterPointHistories.Add(new MasterPointHistory { rankingHistories = { new RankingHistory { rank = 3, score = point } } });
		Host.Start();
		Host.MyPage();
		EngineLoop.Settle();

		string line = null;
		// Sign-in is sent in the background, so this polls Host.ServerLines up to 200 times, 10 ms
		// apart, for the latest sign-in line of this viewer. If none appears, line stays null and
		// Substring throws.
		for (int i = 0; i < 200 && line == null; i++)
		{
			Thread.Sleep(10);
			lock (Host.ServerLines)
			{
				line = Host.ServerLines.LastOrDefault(l => l.StartsWith("signin " + id + " "));
			}
		}
		// The posted form is the JSON that starts at the line's first '{'.
		JsonData form = JsonMapper.ToObject(line.Substring(line.IndexOf('{')));
		Assert.Equal("玩家", (string)form["UserName"]);
		Assert.Equal(25, (int)form["UserRank_nolimit"]);
		Assert.Equal(1, (int)form["IsMasterRank_nolimit"]);
		Assert.Equal(point, (int)Get("mastertenthousand")["Point_noLimit"]);
		Assert.Equal("old", (string)Records("battles_" + id + ".sav")[0]["BattleID"]);
	}

	[Fact]
	public void UnreachableOrErringServerFailsQuietlyAndWritesNoRecordsFile()
	{
		// Each failing server variant gets a fresh game, and none of them may leave a records file
		// behind.
		foreach (Action<JsonData> server in Host.FailingServers)
		{
			Host.NewGame(server);
			Host.Start();
			Host.MyPage();
			EngineLoop.Settle();
			Assert.False(File.Exists(Application.persistentDataPath + "/battles_" + PlayerStaticData.UserViewerID + ".sav"));
		}
	}

	[Fact]
	public void FinishedRankBattleIsCountedForDeckAndClassesAndItsRecordSent()
	{
		Host.NewGame(c => { c["language"] = 1; c["showDeckMatches"] = 1; });
		Host.Start();
		int id = PlayerStaticData.UserViewerID;
		DeckData deck = RankBattle();
		SVInjector.deckSelectEnd_FreeAndRankMatchDeckSelectEnd(deck);
		// The finish hook returns the result it was given.
		Assert.Equal(BattleMgrBase.BATTLE_RESULT_TYPE.WIN, SVInjector.NetworkBattleManagerBase_FinishBattleEffect(BattleMgrBase.BATTLE_RESULT_TYPE.WIN));
		EngineLoop.Settle();

		JsonData record = Get("battlerecord?type=all_records&viewer_id=" + id)[0];
		// The record's fields are joined in this key order and compared with the expected line.
		Assert.Equal("b" + id + "|1|1|2024-05-06 07:08:09|1|100111010|||3|1", string.Join("|", new[] { "BattleID", "Win", "Unlimited", "StartTime", "PlayerClass", "PlayerDeck", "OpponentDeck", "OpponentClass", "First" }.Select(k => record[k].ToString())));
		// The local file's first record equals the record the server holds.
		Assert.Equal(record.ToJson(), Records("battles_" + id + ".sav")[0].ToJson());
		// The player class counts 1,1,1,1 for one first move, one game, one win first and one win.
		// The opponent class counts 0,1,0,0, having played second and lost.
		Assert.Equal(new[] { 1, 1, 1, 1, 0, 1, 0, 0 }, Enumerable.Range(0, 4).Select(i => SenSavMgr.GetInstance().GetPlayerClassFirstData(1, i)).Concat(Enumerable.Range(0, 4).Select(i => SenSavMgr.GetInstance().GetOpponentClassFirstData(3, i))));
		Assert.Equal("甲|1/1 胜率100%", DeckFrame("甲", deck));
		// Online counts go by the deck's cards, whatever their order and odd-id variants.
		SenCfgMgr.GetInstance().getCfg().showDeckMatches = 2;
		// Here the deck 乙 holds the played deck's cards in another order and with other ids, yet
		// it gets the same online count.
		Assert.Equal("乙|1/1 胜率100%", DeckFrame("乙", new DeckData { DeckName = "乙", CardIdList = { 100011010, 100111011 } }));
	}

	[Fact]
	public void OtherBattleTypesNeitherSelectNorCountAndNoOpponentNameSendsNoRecord()
	{
		Host.NewGame(c => { c["language"] = 1; c["showDeckMatches"] = 1; });
		Host.Start();
		DeckData deck = RankBattle();
		SVInjector.deckSelectEnd_FreeAndRankMatchDeckSelectEnd(deck);
		// In a room battle the second deck select is ignored, so 乙 stays at 0/0.
		GameMgr.GetIns().GetDataMgr().m_BattleType = DataMgr.BattleType.RoomBattle;
		DeckData room_deck = new DeckData { DeckName = "乙", CardIdList = { 100211010 } };
		SVInjector.deckSelectEnd_FreeAndRankMatchDeckSelectEnd(room_deck);
		SVInjector.NetworkBattleManagerBase_FinishBattleEffect(BattleMgrBase.BATTLE_RESULT_TYPE.WIN);
		GameMgr.GetIns().GetDataMgr().m_BattleType = DataMgr.BattleType.FREE_OR_RANK;
		// With no opponent name, the loss still counts for deck 甲, giving 0/1, but no record is
		// sent.
		GameMgr.GetIns().GetNetworkUserInfoData().OpponentName = null;
		SVInjector.NetworkBattleManagerBase_FinishBattleEffect(BattleMgrBase.BATTLE_RESULT_TYPE.LOSE);
		EngineLoop.Settle();

		Assert.Equal("甲|0/1 胜率0%", DeckFrame("甲", deck));
		Assert.Equal("乙|0/0 胜率0%", DeckFrame("乙", room_deck));
		Assert.Empty(Get("battlerecord?type=all_records&viewer_id=" + PlayerStaticData.UserViewerID));
		// At 0 the deck label shows only the name.
		SenCfgMgr.GetInstance().getCfg().showDeckMatches = 0;
		Assert.Equal("甲", DeckFrame("甲", deck));
	}

	[Fact]
	public void BattleRecordJoinsTheDownloadedOnesAndCountsSurviveARestart()
	{
		Host.NewGame(c => { c["language"] = 1; c["showDeckMatches"] = 1; });
		int id = PlayerStaticData.UserViewerID;
		Post("battlerecord", "BattleID", "Sold", "PlayerViewerID", "I" + id);
		Host.Start();
		Host.MyPage();
		EngineLoop.Settle();
		DeckData deck = RankBattle();
		SVInjector.deckSelectEnd_FreeAndRankMatchDeckSelectEnd(deck);
		SVInjector.NetworkBattleManagerBase_FinishBattleEffect(BattleMgrBase.BATTLE_RESULT_TYPE.LOSE);
		EngineLoop.Settle();
		Assert.Equal(new[] { "old", "b" + id }, Records("battles_" + id + ".sav").Cast<JsonData>().Select(r => (string)r["BattleID"]));

		// Clearing the private static instance through reflection makes GetInstance build a new
		// manager, so loadSav reads the counts back from disk as after a restart.
		typeof(SenSavMgr).GetField("instance", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
		SenSavMgr.GetInstance().loadSav();
		Assert.Equal("甲|0/1 胜率0%", DeckFrame("甲", deck));
		// Index 3, total wins, is 1 for opponent class 3 because the player lost.
		Assert.Equal(1, SenSavMgr.GetInstance().GetOpponentClassFirstData(3, 3));
	}

	[Fact]
	public void OpenedPacksAndLegendariesShowOnTheShopsCardPackButton()
	{
		Host.NewGame(c => { c["language"] = 1; c["showLegendSums"] = 1; });
		Host.Start();
		SVInjector.GachaUI_OnPackOpenRequestFinished(Pack(17, 101011010, 2));
		UIButton button = NGUITools.AddChild<UISprite>(new GameObject("Shop")).gameObject.AddComponent<UIButton>();
		SVInjector.MyPageItemShop_Show(button);
		// One label carries the opened-pack and legendary totals.
		Assert.Equal(new[] { "已开2包 传说2张" }, Host.Texts(button.gameObject));
	}

	static PackOpenDetail Pack(int cards, int legend_id, int legends)
	{
		return new PackOpenDetail { pack_list = Enumerable.Range(0, cards).Select(i => new CardPack { card_id = i < legends ? legend_id : 100011010 }).ToList() };
	}

	[Fact]
	public void PackTotalsAddUpOnOneLabelCountOnlyRarityAbove3AndHideWhenOff()
	{
		Host.NewGame(c => c["language"] = 1);
		Host.Start();
		// The eight copies of this card added below are not counted as legendaries, while the one
		// 101011010 card is.
		Host.Card("100411030,金卡,4,3,3,0,1,0,10000,0,,,");
		UIButton button = NGUITools.AddChild<UISprite>(new GameObject("Shop")).gameObject.AddComponent<UIButton>();
		SVInjector.GachaUI_OnPackOpenRequestFinished(Pack(8, 100411030, 8));
		SVInjector.MyPageItemShop_Show(button);
		// Until showLegendSums is set, Show adds no label.
		Assert.Empty(Host.Texts(button.gameObject));
		SenCfgMgr.GetInstance().getCfg().showLegendSums = 1;
		SVInjector.MyPageItemShop_Show(button);
		SVInjector.GachaUI_OnPackOpenRequestFinished(Pack(16, 101011010, 1));
		// Totals add up across openings: one pack from the first opening and two from the second
		// give 3, and Show updates the same single label.
		SVInjector.MyPageItemShop_Show(button);
		Assert.Equal(new[] { "已开3包 传说1张" }, Host.Texts(button.gameObject));
	}

	/// <summary>
	/// The room screen in JOIN mode, its room numbered by the viewer id, as the game attaches it.
	/// </summary>
	static UILabel RoomScreen()
	{
		Host.NewGame(c => c["language"] = 1);
		Host.Start();
		// JOIN mode with the room numbered by the viewer id is the only mode in which the room
		// widgets show.
		RoomBase.ConnectController = new RoomConnectController { Mode = RoomConnectController.eMODE.JOIN, RoomId = PlayerStaticData.UserViewerID };
		UILabel root = NGUITools.AddChild<UILabel>(new GameObject("Room"));
		SVInjector.Wizard_RoomMatch_RoomBase_AttachEvent(root);
		return root;
	}

	[Fact]
	public void JoinModeRoomIsPostedWithItsReasonAndRemovedWhenMatchingStarts()
	{
		UILabel root = RoomScreen();
		int room = PlayerStaticData.UserViewerID;
		// Clicking a reason posts the room. 切磋 is reason 2, and the owner is the player name.
		Host.Button(root.gameObject, "切磋").Click();
		EngineLoop.Settle();
		Assert.Contains("已发布房间: " + room, Host.Texts(root.gameObject));
		Assert.Equal(room, SVInjector.GetInstance().current_post_room_id);
		Assert.Equal("玩家|2", Room(room)["RoomOwner"] + "|" + Room(room)["RoomReason"]);

		SVInjector.Wizard_RoomMatch_RoomBase_OnMatchingStart();
		EngineLoop.Settle();
		Assert.Null(Room(room));
	}

	[Fact]
	public void RoomUiHidesOutsideJoinModeAndLeavingTheRoomRemovesItOnce()
	{
		UILabel root = RoomScreen();
		int room = PlayerStaticData.UserViewerID;
		Host.Button(root.gameObject, "直接发布").Click();
		// Outside JOIN mode, and again with no controller, AttachEvent leaves only the root's own
		// text.
		RoomBase.ConnectController.Mode = RoomConnectController.eMODE.PLAY_WITH_GUEST;
		SVInjector.Wizard_RoomMatch_RoomBase_AttachEvent(root);
		Assert.Single(Host.Texts(root.gameObject));
		RoomBase.ConnectController = null;
		SVInjector.Wizard_RoomMatch_RoomBase_AttachEvent(root);
		Assert.Single(Host.Texts(root.gameObject));
		// Back in JOIN mode the one widget shows again: a title, the posted room, four reasons.
		RoomBase.ConnectController = new RoomConnectController { Mode = RoomConnectController.eMODE.JOIN, RoomId = room };
		SVInjector.Wizard_RoomMatch_RoomBase_AttachEvent(root);
		Assert.Equal(7, Host.Texts(root.gameObject).Count);
		EngineLoop.Settle();
		// 直接发布 posted the room with reason 0.
		Assert.Equal(0, (int)Room(room)["RoomReason"]);

		SVInjector.Wizard_RoomMatch_RoomBase_DestroyMyRoomInfo();
		EngineLoop.Settle();
		Assert.Null(Room(room));
		// Leaving resets current_post_room_id to 0, so a room re-added under the same id survives
		// a second leave.
		Assert.Equal(0, SVInjector.GetInstance().current_post_room_id);
		// Posted again under the same id, the room stays when it is left a second time.
		Post("rooms", "RequestType", "Add", "RoomId", "" + room, "RoomOwner", "x", "RoomReason", "0");
		SVInjector.Wizard_RoomMatch_RoomBase_DestroyMyRoomInfo();
		EngineLoop.Settle();
		Assert.NotNull(Room(room));
	}

	[Fact]
	public void JoinErrorDialogsReportTheJoinedRoomAndOtherDialogsDoNot()
	{
		Host.NewGame();
		int id = PlayerStaticData.UserViewerID;
		string[] dialogs = { "1763", "1751", "1752", "1753" };
		for (int i = 0; i < 5; i++)
		{
			Post("rooms", "RequestType", "Add", "RoomId", "" + (id + i), "RoomOwner", "x", "RoomReason", "0");
		}
		// Dialogs "1" and "x" leave room id + 4 in place. Each of the four join-error dialogs
		// removes the room joined when it is created, so only id + 4 remains.
		SVInjector.GetInstance().current_join_room_id = id + 4;
		SVInjector.DialogBase_Create("1");
		SVInjector.DialogBase_Create("x");
		for (int i = 0; i < 4; i++)
		{
			SVInjector.GetInstance().current_join_room_id = id + i;
			SVInjector.DialogBase_Create(dialogs[i]);
		}
		EngineLoop.Settle();
		Assert.Equal(new[] { id + 4 }, Get("rooms").Cast<JsonData>().Select(r => (int)r["RoomId"]).Where(r => r >= id && r < id + 5));
	}
}
