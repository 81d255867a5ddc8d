/*
 * Draws the add-on's text on the game's splash screen and readies the common atlas that every
 * panel of the add-on draws its frames and buttons from.
 */
using UnityEngine;

namespace MeldeRia
{
	public class SenSplashUI
	{
		private static SenSplashUI instance;
		
		private SenSplashUI()
		{}
		
		public static SenSplashUI GetInstance()
		{
			if(instance==null)
			{
				instance = new SenSplashUI();
			}
			return instance;
		}

		/// <summary>
		/// The splash is the game's first screen, so the atlas is loaded here through the game's
		/// resource loader. The label is found by its child name, so it is added only once.
		/// </summary>
		public void CreateSplash(UITexture logo)
		{
			if(SenUIUtil.GetInstance().common_atlas==null)
			{
				SenUIUtil.GetInstance().common_atlas = Cute.Toolbox.ResourcesManager.LoadObject<UIAtlas>("common_atlas", false, false);
			}

			if(logo.transform.Find("sen_splash_text")==null)
			{
				UILabel splash_label = NGUITools.AddChild<UILabel>(logo.gameObject);
				splash_label.name = "sen_splash_text";
				splash_label.transform.localScale = new Vector3(1,1,1);
				splash_label.pivot = UIWidget.Pivot.Center;
				splash_label.color = Color.white;
				splash_label.width = 500;
				splash_label.text = SenResMgr.GetInstance().GetJsonString("splash_text_0");
				splash_label.fontSize = 20;
				splash_label.transform.localPosition = new Vector3(0, logo.height/2*-1-30, 0);
				splash_label.effectStyle = UILabel.Effect.Outline;
				splash_label.effectColor = new Color(0.75f, 0.5f, 0f);
				splash_label.depth = logo.depth + 1;
			}
		}
	}
}
