/*
 * Drives the battle helper through the add-on's SVInjector hooks in a fresh game from Host, then
 * reads the results back from the UI that the hooks build: the helper frame's slots and labels,
 * the card-line label and the turn-timer object. Battle sets up both players and runs the start-up
 * hooks in the game's order. Slots, DeckLabel, Click and Words then read or press that UI by child
 * name, index or caption, so they depend on the layout the add-on builds. Several tests change
 * settings or game state partway through to watch the hooks react.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LitJson;
using MeldeRia;
using UnityEngine;
using Xunit;

public class BattleTests
{
	BattlePlayer player;
	BattlePlayer enemy;
	UIWidget panel;

	/// <summary>
	/// The battle start as the game plays it (simplified text, a class 3 opponent with 2 PP).
	/// </summary>
	void Battle(int[] mine, int[] theirs, Action<JsonData> edit_cfg = null)
	{
		// language is set before edit_cfg runs, so a test's own edits can override it.
		Host.NewGame(c =>
		{
			c["language"] = 1;
			edit_cfg?.Invoke(c);
		});
		Host.Start();
		GameMgr.GetIns().GetDataMgr().EnemyClassId = 3;
		player = new BattlePlayer { IsPlayer = true, IsSelfTurn = true, PpTotal = 2 };
		enemy = new BattlePlayer { PpTotal = 2 };
		player.DeckCardList.AddRange(mine.Select(id => new BattleCardBase(id, player)));
		enemy.DeckCardList.AddRange(theirs.Select(Enemy));
		SVInjector.SBattleLoad_SingleDeckCheat(mine.ToList());
		SVInjector.SBattleLoad_InitPlayer(player);
		SVInjector.SBattleLoad_InitEnemy(enemy);
		// The status panel's Start builds the helper frame and the card-line label under this
		// widget, and Frame, Words and the timer tests find them there by name or child index.
		panel = NGUITools.AddChild<UIWidget>(new GameObject("Battle"));
		SVInjector.PlayerStatusPanelControl_Start(panel);
		SVInjector.PlayerStatusPanelControl_SetDeck();
		SVInjector.EnemyStatusPanelControl_SetDeck();
	}

	BattleCardBase Enemy(int id)
	{
		return new BattleCardBase(id, enemy);
	}

	Transform Frame
	{
		// Gives null when the add-on built no frame, as happens past the copy limit.
		get { return panel.transform.Find("SenBattleHelperFrame"); }
	}

	/// <summary>
	/// The shown slots' labels in screen order, " (0)" added where the zero-count marker shows.
	/// </summary>
	List<string> Slots()
	{
		// Only active children that carry a UITexture count as slots; sorting by descending y and
		// then ascending x reads rows from top to bottom and each row from left to right. Child 0
		// of a slot is its label and child 1 the zero-count marker.
		return Enumerable.Range(0, Frame.childCount).Select(i => Frame.GetChild(i))
			.Where(t => t.GetComponent<UITexture>() != null && t.gameObject.activeSelf)
			.OrderBy(t => -t.localPosition.y).ThenBy(t => t.localPosition.x)
			.Select(t => t.GetChild(0).GetComponent<UILabel>().text + (t.GetChild(1).gameObject.activeSelf ? " (0)" : "")).ToList();
	}

	string DeckLabel()
	{
		// The frame's fifth child is the label that the 职业 view writes its class counters into.
		return Frame.GetChild(4).GetComponent<UILabel>().text;
	}

	void Click(string caption)
	{
		// Host.Button fails the test when no active button under the frame has this caption.
		Host.Button(Frame.gameObject, caption).Click();
	}

	void Play(int id)
	{
		// Plays the id as an opponent card with an empty target list.
		SVInjector.OperateMgr_PlayCard(Enemy(id), false, new List<BattleCardBase>());
	}

	/// <summary>
	/// Turns the loop, then the status panel's frame update; gives the shown card line or null.
	/// </summary>
	string Words(float seconds)
	{
		EngineLoop.Turn(seconds);
		SVInjector.PlayerStatusPanelControl_Update();
		// Child 1 of the panel is the card-line label; when it is inactive the method gives null,
		// so tests can assert that a line is hidden.
		UILabel words = panel.transform.GetChild(1).GetComponent<UILabel>();
		return words.gameObject.activeSelf ? words.text : null;
	}

	string Line(Action hook, float seconds)
	{
		// Five seconds first lets any line left over from an earlier hook time out, so the
		// returned text comes from this hook alone.
		Words(5);
		hook();
		return Words(seconds);
	}

	[Fact]
	public void HelperPanelListsDecksOpponentCardsAndClassCountersAndTheResultClearsIt()
	{
		// After RemoveAt(0) five cards remain, so 2 copies show 40% and 1 copy shows 20%; the
		// count 2 is coloured ffff00 and the count 1 ff0000.
		Battle(new[] { 100011010, 100011010, 100111010, 100111010, 100211010, 101011010 }, new[] { 100311010, 100321010, 100321010, 100011020 });
		player.DeckCardList.RemoveAt(0);
		SVInjector.PlayerStatusPanelControl_SetDeck();
		List<string> mine = Slots();
		Assert.Equal(4, mine.Count);
		Assert.Equal("[[ffff00]2[-]][[ffff00]40%[-]]森林精灵", mine[0]);
		Assert.Equal("[[ff0000]1[-]][[00ff00]20%[-]]守卫骑士", mine[1]);

		BattleCardBase played = enemy.DeckCardList[0];
		enemy.DeckCardList.RemoveAt(0);
		// The first opponent card is played and logged and a token draw is logged, which gives the
		// two single entries the 对手 view lists.
		SVInjector.OperateMgr_PlayCard(played, false, new List<BattleCardBase>());
		SVInjector.Wizard_Battle_UI_BattleLogUtility_BuildTextPlay(played);
		SVInjector.Wizard_Battle_UI_BattleLogUtility_BuildTextDrawToken(Enemy(100321010));
		Click("对手");
		Assert.Equal(new[] { "[1]魔法学徒", "[1]奥术飞弹" }, Slots());
		Click("职业");
		Assert.Equal("魔力增幅: 1\n玛纳利亚: 1", DeckLabel());
		Click("卡组");
		// 切换 turns the deck view to the opponent's three remaining cards: 2 of 3 shows 66% and 1
		// of 3 shows 33%, so percentages are cut down rather than rounded, and the played card
		// stays listed at 0 with its marker.
		Click("切换");
		Assert.Equal(new[] { "[[ffff00]2[-]][[ffff00]66%[-]]奥术飞弹", "[[ff0000]1[-]][[ffff00]33%[-]]火焰术    ", "[[ffffff]0[-]][[f08080]0%[-]]魔法学徒 (0)" }, Slots());

		// The result screen resets the helper: the player's slots read as they did before, the
		// class counters are empty and the opponent list is gone.
		SVInjector.BattleResultNewControl_StartUI(false);
		SVInjector.PlayerStatusPanelControl_SetDeck();
		Assert.Equal(mine, Slots());
		Click("职业");
		Assert.Equal("", DeckLabel());
		Click("对手");
		Assert.Empty(Slots());
	}

	[Fact]
	public void DeckSlotsColourCountsAndPercentagesAndSortNewCardsAfterByCost()
	{
		Battle(new[] { 101011010, 100011010, 100111010, 100111010, 100111010, 100211010, 100211010 }, new[] { 100311010 });
		// Removing the first card and adding a new one leaves seven: 3 of 7 (42.8) shows as 42%, 2
		// of 7 as 28% and 1 of 7 as 14%, and the removed card keeps its slot at 0 with the marker.
		player.DeckCardList.RemoveAt(0);
		player.DeckCardList.Add(new BattleCardBase(100011020, player));
		SVInjector.PlayerStatusPanelControl_SetDeck();
		// The cost-1 card found mid-battle sorts as 11, after the cost-8 one.
		Assert.Equal(new[]
		{
			"[[00ff00]3[-]][[ffff00]42%[-]]森林精灵",
			"[[ff0000]1[-]][[fff68f]14%[-]]守卫骑士",
			"[[ffff00]2[-]][[ffff00]28%[-]]王家剑士",
			"[[ffffff]0[-]][[f08080]0%[-]]古代巨龙 (0)",
			"[[ff0000]1[-]][[fff68f]14%[-]]火焰术    "
		}, Slots());
	}

	[Fact]
	public void MoreThanFourCopiesOfTheLimitedCardStopTheCount()
	{
		// Four copies are still counted, so both distinct cards get a slot and no warning shows.
		Battle(new[] { 100011010, 100011010, 100011010, 100011010, 100111010 }, new[] { 100311010 });
		Assert.Equal(2, Slots().Count);
		Assert.DoesNotContain("卡组超过张数上限，已停止统计", Host.Texts(panel.gameObject));

		// Past the limit the player's deck updates stop; a replay still redraws through the
		// opponent's deck, which shows why.
		Battle(new[] { 100011010, 100011010, 100011010, 100011010, 100011010, 100111010 }, new[] { 100311010 });
		// With five copies the frame is not built at all.
		Assert.Null(Frame);
		player.DeckCardList.Add(new BattleCardBase(100211010, player));
		SVInjector.PlayerStatusPanelControl_SetDeck();
		GameMgr.GetIns().IsReplayBattle = true;
		SVInjector.EnemyStatusPanelControl_SetDeck();
		List<string> texts = Host.Texts(panel.gameObject);
		Assert.Contains("卡组超过张数上限，已停止统计", texts);
		Assert.DoesNotContain(texts, t => t.Contains("森林精灵") || t.Contains("王家剑士"));
	}

	[Fact]
	public void OpponentHandCountsClampAtZeroAndClearHandCardZeroesByType()
	{
		Battle(new[] { 100111010 }, new[] { 100311010 });
		// The two rows go into the card master after the battle start, so the clear hooks below
		// can look them up.
		Host.Card("103341010,全清术,3,5,3,2,0,0,10005,0,,,");
		Host.Card("105341010,亡灵,5,4,3,0,3,0,10005,0,skill,x=1,when_destroy");
		Click("对手");
		SVInjector.Wizard_Battle_UI_BattleLogUtility_BuildTextDrawToken(Enemy(100321010));
		SVInjector.Wizard_Battle_UI_BattleLogManager_AddLogSkillReturnCard(new List<BattleCardBase> { Enemy(100311010) });
		Play(100321010);
		Play(100321010);
		Assert.Equal(new[] { "[2]奥术飞弹", "[1]魔法学徒" }, Slots());
		// A token drawn after the plays gets an entry of its own instead of joining the existing
		// 奥术飞弹 entry.
		SVInjector.Wizard_Battle_UI_BattleLogUtility_BuildTextDrawToken(Enemy(100321010));
		Assert.Equal(new[] { "[2]奥术飞弹", "[1]奥术飞弹", "[1]魔法学徒" }, Slots());

		// Type 1 zeroes the spells only, type 0 every card.
		SVInjector.Wizard_Battle_UI_BattleLogUtility_BuildTextTimingWhenDestroy(Enemy(105341010));
		Assert.Equal(new[] { "[2]奥术飞弹", "[1]魔法学徒" }, Slots());
		SVInjector.Wizard_Battle_UI_BattleLogUtility_BuildTextTimingWhenPlay(Enemy(103341010));
		Assert.Equal(new[] { "[2]奥术飞弹" }, Slots());
		Click("职业");
		Assert.Equal("魔力增幅: 5\n玛纳利亚: 0", DeckLabel());
	}

	[Fact]
	public void ClassCountersFollowTheOpponentsClass()
	{
		Battle(new[] { 100111010 }, new[] { 100311010 });
		Host.Card("100331010,充能使魔,3,3,2,1,2,0,10005,0,spell_charge,add_charge=12,when_evolve");
		// i from 1 to 4 gives the ids 900811010, 900811020, 900811030 and 900811040, the four
		// token rows behind the class-8 label.
		for (int i = 1; i <= 4; i++)
		{
			Host.Card("9008110" + i + "0,衍生" + i + ",8,0,1,2,0,0,10000,0,,,");
		}
		DataMgr data_mgr = GameMgr.GetIns().GetDataMgr();
		Click("职业");
		// Only the one digit after "add_charge=" counts.
		SVInjector.Wizard_Battle_UI_BattleLogManager_AddLogEvolution(Enemy(100331010));
		// The card's add_charge=12 therefore counts as 1.
		Assert.Equal("魔力增幅: 1\n玛纳利亚: 0", DeckLabel());
		data_mgr.EnemyClassId = 4;
		SVInjector.Wizard_Battle_UI_BattleLogUtility_BuildTextPlay(Enemy(100321010));
		Assert.Equal("非随从卡使用数: 1", DeckLabel());
		data_mgr.EnemyClassId = 6;
		// The damage counts as self-damage only with the opponent on its own turn; source and
		// target are both opponent cards.
		enemy.IsSelfTurn = true;
		SVInjector.Wizard_Battle_UI_BattleLogUtility_BuildTextDamage(Enemy(5), Enemy(5));
		Assert.Equal("自伤次数: 1", DeckLabel());
		data_mgr.EnemyClassId = 8;
		// 900811011 counts toward the first token through the odd-id fold, while the second token
		// is added once and played twice and its count stays at 0 instead of going to -1.
		SVInjector.Wizard_Battle_UI_BattleLogUtility_BuildTextAddDeck(Enemy(900811011));
		SVInjector.Wizard_Battle_UI_BattleLogUtility_BuildTextAddDeck(Enemy(900811020));
		Play(900811020);
		Play(900811020);
		Assert.Equal("衍生卡一: 1\n衍生卡二: 0\n衍生卡三: 0\n衍生卡四: 0\n", DeckLabel());
	}

	[Fact]
	public void OpponentSpellWithoutASkillStillRaisesTheClassCountersAndSpeaks()
	{
		Battle(new[] { 100111010 }, new[] { 100311010 }, c => c["showCardWords"] = 1);
		Click("职业");
		// 0.9 s passes the 0.8 s play delay, so the line is already showing.
		Assert.Equal("燃烧吧!", Line(() => SVInjector.Wizard_Battle_UI_BattleLogUtility_BuildTextPlay(Enemy(100011020)), 0.9f));
		Assert.Equal("魔力增幅: 1\n玛纳利亚: 0", DeckLabel());
	}

	[Fact]
	public void OpponentDeckTakesNewCardsOnlyInReplays()
	{
		Battle(new[] { 100111010 }, new[] { 100311010, 100321010 });
		// Outside a replay the added card is not taken, and after 切换 the view still has only two
		// slots.
		enemy.DeckCardList.Add(Enemy(100011020));
		SVInjector.EnemyStatusPanelControl_SetDeck();
		Click("切换");
		Assert.Equal(2, Slots().Count);
		GameMgr.GetIns().IsReplayBattle = true;
		SVInjector.EnemyStatusPanelControl_SetDeck();
		// In a replay the same call adds the card as a third slot: 1 of 3 cards shows 33%.
		Assert.Equal("[[ff0000]1[-]][[ffff00]33%[-]]火焰术    ", Slots()[2]);
	}

	[Fact]
	public void CardLineShowsAfterItsDelayAndHidesOneAndAHalfSecondsLater()
	{
		Battle(new[] { 100011010 }, new[] { 100311010 }, c => c["showCardWords"] = 1);
		SVInjector.PlayerStatusPanelControl_Update();
		// An odd id takes the line of the even id below it; a play waits 0.8 s.
		SVInjector.Wizard_Battle_UI_BattleLogUtility_BuildTextPlay(new BattleCardBase(100011011, player));
		// At 0.7 s the 0.8 s delay has not run out; at 0.9 s the line shows; at 2.2 s, 1.4 s after
		// it appeared, it still shows; at 2.4 s, 1.6 s after, it is hidden.
		Assert.Null(Words(0.7f));
		Assert.Equal("为了荣耀!", Words(0.2f));
		Assert.Equal("为了荣耀!", Words(1.3f));
		Assert.Null(Words(0.2f));
	}

	[Fact]
	public void CardLinesFoldOddIdsExceptOnDestroyAndStayOffWhenDisabled()
	{
		Battle(new[] { 100011010 }, new[] { 100311010 }, c => c["showCardWords"] = 1);
		BattleCardBase odd = new BattleCardBase(100011011, player);
		// For evolving and for dragging an attack arrow, the odd id takes the even id's line.
		Assert.Equal("力量觉醒!", Line(() => SVInjector.OperateMgr_EvolutionCard(odd, true, null), 3.6f));
		Assert.Equal("看招!", Line(() => SVInjector.Wizard_Battle_View_BattlePlayerView_DragArrowStart(null, odd, null), 0.2f));
		// The same even id held by the opponent gives no arrow line.
		Assert.Null(Line(() => SVInjector.Wizard_Battle_View_BattlePlayerView_DragArrowStart(null, Enemy(100011010), null), 0.2f));
		// On destroy the odd id does not fold and gives no line, while the even-id deck card gives
		// its line.
		Assert.Null(Line(() => SVInjector.Wizard_Battle_View_Vfx_DestroyInPlayCardVfx_Ctor(new Wizard.Battle.View.BattleCardView { CardInfo = odd }), 1.9f));
		Assert.Equal("我还会回来的……", Line(() => SVInjector.Wizard_Battle_View_Vfx_DestroyInPlayCardVfx_Ctor(new Wizard.Battle.View.BattleCardView { CardInfo = player.DeckCardList[0] }), 1.9f));

		SenCfgMgr.GetInstance().getCfg().showCardWords = 0;
		Assert.Null(Line(() => SVInjector.Wizard_Battle_UI_BattleLogUtility_BuildTextPlay(odd), 0.9f));
		// Without showWatchOut there is no timer label.
		SVInjector.TurnEndTimeController_UpdateTimerCountDown(30f);
		// The panel still holds only its two children, so no timer label was added.
		Assert.Equal(2, panel.transform.childCount);
	}

	[Fact]
	public void TurnTimerShowsWholeSecondsWithTheWatchOutListUntilTurnEnd()
	{
		Battle(new[] { 100011010 }, new[] { 100311010 }, c => c["showWatchOut"] = 1);
		// With showWatchOut on, the timer object is the panel's third child.
		GameObject timer = panel.transform.GetChild(2).gameObject;
		// 42.7 s shows as 42, so the seconds are cut down.
		SVInjector.TurnEndTimeController_UpdateTimerCountDown(42.7f);
		Assert.Equal(new[] { "剩余时间: 42秒", "2费 单体伤害  2费 中立伤害\n" }, Host.Texts(timer));
		// The list is taken once per showing.
		GameMgr.GetIns().GetDataMgr().EnemyClassId = 4;
		SVInjector.TurnEndTimeController_UpdateTimerCountDown(0.5f);
		Assert.Equal(new[] { "剩余时间: 0秒", "2费 单体伤害  2费 中立伤害\n" }, Host.Texts(timer));
		// Turn end hides the timer, and the next showing takes the list again, this time for class
		// 4.
		SVInjector.OperateMgr_PlayerTurnEnd();
		Assert.False(timer.activeSelf);
		SVInjector.TurnEndTimeController_UpdateTimerCountDown(60f);
		Assert.Equal(new[] { "剩余时间: 60秒", "2费 中立伤害  3费 单体伤害\n" }, Host.Texts(timer));
	}

	[Fact]
	public void WatchOutEntriesMarkedUnlimitedShowInUnlimitedBattlesOnly()
	{
		Battle(new[] { 100011010 }, new[] { 100311010 }, c => c["showWatchOut"] = 1);
		enemy.PpTotal = 5;
		GameObject timer = panel.transform.GetChild(2).gameObject;
		// The 6-cost entry stays out in Rotation and appears in Unlimited once a turn end has let
		// the list be taken again.
		SVInjector.TurnEndTimeController_UpdateTimerCountDown(30f);
		Assert.DoesNotContain("6费 全场清除", Host.Texts(timer)[1]);
		SVInjector.OperateMgr_PlayerTurnEnd();
		Wizard.Data.CurrentFormat = Wizard.Format.Unlimited;
		SVInjector.TurnEndTimeController_UpdateTimerCountDown(30f);
		Assert.Contains("6费 全场清除", Host.Texts(timer)[1]);
	}

	[Fact]
	public void WatchOutListOrdersByCostClassFirstAndFiltersTwoPickAndUnlimited()
	{
		Host.NewGame();
		// Builds one watch-out entry as JSON; the file is written before Host.Start, so it is
		// already in place when the add-on starts.
		Func<string, int, bool, bool, string> entry = (name, cost, two_pick, unlimited) => "{\"2pick\":" + (two_pick ? "true" : "false") + ",\"cost\":" + cost + ",\"unlimited\":" + (unlimited ? "true" : "false") + ",\"name\":\"" + name + "\"}";
		File.WriteAllText(Application.dataPath + "/patch/cfg/watchout.cfg", "{\"Runecraft\":[" + string.Join(",", entry("R4", 4, false, false), entry("R3", 3, false, false), entry("R1", 1, false, false), entry("T1", 1, true, false), entry("U2", 2, false, true))
			+ "],\"Commoncraft\":[" + entry("C1", 1, false, false) + "," + entry("C0", 0, false, false) + "]}");
		Host.Start();
		SenResMgr res = SenResMgr.GetInstance();
		// Entries sort by cost, with the class entry ahead of the common one at equal cost (R1
		// before C1), and two entries share each line, joined by two spaces; R4 is left out while
		// R3 stays, and the two-pick T1 and the unlimited U2 are dropped.
		Assert.Equal("C0  R1\nC1  R3\n", res.GetWatchOutText(3, 2, false, false));
		// With the last flag set, U2 joins at cost 2, and the fifth entry, R3, is left alone on a
		// last line with no newline.
		Assert.Equal("C0  R1\nC1  U2\nR3  ", res.GetWatchOutText(3, 2, false, true));
		// With the third flag set, only the two-pick entry remains.
		Assert.Equal("T1  ", res.GetWatchOutText(3, 2, true, true));
	}
}
