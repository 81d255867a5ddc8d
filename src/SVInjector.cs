/*
 * A singleton holds shared add-on state and exposes static methods that take game objects or
 * values, act on them and mostly return them unchanged. The localization methods cut one language
 * block out of multi-language JSON text and can convert it to simplified Chinese with
 * SenTool.CHT2CHS. The battle methods keep the opponent's deck, hand and class counters on
 * battle_helper_ui up to date and show card voice lines.
 * deckSelectEnd_FreeAndRankMatchDeckSelectEnd stores a deck tag and name, and
 * NetworkBattleManagerBase_FinishBattleEffect later uses them to record the result.
 * Network_Connect_KeepBytes must run before Network_Connect, which decodes the bytes it stored.
 */
using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Wizard;
using Cute;
using Cute.Toolbox;
using UnityEngine;
using LitJson;

namespace MeldeRia
{
	public class SVInjector
	{
		/// <summary>
		/// Created on the first GetInstance call and reused by every static method after that.
		/// </summary>
		private static SVInjector _instance = null;
		
		/// <summary>
		/// These initializers run when the singleton is built, so all six managers exist once
		/// SVInjector is first used.
		/// </summary>
		public SenCfgMgr cfg_mgr = SenCfgMgr.GetInstance();
		public SenResMgr res_mgr = SenResMgr.GetInstance();
		public SenSplashUI splash_ui = SenSplashUI.GetInstance();
		public SenSettingUI setting_ui = SenSettingUI.GetInstance();
		public SenBattleHelperUI battle_helper_ui = SenBattleHelperUI.GetInstance();
		public SenTwoPickHelperUI two_pick_helper_ui = SenTwoPickHelperUI.GetInstance();
		
		/// <summary>
		/// Guards the one-time loading sequence in AssetManager_Ctor.
		/// </summary>
		public bool text_names_loaded = false;
		public bool ver_checked = false;
		/// <summary>
		/// Starts at 0; DeckCreateMenuUI_UseJson returns this value in place of the one it is
		/// given.
		/// </summary>
		public int deck_code_use_json = 0;

		/// <summary>
		/// Filled by Network_Connect_KeepBytes and decoded by Network_Connect.
		/// </summary>
		public byte[] deck_code_bytes = null;
		/// <summary>
		/// Set only for FREE_OR_RANK battles; an empty tag stops results from being recorded at
		/// battle finish.
		/// </summary>
		public string current_selected_deck_tag = "";
		public string current_selected_deck_name = "";
		/// <summary>
		/// A removal request is sent while this is above 0; DestroyMyRoomInfo resets it to 0.
		/// </summary>
		public int current_post_room_id = 0;
		/// <summary>
		/// Sent along with the room error request when DialogBase_Create sees one of its listed
		/// dialog ids.
		/// </summary>
		public int current_join_room_id = 0;

		private SVInjector() {}
		
		public static SVInjector GetInstance()
		{
			if (_instance == null)
			{
				_instance = new SVInjector();
			}
			return _instance;
		}

		/// <summary>
		/// Overwrites the values of target_dic with those from one language block of a loaded text
		/// asset. The block is chosen by the configured language index. Keys in target_dic that the
		/// block lacks keep their current text, and keys found only in the block are ignored.
		/// </summary>
		public static void Wizard_Master_LoadLocalizeJsonAndParseWithRegion(IDictionary<string, string> target_dic, string region, string fileName, bool isTrimKey)
		{
			TextAsset textAsset = Cute.Toolbox.ResourcesManager.LoadObject(fileName, true, false) as TextAsset;
			int language = SenCfgMgr.GetInstance().getCfg().language;
			
			// Indexed by the language setting: 0 and 2 both read the "Cht" block, and 2 differs
			// only in the simplified-Chinese conversion below.
			string[] regions = new string[5] { "Cht", "Chs", "Cht", "Jpn", "Eng" };
			string text = textAsset.ToString();
			// Jumps to the quoted language name and then to the brace that opens its object.
			text = text.Substring(text.IndexOf("\"" + regions[language] + "\""));
			text = text.Substring(text.IndexOf("{"));
            if (language != 3) {
				// The block is taken to end at its first "},", so its values must not hold nested
				// objects.
				text = text.Substring(0, text.IndexOf("},") + 1);
			} else {
				// The Jpn block is cut before the quoted "Kor" key. With text such as },\n"Kor",
				// the two dropped characters are the newline and the comma, so the closing brace
				// is kept.
				text = text.Substring(0, text.IndexOf("\"Kor\"") - 2);
			}
			// Newlines are stripped before LitJson parses the fragment.
			text = text.Replace("\n", "");
			IDictionary dict = JsonMapper.ToObject(text);
			
			// Values are gathered in tmp_dic first because assigning into target_dic while
			// enumerating its Keys would throw InvalidOperationException.
			Dictionary<string, string> tmp_dic = new Dictionary<string, string>();
			foreach (string key in target_dic.Keys)
			{
				string value = dict.Contains(key) ? dict[key].ToString() : target_dic[key];
				tmp_dic.Add(key, value);
			}

			foreach (KeyValuePair<string, string> pair in tmp_dic)
			{
				// Language 2 converts each value to simplified Chinese; every other language
				// copies it as it is.
				if (language == 2)
				{
					target_dic[pair.Key] = SenTool.CHT2CHS(tmp_dic[pair.Key]);
				}
				else
				{
					target_dic[pair.Key] = tmp_dic[pair.Key];
				}
			}
		}

