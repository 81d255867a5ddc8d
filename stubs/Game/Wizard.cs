// Stand-in for the game's own types in the Wizard namespaces: plain holders of the data the add-on
// reads, which the host fills, and NetworkManager in place of the game's server.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Wizard
{
	public enum Format
	{
		None,
		Rotation,
		Unlimited,
		STANDARD = Rotation,
		LIMITED = Rotation,
		UNLIMITED = Unlimited
	}

	public static class Data
	{
		public static Format CurrentFormat;
		public static ReplayDetailInfo ReplayBattleInfo;
		public static ReplayInfoData ReplayInfo = new ReplayInfoData();
		public static MasterData Master = new MasterData();
		public static SystemTextData SystemText = new SystemTextData();
		public static List<Scripts.Network.Data.TableData.Ranking.MasterPointHistory> MyMasterPointHistories = new List<Scripts.Network.Data.TableData.Ranking.MasterPointHistory>();
	}

	public class ReplayInfoData
	{
		public List<ReplayInfoItem> Items = new List<ReplayInfoItem>();
	}

	public class MasterData
	{
		public List<ClassCharacterMasterData> ClassCharacterList = new List<ClassCharacterMasterData>();
	}

	public class SystemTextData
	{
		public Dictionary<string, string> Texts = new Dictionary<string, string>();

		public string Get(string key)
		{
			string text;
			return Texts.TryGetValue(key, out text) ? text : "";
		}
	}

	public class ClassCharacterMasterData
	{
		public int chara_id;
		public int skin_id;
		public bool is_acquired;
		public bool is_new = true;

		public void Acquired() { is_acquired = true; }
		public void UnsetNew() { is_new = false; }
	}

	/// <summary>
	/// The game's card master, filled by the host from the same card rows it hands to the add-on:
	/// id, name, clan, cost, rarity, chara type, life, tribe, card set id, not-craft-destruct flag,
	/// skill, skill option, skill timing.
	/// </summary>
	public class CardMaster
	{
		public class CardParameter
		{
			public int CardId;
			public string CardName;
			public CardBasePrm.ClanType Clan;
			public int Cost;
			public int Rarity;
			public CardBasePrm.CharaType CharaType;
			public int Life;
			public CardBasePrm.TribeType Tribe;
			public string CardSetId;
			public bool IsNotCraftDestruct;
			public string Skill;
			public string SkillOption;
			public string SkillTiming;
		}

		private static readonly CardMaster instance = new CardMaster();
		private readonly Dictionary<int, CardParameter> cards = new Dictionary<int, CardParameter>();

		public static CardMaster GetInstance() { return instance; }

		public void AddCard(string[] cols)
		{
			cards[int.Parse(cols[0])] = new CardParameter
			{
				CardId = int.Parse(cols[0]),
				CardName = cols[1],
				Clan = (CardBasePrm.ClanType)int.Parse(cols[2]),
				Cost = int.Parse(cols[3]),
				Rarity = int.Parse(cols[4]),
				CharaType = (CardBasePrm.CharaType)int.Parse(cols[5]),
				Life = int.Parse(cols[6]),
				Tribe = (CardBasePrm.TribeType)int.Parse(cols[7]),
				CardSetId = cols[8],
				IsNotCraftDestruct = cols[9] == "1",
				Skill = cols[10],
				SkillOption = cols[11],
				SkillTiming = cols[12]
			};
		}

		/// <summary>
		/// An unknown id gives null.
		/// </summary>
		public CardParameter GetCardParameterFromId(int card_id)
		{
			CardParameter prm;
			return cards.TryGetValue(card_id, out prm) ? prm : null;
		}
	}

	public static class PlayerStaticData
	{
		public static bool IsOfficialUser, IsOfficialUserDisplay;
		public static string UserBirthDay = "", UserCountryCode = "", UserName = "", UserRegionCode = "";
		public static int UserCrystalCount, UserDegreeID, UserEmblemID, UserOrbNum, UserRedEtherCount, UserRupyCount, UserTwoPickTicketNum, UserViewerID;

		/// <summary>
		/// Per format: the flags IsGrandMasterRank, IsMasterRank, IsMaxRank and the numbers
		/// UserBattlePoint, UserBattlePointEachRank, UserMasterPoint, UserNextRankExp, UserRank.
		/// </summary>
		public static Dictionary<Format, Dictionary<string, int>> Ranks = new Dictionary<Format, Dictionary<string, int>>();

		private static int Rank(Format format, string key)
		{
			Dictionary<string, int> values;
			int value;
			return Ranks.TryGetValue(format, out values) && values.TryGetValue(key, out value) ? value : 0;
		}

		public static bool IsGrandMasterRank(Format format) { return Rank(format, "IsGrandMasterRank") == 1; }
		public static bool IsMasterRank(Format format) { return Rank(format, "IsMasterRank") == 1; }
		public static bool IsMaxRank(Format format) { return Rank(format, "IsMaxRank") == 1; }
		public static int UserBattlePoint(Format format) { return Rank(format, "UserBattlePoint"); }
		public static int UserBattlePointEachRank(Format format) { return Rank(format, "UserBattlePointEachRank"); }
		public static int UserMasterPoint(Format format) { return Rank(format, "UserMasterPoint"); }
		public static int UserNextRankExp(Format format) { return Rank(format, "UserNextRankExp"); }
		public static int UserRank(Format format) { return Rank(format, "UserRank"); }
	}

	public class NetworkTask
	{
		public enum ResultCode { SUCCESS, ERROR }

		public Dictionary<string, string> Header = new Dictionary<string, string>();
	}

	public class ReplayInfoTask : NetworkTask
	{
		public void SetParameter() {}
	}

	public class ReplayDetailTask : NetworkTask
	{
		public void SetParameter(int viewer_id, string battle_id) {}
	}

	public class GetDeckDataFromCodeTask : NetworkTask {}

	/// <summary>
	/// In place of the game's server: a task succeeds on the next turn of the loop, its data being
	/// what the host put into Data.
	/// </summary>
	public static class NetworkManager
	{
		private static MonoBehaviour runner;

		public static IEnumerator Connect(NetworkTask task, Action<NetworkTask.ResultCode> on_success, Action<NetworkTask.ResultCode> on_error, Action on_retry, bool show_loading, bool is_retry, bool check_error)
		{
			yield return null;
			on_success(NetworkTask.ResultCode.SUCCESS);
		}

		public static Coroutine StartCoroutine(IEnumerator routine)
		{
			if (runner == null)
			{
				runner = new GameObject("NetworkManager").AddComponent<MonoBehaviour>();
			}
			return runner.StartCoroutine(routine);
		}
	}
}

