/*
 * Tests drive the two-pick card selection hooks in SVInjector inside a hosted game. Most tests set
 * game options, write local scores to 2p.json when given, register cards, open the pick screen and
 * offer four cards, then read labels under the shared root. Open sets root, so it must run before
 * Offer, Child or CardList is used. The last test instead checks the cost-curve hook against the
 * deck-type option.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MeldeRia;
using UnityEngine;
using Xunit;

public class TwoPickTests
{
	/// <summary>
	/// The pick screen's label. Open sets it, and Child and CardList read its children for the
	/// hint, the scores and the card list.
	/// </summary>
	UILabel root;

	/// <summary>
	/// A game with simplified text and scores shown; scores, when given, are the local 2p.json
	/// (the loop is not turned, so the served ones don't replace them).
	/// </summary>
	void StartGame(string scores)
	{
		Host.NewGame(c =>
		{
			c["language"] = 1;
			c["show2PScore"] = 1;
		});
		if (scores != null)
		{
			// The pairs are joined into one JSON object mapping card id to a score string, for
			// example {"900000000":"91"}.
			File.WriteAllText(Application.dataPath + "/patch/json/2p.json", "{" + scores + "}");
		}
		Host.Start();
	}

	/// <summary>
	/// The pick screen's start as the game calls it, then one offer of four cards.
	/// </summary>
	void Open(CardBasePrm.ClanType clan, List<int> picks, params int[] offered)
	{
		root = NGUITools.AddChild<UILabel>(new GameObject("TwoPick"));
		SVInjector.TwoPickCardSelectBase_Init(root);
		SVInjector.TwoPickCardSelectBase_Init_GetClassId(clan);
		SVInjector.TwoPickCardSelectBase_Init_GetSelectList(picks);
		Offer(offered);
	}

	void Offer(params int[] offered)
	{
		// Each offer fills exactly four slots, passing the slot index, so offered needs at least
		// four ids.
		for (int i = 0; i < 4; i++)
		{
			SVInjector.TwoPickCardSelectBase_CardSet_UpdateScore(offered[i], i);
		}
	}

	/// <summary>
	/// Child 0 is the hint, 1 to 4 the score labels left to right, 5 the list, 6 its button.
	/// </summary>
	UILabel Child(int i)
	{
		return root.transform.GetChild(i).GetComponent<UILabel>();
	}

	List<string> CardList()
	{
		// The list's texts sit at odd child indexes, so cost c is child 2c+1, and costs 0 to 10
		// span children 1 to 21.
		return Enumerable.Range(0, 11).Select(cost => root.transform.GetChild(5).GetChild(2 * cost + 1).GetComponent<UILabel>().text).ToList();
	}

	[Fact]
	public void OfferedCardsShowTheirScoresAndTheListButtonShowsHighScorers()
	{
		StartGame(null);
		EngineLoop.Settle();
		Open(CardBasePrm.ClanType.ELF, new List<int>(), 100011010, 100111010, 100211010, 101011010);
		Assert.Equal(new[] { "两择评分已启用", "95", "72", "60", "91" }, Enumerable.Range(0, 5).Select(i => Child(i).text));
		Assert.Equal(new Color(1f, 0.84313726f, 0f), Child(1).color);
		Assert.Equal(Color.green, Child(2).color);

		Host.Button(root.gameObject, "卡表").Click();
		Assert.True(root.transform.GetChild(5).gameObject.activeSelf);
		Assert.Equal(new[] { "", "火焰术    x4\n", "[ff0000]守卫骑士[-]x4\n" }, CardList().Take(3));
	}

	[Fact]
	public void ScoresTakeTheirThresholdColoursAndZeroShowsNoData()
	{
		int[] scores = { 91, 90, 86, 85, 81, 80, 76, 75, 71, 70, 61, 60 };
		Color gold = new Color(1f, 0.84313726f, 0f);
		Color purple = new Color(0.48235294f, 0.40784314f, 0.93333334f);
		Color orange = new Color(1f, 0.7254902f, 0.05882353f);
		Color[] colours = { gold, purple, purple, orange, orange, Color.white, Color.white, Color.green, Color.green, Color.cyan, Color.cyan, Color.gray };
		// Card ids step by two from 900000000, so score index i belongs to id 900000000+2i; for
		// example, index 3 is 900000006 with 85.
		StartGame(string.Join(",", scores.Select((s, i) => "\"" + (900000000 + 2 * i) + "\":\"" + s + "\"")));
		for (int i = 0; i < scores.Length; i++)
		{
			Host.Card((900000000 + 2 * i) + ",卡" + i + ",1,1,1,0,1,0,10001,0,,,");
		}
		Open(CardBasePrm.ClanType.ELF, new List<int>(), 900000000, 900000002, 900000004, 900000006);
		// Labels left to right show slots 0, 1, 3, 2.
		int[] slots = { 0, 1, 3, 2 };
		for (int round = 0; round < 3; round++)
		{
			// Each round offers the next four ids, so round 1 offers score indexes 4 to 7.
			Offer(Enumerable.Range(4 * round, 4).Select(i => 900000000 + 2 * i).ToArray());
			for (int l = 0; l < 4; l++)
			{
				// For example, in round 1 the third label (l=2) reads slot 3, which is index 7:
				// score 75, green.
				int k = 4 * round + slots[l];
				Assert.Equal(scores[k] + "", Child(l + 1).text);
				Assert.Equal(colours[k], Child(l + 1).color);
			}
		}
		// These ids have no score entry, so every label falls back to 无数据 in red.
		Offer(8, 10, 12, 14);
		Assert.All(Enumerable.Range(1, 4), l => Assert.Equal(("无数据", Color.red), (Child(l).text, Child(l).color)));

		// With the option cleared, running init again must leave the hint and all four score
		// labels inactive.
		SenCfgMgr.GetInstance().getCfg().show2PScore = 0;
		SVInjector.TwoPickCardSelectBase_Init(root);
		Assert.DoesNotContain(Enumerable.Range(0, 5), i => root.transform.GetChild(i).gameObject.activeSelf);
	}

	[Fact]
	public void ListShowsWhatEachKindStillAllowsWithScoreColouredNames()
	{
		string[] rows =
		{
			"900110010,一号精灵,1,1,1,0,1,0,10005,0,,,",
			"900110020,二号精灵,1,2,2,0,1,0,10005,0,,,",
			"900110030,三号精灵,1,3,3,0,1,0,10005,0,,,",
			"900110040,四号中立,0,4,4,0,1,0,10005,0,,,",
			"900110050,五号中立,0,5,1,0,1,0,10000,0,,,",
			"900110060,六号精灵,1,6,2,0,1,0,10005,0,,,",
			"900110070,七号骑士,2,7,3,0,1,0,10005,0,,,",
			"900110080,八号精灵,1,8,3,0,1,0,10003,0,,,",
			"900110090,九号中立,0,9,3,0,1,0,10005,0,,,",
			"900110100,十号精灵,1,10,2,0,1,0,10005,0,,,"
		};
		int[] scores = { 85, 94, 93, 90, 88, 84, 95, 95, 86, 89 };
		StartGame(string.Join(",", rows.Select((r, i) => "\"" + r.Substring(0, 9) + "\":\"" + scores[i] + "\"")));
		foreach (string row in rows)
		{
			Host.Card(row);
		}
		// The first pick is not counted: 3 bronze and 8 neutral picks take 1 and 4.
		List<int> picks = Enumerable.Repeat(900110010, 4).Concat(Enumerable.Repeat(900110050, 8)).ToList();
		Open(CardBasePrm.ClanType.ELF, picks, 900110010, 900110020, 900110030, 900110040);
		Host.Button(root.gameObject, "卡表").Click();
		Assert.Equal(new[] { "", "一号精灵x5\n", "[ff0000]二号精灵[-]x3\n", "[00ff00]三号精灵[-]x1\n", "[00ff00]四号中立[-]x1\n", "", "", "", "", "", "十号精灵x3\n" }, CardList());
	}

	[Fact]
	public void CostCurveCountsOnlyEvolvingFollowersWhenTheDeckTypeIsSet()
	{
		Host.NewGame(c => c["show2PDeckType"] = 1);
		// With the deck-type option on, only the first two ids count. Once it is cleared,
		// 100011010 counts as well.
		Assert.Equal(new[] { 1, 1, 0, 0 }, new[] { 100211010, 100211011, 100011010, 100321010 }.Select(SVInjector.CostCurveUI_Add));
		SenCfgMgr.GetInstance().getCfg().show2PDeckType = 0;
		Assert.Equal(1, SVInjector.CostCurveUI_Add(100011010));
	}
}