		/// <summary>
		/// Rewrites a localization JSON text so that the caller's region key holds the block of the
		/// configured language. The top-level key is kept, and text shorter than 2 characters is
		/// returned unchanged.
		/// </summary>
		public static string Wizard_LocalizeJson_Parse(string region, string text)
		{
			if (String.IsNullOrEmpty(text) || text.Length < 2)
			{
				return text;
			}

			// These steps compact the text into the form {"X":{"Lang":{...}}}, so the later
			// searches for ":{", "}}}" and "}," match without whitespace in between.
			string s1 = text;
			s1 = s1.Replace("\r\n", "");
			s1 = s1.Replace(": ", ":");
			s1 = Regex.Replace(s1, "{\\s+?\"", "{\"");
			s1 = Regex.Replace(s1, "}\\s+?}", "}}");
			
			string[] regions = new string[5] { "Cht", "Chs", "Cht", "Jpn", "Eng" };
			// With gameVer 1, the Jpn and Eng settings (indexes 3 and 4) read the "Chs" block.
			if (SenCfgMgr.GetInstance().getCfg().gameVer == 1)
			{
				regions[3] = "Chs";
				regions[4] = "Chs";
			}
			// Takes the unquoted top-level key. For {"ab":{..., IndexOf(":{") is 5, so
			// Substring(2, 2) gives "ab".
			string region_string = s1.Substring(2, s1.IndexOf(":{") - 3);
			s1 = s1.Substring(s1.IndexOf("\"" + regions[SenCfgMgr.GetInstance().getCfg().language] + "\""));
			s1 = s1.Substring(s1.IndexOf("{"));
			
			// In this layout the Cht block comes last and ends in "}}}" (block, region, root); the
			// +1 keeps only the block's own brace.
			if (SenCfgMgr.GetInstance().getCfg().gameVer == 1 && regions[SenCfgMgr.GetInstance().getCfg().language] == "Cht")
			{
				s1 = s1.Substring(0, s1.IndexOf("}}}") + 1);
			}
			else if (SenCfgMgr.GetInstance().getCfg().gameVer == 1)
			{
				// For other gameVer 1 languages the block sits before "Cht", so the text is cut at
				// that key and then trimmed at the last comma.
				s1 = s1.Substring(0, s1.IndexOf("\"Cht\""));
				int last_pos = s1.LastIndexOf(",");
				s1 = s1.Substring(0, last_pos);
			}
			else
			{
				s1 = s1.Substring(0, s1.IndexOf("},") + 1);
			}
			
			// For language 2 the conversion runs only when every key is made of ASCII letters,
			// digits or underscores, which the regex checks on all keys joined together. Each
			// value is then replaced inside the JSON text, so every copy of that text changes.
			if (SenCfgMgr.GetInstance().getCfg().language == 2)
			{
                IDictionary dict = JsonMapper.ToObject(s1);
                
				string condstr = "";
				foreach (string key in dict.Keys)
				{
					condstr += key;
				}
				Regex r = new Regex("[^0-9a-zA-Z_]");
				if (!r.IsMatch(condstr))
				{
					foreach (string key in dict.Keys)
					{
						string val = dict[key].ToString();
						if (!String.IsNullOrEmpty(val))
						{
							string newVal = SenTool.CHT2CHS(val);
							s1 = s1.Replace(val, newVal);
						}
					}
				}
			}
			// Wraps the chosen block under the caller's region name. With region_string "ab" and
			// region "Jpn", the result is {"ab":{"Jpn":{...}}}.
			return "{\"" + region_string + "\":{\"" + region + "\":" + s1 + "}}";
		}

		/// <summary>
		/// Passes each mission name through SenStringReplace and writes the result back into the
		/// list entry in place.
		/// </summary>
		public static void MissionInfoDetail_ReadMissionList(JsonData userMissionList)
		{
			for (int i = 0; i < userMissionList.Count; ++i)
			{
				JsonData missionInfo = userMissionList[i];
				string missionName = (string)missionInfo["mission_name"];
				if (CustomPreference._localePref == "Eng")
				{
					missionName = MyEngReplace(missionName);
				}
				else
				{
					missionName = MyJpnReplace(missionName);
				}
				// Wrapping the value in a new JsonData replaces the field in the shared list, so
				// the caller sees the changed names.
				missionInfo["mission_name"] = new JsonData(missionName);
			}
		}

		/// <summary>
		/// Does the same as the mission routine, but for the "achievement_name" field.
		/// </summary>
		public static void MissionInfoDetail_ReadAchievementList(JsonData userAchievementList)
		{
			for (int i = 0; i < userAchievementList.Count; ++i)
			{
				JsonData missionInfo = userAchievementList[i];
				string missionName = (string)missionInfo["achievement_name"];
				if (CustomPreference._localePref == "Eng")
				{
					missionName = MyEngReplace(missionName);
				}
				else
				{
					missionName = MyJpnReplace(missionName);
				}
				missionInfo["achievement_name"] = new JsonData(missionName);
			}
		}
		
		/// <summary>
		/// The second argument is true for the "Eng" locale preference; the third is true when the
		/// language setting is 0.
		/// </summary>
		private static string MyEngReplace(string str)
		{
			return SenResMgr.GetInstance().SenStringReplace(str, true, SenCfgMgr.GetInstance().getCfg().language == 0);
		}

		private static string MyJpnReplace(string str)
		{
			return SenResMgr.GetInstance().SenStringReplace(str, false, SenCfgMgr.GetInstance().getCfg().language == 0);
		}
		
		/// <summary>
		/// On every call, marks each class character with chara_id below 9 as acquired and clears
		/// its new flag.
		/// </summary>
		public static void Wizard_UI_Profile_ClassPageItem_Init()
		{
			for (int i = 0; i < Data.Master.ClassCharacterList.Count; i++)
			{
				ClassCharacterMasterData holder = Data.Master.ClassCharacterList[i];
				if (holder.chara_id < 9)
				{
					holder.Acquired();
					holder.UnsetNew();
				}
			}
		}
		
		/// <summary>
		/// Maps a skin id to the chara_id of the first character below 9 that uses it. When nothing
		/// matches, the skin id comes back unchanged, so a match with chara_id 3 returns 3.
		/// </summary>
		public static int Wizard_UI_Profile_ClassPageItem_OnClickChangeSkinBtn(int skin_id)
		{
			for (int i = 0; i < Data.Master.ClassCharacterList.Count; i++)
			{
				ClassCharacterMasterData holder = Data.Master.ClassCharacterList[i];
				if (holder.chara_id < 9 && holder.skin_id == skin_id)
				{
					return holder.chara_id;
				}
			}
			return skin_id;
		}
		
		/// <summary>
		/// Loads the named asset through res_mgr only when it resolves to a non-empty path; an
		/// empty name or an unknown path does nothing.
		/// </summary>
		public static void Cute_ResourcesManager_LoadObject(string objectName, bool isServerResources, bool isIfFindLoad)
		{
			if (String.IsNullOrEmpty(objectName)) return;
			string assetPath = GetInstance().res_mgr.GetAssetPath(objectName);
			if (!String.IsNullOrEmpty(assetPath))
			{
				GetInstance().res_mgr.LoadAsset(objectName, assetPath, false);
			}
		}
		
