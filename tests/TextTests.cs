/*
 * Tests text handling. A region block is taken from the localize file by the configured language,
 * LocalizeJson blocks are cut and rewritten by game version and language, and mission and
 * achievement names are replaced by regex, then literal lists under patch/replace, before being
 * shown in the configured script.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LitJson;
using MeldeRia;
using UnityEngine;
using Xunit;

public class TextTests
{
	// The Jpn block holds a nested object, so only the cut before "Kor" keeps it whole.
	const string Localize = "{\n\"Cht\": {\"a\": \"對戰勝利\", \"z\": \"多\"},\n\"Chs\": {\"a\": \"简体\"},\n\"Jpn\": {\"n\": {\"x\": 1}, \"a\": \"対戦\"},\n\"Kor\": {\"a\": \"대전\"},\n\"Eng\": {\"a\": \"Win\"}\n}";

	static void NewGameWithText()
	{
		Host.NewGame();
		// Pointing the text folder at the game directory lets the localize file written there be
		// found.
		Cute.Toolbox.ResourcesManager.TextFolder = Host.GameDir;
		File.WriteAllText(Host.GameDir + "/localize", Localize);
	}

	static string Localized(int language)
	{
		SenCfgMgr.GetInstance().getCfg().language = language;
		// Key a is overwritten from the chosen block, while c, absent from every block, keeps its
		// value.
		Dictionary<string, string> dic = new Dictionary<string, string> { { "a", "old" }, { "c", "keep" } };
		SVInjector.Wizard_Master_LoadLocalizeJsonAndParseWithRegion(dic, "Jpn", "localize", false);
		return string.Join(",", dic.Select(p => p.Key + "=" + p.Value));
	}

	[Fact]
	public void LanguageTwoTakesTheTraditionalBlockAsSimplified()
	{
		NewGameWithText();
		// Language 2 reads the Cht block and converts it, so 對戰勝利 becomes 对战胜利.
		Assert.Equal("a=对战胜利,c=keep", Localized(2));
		Assert.Equal("{\"X\":{\"Jpn\":{\"k\":\"对战\"}}}", SVInjector.Wizard_LocalizeJson_Parse("Jpn", "{\"X\": {\"Cht\": {\"k\": \"對戰\"},\n\"Chs\": {\"k\": \"x\"}}}"));
	}

	[Fact]
	public void RegionLoadTakesTheConfiguredBlockAndKeepsMissingKeys()
	{
		NewGameWithText();
		Assert.Equal("a=對戰勝利,c=keep", Localized(0));
		Assert.Equal("a=简体,c=keep", Localized(1));
		Assert.Equal("a=対戦,c=keep", Localized(3));
	}

	[Fact]
	public void ParseCutsByGameVersionAndConvertsOnlyPlainKeys()
	{
		Host.NewGame();
		SenCfg cfg = SenCfgMgr.GetInstance().getCfg();
		cfg.language = 3;
		Assert.Equal("{\"X\":{\"Eng\":{\"k\":\"対戦\"}}}", SVInjector.Wizard_LocalizeJson_Parse("Eng", "{\"X\": {\"Cht\": {\"k\": \"對戰\"}, \"Jpn\": {\"k\": \"対戦\"}, \"Eng\": {\"k\": \"W\"}}}"));
		cfg.language = 2;
		// A block with the non-plain key 鍵 is copied as written, spacing included, with no
		// conversion.
		Assert.Equal("{\"X\":{\"Jpn\":{\"k\":\"對戰\", \"鍵\":\"勝\"}}}", SVInjector.Wizard_LocalizeJson_Parse("Jpn", "{\"X\": {\"Cht\": {\"k\": \"對戰\", \"鍵\": \"勝\"}, \"Chs\": {}}}"));

		// gameVer 1: Cht comes last, and Jpn reads the Chs block before it.
		cfg.gameVer = 1;
		cfg.language = 3;
		string v1 = "{\"X\": {\"Chs\": {\"k\": \"对战\"}, \"Cht\": {\"k\": \"對戰\"}}}";
		Assert.Equal("{\"X\":{\"Jpn\":{\"k\":\"对战\"}}}", SVInjector.Wizard_LocalizeJson_Parse("Jpn", v1));
		cfg.language = 0;
		Assert.Equal("{\"X\":{\"Jpn\":{\"k\":\"對戰\"}}}", SVInjector.Wizard_LocalizeJson_Parse("Jpn", v1));

		// Text that does not parse is returned unchanged, and null gives null.
		Assert.Equal("{", SVInjector.Wizard_LocalizeJson_Parse("Jpn", "{"));
		Assert.Null(SVInjector.Wizard_LocalizeJson_Parse("Jpn", null));
	}

	static string Mission(string name)
	{
		JsonData list = JsonMapper.ToObject("[{}]");
		list[0]["mission_name"] = name;
		SVInjector.MissionInfoDetail_ReadMissionList(list);
		return (string)list[0]["mission_name"];
	}

	[Fact]
	public void MissionAndAchievementNamesAreReplacedAndShownTraditional()
	{
		Host.NewGame();
		Host.Start();
		// With the default language, replaced names are shown in traditional characters.
		Assert.Equal("每日任務", Mission("デイリーミッション"));
		JsonData list = JsonMapper.ToObject("[{\"achievement_name\": \"ランクマッチで12回勝利\"}]");
		SVInjector.MissionInfoDetail_ReadAchievementList(list);
		Assert.Equal("在天梯對戰中獲勝12次", (string)list[0]["achievement_name"]);
	}

	static void Lists(string file, string source, string chs, string cht)
	{
		string dir = Application.dataPath + "/patch/replace/";
		File.WriteAllText(dir + file, source);
		File.WriteAllText(dir + "chs/" + file, chs);
		File.WriteAllText(dir + "cht/" + file, cht);
	}

	[Fact]
	public void ReplacementRunsRegexThenLiteralPairsFromTheLocaleAndLanguageLists()
	{
		Host.NewGame();
		// The regex list maps J and a digit to s plus the digit for chs, and to t plus the digit
		// for cht.
		Lists("jp_regex.txt", "J(\\d)", "s$1", "t$1");
		// Lists that end with a line end, and a missing English literal list.
		Lists("jp_common.txt", "t1\n", "x\n", "后\n");
		File.Delete(Application.dataPath + "/patch/replace/en_common.txt");
		Host.Start();
		// J1 becomes t1 by the cht regex, then 后 by the cht literal list, and is shown traditional
		// as 後.
		Assert.Equal("後", Mission("J1"));
		SenCfgMgr.GetInstance().getCfg().language = 1;
		// Under language 1 the chs regex gives s1, and the chs literal list has no entry for it.
		Assert.Equal("s1", Mission("J1"));
		CustomPreference._localePref = "Eng";
		// With the English locale the J1 prefix is left as written, and the English sentence is
		// rewritten without the missing English literal list.
		Assert.Equal("J1 在天梯对战中获胜3次", Mission("J1 Win 3 ranked matches"));
	}
}
