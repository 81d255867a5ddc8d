/*
 * Holds the add-on's settings. They are read from patch/cfg/sen.cfg under the game's data folder on
 * first use; a missing file gives the defaults, every option 0 and the companion server on this
 * machine. saveCfg writes them back. SenUIUtil.AddListBox reads and writes the int options by
 * name, so they stay public int fields.
 */
using System.IO;
using UnityEngine;
using LitJson;

namespace MeldeRia
{
	public class SenCfg
	{
		public int language = 0;
		public int fontIndex = 0;
		public int gameVer = 0;
		public int replayShowCard = 0;
		public int allConllection = 0;
		public int show2PScore = 0;
		public int showWatchOut = 0;
		public int showCardWords = 0;
		public int senDestruct = 0;
		public int showDeckMatches = 0;
		public int showLegendSums = 0;
		public int show2PDeckType = 0;
		public int senHeader = 0;
		public int battleHelperShort = 0;
		/// <summary>
		/// The companion server's address, ending in "/".
		/// </summary>
		public string serverUrl = "http://127.0.0.1:5080/";
	}

	public class SenCfgMgr
	{
		static SenCfgMgr instance;
		SenCfg cfg = null;
		bool ex_font = false;

		private SenCfgMgr()
		{}

		public static SenCfgMgr GetInstance()
		{
			if(instance == null)
			{
				instance = new SenCfgMgr();
			}
			return instance;
		}

		/// <summary>
		/// Whether the add-on's font bundle is in the data folder.
		/// </summary>
		public static bool exFont
		{
			get
			{
				GetInstance().getCfg();
				return GetInstance().ex_font;
			}
		}

		public static string ServerUrl
		{
			get { return GetInstance().getCfg().serverUrl; }
		}

		string CfgPath()
		{
			return Application.dataPath + "/patch/cfg/sen.cfg";
		}

		public SenCfg getCfg()
		{
			if(cfg == null)
			{
				cfg = File.Exists(CfgPath()) ? JsonMapper.ToObject<SenCfg>(File.ReadAllText(CfgPath())) : new SenCfg();
				ex_font = File.Exists(Application.dataPath + "/patch/assets/font_sen.unity3d");
			}
			return cfg;
		}

		public void saveCfg()
		{
			JsonWriter writer = new JsonWriter();
			writer.PrettyPrint = true;
			JsonMapper.ToJson(getCfg(), writer);
			File.WriteAllText(CfgPath(), writer.ToString());
		}
	}
}