		public static UnityEngine.Object Cute_AssetManager_LoadObjectByAssetName(UnityEngine.Object obj, string asset_name, string object_name)
		{
			return obj;
		}

		public static UnityEngine.Object Cute_AssetManager_LoadObjectByObjectName(UnityEngine.Object obj, string object_name)
		{
			return obj;
		}

		public static void SplashUI_Awake(UITexture logo)
		{
			GetInstance().splash_ui.CreateSplash(logo);
		}
		
		/// <summary>
		/// Each time the top bar wakes it builds the settings UI, sends the sign-in and master-rank
		/// requests, starts the battle record download, then reloads the battle records.
		/// </summary>
		public static void TopBar_Awake(TopBar top_bar)
		{
			GetInstance().setting_ui.CreateSettingUI(top_bar.NameLabel);
			SenHttpMgr.GetInstance().SendSignInRequest();
			SenHttpMgr.GetInstance().SendMasterRankRequest(top_bar);
			SenHttpMgr.GetInstance().SendAllBattleRecordsRequest();
			SenSavMgr.GetInstance().loadBattleRecords();
		}
		
		public static void MyPageMenu_Awake(MyPageItem[] m_items)
		{
			GetInstance().setting_ui.my_page_items = m_items;
		}
		
		/// <summary>
		/// This method and the next two change their answer only when allConllection is 1;
		/// otherwise they return the default value.
		/// </summary>
		public static int CardAllListUI_GetFilteringIDList()
		{
			if (GetInstance().cfg_mgr.getCfg().allConllection == 1)
			{
				return 0;
			}
			return 1;
		}
		
		public static bool CardDetailUI_UpdateCardImage(bool origin_flag)
		{
			if (GetInstance().cfg_mgr.getCfg().allConllection == 1)
			{
				return false;
			}
			return origin_flag;
		}
		
		public static int CardAllListUI_UpdateEvolutionButton()
		{
			if (GetInstance().cfg_mgr.getCfg().allConllection == 1)
			{
				return -1;
			}
			return 0;
		}

		/// <summary>
		/// Returns 1 only when replayShowCard is 1 and the current battle is a replay.
		/// </summary>
		public static int GameMgr_CreateBattleMgr()
		{
			if (GetInstance().cfg_mgr.getCfg().replayShowCard == 1)
			{
				if (!GameMgr.GetIns().IsReplayBattle)
				{
					return 0;
				}
				return 1;
			}
			return 0;
		}
		
		/// <summary>
		/// Forces true only for replays with replayShowCard on; in every other case the incoming
		/// flag passes through.
		/// </summary>
		public static bool GameMgr_get_IsAdminWatch(bool b)
		{
			if (GetInstance().cfg_mgr.getCfg().replayShowCard == 1)
			{
				if (!GameMgr.GetIns().IsReplayBattle)
				{
					return b;
				}
				return true;
			}
			return b;
		}

		/// <summary>
		/// exFont overrides everything. With gameVer 0, a fontIndex of 0 to 2 picks from three
		/// names and anything above 2 falls back to the first. Other game versions have two names
		/// and fall back to "W7" above 1.
		/// </summary>
		public static string Global_Gamefont()
		{
			if (SenCfgMgr.exFont)
			{
				return "Sen";
			}
			if (GetInstance().cfg_mgr.getCfg().gameVer == 0)
			{
				if (GetInstance().cfg_mgr.getCfg().fontIndex > 2)
					return "TT0818M";
				return (new string[]{ "TT0818M", "dfpt_w7_0", "A-OTF-KaiminTuStd-Bold" })[GetInstance().cfg_mgr.getCfg().fontIndex];
			}
			if (GetInstance().cfg_mgr.getCfg().fontIndex > 1)
				return "W7";
			return (new string[]{ "W7", "A-OTF-KaiminTuStd-Bold" })[GetInstance().cfg_mgr.getCfg().fontIndex];
		}
		
		/// <summary>
		/// Follows the same choice as Global_Gamefont but loads Font objects, with resource paths
		/// for gameVer other than 0. The font passed in is never returned.
		/// </summary>
		public static Font UILabel_OnInit(Font font)
		{
			if (SenCfgMgr.exFont)
			{
				return Cute.Toolbox.ResourcesManager.LoadObject<Font>("Font/Sen", true, false);
			}
			if (GetInstance().cfg_mgr.getCfg().gameVer == 0)
			{
				if (GetInstance().cfg_mgr.getCfg().fontIndex > 2)
					return UnityEngine.Resources.Load<Font>("TT0818M");
				return UnityEngine.Resources.Load<Font>((new string[]{ "TT0818M", "dfpt_w7_0", "A-OTF-KaiminTuStd-Bold"})[GetInstance().cfg_mgr.getCfg().fontIndex]);
			}
			if (GetInstance().cfg_mgr.getCfg().fontIndex > 1)
				return UnityEngine.Resources.Load<Font>("Fonts/Chs/W7");
			return UnityEngine.Resources.Load<Font>((new string[]{ "Fonts/Chs/W7", "Fonts/Jpn/A-OTF-KaiminTuStd-Bold"})[GetInstance().cfg_mgr.getCfg().fontIndex]);
		}

		public static int BattleMgrBase_CreateBackgroundId(int field_id)
		{
			// Range(int, int) excludes its upper bound, so the result is 1 to 11. Values 1 to 10
			// are returned as they are.
			int background_id = UnityEngine.Random.Range(1, 12);
			if (background_id > 10)
			{
				// A roll of 11 (1 in 11) becomes 17, 21 or 15, each with a one-in-three chance.
				background_id = 17;
				int rnd = UnityEngine.Random.Range(0, 3);
				if (rnd == 1)
				{
					background_id = 21;
				} else if (rnd == 2) {
					background_id = 15;
				}
				if (SenCfgMgr.GetInstance().getCfg().gameVer == 0)
				{
					UnityEngine.Random.Range(0, 2);
				}
			}
			return background_id;
		}
		
		public static void Wizard_Card_Ctor(string[] columns)
		{
			// The first column is the card id; int.Parse throws FormatException when it is not
			// numeric, and an empty row is skipped.
			if (columns.Length != 0)
			{
				int cardId = int.Parse(columns[0]);
				SenResMgr.GetInstance().SetCardParam(cardId, columns);
			}
		}

