/*
 * Loads patched asset bundles, JSON tables and text replacement lists from the game's data folder,
 * and answers lookups on them for the rest of the add-on. One shared instance holds every table.
 * RegisterAssets, LoadJsonText and LoadReplaceText fill the tables, and they must run before the
 * getters, because the JSON and replacement tables stay null, and find nothing, until loaded.
 * SenStringReplace translates card text in two passes over line-paired source and target lists,
 * then optionally runs it through SenTool.CHS2CHT. LoadJsonText also fetches draft scores from
 * the companion server and rewrites the local copy. SenHttpMgr writes the ten_thousand fields.
 */
using System.Collections.Generic;
using System.Text;
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Security.Cryptography;
using System.Collections;
using Cute;
using UnityEngine;

// asset manager

namespace MeldeRia
{
	public class SenResMgr
	{
		static SenResMgr instance;							//!< 单例
		/// <summary>
		/// Maps a bundle tag to the loaded bundle and its named assets. LoadAsset fills it, and one
		/// bundle can sit under two tags.
		/// </summary>
		public Dictionary<string, AssetBundleObject> asset_bundle_dic;		
		Dictionary<string, string> card_name_dic = null;
		/// <summary>
		/// Per-card column arrays keyed by card id. For each id, the first SetCardParam call wins.
		/// </summary>
		Dictionary<int, string[]> card_params_dic = null;
		Dictionary<string, string> string_dic = null;
		Dictionary<string, string> two_pick_score_dic = null;
		/// <summary>
		/// The outer key is a card id string and the inner key is a text tag. GetCardWords returns
		/// an empty string when either key is missing.
		/// </summary>
		Dictionary<string, Dictionary<string, string>> card_words_dic = null;
		/// <summary>
		/// Maps class ids 1 to 8 to their skin ids. Entry 0 of each array is the class id itself,
		/// so index 0 always maps back to the class.
		/// </summary>
		Dictionary<int, int[]> skin_dic = null;
			
		Dictionary<string, string> asset_path_dic = null;     // 资源路径
		/// <summary>
		/// Keyed by class name, plus a shared "Commoncraft" list. Each entry is read for its
		/// "2pick", "cost", "unlimited" and "name" values.
		/// </summary>
		Dictionary<string, List<Dictionary<string, object>>> watchout_dic = null;
		
		/// <summary>
		/// Each list holds one line of its replacement file per entry. Source and target lists are
		/// paired by index, so line i of a source file becomes line i of the matching chs or cht
		/// file.
		/// </summary>
		private ArrayList jp_common_array = null;
		private ArrayList jp_regex_array = null;
		private ArrayList en_common_array = null;
		private ArrayList en_regex_array = null;

		private ArrayList chs_jp_common_array = null;
		private ArrayList chs_jp_regex_array = null;
		private ArrayList chs_en_common_array = null;
		private ArrayList chs_en_regex_array = null;
		private ArrayList cht_jp_common_array = null;
		private ArrayList cht_jp_regex_array = null;
		private ArrayList cht_en_common_array = null;
		private ArrayList cht_en_regex_array = null;

		/// <summary>
		/// Stay 0 until the SenHttpMgr ten-thousand request gets a response carrying those keys.
		/// </summary>
		public int ten_thousand_limit = 0;
		public int ten_thousand_nolimit = 0;

		/// <summary>
		/// Only these three tables are created here. The JSON and replacement tables stay null
		/// until LoadJsonText and LoadReplaceText assign them.
		/// </summary>
		private SenResMgr()
		{
			card_params_dic = new Dictionary<int, string[]>();
			skin_dic = new Dictionary<int, int[]>();
			asset_path_dic = new Dictionary<string, string>();
		}

		/// <summary>
		/// Creates the instance on the first call and returns that same instance afterwards.
		/// </summary>
		public static SenResMgr GetInstance()
	    {
	        if(instance == null)
	        {
	           instance = new SenResMgr();
	        }
	        return instance;
	    }  