namespace Wizard.RoomMatch
{
	public class RoomBase
	{
		public static RoomConnectController ConnectController;
	}

	public class RoomConnectController
	{
		public enum eMODE { JOIN, PLAY_WITH_GUEST }
		public enum eRule { FORMAT_NONE }

		public class InitializeParameter
		{
			public eMODE Mode;
			public eRule Rule;
			public string RoomId;
			public Format Format;

			public InitializeParameter(eMODE mode, eRule rule, string room_id, Format format)
			{
				Mode = mode;
				Rule = rule;
				RoomId = room_id;
				Format = format;
			}
		}

		public eMODE Mode;
		public int RoomId;
	}
}

namespace Wizard.Replay
{
	public class ReplayController
	{
		/// <summary>
		/// The replay the game plays: the one current when the controller was made.
		/// </summary>
		public ReplayDetailInfo Info = Data.ReplayBattleInfo;
	}
}

namespace Wizard.Battle.View
{
	public class BattleCardView
	{
		public BattleCardBase CardInfo;
	}
}

namespace Wizard.Scripts.Network.Data.TableData.Ranking
{
	public class RankingHistory
	{
		public int rank;
		public int score;
	}

	public class MasterPointHistory
	{
		public List<RankingHistory> rankingHistories = new List<RankingHistory>();
	}
}

namespace Wizard.Scripts.Network.Task.Ranking
{
	public class MyMasterPointHistoriesTask : NetworkTask {}
}
