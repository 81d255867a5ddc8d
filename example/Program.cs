// The game's part, and no more: sets the data paths, hands the card rows over, calls the add-on's
// hooks in the game's order and prints the screen after each step.
// Usage: dotnet run --project example -- GAME_FOLDER   (GAME_FOLDER/Game_Data/patch is a copy of patch/)
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Cute;
using MeldeRia;
using UnityEngine;
using Wizard;
using Wizard.Scripts.Network.Data.TableData.Ranking;

/// <summary>
/// Stands in for the game: it fills the game's static data, then calls each SVInjector hook in the
/// order the game would reach it, printing the screen after the steps that change it.
/// </summary>
class Program
{
	static void Show(string step)
	{
		Console.WriteLine("== " + step + " ==");
		// Prints every widget UIScreen currently knows, so each step's output shows the whole
		// screen, not only what the last hook added.
		Console.Write(UIScreen.Dump());
	}

	/// <summary>
	/// Turns the engine's loop for the given seconds of real time, so answers can arrive.
	/// </summary>
	static void Run(float seconds)
	{
		// Each pass sleeps 100 ms of real time, then advances the engine by 0.1 s, so Run(3) gives
		// about 30 turns. HTTP callbacks run only on these turns, so an answer that arrives after
		// the last turn is never handled here.
		for (float t = 0; t < seconds; t += 0.1f)
		{
			Thread.Sleep(100);
			EngineLoop.Turn(0.1f);
		}
	}