		// 资源加载
		public void LoadAsset(string tag, string path, bool overwrite = false)
		{
			// 第3个参数为true时，无条件覆盖原有资源（调试用）
			if(asset_bundle_dic.ContainsKey(tag) && overwrite == false)
			{
				return;
			}
			// The bundle path is relative to Application.dataPath.
			var asset_bundle = AssetBundle.LoadFromFile(Application.dataPath + "/" + path);
			string[] asset_names = asset_bundle.GetAllAssetNames();
			UnityEngine.Object[] assets = asset_bundle.LoadAllAssets();
			int aStrSize = asset_names.Length;
			int aListSize = assets.Length;
			List<AssetObject> objectList = new List<AssetObject>();
			// Pairs each loaded asset with the first asset path whose file name, without extension
			// and ignoring case, equals the asset's name. Assets with no matching path are left
			// out of objectList.
			for (int k=0; k<aListSize; k++)
			{
				for (int i=0; i<aStrSize; i++)
				{
					string fileName = Path.GetFileNameWithoutExtension(asset_names[i]);
					if(assets[k].name.ToLower().Equals(fileName.ToLower()))
					{
						// Stores the path with its extension changed to ".any". For example,
						// "a/b/font.png" is stored as "a/b/font.any".
						AssetObject assetObject = new AssetObject(Path.ChangeExtension(asset_names[i], ".any"), assets[k]);
						objectList.Add(assetObject);
						break;
					}
				}			
			}
			AssetBundleObject assetBundleO = new AssetBundleObject();
			assetBundleO.assetBundle = asset_bundle;
			assetBundleO.objectArray = objectList;
			// Reached only when the tag is new or overwrite is true, so this branch replaces an
			// entry only in the overwrite case.
			if(asset_bundle_dic.ContainsKey(tag))
			{
				asset_bundle_dic[tag] = assetBundleO;
			}
			else
			{
				asset_bundle_dic.Add(tag, assetBundleO);
			}

			// special code for fonts sen
			if (tag == "Font/Sen")
			{
				// The "Font/Sen" bundle is also stored under "Fonts/Chs/Sen", so lookups under
				// either tag get the same object.
				if(asset_bundle_dic.ContainsKey("Fonts/Chs/Sen"))
				{
					asset_bundle_dic["Fonts/Chs/Sen"] = assetBundleO;
				}
				else
				{
					asset_bundle_dic.Add("Fonts/Chs/Sen", assetBundleO);
				}
			}
		}

		// 资源路径注册
		public void RegisterAsset(string tag, string path)
		{
			// Later registrations of a tag replace the earlier path.
			if(asset_path_dic.ContainsKey(tag))
			{
				asset_path_dic[tag] = path;
			}
			else
			{
				asset_path_dic.Add(tag, path);
			}
		}

		/// <summary>
		/// Returns null for a tag that was never registered.
		/// </summary>
		public string GetAssetPath(string tag)
		{
			if(asset_path_dic.ContainsKey(tag))
			{
				return asset_path_dic[tag];
			}
			return null;
		}