		/// <summary>
		/// Stores the asset bundle dictionary on every call. The loading sequence runs only on the
		/// first call. The flag is set before loading, so a failing step is not retried.
		/// </summary>
		public static void AssetManager_Ctor(Dictionary<string, AssetBundleObject> dic)
		{
			SVInjector _inst = GetInstance();
			_inst.res_mgr.asset_bundle_dic = dic;
			if (!_inst.text_names_loaded)
			{
				_inst.text_names_loaded = true;
				_inst.res_mgr.RegisterAssets();
				_inst.res_mgr.LoadJsonText();
				_inst.res_mgr.LoadReplaceText();
				SenSavMgr.GetInstance().loadSav();
				// Writes an empty file at replays/null.
				SenTool.WriteToFile("replays/null", "", false);
			}
		}

		public static IList<int> SBattleLoad_SingleDeckCheat(IList<int> deck_list)
		{
			GetInstance().battle_helper_ui.InitMyDeck(deck_list);
			return deck_list;
		}

		public static void SBattleLoad_InitPlayer(BattlePlayer player)
		{
			GetInstance().battle_helper_ui.battle_player = player;
		}
		
		/// <summary>
		/// Clears the previous match's tracking after storing the enemy and before seeding the
		/// enemy deck, so old counts do not carry over.
		/// </summary>
		public static void SBattleLoad_InitEnemy(BattlePlayer enemy)
		{
			GetInstance().battle_helper_ui.battle_enemy = enemy;
			GetInstance().battle_helper_ui.ClearBattleData();
			IList<int> enemy_deck_card_list = new List<int>();
			foreach (BattleCardBase card in enemy.DeckCardList)
			{
				enemy_deck_card_list.Add(card.CardId);
			}
			GetInstance().battle_helper_ui.InitEnemyDeck(enemy_deck_card_list);
		}

		public static void Common_WriteLog()
		{
		}
		
		public static void Common_UITest(UIWidget title)
		{
		}

		public static void PlayerStatusPanelControl_Start(UIWidget panel_widget)
		{
			GetInstance().battle_helper_ui.SetRootWidget(panel_widget);
		}
		
		public static void PlayerStatusPanelControl_SetDeck()
		{
			GetInstance().battle_helper_ui.UpdateMyDeck();
		}
		
		public static void EnemyStatusPanelControl_SetDeck()
		{
			GetInstance().battle_helper_ui.UpdateEnemyDeck();
		}
		
		public static void PlayerStatusPanelControl_Update()
		{
			// Passes DateTime ticks, counted in 100-nanosecond units.
			DateTime dt = TimeUtil.GetAbsoluteTime();
			GetInstance().battle_helper_ui.TickUpdate(dt.Ticks);
		}
		
		/// <summary>
		/// Handles only the opponent's plays. A card found by name in the tracked hand reduces the
		/// hand count; otherwise it reduces the deck count for its id. Both counts are clamped at
		/// 0. The card is then recorded as played and the class data refreshes.
		/// </summary>
		public static void OperateMgr_PlayCard(BattleCardBase card, bool isPlayer, List<BattleCardBase> selectCards)
		{
			if (!isPlayer)
			{
				var hand_card_dic = GetInstance().battle_helper_ui.enemy_hand_card_dic;
				string card_name = CardMaster.GetInstance().GetCardParameterFromId(card.CardId).CardName;
				if (hand_card_dic.ContainsKey(card_name))
				{
					hand_card_dic[card_name] -= 1;
					if (hand_card_dic[card_name] < 0)
					{
						hand_card_dic[card_name] = 0;
					}
					GetInstance().battle_helper_ui.AddEnemyHandCard(0);
				}
				else
				{
					var deck_card_dic = GetInstance().battle_helper_ui.enemy_deck_card_dic;
					if (deck_card_dic.ContainsKey(card.CardId))
					{
						deck_card_dic[card.CardId] -= 1;
						if (deck_card_dic[card.CardId] < 0)
						{
							deck_card_dic[card.CardId] = 0;
						}
					}
				}
				GetInstance().battle_helper_ui.AddEnemyPlayCard(card.CardId);
				GetInstance().battle_helper_ui.UpdateEnemyClassData();
			}
		}
		
		public static void OperateMgr_Attack(BattleCardBase attackCard, BattleCardBase targetCard, bool isPlayer)
		{
		}

		public static void OperateMgr_EvolutionCard(BattleCardBase card, bool isPlayer, List<BattleCardBase> selectCards)
		{
			if (card == null) return;
			if (SenCfgMgr.GetInstance().getCfg().showCardWords == 0) return;
			int cardId = card.CardId;
			// Odd ids are lowered to the even id before them, so 101 and 100 share the same voice
			// lines.
			cardId = cardId % 2 == 1 ? (cardId - 1) : cardId;
			string str = SenResMgr.GetInstance().GetCardWords(cardId + "", "Evolution");
			if (!String.IsNullOrEmpty(str))
			{
				GetInstance().battle_helper_ui.UpdateCardWords(str, 3.5f);
			}
		}

		/// <summary>
		/// Clears tracking on the result screen whether the battle was won or lost.
		/// </summary>
		public static void BattleResultNewControl_StartUI(bool win)
		{
			GetInstance().battle_helper_ui.ClearBattleData();
		}

		/// <summary>
		/// A card added to the opponent's deck raises its count, or is inserted with a count of 1.
		/// </summary>
		public static void Wizard_Battle_UI_BattleLogUtility_BuildTextAddDeck(BattleCardBase addCard)
		{
			if (!addCard.SelfBattlePlayer.IsPlayer)
			{
				var deck_card_dic = GetInstance().battle_helper_ui.enemy_deck_card_dic;
				if (deck_card_dic.ContainsKey(addCard.CardId))
				{
					deck_card_dic[addCard.CardId]++;
				}
				else
				{
					deck_card_dic.Add(addCard.CardId, 1);
				}
				GetInstance().battle_helper_ui.UpdateEnemyClassData();
			}
		}
		
		/// <summary>
		/// Tokens drawn and cards returned to the opponent's hand go into hand tracking.
		/// </summary>
		public static void Wizard_Battle_UI_BattleLogUtility_BuildTextDrawToken(BattleCardBase addCard)
		{
			if (!addCard.SelfBattlePlayer.IsPlayer)
			{
				GetInstance().battle_helper_ui.AddEnemyHandCard(addCard.CardId);
				GetInstance().battle_helper_ui.UpdateEnemyClassData();
			}
		}
		
