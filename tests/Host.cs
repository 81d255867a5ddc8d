// Plays the game's part for the tests: a fresh game folder holding a copy of patch/, fresh add-on
// and game state, the card rows of example/cards.csv, and the companion server on 127.0.0.1.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using LitJson;
using MeldeRia;
using UnityEngine;
using Wizard;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public static class Host
{
	public static readonly string RepoDir = FindRepo();
	public static string GameDir;
	static Process server;
	public static string ServerUrl;
	public static readonly List<string> ServerLines = new List<string>();

	static string FindRepo()
	{
		string dir = AppContext.BaseDirectory;
		while (!Directory.Exists(Path.Combine(dir, "patch")))
		{
			dir = Path.GetDirectoryName(dir);
		}
		return dir;
	}

	/// <summary>
	/// A fresh game: the earlier one's requests settled and its objects gone, the add-on's
	/// singletons dropped, patch/ copied, and sen.cfg pointed at the server, with edit_cfg's changes.
	/// </summary>
	public static void NewGame(Action<JsonData> edit_cfg = null)
	{
		EngineLoop.Settle();
		foreach (GameObject root in GameObject.Roots)
		{
			UnityEngine.Object.Destroy(root);
		}
		foreach (Type t in typeof(SVInjector).Assembly.GetTypes())
		{
			foreach (FieldInfo f in t.GetFields(BindingFlags.Static | BindingFlags.NonPublic).Where(f => f.FieldType == t))
			{
				f.SetValue(null, null);
			}
		}
		StartServer();
		GameDir = Path.Combine(Path.GetTempPath(), "melderia_" + Guid.NewGuid().ToString("N"));
		CopyDir(Path.Combine(RepoDir, "patch"), Path.Combine(GameDir, "Game_Data", "patch"));
		Application.dataPath = GameDir + "/Game_Data";
		Application.persistentDataPath = GameDir + "/save";
		Directory.CreateDirectory(Application.persistentDataPath);
		JsonData cfg = JsonMapper.ToObject(File.ReadAllText(CfgPath));
		cfg["serverUrl"] = ServerUrl;
		if (edit_cfg != null)
		{
			edit_cfg(cfg);
		}
		File.WriteAllText(CfgPath, cfg.ToJson());

		DataMgr data_mgr = GameMgr.GetIns().GetDataMgr();
		data_mgr.m_BattleType = DataMgr.BattleType.NONE;
		data_mgr.PlayerClassId = data_mgr.EnemyClassId = 0;
		data_mgr.UserOwnCardData.Clear();
		GameMgr.GetIns().IsReplayBattle = false;
		GameMgr.GetIns()._ReplayControl = null;
		GameMgr.GetIns().GetNetworkUserInfoData().OpponentName = null;
		BattleMgrBase.GetIns().IsFirst = false;
		Data.CurrentFormat = Format.Rotation;
		Data.ReplayBattleInfo = null;
		Data.ReplayInfo.Items.Clear();
		Data.Master.ClassCharacterList.Clear();
		Data.SystemText.Texts.Clear();
		Data.MyMasterPointHistories.Clear();
		PlayerStaticData.Ranks.Clear();
		PlayerStaticData.UserName = "玩家";
		PlayerStaticData.UserViewerID = new System.Random().Next(100000000, 999999999);
		Wizard.RoomMatch.RoomBase.ConnectController = null;
		UIManager.GetInstance()._Footer.CurrentIndex = 0;
		Cute.Toolbox.ResourcesManager.AssetBundles = new Dictionary<string, Cute.AssetBundleObject>();
		Cute.Toolbox.ResourcesManager.TextFolder = null;
		CustomPreference._localePref = "Jpn";
		foreach (string line in File.ReadAllLines(Path.Combine(RepoDir, "example", "cards.csv")).Skip(1))
		{
			CardMaster.GetInstance().AddCard(line.Split(','));
		}
	}

	/// <summary>
	/// Settings edits for NewGame that point the add-on at no server at all, then at the server
	/// answering 404 with an empty body.
	/// </summary>
	public static readonly Action<JsonData>[] FailingServers =
	{
		c => c["serverUrl"] = "http://127.0.0.1:9/",
		c => c["serverUrl"] = (string)c["serverUrl"] + "missing/",
	};

	public static string CfgPath
	{
		get { return Application.dataPath + "/patch/cfg/sen.cfg"; }
	}

	/// <summary>
	/// A card row in the layout of example/cards.csv, for the game's card master.
	/// </summary>
	public static void Card(string row)
	{
		CardMaster.GetInstance().AddCard(row.Split(','));
	}

	/// <summary>
	/// The game's start-up: the asset manager, then the splash.
	/// </summary>
	public static void Start()
	{
		SVInjector.AssetManager_Ctor(Cute.Toolbox.ResourcesManager.AssetBundles);
		UITexture logo = NGUITools.AddChild<UITexture>(new GameObject("SplashUI"));
		SVInjector.SplashUI_Awake(logo);
	}

	/// <summary>
	/// The game's page menu with its top bar and three page items (the third the battle one),
	/// woken as the game does; gives the top bar.
	/// </summary>
	public static TopBar MyPage()
	{
		GameObject page = new GameObject("MyPageMenu");
		MyPageMenu.Instance = page.AddComponent<MyPageMenu>();
		TopBar top_bar = NGUITools.AddChild<TopBar>(page);
		top_bar.NameLabel = NGUITools.AddChild<UILabel>(top_bar.gameObject);
		MyPageMenu.Instance.TopBar = top_bar;
		SVInjector.TopBar_Awake(top_bar);
		SVInjector.MyPageMenu_Awake(new MyPageItem[] { NGUITools.AddChild<MyPageItem>(page), NGUITools.AddChild<MyPageItem>(page), NGUITools.AddChild<MyPageItemBattle>(page) });
		return top_bar;
	}

	/// <summary>
	/// The active button under root whose caption is text; fails when there is none.
	/// </summary>
	public static UIButton Button(GameObject root, string text)
	{
		UIButton found = root.transform.GetComponentsInChildren<UIButton>().FirstOrDefault(b => b.transform.Find("SenButtonTextLabel") != null && b.transform.Find("SenButtonTextLabel").GetComponent<UILabel>().text == text);
		Assert.True(found != null, "no button " + text);
		return found;
	}

	/// <summary>
	/// The texts of the active labels under root, in tree order.
	/// </summary>
	public static List<string> Texts(GameObject root)
	{
		return root.transform.GetComponentsInChildren<UILabel>().Select(l => l.text).ToList();
	}

	static void StartServer()
	{
		if (server != null)
		{
			return;
		}
		TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		int port = ((IPEndPoint)probe.LocalEndpoint).Port;
		probe.Stop();
		string config = new DirectoryInfo(AppContext.BaseDirectory).Parent.Name;
		string dll = Path.Combine(RepoDir, "stubs", "SenServer", "bin", config, "net10.0", "SenServer.dll");
		ProcessStartInfo psi = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true };
		foreach (string arg in new[] { dll, "--urls", "http://127.0.0.1:" + port, "--scores", Path.Combine(RepoDir, "stubs", "SenServer", "scores.json") })
		{
			psi.ArgumentList.Add(arg);
		}
		server = Process.Start(psi);
		server.OutputDataReceived += (s, e) => { lock (ServerLines) { if (e.Data != null) ServerLines.Add(e.Data); } };
		server.BeginOutputReadLine();
		server.BeginErrorReadLine();
		AppDomain.CurrentDomain.ProcessExit += (s, e) => server.Kill();
		ServerUrl = "http://127.0.0.1:" + port + "/";
		using (System.Net.Http.HttpClient client = new System.Net.Http.HttpClient())
		{
			for (int i = 0; i < 200; i++)
			{
				try
				{
					client.GetStringAsync(ServerUrl + "rooms").Wait();
					return;
				}
				catch (AggregateException)
				{
					Thread.Sleep(100);
				}
			}
		}
		throw new Exception("the companion server did not start: " + dll);
	}

	static void CopyDir(string from, string to)
	{
		Directory.CreateDirectory(to);
		foreach (string file in Directory.GetFiles(from))
		{
			File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
		}
		foreach (string dir in Directory.GetDirectories(from))
		{
			CopyDir(dir, Path.Combine(to, Path.GetFileName(dir)));
		}
	}
}