		/// <summary>
		/// Registers every "tag|path" line from patch/assets/filelist, then registers Font/Sen
		/// last, so that entry overrides any filelist line with the same tag.
		/// </summary>
		public void RegisterAssets()
		{
			if(File.Exists(Application.dataPath + "/patch/assets/filelist"))
			{
				StreamReader streamReader = new StreamReader(Application.dataPath + "/patch/assets/filelist");
				if(streamReader != null)
				{
					string txt = streamReader.ReadToEnd();
					streamReader.Close();
					// Splitting on both line ends and dropping empty entries skips blank lines
					// and the one after a final newline.
					string[] files = txt.Split(new char[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);						
					foreach (string file in files) 
					{
						string[] nameAndPath = file.Split(new char[] { '|' });
						// The path is trimmed of any spaces around it.
						RegisterAsset(nameAndPath[0], nameAndPath[1].Trim());
					}
				}
			}

			// font
			RegisterAsset("Font/Sen", "patch/assets/font_sen.unity3d");
		}

		// json text
		public void LoadJsonText()
		{
			// card name
			if(File.Exists(Application.dataPath + "/patch/json/card_name.json"))
			{
				// Each table file is optional. A missing file leaves its dictionary as it was,
				// which is null on a first run.
				StreamReader streamReader = new StreamReader(Application.dataPath + "/patch/json/card_name.json");
				if(streamReader != null)
				{
					string txt = streamReader.ReadToEnd();
					card_name_dic = LitJson.JsonMapper.ToObject<Dictionary<string, string>>(txt);  
					streamReader.Close();
				}
			}
			
			// string
			if(File.Exists(Application.dataPath + "/patch/json/string.json"))
			{
				StreamReader streamReader = new StreamReader(Application.dataPath + "/patch/json/string.json");
				if(streamReader != null)
				{
					string txt = streamReader.ReadToEnd();
					string_dic = LitJson.JsonMapper.ToObject<Dictionary<string, string>>(txt);  
					streamReader.Close();
				}				
			}

			// card words
			if(File.Exists(Application.dataPath + "/patch/json/card_words.json"))
			{
				StreamReader streamReader = new StreamReader(Application.dataPath + "/patch/json/card_words.json");
				if(streamReader != null)
				{
					string txt = streamReader.ReadToEnd();
					card_words_dic = LitJson.JsonMapper.ToObject<Dictionary<string, Dictionary<string, string>>>(txt);
					streamReader.Close();
				}				
			}

			// two pick score
			if(File.Exists(Application.dataPath + "/patch/json/2p.json"))
			{
				// The local copy is loaded first so scores are available before the server
				// responds. The server request below replaces them when its answer arrives.
				StreamReader streamReader = new StreamReader(Application.dataPath + "/patch/json/2p.json");
				if(streamReader != null)
				{
					string txt = streamReader.ReadToEnd();
					two_pick_score_dic = LitJson.JsonMapper.ToObject<Dictionary<string, string>>(txt);
					streamReader.Close();
				}				
			}

			// watchout
			if(File.Exists(Application.dataPath + "/patch/cfg/watchout.cfg"))
			{
				StreamReader streamReader = new StreamReader(Application.dataPath + "/patch/cfg/watchout.cfg");
				if(streamReader != null)
				{
					string txt = streamReader.ReadToEnd();
					watchout_dic = LitJson.JsonMapper.ToObject<Dictionary<string, List<Dictionary<string, object>>>>(txt);
					streamReader.Close();
				}				
			}
			
			// 获取服务器端2p分数数据
			BestHTTP.HTTPRequest request = new BestHTTP.HTTPRequest(new Uri(SenCfgMgr.ServerUrl + "2p"),
				delegate(BestHTTP.HTTPRequest req, BestHTTP.HTTPResponse res)
				{
					// With no response, an error status or no body, the locally loaded table is kept.
					if(res != null && res.IsSuccess && res.DataAsText != null)
					{
						string json = res.DataAsText;
						// Replaces the whole table, then rewrites 2p.json with the same text so
						// the next start loads the server copy.
						two_pick_score_dic = LitJson.JsonMapper.ToObject<Dictionary<string, string>>(json);

						StreamWriter keyWriter = null;	
						if (!File.Exists(Application.dataPath + "/patch/json/2p.json")) {
							keyWriter = File.CreateText(Application.dataPath + "/patch/json/2p.json");
						} else {
							keyWriter = new StreamWriter(Application.dataPath + "/patch/json/2p.json", false);
						}	

						if(keyWriter != null)
						{
							keyWriter.Write(json);
							keyWriter.Close();
						}
					}
				});
			// Send returns at once; the callback runs later.
			request.Send();	

			// Fills skin_dic. Because Add is used, this depends on LoadJsonText running once.
			InitSkinDic();

		}

		// replace text
		public void LoadReplaceText()
		{
			// The file order within each group (regex, common) decides which field each loop index
			// fills.
			string[] file_paths = { "jp_regex.txt", "jp_common.txt", "en_regex.txt", "en_common.txt" };

			// Indices 0-3 read the root folder, 4-7 the chs folder and 8-11 the cht folder, and i
			// % 4 picks the file. For example, i = 9 reads "cht/jp_common.txt" into
			// cht_jp_common_array.
			for(int i = 0; i < 12; i++)
			{
				string path = Application.dataPath + "/patch/replace/";
				if(i < 4)
					path += file_paths[i % 4];
				else if (i < 8)
					path += "chs/" + file_paths[i % 4];
				else if (i < 12)
					path += "cht/" + file_paths[i % 4];
				// A missing file leaves its list null.
				if(File.Exists(path))
				{
					StreamReader streamReader = new StreamReader(path);
					if(streamReader != null)
					{
						string txt = streamReader.ReadToEnd();
						streamReader.Close();
						ArrayList list = new ArrayList();
						// Lines are split on '\n' only, after line ends at the file's end are
						// dropped. SenStringReplace trims each entry before use.
						list.AddRange(txt.TrimEnd('\r', '\n').Split(new char[] { '\n' }));
						switch (i)
						{
							case 0:
								jp_regex_array = list;
								break;
							case 1:
								jp_common_array = list;
								break;
							case 2:
								en_regex_array = list;
								break;
							case 3:
								en_common_array = list;
								break;
							case 4:
								chs_jp_regex_array = list;
								break;
							case 5:
								chs_jp_common_array = list;
								break;
							case 6:
								chs_en_regex_array = list;
								break;
							case 7:
								chs_en_common_array = list;
								break;
							case 8:
								cht_jp_regex_array = list;
								break;
							case 9:
								cht_jp_common_array = list;
								break;
							case 10:
								cht_en_regex_array = list;
								break;
							case 11:
								cht_en_common_array = list;
								break;
						}
					}
				}
			}
		}

		/// <summary>
		/// Picks the source lists by is_en and the target lists by is_cht and is_en. It applies
		/// every regex pair, then every literal pair, each in file order, so earlier rules change
		/// the text that later rules see. A group whose source or target file is missing is skipped.
		/// </summary>
		public string SenStringReplace(string text, bool is_en, bool is_cht)
		{
			string text_ret = text;

			{
				ArrayList src_regex_array = is_en ? en_regex_array : jp_regex_array;
				ArrayList dst_regex_array;
				if (is_cht)
				{
					dst_regex_array = is_en ? cht_en_regex_array : cht_jp_regex_array;
				}
				else
				{
					dst_regex_array = is_en ? chs_en_regex_array : chs_jp_regex_array;
				}
				int count1 = (src_regex_array == null || dst_regex_array == null) ? 0 : src_regex_array.Count;
				for(int i = 0; i < count1; i++)
				{
					Regex rx = new Regex( ((string)src_regex_array[i]).Trim() );
					// This is Regex.Replace, so "$" group references in a target line are
					// expanded.
					text_ret = rx.Replace(text_ret, ((string)dst_regex_array[i]).Trim() );
				}
			}
			
			ArrayList src_common_array = is_en ? en_common_array : jp_common_array;
			ArrayList dst_common_array;
			if (is_cht)
			{
				dst_common_array = is_en ? cht_en_common_array : cht_jp_common_array;
			}
			else
			{
				dst_common_array = is_en ? chs_en_common_array : chs_jp_common_array;
			}
			int count2 = (src_common_array == null || dst_common_array == null) ? 0 : src_common_array.Count;
			for(int i = 0; i < count2; i++)
			{
				// A plain string replace with no regex meaning, and every occurrence is replaced.
				text_ret = text_ret.Replace(((string)src_common_array[i]).Trim(), ((string)dst_common_array[i]).Trim() );
			}
			// When the configured language is 0, the finished text also goes through
			// SenTool.CHS2CHT, as the other getters do.
			if (SenCfgMgr.GetInstance().getCfg().language == 0)
				return SenTool.CHS2CHT (text_ret);
			return text_ret;
		}

		void InitSkinDic()
		{
			skin_dic.Add(1, new int[] { 1, 101, 201, 301, 401 });
			skin_dic.Add(2, new int[] { 2, 102, 202, 302, 402 });
			skin_dic.Add(3, new int[] { 3, 103, 203, 303, 403 });
			skin_dic.Add(4, new int[] { 4, 104, 204, 304, 404 });
			skin_dic.Add(5, new int[] { 5, 105, 205, 305, 405 });
			skin_dic.Add(6, new int[] { 6, 106, 206, 306, 406 });
			skin_dic.Add(7, new int[] { 7, 107, 207, 307, 407 });
			skin_dic.Add(8, new int[] { 8, 508 });
		}

		/// <summary>
		/// Returns skin index `index` of class c, or c when either is unknown. For example, (3, 2)
		/// gives 203, and (8, 2) gives 8 because class 8 has only two entries.
		/// </summary>
		public int GetClassSkinId(int c, int index)
		{
			if(skin_dic.ContainsKey(c))
			{
				int[] v = skin_dic[c];
				if (v.Length > index)
				{
					return v[index];
				}
			}
			return c;
		}

		/// <summary>
		/// Reverse lookup: searches classes 1 to 8 in order and returns the first class whose array
		/// holds skin_id. For example, 305 gives 3, and an unknown id is returned unchanged.
		/// </summary>
		public int GetSkinClassId(int skin_id)
		{
			int ret = skin_id;
			for (int i=1; i<9; i++)
			{
				int[] kv = skin_dic[i];
				bool flag = false;
				foreach(int v in kv)
				{
					if (v == skin_id)
					{
						ret = i;
						flag = true;
						break;
					}	
				}
				if (flag)
					break;
			}
			return ret;
		}

		/// <summary>
		/// Names are keyed "CN_" plus the id. An unknown id gives null.
		/// </summary>
		public string GetCardShortName(int card_id)
		{
			if(card_name_dic != null && card_name_dic.ContainsKey("CN_" + card_id))
			{
				if (SenCfgMgr.GetInstance ().getCfg ().language == 0) {
					return SenTool.CHS2CHT(card_name_dic["CN_" + card_id]);
				}
				return card_name_dic["CN_" + card_id];
			}
			return null;
		}

		/// <summary>
		/// An unknown name gives an empty string, not null.
		/// </summary>
		public string GetJsonString(string name)
		{
			if(string_dic != null && string_dic.ContainsKey(name))
			{
				if (SenCfgMgr.GetInstance().getCfg().language == 0)
				{
					return SenTool.CHS2CHT(string_dic[name]);
				}
				return string_dic[name];
			}
			return "";
		}

		/// <summary>
		/// Odd ids are folded onto the even id below them, so 100011 and 100010 share a score. A
		/// missing table or id gives 0.
		/// </summary>
		public int GetCard2PScore(int card_id)
		{
			// 简单粗暴
			if (card_id % 2 == 1)
				card_id = card_id - 1;
			if(two_pick_score_dic == null)
				return 0;
			if(two_pick_score_dic.ContainsKey(card_id.ToString()))
			{
				return int.Parse(two_pick_score_dic[card_id.ToString()]);
			}
			return 0;
		}

		/// <summary>
		/// Collects the ids of every scored card that belongs to classId or to UNKNOWN, filtered
		/// further by card set id.
		/// </summary>
		public ArrayList GetCurrent2PCardList(CardBasePrm.ClanType classId)
		{
			ArrayList list = new ArrayList();
			foreach(string s in two_pick_score_dic.Keys)
			{
				int id = int.Parse(s);
				Wizard.CardMaster.CardParameter p = Wizard.CardMaster.GetInstance().GetCardParameterFromId(id);
				int set_id = int.Parse(p.CardSetId);
				if(p.Clan == classId || p.Clan == CardBasePrm.ClanType.UNKNOWN)
				{
					// Keeps set id 10000 and any set id above 10004; 10001 to 10004 are skipped.
					if(set_id == 10000 || set_id > 10004)
						list.Add(p.CardId);
				}
			}
			return list;
		}

		/// <summary>
		/// The first call for an id wins, and later calls are ignored.
		/// </summary>
		public void SetCardParam(int card_id, string[] cols)
		{
			if(!card_params_dic.ContainsKey(card_id))
			{
				card_params_dic.Add(card_id, cols);
			}
		}

		public string[] GetCardParam(int card_id)
		{
			if(card_params_dic.ContainsKey(card_id))
				return card_params_dic[card_id];
			return null;
		}

		public string GetCardWords(string id, string tag)
		{
			if(card_words_dic != null && card_words_dic.ContainsKey(id))
			{
				Dictionary<string, string> dic = card_words_dic[id];
				if(dic.ContainsKey(tag))
				{
					if (SenCfgMgr.GetInstance().getCfg().language == 0)
					{
						return SenTool.CHS2CHT(dic[tag]);
					}
					return dic[tag];
				}
				return "";
			}
			return "";
		}
		
		/// <summary>
		/// Lists the warning names for classId and the common list, with costs from 0 to pp + 1 in
		/// ascending order and class entries before common ones within each cost. A missing
		/// watchout table gives an empty string.
		/// </summary>
		public string GetWatchOutText(int classId, int pp, bool is_2pick, bool unlimited)
		{
			if(watchout_dic == null)
				return "";
			string[] clanArray = {
					"",
					"Forestcraft",
					"Swordcraft",
					"Runecraft",
					"Dragoncraft",
					"Shadowcraft",
					"Bloodcraft",
					"Havencraft",
					"Portalcraft"
				};
			List<Dictionary<string, object>> list = new List<Dictionary<string, object>>();
			// classId indexes clanArray, so 1 to 8 select a class list.
			list.AddRange(watchout_dic[clanArray[classId]]);
			list.AddRange(watchout_dic["Commoncraft"]);
			string ret = "";
			int count = 0;
			for (int i=0; i<=(pp+1); i++)
			{
				for (int j=0; j<list.Count; j++)
				{
					// An entry must match the 2-pick flag and the current cost. Entries marked
					// unlimited appear only when unlimited is true.
					if(((bool)list[j]["2pick"]) == is_2pick && ((int)list[j]["cost"]) == i && (unlimited || !((bool)list[j]["unlimited"])) )
					{
						ret += (string)list[j]["name"];
						// Two names per line: the first in each pair is followed by two spaces,
						// the second by a newline. For example, A, B and C give "A  B\nC  ".
						if(count++ % 2 != 0)
						{
							ret += "\n";
						}
						else
						{
							ret += "  ";
						}
					}
				}
			}
			return ret;
		}

		/// <summary>
		/// Builds a deck key that ignores card order and odd/even variants. Each odd id becomes the
		/// even id below it, the ids are sorted, and their digits are concatenated with no
		/// separator. The result is the MD5 of that string.
		/// </summary>
		public string DeckCardListToMD5(List<int> cardlist)
		{
			// 将奇数卡牌替换成前一张， 然后排序，由小到大
			List<int> card_list = new List<int>();
			foreach(int card_id in cardlist)
			{
				if(card_id % 2 == 1)
				{
					card_list.Add(card_id - 1);
				}
				else
				{
					card_list.Add(card_id);
				}
			}
			// sort
			card_list.Sort();
			// format
			string card_set_id_str = "";
			foreach(int card_id in card_list)
			{
				// For example, [3, 10, 2] becomes [2, 2, 10] and then "2210".
				card_set_id_str += card_id;
			}

			// Encoding.Default is used, but the string holds only digits.
			byte[] data = System.Text.Encoding.Default.GetBytes (card_set_id_str);
			MD5CryptoServiceProvider md5 =
				new MD5CryptoServiceProvider ();
			// BitConverter gives dash-separated upper-case hex pairs. Removing the dashes leaves
			// 32 hex characters.
			String deck_md5 = BitConverter.ToString(md5.ComputeHash(data)).Replace("-", "");
			return deck_md5;
		}

	}
}