		public static void Wizard_Battle_UI_BattleLogManager_AddLogSkillReturnCard(List<BattleCardBase> returnCards)
		{
			foreach (BattleCardBase c in returnCards)
			{
				if (!c.SelfBattlePlayer.IsPlayer)
				{
					GetInstance().battle_helper_ui.AddEnemyHandCard(c.CardId);
					GetInstance().battle_helper_ui.UpdateEnemyClassData();
				}
			}
		}

		/// <summary>
		/// On an opponent evolution, adds a spell-charge amount to witch_boost_count when the
		/// card's timing, skill and option all match. Any empty field returns before the refresh.
		/// </summary>
		public static void Wizard_Battle_UI_BattleLogManager_AddLogEvolution(BattleCardBase card)
		{
			if (!card.SelfBattlePlayer.IsPlayer)
			{
				string skill = card.BaseParameter.Skill;
				string option = card.BaseParameter.SkillOption;
				string timing = card.BaseParameter.SkillTiming;
				if (String.IsNullOrEmpty(skill) || String.IsNullOrEmpty(option) || String.IsNullOrEmpty(timing)) return;
				if (timing.Contains("when_evolve") && skill.Contains("spell_charge") && option.Contains("add_charge="))
				{
					int value = 0;
					try
					{
						// Reads only the single character after "add_charge=", which is 11
						// characters long. "add_charge=2" adds 2, and "add_charge=10" adds only 1.
						value = int.Parse(option.Substring(option.IndexOf("add_charge=") + 11, 1));
					}
					catch {}
					GetInstance().battle_helper_ui.witch_boost_count += value;
				}
				GetInstance().battle_helper_ui.UpdateEnemyClassData();
			}
		}

		public static void Wizard_Battle_UI_BattleLogManager_AddLogSkillEvolution(List<BattleCardBase> evolveCards)
		{
			foreach (BattleCardBase c in evolveCards)
			{
				if (!c.SelfBattlePlayer.IsPlayer)
				{
					GetInstance().battle_helper_ui.UpdateEnemyClassData();
				}
			}
		}

		public static void Wizard_SystemText_Get(string key, Dictionary<string, string> text_dic)
		{
		}

		public static void Wizard_Battle_UI_BattleLogUtility_BuildTextTimingOther(BattleCardBase addCard)
		{
			bool isP = addCard.SelfBattlePlayer.IsPlayer;
		}

		/// <summary>
		/// The four listed card ids set witch_boost_count to 5 and call ClearHandCard(0). Other
		/// cards add their when_play charge amount.
		/// </summary>
		public static void Wizard_Battle_UI_BattleLogUtility_BuildTextTimingWhenPlay(BattleCardBase addCard)
		{
			if (!addCard.SelfBattlePlayer.IsPlayer)
			{
				int cardId = addCard.BaseParameter.CardId;
				if (cardId == 103341010 || cardId == 103341011 || cardId == 704341010 || cardId == 704341011)
				{
					GetInstance().battle_helper_ui.witch_boost_count = 5;
					GetInstance().battle_helper_ui.ClearHandCard(0);
				}
				else
				{
					string skill = addCard.BaseParameter.Skill;
					string option = addCard.BaseParameter.SkillOption;
					string timing = addCard.BaseParameter.SkillTiming;
					if (String.IsNullOrEmpty(skill) || String.IsNullOrEmpty(option) || String.IsNullOrEmpty(timing)) return;
					if (timing.Contains("when_play") && skill.Contains("spell_charge") && option.Contains("add_charge="))
					{
						int value = 0;
						try
						{
							value = int.Parse(option.Substring(option.IndexOf("add_charge=") + 11, 1));
						}
						catch {}
						GetInstance().battle_helper_ui.witch_boost_count += value;
					}
				}
				GetInstance().battle_helper_ui.UpdateEnemyClassData();
			}
		}

		/// <summary>
		/// Adds the when_destroy charge amount. ClearHandCard(1) runs for the two listed ids only
		/// when that charge condition does not match.
		/// </summary>
		public static void Wizard_Battle_UI_BattleLogUtility_BuildTextTimingWhenDestroy(BattleCardBase addCard)
		{
			if (!addCard.SelfBattlePlayer.IsPlayer)
			{
				string skill = addCard.BaseParameter.Skill;
				string option = addCard.BaseParameter.SkillOption;
				string timing = addCard.BaseParameter.SkillTiming;
				if (String.IsNullOrEmpty(skill) || String.IsNullOrEmpty(option) || String.IsNullOrEmpty(timing)) return;
				if (timing.Contains("when_destroy") && skill.Contains("spell_charge") && option.Contains("add_charge="))
				{
					int value = 0;
					try
					{
						value = int.Parse(option.Substring(option.IndexOf("add_charge=") + 11, 1));
					}
					catch {}
					GetInstance().battle_helper_ui.witch_boost_count += value;
				}
				else if (addCard.BaseParameter.CardId == 105341010 || addCard.BaseParameter.CardId == 105341011)
				{
					GetInstance().battle_helper_ui.ClearHandCard(1);
				}
				GetInstance().battle_helper_ui.UpdateEnemyClassData();
			}
		}

		public static void Wizard_Battle_UI_BattleLogUtility_BuildTextDestroy(BattleCardBase destroyedCard)
		{
		}

		public static void Wizard_Battle_UI_BattleLogUtility__BuildAttackDestroyText(BattleCardBase attackedCard)
		{
		}

