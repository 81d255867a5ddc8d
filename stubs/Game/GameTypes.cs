// Stand-in for the game's own types in the global namespace: plain holders of the data the add-on
// reads, which the host fills, and the few game calls the add-on makes.
using System;
using System.Collections;
using System.Collections.Generic;
using LitJson;
using UnityEngine;
using Wizard;
using Wizard.RoomMatch;

public class GameMgr
{
	private static readonly GameMgr ins = new GameMgr();
	private readonly DataMgr data_mgr = new DataMgr();
	private readonly SoundMgr sound_mgr = new SoundMgr();
	private readonly NetworkUserInfoData user_info = new NetworkUserInfoData();
	public bool IsReplayBattle;
	public Wizard.Replay.ReplayController _ReplayControl;

	public static GameMgr GetIns() { return ins; }
	public DataMgr GetDataMgr() { return data_mgr; }
	public SoundMgr GetSoundMgr() { return sound_mgr; }
	public NetworkUserInfoData GetNetworkUserInfoData() { return user_info; }
}

public class SoundMgr
{
	public void PlaySe(Se.TYPE type) {}
}

public class Se
{
	public enum TYPE { GENERAL_CLICK, MENU_OK }
}

public class NetworkUserInfoData
{
	public string OpponentName;

	public string GetOpponentName() { return OpponentName; }
}

public class DataMgr
{
	public enum BattleType { NONE, FREE_OR_RANK, RankBattle, RoomBattle, ColosseumBattle }

	public BattleType m_BattleType;
	public int PlayerClassId;
	public int EnemyClassId;
	public Dictionary<int, int> UserOwnCardData = new Dictionary<int, int>();

	public int GetPlayerClassId() { return PlayerClassId; }
	public int GetEnemyClassId() { return EnemyClassId; }
	public Dictionary<int, int> GetUserOwnCardData() { return UserOwnCardData; }

	public CardBasePrm GetAllPrm(int card_id)
	{
		return new CardBasePrm(CardMaster.GetInstance().GetCardParameterFromId(card_id));
	}
}

public class CardBasePrm
{
	/// <summary>
	/// Neutral cards are FREE, which the two-pick list also reads as UNKNOWN.
	/// </summary>
	public enum ClanType { FREE = 0, UNKNOWN = 0, ELF, ROYAL, WITCH, DRAGON, NECRO, VAMPIRE, BISHOP, NEMESIS }
	public enum CharaType { NORMAL, EVO_CHARA, SPELL }
	public enum TribeType { NONE, MANARIA }

	private readonly CardMaster.CardParameter prm;

	public CardBasePrm(CardMaster.CardParameter prm)
	{
		this.prm = prm;
	}

	public int CardId { get { return prm.CardId; } }
	public string Skill { get { return prm.Skill; } }
	public string SkillOption { get { return prm.SkillOption; } }
	public string SkillTiming { get { return prm.SkillTiming; } }
	public CharaType GetCharaType() { return prm.CharaType; }
}

public class BattlePlayer
{
	public bool IsPlayer;
	public bool IsSelfTurn;
	public int PpTotal;
	public List<BattleCardBase> DeckCardList = new List<BattleCardBase>();
}

public class BattleCardBase
{
	public int CardId;
	public BattlePlayer SelfBattlePlayer;

	public BattleCardBase(int card_id, BattlePlayer owner)
	{
		CardId = card_id;
		SelfBattlePlayer = owner;
	}

	public CardBasePrm BaseParameter { get { return GameMgr.GetIns().GetDataMgr().GetAllPrm(CardId); } }
	public bool IsUnit { get { return BaseParameter.GetCharaType() <= CardBasePrm.CharaType.EVO_CHARA; } }
	public bool IsSpell { get { return BaseParameter.GetCharaType() == CardBasePrm.CharaType.SPELL; } }
	public CardBasePrm.TribeType Tribe { get { return CardMaster.GetInstance().GetCardParameterFromId(CardId).Tribe; } }
}