	static int Main(string[] args)
	{
		// The || short-circuits, so args[0] is read only when it exists; exit code 2 marks bad
		// usage.
		if (args.Length < 1 || !Directory.Exists(Path.Combine(args[0], "Game_Data", "patch")))
		{
			Console.Error.WriteLine("usage: Example GAME_FOLDER (GAME_FOLDER/Game_Data/patch must be a copy of patch/)");
			return 2;
		}
		// Made absolute so the data paths don't depend on the working directory. SenCfgMgr reads
		// dataPath + "/patch/cfg/sen.cfg", so dataPath must be Game_Data for the copied patch
		// folder to be found.
		string game_dir = Path.GetFullPath(args[0]);
		Application.dataPath = game_dir + "/Game_Data";
		Application.persistentDataPath = game_dir + "/save";
		// SenSavMgr writes sen.sav and the battle records here with File.WriteAllText, which
		// doesn't create folders, so the folder must exist first.
		Directory.CreateDirectory(Application.persistentDataPath);

		PlayerStaticData.UserName = "玩家";
		// This id names the battle records file, battles_123456789.sav.
		PlayerStaticData.UserViewerID = 123456789;
		PlayerStaticData.Ranks[Format.Rotation] = new Dictionary<string, int> { { "IsMasterRank", 1 }, { "UserRank", 25 }, { "UserMasterPoint", 31000 } };
		Data.CurrentFormat = Format.Rotation;
		Data.MyMasterPointHistories.Add(new MasterPointHistory { rankingHistories = { new RankingHistory { rank = 812, score = 31000 } } });
		Data.MyMasterPointHistories.Add(new MasterPointHistory { rankingHistories = { new RankingHistory { rank = 0, score = 0 } } });

		// Start-up: the card rows, then the asset manager.
		foreach (string line in File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "cards.csv")).Skip(1))
		{
			string[] cols = line.Split(',');
			// Each row goes to the card master before its hook, the order the game follows.
			CardMaster.GetInstance().AddCard(cols);
			SVInjector.Wizard_Card_Ctor(cols);
		}
		Dictionary<string, AssetBundleObject> asset_bundles = Cute.Toolbox.ResourcesManager.AssetBundles;
		SVInjector.AssetManager_Ctor(asset_bundles);

		GameObject splash = new GameObject("SplashUI");
		UITexture logo = NGUITools.AddChild<UITexture>(splash);
		logo.height = 200;
		SVInjector.SplashUI_Awake(logo);
		Show("splash");
		UnityEngine.Object.Destroy(splash);

		// My page: the top bar and the page items.
		GameObject page = new GameObject("MyPageMenu");
		MyPageMenu.Instance = page.AddComponent<MyPageMenu>();
		TopBar top_bar = NGUITools.AddChild<TopBar>(page);
		top_bar.NameLabel = NGUITools.AddChild<UILabel>(top_bar.gameObject);
		top_bar.NameLabel.text = PlayerStaticData.UserName;
		MyPageMenu.Instance.TopBar = top_bar;
		MyPageItem[] page_items = { NGUITools.AddChild<MyPageItem>(page), NGUITools.AddChild<MyPageItem>(page), NGUITools.AddChild<MyPageItemBattle>(page) };
		SVInjector.TopBar_Awake(top_bar);
		SVInjector.MyPageMenu_Awake(page_items);
		Show("my page");

		// This clicks the button that the TopBar hook placed as the name label's first child. The
		// second click on the same button closes the panel before the page is hidden.
		top_bar.NameLabel.transform.GetChild(0).GetComponent<UIButton>().Click();
		// Any request the panel sends gets about three seconds to answer.
		Run(3);
		Show("settings panel");
		top_bar.NameLabel.transform.GetChild(0).GetComponent<UIButton>().Click();
		page.SetActive(false);

		// One short battle.
		DataMgr data_mgr = GameMgr.GetIns().GetDataMgr();
		data_mgr.m_BattleType = DataMgr.BattleType.FREE_OR_RANK;
		data_mgr.PlayerClassId = 1;
		data_mgr.EnemyClassId = 3;
		DeckData deck = new DeckData { DeckName = "示例卡组", CardIdList = { 100011010, 100011010, 100111010, 100111010, 100211010, 101011010 } };
		SVInjector.deckSelectEnd_FreeAndRankMatchDeckSelectEnd(deck);
		BattlePlayer player = new BattlePlayer { IsPlayer = true, IsSelfTurn = true, PpTotal = 2 };
		BattlePlayer enemy = new BattlePlayer { PpTotal = 2 };
		// The player's deck is built from the chosen deck's six ids, so the deck counts start at
		// six, and the enemy's at five.
		player.DeckCardList.AddRange(deck.CardIdList.Select(id => new BattleCardBase(id, player)));
		enemy.DeckCardList.AddRange(new[] { 100311010, 100311010, 100321010, 100321010, 100011020 }.Select(id => new BattleCardBase(id, enemy)));
		SVInjector.SBattleLoad_SingleDeckCheat(deck.CardIdList);
		SVInjector.SBattleLoad_InitPlayer(player);
		SVInjector.SBattleLoad_InitEnemy(enemy);
		GameObject battle = new GameObject("Battle");
		UIWidget status_panel = NGUITools.AddChild<UIWidget>(battle);
		SVInjector.PlayerStatusPanelControl_Start(status_panel);
		SVInjector.PlayerStatusPanelControl_SetDeck();
		SVInjector.EnemyStatusPanelControl_SetDeck();
		Show("battle start");

		// Removing index 0 is the draw, so the SetDeck call below sees five cards left.
		BattleCardBase played = player.DeckCardList[0];
		player.DeckCardList.RemoveAt(0);
		SVInjector.TurnEndTimeController_UpdateTimerCountDown(42.5f);
		SVInjector.Wizard_Battle_UI_BattleLogUtility_BuildTextPlay(played);
		SVInjector.PlayerStatusPanelControl_SetDeck();
		SVInjector.PlayerStatusPanelControl_Update();
		Run(1);
		SVInjector.PlayerStatusPanelControl_Update();
		Show("player's turn");
		SVInjector.OperateMgr_PlayerTurnEnd();

		BattleCardBase enemy_card = enemy.DeckCardList[0];
		enemy.DeckCardList.RemoveAt(0);
		SVInjector.OperateMgr_PlayCard(enemy_card, false, new List<BattleCardBase>());
		SVInjector.Wizard_Battle_UI_BattleLogUtility_BuildTextPlay(enemy_card);
		// This assumes the helper frame's three tab buttons are the first UIButtons under the
		// panel, in creation order. Index 1 then picks the opponent's cards tab, and index 2 the
		// class tab.
		UIButton[] helper_buttons = status_panel.transform.GetComponentsInChildren<UIButton>();
		helper_buttons[1].Click();
		Show("opponent's cards");
		helper_buttons[2].Click();
		Show("opponent's class");

		// The result: the game's replay list and detail for this battle, then the result screen.
		BattleMgrBase.GetIns().IsFirst = true;
		GameMgr.GetIns().GetNetworkUserInfoData().OpponentName = "对手";
		// The list item and the detail share battle id 1001, so both describe this one battle.
		Data.ReplayInfo.Items.Add(new ReplayInfoItem { battle_id = "1001", opponent_name = "对手", battle_start_time = DateTime.Now });
		Data.ReplayBattleInfo = new ReplayDetailInfo { battle_id = "1001", deck_format = Format.Rotation, chara_id = 101, opponent_name = "对手", opponent_chara_id = 103 };
		SVInjector.NetworkBattleManagerBase_FinishBattleEffect(BattleMgrBase.BATTLE_RESULT_TYPE.WIN);
		SVInjector.BattleResultNewControl_StartUI(true);
		// The result screen's requests get a second to answer before the battle object is
		// destroyed.
		Run(1);
		UnityEngine.Object.Destroy(battle);

		UILabel deck_name = NGUITools.AddChild<UILabel>(new GameObject("DeckList"));
		SVInjector.DeckListMenuUI_CreateDeckFrame(deck_name, deck.DeckName, deck);
		Show("deck list");
		return 0;
	}
}