		/// <summary>
		/// For opponent plays, any non-unit card raises dragon_task_count, spells raise
		/// witch_boost_count and MANARIA cards raise witch_manaria_count. A when_play charge amount
		/// is added after that.
		/// </summary>
		public static void Wizard_Battle_UI_BattleLogUtility_BuildTextPlay(BattleCardBase addCard)
		{
			if (!addCard.SelfBattlePlayer.IsPlayer)
			{
				if (!addCard.IsUnit)
				{
					GetInstance().battle_helper_ui.dragon_task_count++;
				}
				if (addCard.IsSpell)
				{
					GetInstance().battle_helper_ui.witch_boost_count++;
				}
				if (addCard.Tribe == CardBasePrm.TribeType.MANARIA)
				{
					GetInstance().battle_helper_ui.witch_manaria_count++;
				}

				string skill = addCard.BaseParameter.Skill;
				string option = addCard.BaseParameter.SkillOption;
				string timing = addCard.BaseParameter.SkillTiming;
				if (!String.IsNullOrEmpty(skill) && !String.IsNullOrEmpty(option) && !String.IsNullOrEmpty(timing) && timing.Contains("when_play") && skill.Contains("spell_charge") && option.Contains("add_charge="))
				{
					int value = 0;
					try
					{
						value = int.Parse(option.Substring(option.IndexOf("add_charge=") + 11, 1));
					}
					catch {}
					GetInstance().battle_helper_ui.witch_boost_count += value;
				}
				GetInstance().battle_helper_ui.UpdateEnemyClassData();
			}
			// Update CardWords
			if (SenCfgMgr.GetInstance().getCfg().showCardWords == 0) return;
			int cardId = addCard.CardId;
			cardId = cardId % 2 == 1 ? (cardId - 1) : cardId;
			string str = SenResMgr.GetInstance().GetCardWords(cardId + "", "Play");
			if (!String.IsNullOrEmpty(str))
			{
				GetInstance().battle_helper_ui.UpdateCardWords(str, 0.8f);
			}
		}
		
		/// <summary>
		/// Counts damage taken by the opponent's cards with ids below 10 during the opponent's own
		/// turn.
		/// </summary>
		public static void Wizard_Battle_UI_BattleLogUtility_BuildTextDamage(BattleCardBase damageBefore, BattleCardBase damageAfter)
		{
			if (!damageBefore.SelfBattlePlayer.IsPlayer)
			{
				if (damageAfter.SelfBattlePlayer.IsSelfTurn)
				{
					if (damageBefore.CardId < 10)
					{
						GetInstance().battle_helper_ui.vampire_self_damage_count++;
						GetInstance().battle_helper_ui.UpdateEnemyClassData();
					}
				}
			}
		}
		
		public static void TwoPickCardSelectBase_Init(UILabel root_label)
		{
			GetInstance().two_pick_helper_ui.Draw2PickHelperUI(root_label);
		}

		/// <summary>
		/// With show2PDeckType set to 1, returns 1 only for EVO_CHARA cards, after lowering odd ids
		/// to even; otherwise every card returns 1.
		/// </summary>
		public static int CostCurveUI_Add(int cardId)
		{
			if (GetInstance().cfg_mgr.getCfg().show2PDeckType == 1)
			{
				int cid = cardId;
				if (cid % 2 == 1) cid--;
				if (GameMgr.GetIns().GetDataMgr().GetAllPrm(cid).GetCharaType() == CardBasePrm.CharaType.EVO_CHARA)
				{
					return 1;
				}
				return 0;
			}
			return 1;
		}

		/// <summary>
		/// These three methods store two-pick state on the helper UI and pass their argument back.
		/// </summary>
		public static CardBasePrm.ClanType TwoPickCardSelectBase_Init_GetClassId(CardBasePrm.ClanType class_id)
		{
			GetInstance().two_pick_helper_ui.current_class_clan = class_id;
			return class_id;
		}

		public static List<int> TwoPickCardSelectBase_Init_GetSelectList(List<int> select_list)
		{
			GetInstance().two_pick_helper_ui.selected_card_ids = select_list;
			return select_list;
		}

		public static int TwoPickCardSelectBase_CardSet_UpdateScore(int card_id, int index)
		{
			GetInstance().two_pick_helper_ui.UpdateTwoPickScore(index, card_id);
			return card_id;
		}

		/// <summary>
		/// Passes the remaining time to the helper UI; OperateMgr_PlayerTurnEnd resets it to 0.
		/// </summary>
		public static float TurnEndTimeController_UpdateTimerCountDown(float t)
		{
			SenBattleHelperUI.GetInstance().UpdateThinkingTime(t);
			return t;
		}

		public static float TurnEndTimeController_GetMaxSecond(float t)
		{
			return t;
		}

		public static void OperateMgr_PlayerTurnEnd()
		{
			SenBattleHelperUI.GetInstance().UpdateThinkingTime(0);
		}

		/// <summary>
		/// Shows an attack voice line only for the player's own cards, using the even-id lookup.
		/// </summary>
		public static void Wizard_Battle_View_BattlePlayerView_DragArrowStart(BattleMgrBase battleMgr, BattleCardBase attackCard, GameObject arrowHead)
		{
			if (attackCard.SelfBattlePlayer.IsPlayer)
			{
				if (SenCfgMgr.GetInstance().getCfg().showCardWords == 0) return;
				int cardId = attackCard.CardId;
				cardId = cardId % 2 == 1 ? (cardId - 1) : cardId;
				string str = SenResMgr.GetInstance().GetCardWords(cardId + "", "Attack");
				if (!String.IsNullOrEmpty(str))
				{
					GetInstance().battle_helper_ui.UpdateCardWords(str, 0.1f);
				}
			}
		}

		/// <summary>
		/// Looks up the destroy voice line by the card id unchanged, and only when the view and its
		/// card info exist.
		/// </summary>
		public static void Wizard_Battle_View_Vfx_DestroyInPlayCardVfx_Ctor(Wizard.Battle.View.BattleCardView targetToDestroyView)
		{
			if (targetToDestroyView != null && targetToDestroyView.CardInfo != null)
			{
				if (SenCfgMgr.GetInstance().getCfg().showCardWords == 0) return;
				int cardId = targetToDestroyView.CardInfo.CardId;
				string str = SenResMgr.GetInstance().GetCardWords(cardId + "", "Destroy");
				if (!String.IsNullOrEmpty(str))
				{
					GetInstance().battle_helper_ui.UpdateCardWords(str, 1.8f);
				}
			}
		}

		public static GetDeckDataFromCodeTask DeckCreateMenuUI_OnClickDeckCode(GetDeckDataFromCodeTask task)
		{
			return task;
		}			

		/// <summary>
		/// Ignores the incoming value and returns the stored setting.
		/// </summary>
		public static int DeckCreateMenuUI_UseJson(int use)
		{
			return GetInstance().deck_code_use_json;
		}

		public static byte[] Network_Connect_KeepBytes(byte[] bs)
		{
			GetInstance().deck_code_bytes = bs;
			return bs;
		}

