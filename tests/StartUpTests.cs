/*
 * Start-up tests. They check that the game loads the patch data folder, the save file and served
 * card scores once, keeps local scores when the server fails, and leaves texts empty when optional
 * tables are missing. They also cover loading listed assets from zip bundles and choosing the game
 * font, with or without a font bundle.
 */
using System;
using System.IO;
using System.IO.Compression;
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
		// The save is written before Start, so the single load reads 3 packs.
		File.WriteAllText(Application.persistentDataPath + "/sen.sav", "{\"card_pack_sum\": 3}");
		Host.Start();
		EngineLoop.Settle();
		Assert.Equal(95, SenResMgr.GetInstance().GetCard2PScore(100011011));
		// The served score is also written back into 2p.json as a string.
		Assert.Equal("95", (string)JsonMapper.ToObject(File.ReadAllText(Application.dataPath + "/patch/json/2p.json"))["100011010"]);
		Assert.True(Directory.Exists(Host.GameDir + "/replays"));
		Assert.Equal("MeldeRia 已加載", SenResMgr.GetInstance().GetJsonString("splash_text_0"));
		Assert.Equal(3, SenSavMgr.GetInstance().GetCardPackSum());

		File.WriteAllText(Application.dataPath + "/patch/json/string.json", "{\"splash_text_0\": \"x\"}");
		File.WriteAllText(Application.persistentDataPath + "/sen.sav", "{\"card_pack_sum\": 9}");
		// Calling the constructor hook again after changing both files reloads neither, so the old
		// values stay.
		SVInjector.AssetManager_Ctor(Cute.Toolbox.ResourcesManager.AssetBundles);
		Assert.Equal("MeldeRia 已加載", SenResMgr.GetInstance().GetJsonString("splash_text_0"));
		Assert.Equal(3, SenSavMgr.GetInstance().GetCardPackSum());
	}

	[Fact]
	public void UnreachableOrErringServerKeepsTheLocalScores()
	{
		foreach (Action<JsonData> server in Host.FailingServers)
		{
			Host.NewGame(server);
			string path = Application.dataPath + "/patch/json/2p.json";
			File.WriteAllText(path, "{\"100011010\": \"7\"}");
			Host.Start();
			EngineLoop.Settle();
			Assert.Equal(7, SenResMgr.GetInstance().GetCard2PScore(100011010));
			// On failure the local score file is left byte for byte as written.
			Assert.Equal("{\"100011010\": \"7\"}", File.ReadAllText(path));
		}
	}

	[Fact]
	public void MissingOptionalTablesLeaveTheirTextsEmpty()
	{
		Host.NewGame();
		foreach (string file in new[] { "card_name.json", "card_words.json", "string.json" })
		{
			File.Delete(Application.dataPath + "/patch/json/" + file);
		}
		Host.Start();
		// A missing string table gives "", a missing name table gives null, and missing card words
		// give "".
		Assert.Equal("", SenResMgr.GetInstance().GetJsonString("splash_text_0"));
		Assert.Null(SenResMgr.GetInstance().GetCardShortName(100011010));
		Assert.Equal("", SenResMgr.GetInstance().GetCardWords("100011020", "Play"));
	}

	static void Bundle(string file, string entry)
	{
		// Create mode writes a new archive holding one empty entry, which is enough for the bundle
		// loader to list.
		using (ZipArchive zip = ZipFile.Open(Application.dataPath + "/patch/assets/" + file, ZipArchiveMode.Create))
		{
			zip.CreateEntry(entry);
		}
	}

	[Fact]
	public void ListedAssetsLoadFromTheirBundlesAndTheFontBundleWins()
	{
		Host.NewGame();
		// CRLF lines, a blank one and a final line end: no '\r' reaches a file name.
		File.WriteAllText(Application.dataPath + "/patch/assets/filelist", "UI/Logo|patch/assets/logo.unity3d\r\n\r\nFont/Sen|patch/assets/font_sen.unity3d\r\n");
		Bundle("logo.unity3d", "art/logo.png");
		Bundle("font_sen.unity3d", "assets/font/Sen.ttf");
		Host.Start();
		// UI/Unknown is not in the file list and gets no bundle.
		SVInjector.Cute_ResourcesManager_LoadObject("UI/Logo", true, false);
		SVInjector.Cute_ResourcesManager_LoadObject("Font/Sen", true, false);
		SVInjector.Cute_ResourcesManager_LoadObject("UI/Unknown", true, false);

		var bundles = Cute.Toolbox.ResourcesManager.AssetBundles;
		Assert.IsType<Texture>(bundles["UI/Logo"].objectArray[0].obj);
		// The png entry loads as a Texture, recorded under its path with the extension any.
		Assert.Equal("art/logo.any", bundles["UI/Logo"].objectArray[0].path);
		// The font bundle is also registered under Fonts/Chs/Sen.
		Assert.Same(bundles["Font/Sen"], bundles["Fonts/Chs/Sen"]);
		Assert.False(bundles.ContainsKey("UI/Unknown"));
		// With the font bundle loaded, UILabel_OnInit returns its font whatever font it is given.
		Assert.Same(bundles["Font/Sen"].objectArray[0].obj, SVInjector.UILabel_OnInit(new Font()));
		Assert.Equal("Sen", SVInjector.Global_Gamefont());
	}

	[Fact]
	public void WithoutTheFontBundleTheFontFollowsGameVersionAndIndexWithFallback()
	{
		Host.NewGame();
		Host.Start();
		SenCfg cfg = SenCfgMgr.GetInstance().getCfg();
		string picks = "";
		foreach (int[] pick in new[] { new[] { 0, 2 }, new[] { 0, 3 }, new[] { 1, 1 }, new[] { 1, 2 } })
		{
			cfg.gameVer = pick[0];
			cfg.fontIndex = pick[1];
			// Under gameVer 0 the font name stays bare, while gameVer 1 adds a Fonts/Jpn or
			// Fonts/Chs path, and index 1 under gameVer 1 falls back to the Jpn font.
			picks += SVInjector.Global_Gamefont() + "=" + SVInjector.UILabel_OnInit(null).name + ";";
		}
		Assert.Equal("A-OTF-KaiminTuStd-Bold=A-OTF-KaiminTuStd-Bold;TT0818M=TT0818M;A-OTF-KaiminTuStd-Bold=Fonts/Jpn/A-OTF-KaiminTuStd-Bold;W7=Fonts/Chs/W7;", picks);
	}
}
