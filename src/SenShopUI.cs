/*
 * Adds or refreshes a caption on the shop's card pack button with the card packs opened and the
 * legendaries among them, as SenSavMgr adds them up.
 */
using UnityEngine;

namespace MeldeRia
{
	public class SenShopUI
	{
		private static SenShopUI instance;
		
		private SenShopUI()
		{}
		
		public static SenShopUI GetInstance()
		{
			if(instance==null)
			{
				instance = new SenShopUI();
			}
			return instance;
		}

		public void CreateCardPackButtonUI(UIButton cardpack_button)
		{
			// The caption is found by its child name, so repeated calls update one label.
			Transform find_transform = cardpack_button.transform.Find("sen_card_pack_text");
			UILabel sum_label = null;
			if(find_transform!=null){
				sum_label = find_transform.GetComponent<UILabel>();
			}else{
				sum_label = NGUITools.AddChild<UILabel>(cardpack_button.gameObject);
			}

			sum_label.name = "sen_card_pack_text";
			sum_label.transform.localScale = new Vector3(1,1,1);
			sum_label.pivot = UIWidget.Pivot.Center;
			sum_label.color = Color.white;
			sum_label.width = 300;
			sum_label.text = string.Format(SenResMgr.GetInstance().GetJsonString("shop_text_0"), SenSavMgr.GetInstance().GetCardPackSum(), SenSavMgr.GetInstance().GetLegendCardSum());
			sum_label.fontSize = 16;
			sum_label.transform.localPosition = new Vector3(0, -40, 0);
			sum_label.effectStyle = UILabel.Effect.Outline;
			sum_label.effectColor = new Color(0.75f, 0.5f, 0f);
			sum_label.depth = cardpack_button.GetComponent<UIWidget>().depth + 1;
		}
	}
}