		/// <summary>
		/// Responses containing "data_headers" pass through. Any other text is replaced by the
		/// bytes kept earlier, decoded as UTF-8. GetString throws ArgumentNullException if no bytes
		/// were kept.
		/// </summary>
		public static string Network_Connect(string text)
		{
			if (text.Contains("data_headers"))
			{
				return text;
			}
			return Encoding.UTF8.GetString(GetInstance().deck_code_bytes);
		}

		public static void MyPageItemBattle_OnPushRankMatch()
		{
			SenHttpMgr.GetInstance().SendMasterTenThousandRequest();
		}

		/// <summary>
		/// Appends a yellow NGUI-colored tag only in master rank for the current format. A limit of
		/// 1234 appends "[ffff00][label:1234][-]"; a limit of 0 or less shows the two_pick_text_2
		/// string instead.
		/// </summary>
		public static string RankMatchUI_RankGage_UpdateStatusWithLoad(string text)
		{
			SenResMgr _resmgr = SenResMgr.GetInstance();
			if (Data.CurrentFormat == Format.STANDARD && PlayerStaticData.IsMasterRank(Format.STANDARD))
			{
				int sum = _resmgr.ten_thousand_limit;
				if (sum > 0)
				{
					text += "[ffff00][" + _resmgr.GetJsonString("master_rank_text_0") + ":" + sum + "][-]";
				} else {
					text = text + "[ffff00][" + _resmgr.GetJsonString("master_rank_text_0") + ":" + _resmgr.GetJsonString("two_pick_text_2") + "][-]";
				}
			}
			else if (Data.CurrentFormat == Format.UNLIMITED && PlayerStaticData.IsMasterRank(Format.UNLIMITED))
			{
				int sum = _resmgr.ten_thousand_nolimit;
				if (sum > 0)
				{
					text += "[ffff00][" + _resmgr.GetJsonString("master_rank_text_0") + ":" + sum + "][-]";
				} else {
					text = text + "[ffff00][" + _resmgr.GetJsonString("master_rank_text_0") + ":" + _resmgr.GetJsonString("two_pick_text_2") + "][-]";
				}
			}
			return text;
		}

		/// <summary>
		/// When senDestruct is on, runs the main count on the owned amount minus 3. It returns 0 if
		/// the result is positive and 999999 otherwise. Owning 4 with no partner copies gives 1, so
		/// 0 is returned. The indexer throws KeyNotFoundException for a card the user does not own.
		/// </summary>
		public static int CardAllListUI_updateDestructDict_3(int card_sum, int card_id)
		{
			if (SenCfgMgr.GetInstance().getCfg().senDestruct == 0)
			{
				return card_sum;
			}
			if (CardAllListUI_updateDestructDict(GameMgr.GetIns().GetDataMgr().GetUserOwnCardData()[card_id] - 3, card_id) > 0)
			{
				return 0;
			}
			return 999999;
		}

		/// <summary>
		/// Only owned even ids of rarity 2 or lower that can be dismantled get a count; everything
		/// else returns 0. The result is card_sum + 3 when the partner id card_id + 1 is owned 3 or
		/// more times. Otherwise it is card_sum + next_sum, so card_sum 2 with next_sum 1 gives 5 -
		/// 2 = 3.
		/// </summary>
		public static int CardAllListUI_updateDestructDict(int card_sum, int card_id)
		{
			if (SenCfgMgr.GetInstance().getCfg().senDestruct == 0)
			{
				return card_sum;
			}
			if (card_id % 2 == 0 && GameMgr.GetIns().GetDataMgr().GetUserOwnCardData().ContainsKey(card_id))
			{
				CardMaster.CardParameter prm = CardMaster.GetInstance().GetCardParameterFromId(card_id);
				if (prm.Rarity > 2)
				{
					return 0;
				}
				if (prm.IsNotCraftDestruct)
				{
					return 0;
				}
				int next_sum = 0;
				if (GameMgr.GetIns().GetDataMgr().GetUserOwnCardData().ContainsKey(card_id + 1))
				{
					next_sum = GameMgr.GetIns().GetDataMgr().GetUserOwnCardData()[card_id + 1];
				}
				int destruct_sum = card_sum + 3;
				if (next_sum >= 3)
				{
					return destruct_sum;
				}
				int expect_sum = 3 - next_sum;
				return destruct_sum - expect_sum;
			}
			return 0;
		}

		/// <summary>
		/// The label text is always set. The deck frame is added only when showDeckMatches is above
		/// 0, keyed by an MD5 tag of the card list.
		/// </summary>
		public static void DeckListMenuUI_CreateDeckFrame(UILabel name_label, string deck_name, DeckData deck)
		{
			name_label.text = deck_name;
			if (SenCfgMgr.GetInstance().getCfg().showDeckMatches > 0)
			{
				SenDeckFrameUI.GetInstance().CreateDeckFrameUI(name_label, SenResMgr.GetInstance().DeckCardListToMD5(deck.GetCardIdList()), deck.GetDeckName());
			}
		}
		
		/// <summary>
		/// Other battle types leave the earlier tag and name in place.
		/// </summary>
		public static void deckSelectEnd_FreeAndRankMatchDeckSelectEnd(DeckData deck)
		{
			if (GameMgr.GetIns().GetDataMgr().m_BattleType == DataMgr.BattleType.FREE_OR_RANK)
			{
				GetInstance().current_selected_deck_tag = SenResMgr.GetInstance().DeckCardListToMD5(deck.GetCardIdList());
				GetInstance().current_selected_deck_name = deck.GetDeckName();
			}
		}

