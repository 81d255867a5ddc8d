/*
 * These xUnit tests drive the page panel through the Host harness. Open starts a fresh game, runs
 * an optional seeding step before start-up, clicks the top bar's logo and returns the panel frame.
 * Tests then click tab and dropdown buttons found by their captions and check the label texts
 * under each tab. Rooms are seeded on the companion server through ServerJobTests.Post, and
 * EngineLoop.Turn and Settle advance the tab's polling so its results can be read. Game state is
 * static, so each test starts with Host.NewGame, either directly or through Open.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LitJson;
using MeldeRia;
using UnityEngine;
using Wizard;
using Xunit;

public class PanelTests
{
	static UIButton Logo(TopBar bar)
	{
		// The logo button is the first child of the top bar's name label, and the panel is both
		// opened and closed through it.
		return bar.NameLabel.transform.GetChild(0).GetComponent<UIButton>();
	}

	/// <summary>
	/// A fresh game with simplified captions (before runs ahead of the start-up), its page, and
	/// the panel opened by the logo button.
	/// </summary>
	static GameObject Open(System.Action before = null)
	{
		// Language 1 gives the simplified captions that Host.Button and the assertions search for.
		Host.NewGame(c => c["language"] = 1);
		// Runs after NewGame but before Start, so seeded files and rooms are in place when
		// start-up reads them.
		before?.Invoke();
		Host.Start();
		// Host.MyPage builds a page whose logo opens the panel, which becomes the page menu's last
		// child.
		Logo(Host.MyPage()).Click();
		return Frame();
	}

	// The panel's frame: the page menu's last child.
	static GameObject Frame()
	{
		Transform page = MyPageMenu.Instance.transform;
		// The frame is found by position, so this must be called before anything else is appended
		// to the page menu.
		return page.GetChild(page.childCount - 1).gameObject;
	}

	// The frame holds its title, then the five tabs.
	static GameObject Tab(GameObject frame, int index)
	{
		// Child 0 is the title, so Tab(frame, 2) returns child 3.
		return frame.transform.GetChild(1 + index).gameObject;
	}

	/// <summary>
	/// The choice list and the selected-choice button of the dropdown titled title in tab 1.
	/// </summary>
	static GameObject[] Dropdown(GameObject frame, string title)
	{
		Transform tab = Tab(frame, 0).transform;
		// Children without a UILabel give null through ?. and never match. First throws when no
		// label has this title.
		int i = Enumerable.Range(0, tab.childCount).First(k => tab.GetChild(k).GetComponent<UILabel>()?.text == title);
		// Element 0 is the list just after the title, and element 1 is the selected-choice button
		// after the list.
		return new[] { tab.GetChild(i + 1).gameObject, tab.GetChild(i + 2).gameObject };
	}

	static void AddRoom(int id, string owner, int reason)
	{
		// Ids and reasons are sent as strings because form values are strings.
		ServerJobTests.Post("rooms", "RequestType", "Add", "RoomId", "" + id, "RoomOwner", owner, "RoomReason", "" + reason);
	}

	/// <summary>
	/// Makes the server's room list count rooms "r0".. with ids from the viewer id on, reasons
	/// 0 to 3 in turn.
	/// </summary>
	static void Rooms(int count)
	{
		ServerJobTests.ClearRooms();
		for (int i = 0; i < count; i++)
		{
			// For example, Rooms(5) posts r0 to r3 with reasons 0 to 3, then r4 with reason 0
			// again.
			AddRoom(PlayerStaticData.UserViewerID + i, "r" + i, i % 4);
		}
	}

	static void Replay(string name, int game_type)
	{
		JsonData rep = new JsonData();
		// The data is a JSON string nested inside the replay object. Loading it sets battle_id and
		// chara_id 105 on the replay info.
		rep["data"] = "{\"battle_id\":\"" + name + "\",\"chara_id\":105}";
		rep["is_win"] = true;
		rep["is_two_pick"] = false;
		rep["format"] = "Unlimited";
		// A negative game_type leaves the key out. The tests load such a file, but a file with
		// game_type 1 is refused.
		if (game_type >= 0)
		{
			rep["game_type"] = game_type;
		}
		// CreateDirectory does nothing when the folder already exists, so several replays can be
		// seeded.
		Directory.CreateDirectory(Host.GameDir + "/replays");
		File.WriteAllText(Host.GameDir + "/replays/" + name + ".rep", rep.ToJson());
	}

	[Fact]
	public void SplashShowsTheAddOnTextOnceAndReadiesTheCommonAtlas()
	{
		Host.NewGame();
		Host.Start();
		// The splash root is found by name, and its first child carries the logo texture that the
		// Awake hook labels.
		UITexture logo = GameObject.Roots.First(r => r.name == "SplashUI").transform.GetChild(0).GetComponent<UITexture>();
		SVInjector.SplashUI_Awake(logo);
		Assert.Equal(new[] { "MeldeRia 已加載" }, Host.Texts(logo.gameObject));
		Assert.Equal("common_atlas", SenUIUtil.GetInstance().common_atlas.name);
	}

	[Fact]
	public void LogoOpensTheTabbedPanelAndClosingItSavesTheChosenSetting()
	{
		GameObject frame = Open();
		GameObject item = MyPageMenu.Instance.transform.GetChild(1).gameObject;
		// The page item stays hidden while the panel is open.
		Assert.False(item.activeSelf);
		// Clicking a tab caption shows that tab only, so the assertion lists the five tabs in
		// order.
		Host.Button(frame, "本地录像").Click();
		Assert.Equal(new[] { false, true, false, false, false }, Enumerable.Range(0, 5).Select(i => Tab(frame, i).activeSelf));
		Host.Button(frame, "显示设置").Click();
		GameObject[] box = Dropdown(frame, "全卡图鉴");
		// The selected-choice button opens the list, and picking a choice closes it and shows the
		// choice on the button.
		box[1].GetComponent<UIButton>().Click();
		Host.Button(box[0], "开启").Click();
		Assert.False(box[0].activeSelf);
		Assert.Equal(new[] { "开启" }, Host.Texts(box[1]));

		// Closing through the logo hides the frame and shows the page item again.
		Logo(MyPageMenu.Instance.TopBar).Click();
		Assert.False(frame.activeSelf);
		Assert.True(item.activeSelf);

		// The game leaves the page menu for a battle and makes a new one after it.
		Object.Destroy(MyPageMenu.Instance.gameObject);
		SVInjector.deckSelectEnd_FreeAndRankMatchDeckSelectEnd(ServerJobTests.RankBattle());
		SVInjector.NetworkBattleManagerBase_FinishBattleEffect(BattleMgrBase.BATTLE_RESULT_TYPE.WIN);
		// The old frame went with the destroyed menu, so the frame is looked up again under the
		// new page menu.
		Logo(Host.MyPage()).Click();
		frame = Frame();
		Assert.True(frame.activeSelf);
		Host.Button(frame, "数据统计").Click();
		// The battle from RankBattle was won going first as class 1, which shows under 精灵 as one
		// first move in one game.
		Assert.Equal(new[] { "精灵", "先手率 100% (1/1)" }, Host.Texts(Tab(frame, 2)).SkipWhile(t => t != "精灵").Take(2));
		// The config written when the panel closed is copied into a fresh game, so the value read
		// back comes only from the saved file.
		string saved = File.ReadAllText(Host.CfgPath);
		Host.NewGame();
		File.WriteAllText(Host.CfgPath, saved);
		Host.Start();
		Assert.Equal(0, SVInjector.CardAllListUI_GetFilteringIDList());
	}

	[Fact]
	public void DropdownsOpenOneAtATimeAndATopBarWokenAgainClosesThePanel()
	{
		// A stored value past the last choice shows the last one.
		GameObject frame = Open(() => SenCfgMgr.GetInstance().getCfg().showDeckMatches = 7);
		GameObject[] words = Dropdown(frame, "卡牌台词");
		GameObject[] matches = Dropdown(frame, "卡组胜率");
		// Opening the second dropdown closes the first, so only one list is ever open.
		words[1].GetComponent<UIButton>().Click();
		matches[1].GetComponent<UIButton>().Click();
		Assert.False(words[0].activeSelf);
		Assert.True(matches[0].activeSelf);
		Assert.Equal(new[] { "在线" }, Host.Texts(matches[1]));

		// A woken top bar closes the open panel, and its logo reopens the same frame.
		TopBar bar = Host.MyPage();
		Assert.False(frame.activeSelf);
		Logo(bar).Click();
		Assert.True(frame.activeSelf);
	}

	[Fact]
	public void ReplayButtonLoadsItsFileAsTheCurrentReplay()
	{
		GameObject frame = Open(() => Replay("replay_abc123456", -1));
		Host.Button(frame, "本地录像").Click();
		// The replay list and replay tab buttons are found by caption, and clicking one loads that
		// file.
		Host.Button(Tab(frame, 1), "123456").Click();
		Assert.Equal("replay_abc123456", Data.ReplayBattleInfo.battle_id);
		Assert.Equal(105, Data.ReplayBattleInfo.chara_id);
		Assert.True(Data.ReplayBattleInfo.is_win);
		Assert.Equal(Format.Unlimited, Data.CurrentFormat);
		Assert.Same(Data.ReplayBattleInfo, GameMgr.GetIns()._ReplayControl.Info);
	}

	[Fact]
	public void ReplayTabListsOnlyRepFilesAndRefusesAnotherGameVersionAfterClearing()
	{
		GameObject frame = Open(() =>
		{
			Replay("other", 1);
			File.WriteAllText(Host.GameDir + "/replays/note.txt", "");
		});
		Host.Button(frame, "本地录像").Click();
		// Only the .rep file gets a button, and note.txt is not listed.
		Assert.Equal(new[] { "othe" }, Host.Texts(Tab(frame, 1)));
		// The parse hook returns its input and keeps it as the current replay data, so the
		// clearing below can be seen.
		Data.ReplayInfo.Items.Add(new ReplayInfoItem());
		JsonData detail = new JsonData();
		Assert.Same(detail, SVInjector.Wizard_ReplayDetailTask_Parse(detail));
		Assert.Same(detail, SenBattleHelperUI.GetInstance().current_replay_data);

		// The file with game_type 1 is refused. Current data, replay items, battle info and replay
		// control are all cleared, and the format falls back to Rotation.
		Host.Button(Tab(frame, 1), "othe").Click();
		Assert.Null(SenBattleHelperUI.GetInstance().current_replay_data);
		Assert.Empty(Data.ReplayInfo.Items);
		Assert.Null(Data.ReplayBattleInfo);
		Assert.Null(GameMgr.GetIns()._ReplayControl);
		Assert.Equal(Format.Rotation, Data.CurrentFormat);
	}

	[Fact]
	public void StatisticsTabShowsPlayerRatesThenOpponentRates()
	{
		// The arrays hold first moves, games, wins going first and total wins, while key 1 shows
		// as 精灵 and key 3 as 巫师.
		GameObject frame = Open(() => File.WriteAllText(Application.persistentDataPath + "/sen.sav", "{\"player_class_data\":{\"1\":[30,50,18,27]},\"opponent_class_data\":{\"3\":[4,5,2,3]}}"));
		Host.Button(frame, "数据统计").Click();
		GameObject tab = Tab(frame, 2);
		List<string> texts = Host.Texts(tab);
		Assert.Contains("我方职业数据", texts);
		// From [30,50,18,27]: 30/50 = 60%, 18/30 = 60%, second-move wins 27−18 = 9 of 50−30 = 20
		// games = 45%, and total 27/50 = 54%.
		Assert.Equal(new[] { "精灵", "先手率 60% (30/50)", "先手胜率 60% (18/30)  后手胜率 45% (9/20)  总胜率 54% (27/50)" }, texts.SkipWhile(t => t != "精灵").Take(3));

		Host.Button(tab, "下一页").Click();
		texts = Host.Texts(tab);
		Assert.Contains("对手职业数据", texts);
		// From [4,5,2,3]: 4/5 = 80%, 2/4 = 50%, second-move wins (3−2)/(5−4) = 1/1 = 100%, and
		// total 3/5 = 60%.
		Assert.Equal(new[] { "巫师", "先手率 80% (4/5)", "先手胜率 50% (2/4)  后手胜率 100% (1/1)  总胜率 60% (3/5)" }, texts.SkipWhile(t => t != "巫师").Take(3));
		// Only the paging captions outlive a redraw: title, eight rows of three, two buttons.
		Assert.Equal(27, texts.Count);
	}

	[Fact]
	public void StatisticsRatesTruncateTheirZeroDivisorsGiveZeroAndPreviousWraps()
	{
		GameObject frame = Open(() => File.WriteAllText(Application.persistentDataPath + "/sen.sav", "{\"opponent_class_data\":{\"3\":[2,3,1,1]}}"));
		Host.Button(frame, "数据统计").Click();
		GameObject tab = Tab(frame, 2);
		// With no player data, the player page shows 巫师 with every divisor 0 and every rate 0%.
		Assert.Equal(new[] { "先手率 0% (0/0)", "先手胜率 0% (0/0)  后手胜率 0% (0/0)  总胜率 0% (0/0)" }, Host.Texts(tab).SkipWhile(t => t != "巫师").Skip(1).Take(2));

		// Previous from the first page wraps to the opponent page. There 2/3 truncates to 66%,
		// second-move wins are (1−1)/(3−2) = 0/1 = 0%, and 1/3 truncates to 33%.
		Host.Button(tab, "上一页").Click();
		Assert.Equal(new[] { "先手率 66% (2/3)", "先手胜率 50% (1/2)  后手胜率 0% (0/1)  总胜率 33% (1/3)" }, Host.Texts(tab).SkipWhile(t => t != "巫师").Skip(1).Take(2));
	}

	[Fact]
	public void RoomTabPollsTheServerDraws21RoomsAPageAndJoinsAClickedRoom()
	{
		GameObject frame = Open(() => Rooms(23));
		int id = PlayerStaticData.UserViewerID;
		Host.Button(frame, "房间列表").Click();
		// Opening the room tab starts a poll, and Settle lets it finish before the labels are
		// read.
		EngineLoop.Settle();
		GameObject tab = Tab(frame, 3);
		// The count is 21 rooms plus the two paging captions.
		Assert.Equal(23, Host.Texts(tab).Count);
		// Reason 0 adds no prefix, and reasons 1 to 3 add 练习, 切磋 and 任务.
		Assert.Equal(new[] { "r0", "[练习] r1", "[切磋] r2", "[任务] r3" }, Host.Texts(tab).Take(4));
		Host.Button(tab, "[练习] r1").Click();
		// Joining stores the room id on the battle item, which is child 3 of the page menu, and in
		// SVInjector.
		Assert.Equal("" + (id + 1), MyPageMenu.Instance.transform.GetChild(3).GetComponent<MyPageItemBattle>().JoinedRoom.RoomId);
		Assert.Equal(id + 1, SVInjector.GetInstance().current_join_room_id);

		Host.Button(tab, "下一页").Click();
		// Page 1 holds rooms 21 and 22, then the captions.
		Assert.Equal(new[] { "[练习] r21", "[切磋] r22", "上一页", "下一页" }, Host.Texts(tab));
		AddRoom(id + 23, "r23", 0);
		// A room added on the server does not appear after Turn(2), only after a further Turn(1).
		EngineLoop.Turn(2);
		EngineLoop.Settle();
		Assert.Equal(4, Host.Texts(tab).Count);
		EngineLoop.Turn(1);
		EngineLoop.Settle();
		Assert.Equal(new[] { "[练习] r21", "[切磋] r22", "r23", "上一页", "下一页" }, Host.Texts(tab));
	}

	[Fact]
	public void RoomPagingStaysInRangeAndPollingStopsWhileThePanelIsClosed()
	{
		GameObject frame = Open(() => Rooms(42));
		UIButton logo = Logo(MyPageMenu.Instance.TopBar);
		Host.Button(frame, "房间列表").Click();
		EngineLoop.Settle();
		GameObject tab = Tab(frame, 3);
		// Previous on page 0 stays on page 0.
		Host.Button(tab, "上一页").Click();
		Assert.Equal("r0", Host.Texts(tab)[0]);
		// With 42 rooms page 2 would be empty, so the last page is 1.
		Host.Button(tab, "下一页").Click();
		Host.Button(tab, "下一页").Click();
		Assert.Equal("[练习] r21", Host.Texts(tab)[0]);
		// The second Next does not move past page 1, which holds 21 rooms and the two captions.
		Assert.Equal(23, Host.Texts(tab).Count);
		// Down to 21 rooms the next poll moves back to page 0.
		for (int i = 21; i < 42; i++)
		{
			ServerJobTests.Post("rooms", "RequestType", "Remove", "RoomId", "" + (PlayerStaticData.UserViewerID + i));
		}
		// After the removals the server has 21 rooms, which fill page 0 only.
		EngineLoop.Turn(3);
		EngineLoop.Settle();
		Assert.Equal("r0", Host.Texts(tab)[0]);
		Assert.Equal(23, Host.Texts(tab).Count);

		// Closed, the panel polls no more and its hidden tab keeps the rooms; reopened, it polls at once.
		ServerJobTests.ClearRooms();
		logo.Click();
		EngineLoop.Turn(3);
		EngineLoop.Settle();
		// The true argument also counts labels on the hidden tab, showing that 21 rooms and two
		// captions are still there.
		Assert.Equal(23, tab.transform.GetComponentsInChildren<UILabel>(true).Length);
		logo.Click();
		EngineLoop.Settle();
		// Reopening polls the now empty server at once, leaving only the captions.
		Assert.Equal(new[] { "上一页", "下一页" }, Host.Texts(tab));
	}
}
