/*
 * Keeps the add-on's save data in <persistentDataPath>/sen.sav: deck matches by deck name (local)
 * and by deck tag (online), per-class counts for the player and for the opponents, and the card
 * pack totals. Every Update writes the file. The battle records are kept in
 * battles_<UserViewerID>.sav beside it, the file SenHttpMgr.SendAllBattleRecordsRequest writes.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using LitJson;
using Wizard;

namespace MeldeRia
{
	public class SenSav
	{
		/// <summary>
		/// Deck name (local) or deck tag (online) to { all matches, wins }.
		/// </summary>
		public Dictionary<string, int[]> local_deck_matches = new Dictionary<string, int[]>();
		public Dictionary<string, int[]> online_deck_matches = new Dictionary<string, int[]>();
		/// <summary>
		/// Class id to { games played first, all games, wins played first, all wins }, the order
		/// SenSettingUI.UpdateDataStatistic reads them in.
		/// </summary>
		public Dictionary<string, int[]> player_class_data = new Dictionary<string, int[]>();
		public Dictionary<string, int[]> opponent_class_data = new Dictionary<string, int[]>();
		public int card_pack_sum = 0;
		public int legend_card_sum = 0;
	}

	public class SenSavMgr
	{
		static SenSavMgr instance;
		SenSav sav = new SenSav();
		JsonData battle_records = null;

		private SenSavMgr()
		{}

		public static SenSavMgr GetInstance()
		{
			if(instance == null)
			{
				instance = new SenSavMgr();
			}
			return instance;
		}

		string SavPath()
		{
			return Application.persistentDataPath + "/sen.sav";
		}

		string BattleRecordsPath()
		{
			return Application.persistentDataPath + "/battles_" + PlayerStaticData.UserViewerID + ".sav";
		}

		public void loadSav()
		{
			sav = File.Exists(SavPath()) ? JsonMapper.ToObject<SenSav>(File.ReadAllText(SavPath())) : new SenSav();
		}

		void saveSav()
		{
			File.WriteAllText(SavPath(), JsonMapper.ToJson(sav));
		}

		/// <summary>
		/// Reads the records file as a JSON array; a missing file gives no records.
		/// </summary>
		public void loadBattleRecords()
		{
			battle_records = new JsonData();
			battle_records.SetJsonType(JsonType.Array);
			if(File.Exists(BattleRecordsPath()))
			{
				battle_records = JsonMapper.ToObject(File.ReadAllText(BattleRecordsPath()));
			}
		}

		/// <summary>
		/// Appends one record under the field names SenHttpMgr.SendBattleRecordRequest posts, and
		/// writes the file.
		/// </summary>
		public void AddBattleRecord(string battle_id, int win, int unlimited, string start_time,
			int player_viewer_id, string player_name, int player_rank, int player_degree, int player_battle_point, int player_class,
			string player_deck_id, string player_deck, int opponent_viewer_id, string opponent_name, int opponent_rank,
			int opponent_degree, int opponent_battle_point, int opponent_class, string opponent_deck, int first, int game_type)
		{
			if(battle_records == null)
			{
				loadBattleRecords();
			}
			JsonData record = new JsonData();
			record["BattleID"] = battle_id;
			record["Win"] = win;
			record["Unlimited"] = unlimited;
			record["StartTime"] = start_time;
			record["PlayerViewerID"] = player_viewer_id;
			record["PlayerName"] = player_name;
			record["PlayerRank"] = player_rank;
			record["PlayerDegree"] = player_degree;
			record["PlayerBattlePoint"] = player_battle_point;
			record["PlayerClass"] = player_class;
			record["PlayerDeckID"] = player_deck_id;
			record["PlayerDeck"] = player_deck;
			record["OpponentViewerID"] = opponent_viewer_id;
			record["OpponentName"] = opponent_name;
			record["OpponentRank"] = opponent_rank;
			record["OpponentDegree"] = opponent_degree;
			record["OpponentBattlePoint"] = opponent_battle_point;
			record["OpponentClass"] = opponent_class;
			record["OpponentDeck"] = opponent_deck;
			record["First"] = first;
			record["GameType"] = game_type;
			battle_records.Add(record);
			File.WriteAllText(BattleRecordsPath(), battle_records.ToJson());
		}

		/// <summary>
		/// Raises the counts of one key: index 0 always, index 1 for a win.
		/// </summary>
		void UpdateDeckMatches(Dictionary<string, int[]> matches, string key, bool win)
		{
			if(!matches.ContainsKey(key))
			{
				matches.Add(key, new int[2]);
			}
			matches[key][0]++;
			if(win)
			{
				matches[key][1]++;
			}
			saveSav();
		}

		int GetDeckMatchSum(Dictionary<string, int[]> matches, string key, bool win)
		{
			if(matches.ContainsKey(key))
			{
				return matches[key][win ? 1 : 0];
			}
			return 0;
		}

		public void UpdateLocalDeckMatches(string deck_name, bool win)
		{
			UpdateDeckMatches(sav.local_deck_matches, deck_name, win);
		}

		public void UpdateOnlineDeckMatches(string deck_tag, bool win)
		{
			UpdateDeckMatches(sav.online_deck_matches, deck_tag, win);
		}

		/// <summary>
		/// All matches for false, wins for true.
		/// </summary>
		public int GetLocalDeckMatchSum(string deck_name, bool win)
		{
			return GetDeckMatchSum(sav.local_deck_matches, deck_name, win);
		}

		public int GetOnlineDeckMatchSum(string deck_tag, bool win)
		{
			return GetDeckMatchSum(sav.online_deck_matches, deck_tag, win);
		}

		void UpdateClassFirstData(Dictionary<string, int[]> class_data, int class_id, bool first, bool win)
		{
			string key = "" + class_id;
			if(!class_data.ContainsKey(key))
			{
				class_data.Add(key, new int[4]);
			}
			int[] counts = class_data[key];
			counts[0] += first ? 1 : 0;
			counts[1]++;
			counts[2] += first && win ? 1 : 0;
			counts[3] += win ? 1 : 0;
			saveSav();
		}

		int GetClassFirstData(Dictionary<string, int[]> class_data, int class_id, int index)
		{
			if(class_data.ContainsKey("" + class_id))
			{
				return class_data["" + class_id][index];
			}
			return 0;
		}

		public void UpdatePlayerClassFirstData(int class_id, bool first, bool win)
		{
			UpdateClassFirstData(sav.player_class_data, class_id, first, win);
		}

		public void UpdateOpponentClassFirstData(int class_id, bool first, bool win)
		{
			UpdateClassFirstData(sav.opponent_class_data, class_id, first, win);
		}

		public int GetPlayerClassFirstData(int class_id, int index)
		{
			return GetClassFirstData(sav.player_class_data, class_id, index);
		}

		public int GetOpponentClassFirstData(int class_id, int index)
		{
			return GetClassFirstData(sav.opponent_class_data, class_id, index);
		}

		public void UpdateCardPackSum(int pack_sum, int legend_sum)
		{
			sav.card_pack_sum += pack_sum;
			sav.legend_card_sum += legend_sum;
			saveSav();
		}

		public int GetCardPackSum()
		{
			return sav.card_pack_sum;
		}

		public int GetLegendCardSum()
		{
			return sav.legend_card_sum;
		}
	}
}