		/// <summary>
		/// Records local results by deck name and online results by deck tag. It also records
		/// first-or-second class stats for both sides; the opponent is counted as winning whenever
		/// the result is not WIN. It then fetches the replay list, takes the first replay against
		/// the same opponent name, loads its detail and sends the battle record.
		/// </summary>
		public static BattleMgrBase.BATTLE_RESULT_TYPE NetworkBattleManagerBase_FinishBattleEffect(BattleMgrBase.BATTLE_RESULT_TYPE result)
		{
			if (GameMgr.GetIns().GetDataMgr().m_BattleType == DataMgr.BattleType.FREE_OR_RANK
			    && !String.IsNullOrEmpty(GetInstance().current_selected_deck_tag))
			{
				bool win = result == BattleMgrBase.BATTLE_RESULT_TYPE.WIN;
				if (!String.IsNullOrEmpty(GetInstance().current_selected_deck_name))
				{
					SenSavMgr.GetInstance().UpdateLocalDeckMatches(GetInstance().current_selected_deck_name, win);
				}
				SenSavMgr.GetInstance().UpdateOnlineDeckMatches(GetInstance().current_selected_deck_tag, win);
				SenSavMgr.GetInstance().UpdatePlayerClassFirstData(GameMgr.GetIns().GetDataMgr().GetPlayerClassId(), BattleMgrBase.GetIns().IsFirst, result == BattleMgrBase.BATTLE_RESULT_TYPE.WIN);
				SenSavMgr.GetInstance().UpdateOpponentClassFirstData(GameMgr.GetIns().GetDataMgr().GetEnemyClassId(), !BattleMgrBase.GetIns().IsFirst, result != BattleMgrBase.BATTLE_RESULT_TYPE.WIN);
				
				// These values are copied into locals so the network callbacks, which run later,
				// use this battle's data even if the fields change.
				string enemy_name = GameMgr.GetIns().GetNetworkUserInfoData().GetOpponentName();
				string deck_tag = GetInstance().current_selected_deck_tag;
				bool is_first = BattleMgrBase.GetIns().IsFirst;
				if (!String.IsNullOrEmpty(enemy_name))
				{
					ReplayInfoTask replayInfoTask = new ReplayInfoTask();
					replayInfoTask.SetParameter();
					NetworkManager.StartCoroutine(NetworkManager.Connect(replayInfoTask, delegate (NetworkTask.ResultCode r)
						{
							ReplayInfoItem current_rep = null;
							foreach (ReplayInfoItem detail in Data.ReplayInfo.Items)
							{
								if (detail.opponent_name == enemy_name)
								{
									current_rep = detail;
									break;
								}
							}
							if (current_rep != null)
							{
								ReplayDetailTask replayDetailTask = new ReplayDetailTask();
								replayDetailTask.SetParameter(PlayerStaticData.UserViewerID, current_rep.battle_id);
								NetworkManager.StartCoroutine(NetworkManager.Connect(replayDetailTask, delegate (NetworkTask.ResultCode dr)
									{
										SenHttpMgr.GetInstance().SendBattleRecordRequest(current_rep.battle_start_time, deck_tag, win, is_first);
									}, null, null, true, false, true));
							}
						}, null, null, true, false, true));
				}
			}
			return result;
		}

		/// <summary>
		/// Counts every card opened and those with rarity above 3. sum / 8 is integer division, so
		/// 80 cards give 10 and 15 cards give 1.
		/// </summary>
		public static PackOpenDetail GachaUI_OnPackOpenRequestFinished(PackOpenDetail data)
		{
			int sum = 0;
			int legend_sum = 0;
			foreach (CardPack pack in data.pack_list)
			{
				sum++;
				if (CardMaster.GetInstance().GetCardParameterFromId(pack.card_id).Rarity > 3)
				{
					legend_sum++;
				}
			}
			SenSavMgr.GetInstance().UpdateCardPackSum(sum / 8, legend_sum);
			return data;
		}

		public static void MyPageItemShop_Show(UIButton cardpack_button)
		{
			if (SenCfgMgr.GetInstance().getCfg().showLegendSums == 1)
			{
				SenShopUI.GetInstance().CreateCardPackButtonUI(cardpack_button);
			}
		}

		/// <summary>
		/// Keeps the parsed replay detail on the battle helper and passes it on.
		/// </summary>
		public static JsonData Wizard_ReplayDetailTask_Parse(JsonData data)
		{
			SenBattleHelperUI.GetInstance().current_replay_data = data;
			return data;
		}

		/// <summary>
		/// The room UI shows only when a connect controller exists in JOIN mode; otherwise it is
		/// hidden.
		/// </summary>
		public static void Wizard_RoomMatch_RoomBase_AttachEvent(UILabel root_widget)
		{
			if (Wizard.RoomMatch.RoomBase.ConnectController != null
			    && Wizard.RoomMatch.RoomBase.ConnectController.Mode == Wizard.RoomMatch.RoomConnectController.eMODE.JOIN)
			{
				SenRoomUI.GetInstance().CreateRoomUI(root_widget);
			}
			else
			{
				SenRoomUI.GetInstance().HideRoomUI(root_widget);
			}
		}

		/// <summary>
		/// Resets to 0 after the request so the same room is not removed twice.
		/// </summary>
		public static void Wizard_RoomMatch_RoomBase_DestroyMyRoomInfo()
		{
			if (GetInstance().current_post_room_id > 0)
			{
				SenHttpMgr.GetInstance().SendRemoveRoomRequest(GetInstance().current_post_room_id);
			}
			GetInstance().current_post_room_id = 0;
		}

		public static void Wizard_RoomMatch_RoomBase_OnMatchingStart()
		{
			if (GetInstance().current_post_room_id > 0)
			{
				SenHttpMgr.GetInstance().SendRemoveRoomRequest(GetInstance().current_post_room_id);
			}
		}

		public static void UIManager_ApplicationQuit(Action action)
		{
		}

		/// <summary>
		/// When senHeader is 1, overwrites three header values with fixed strings before the task
		/// is returned.
		/// </summary>
		public static NetworkTask Network_Header_Modify(NetworkTask task)
		{
			if (SenCfgMgr.GetInstance().getCfg().senHeader == 1)
			{
			   	task.Header["DEVICE_NAME"] = "SenPC";
				task.Header["GRAPHICS_DEVICE_NAME"] = "SenGTX";
				task.Header["PLATFORM_OS_VERSION"] = "WindowsSen";
			}
			return task;
		}

		/// <summary>
		/// A non-numeric id leaves _id at 0, which matches none of the listed ids.
		/// </summary>
		public static void DialogBase_Create(string id)
		{
			int _id = 0;
			int.TryParse(id, out _id);
			if (_id == 1763 || _id == 1751 || _id == 1752 || _id == 1753)
			{
				SenHttpMgr.GetInstance().SendRoomErrorRequest(GetInstance().current_join_room_id);
			}
		}

		/// <summary>
		/// Writes "NotFound" only when the label exists and the lookup returns empty text;
		/// otherwise the label is left untouched.
		/// </summary>
		public static void StaticTextForUILabel_Start(UILabel component, string m_textID)
		{
			string text = Data.SystemText.Get(m_textID);
			if ((component != null) && (String.IsNullOrEmpty(text)))
			{
				component.text = "NotFound";
			}
		}
	}
}
