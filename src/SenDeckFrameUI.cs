/*
 * Adds or refreshes a win-rate caption on a deck's name label. When showDeckMatches is 2 the
 * counts come from online data keyed by deck tag; otherwise they come from local data keyed by
 * deck name.
 */
using UnityEngine;

namespace MeldeRia
{
	public class SenDeckFrameUI
	{
		private static SenDeckFrameUI instance;
		
		private SenDeckFrameUI()
		{}
		
		public static SenDeckFrameUI GetInstance()
		{
			if(instance==null)
			{
				instance = new SenDeckFrameUI();
			}
			return instance;
		}

		public void CreateDeckFrameUI(UILabel name_label, string deck_tag, string deck_name)
		{
			bool b_online = SenCfgMgr.GetInstance().getCfg().showDeckMatches==2;

			int all_sum = b_online?SenSavMgr.GetInstance().GetOnlineDeckMatchSum(deck_tag, false):SenSavMgr.GetInstance().GetLocalDeckMatchSum(deck_name, false);
			int win_sum = b_online?SenSavMgr.GetInstance().GetOnlineDeckMatchSum(deck_tag, true):SenSavMgr.GetInstance().GetLocalDeckMatchSum(deck_name, true);
			// Truncated percentage, 0 when there are no matches: 7 wins out of 12 gives 58.
			int win_rate = 0;
			if(all_sum>0)
				win_rate = (int)((float)win_sum/all_sum*100); 

			// The caption is found by its child name, so repeated calls update one label instead
			// of stacking new ones.
			Transform find_transform = name_label.transform.Find("sen_percent_text");
			UILabel percent_label = null;
			if(find_transform!=null){
				percent_label = find_transform.GetComponent<UILabel>();
			}else{
				percent_label = NGUITools.AddChild<UILabel>(name_label.gameObject);
			}

			percent_label.name = "sen_percent_text";
			percent_label.transform.localScale = new Vector3(1,1,1);
			percent_label.pivot = UIWidget.Pivot.Center;
			percent_label.color = Color.white;
			percent_label.width = 500;
			percent_label.text = string.Format(SenResMgr.GetInstance().GetJsonString("deck_frame_text_0"), win_sum, all_sum, win_rate);
			percent_label.fontSize = 16;
			percent_label.transform.localPosition = new Vector3(-50, 30, 0);
			percent_label.effectStyle = UILabel.Effect.Outline;
			percent_label.effectColor = new Color(0.75f, 0.5f, 0f);
			percent_label.depth = name_label.depth + 1;
		}
	}
}
