using System.IO;
using LitJson;
using MeldeRia;
using UnityEngine;
using Xunit;

public class StartUpTests
{
	[Fact]
	public void StartUpLoadsTheDataFolderOnceAndTakesTheServedScores()
	{
		Host.NewGame();
		Host.Start();
		EngineLoop.Settle();
		Assert.Equal(95, SenResMgr.GetInstance().GetCard2PScore(100011011));
		Assert.Equal("95", (string)JsonMapper.ToObject(File.ReadAllText(Application.dataPath + "/patch/json/2p.json"))["100011010"]);
		Assert.True(Directory.Exists(Host.GameDir + "/replays"));
		Assert.Equal("MeldeRia 已加載", SenResMgr.GetInstance().GetJsonString("splash_text_0"));

		File.WriteAllText(Application.dataPath + "/patch/json/string.json", "{\"splash_text_0\": \"x\"}");
		SVInjector.AssetManager_Ctor(Cute.Toolbox.ResourcesManager.AssetBundles);
		Assert.Equal("MeldeRia 已加載", SenResMgr.GetInstance().GetJsonString("splash_text_0"));
	}
}