public class BattleMgrBase
{
	public enum BATTLE_RESULT_TYPE { WIN, LOSE, DRAW }

	private static readonly BattleMgrBase ins = new BattleMgrBase();
	public bool IsFirst;

	public static BattleMgrBase GetIns() { return ins; }
}

public class TopBar : MonoBehaviour
{
	public UILabel NameLabel;
}

public class MyPageMenu : MonoBehaviour
{
	public static MyPageMenu Instance;
	public TopBar TopBar;
}

public class MyPageItem : MonoBehaviour
{
	public void Hide() { gameObject.SetActive(false); }
	public void Show(bool animate) { gameObject.SetActive(true); }
}

public class MyPageItemBattle : MyPageItem
{
	/// <summary>
	/// The room the game was asked to join last.
	/// </summary>
	public RoomConnectController.InitializeParameter JoinedRoom;

	public IEnumerator JoinRoom(RoomConnectController.InitializeParameter param, bool is_retry, Action on_fail)
	{
		JoinedRoom = param;
		yield break;
	}
}

public class Footer
{
	public int CurrentIndex;
}

public class UIManager
{
	private static readonly UIManager ins = new UIManager();
	public Footer _Footer = new Footer();

	public static UIManager GetInstance() { return ins; }
}

public static class DetailPanelControl
{
	/// <summary>
	/// There is no card art here: a placeholder texture named after the card.
	/// </summary>
	public static void LoadCardHeaderTexture(int card_id, bool is_unit, UITexture tex, bool is_evolve, bool is_async, Action<Texture> callback)
	{
		Texture texture = new Texture { name = "card_" + card_id };
		tex.mainTexture = texture;
		if (callback != null)
		{
			callback(texture);
		}
	}
}

public class ReplayInfoItem
{
	public string battle_id;
	public string opponent_name;
	public DateTime battle_start_time;
}

public class ReplayDetailInfo
{
	public string battle_id;
	public Format deck_format;
	public int rank, degree_id, battle_point, chara_id;
	public object deck = new List<object>();
	public int opponent_viewer_id;
	public string opponent_name;
	public int opponent_rank, opponent_degree_id, opponent_battle_point, opponent_chara_id;
	public object opponent_deck = new List<object>();
	public bool is_win, is_two_pick;

	public ReplayDetailInfo() {}

	/// <summary>
	/// Reads the fields of the same names from a replay's JSON.
	/// </summary>
	public ReplayDetailInfo(JsonData data)
	{
		foreach (System.Reflection.FieldInfo field in GetType().GetFields())
		{
			if (!data.Keys.Contains(field.Name) || data[field.Name] == null)
			{
				continue;
			}
			JsonData value = data[field.Name];
			if (value.IsArray)
			{
				List<object> cards = new List<object>();
				foreach (JsonData card in value)
				{
					cards.Add(new Dictionary<string, object> { { "card_id", (int)card["card_id"] } });
				}
				field.SetValue(this, cards);
			}
			else if (field.FieldType == typeof(Format))
			{
				field.SetValue(this, Enum.Parse(typeof(Format), value.ToString()));
			}
			else
			{
				field.SetValue(this, Convert.ChangeType(value.ToString(), field.FieldType));
			}
		}
	}
}

public class CardPack
{
	public int card_id;
}

public class PackOpenDetail
{
	public List<CardPack> pack_list = new List<CardPack>();
}

public class DeckData
{
	public string DeckName;
	public List<int> CardIdList = new List<int>();

	public List<int> GetCardIdList() { return CardIdList; }
	public string GetDeckName() { return DeckName; }
}

public static class TimeUtil
{
	private static readonly DateTime start = DateTime.Now;

	/// <summary>
	/// The game's clock, which moves as the host turns the engine's loop.
	/// </summary>
	public static DateTime GetAbsoluteTime()
	{
		return start.AddSeconds(EngineLoop.Time);
	}
}

public static class CustomPreference
{
	public static string _localePref = "Jpn";
}
