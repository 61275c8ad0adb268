/*
 * Runs the plug-in end to end: each test starts the game through Player with a command line, then
 * plays input lines such as "hub" or "click Apply" frame by frame. It checks the window's recorded
 * text, the config file on disk, the game objects and the packages a peer receives over TCP. xUnit
 * builds a new instance for every test, so the field initializer points Chainloader.ConfigPath at
 * a fresh temporary folder each time and the config starts from defaults. Dispose then closes the
 * window, quits, restores the game language and deletes the folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using BepInEx.Bootstrap;
using ModHub;
using SapTweaks.Example;
using UnityEngine;
using Xunit;

namespace SapTweaks.Tests;

/// <summary> Each job from the start, through the loader, the engine's frames and the window. </summary>
public class JobTests : IDisposable
{
	private readonly string _dir = Chainloader.ConfigPath = Directory.CreateTempSubdirectory().FullName;
	private string CfgPath => Path.Combine(_dir, "brat.saptweaks.cfg");
	private string Cfg => File.ReadAllText(CfgPath);

	public void Dispose()
	{
		var sap = ModHubAPI.Entries.Find(e => e.Label == "Sap");
		if (sap?.IsOpen() == true)
			sap.Close();
		Player.Quit();
		Localization.instance.language = "English";
		Directory.Delete(_dir, true);
	}

	private static void Do(params string[] lines) => Array.ForEach(lines, Player.Do);

	/// <summary>
	/// Reads the six settings in the order they are sent: enabled, infinite, root capacity,
	/// regeneration, extraction speed and extractor capacity, so the defaults read as "True False 0
	/// 1 1 0".
	/// </summary>
	private static string Values(ZPackage p) =>
		$"{p.ReadBool()} {p.ReadBool()} {p.ReadInt()} {p.ReadSingle()} {p.ReadSingle()} {p.ReadInt()}";

	/// <summary> A client joins the hosted world; the settings it gets on joining are returned. </summary>
	private static (NetworkStream, string) Join()
	{
		var client = new TcpClient { ReceiveTimeout = 5000 };
		client.Connect(IPAddress.Loopback, ZNet.port);
		// Runs one frame so the host can handle the new connection before the settings are read,
		// and the read waits at most five seconds.
		Player.Frame();
		var (method, package) = ZRoutedRpc.Receive(client.GetStream());
		Assert.Equal("SapTweaks_Settings", method);
		return (client.GetStream(), Values(package));
	}

	[Fact]
	public void Load_WritesTheSevenEntries_RegistersInModHub_ReadsSavedValuesBack()
	{
		var console = Console.Out;
		var log = new StringWriter();
		Console.SetOut(log);
		Player.Start([]);
		Console.SetOut(console);
		Assert.Contains("[Info   :SapTweaks] SapTweaks 1.2.1 загружен", log.ToString());
		// The expected file holds every bound entry under its section heading, with a blank line
		// after each section and lines joined by "|" for comparison.
		Assert.Equal("[Общее]|Язык = Auto|Мод включён = True||[Корни]|Бесконечные корни = False|Запас живицы в корне = 0|" +
			"Множитель восстановления = 1||[Экстрактор]|Множитель скорости = 1|Вместимость = 0||", Cfg.Replace('\n', '|'));
		var sap = ModHubAPI.Entries.Single(e => e.Label == "Sap");
		Assert.Equal((64, 64f, "Sap: root capacity, infinite roots, extractor", 60),
			(sap.Icon.texture.width, sap.Icon.rect.height, sap.Tooltip, sap.Priority));

		Player.Quit();
		File.WriteAllText(CfgPath, Cfg.Replace("Вместимость = 0", "Вместимость = 7"));
		Player.Start([]);
		Do("hub");
		Assert.Contains("Capacity   7", Player.Show());
	}

	[Fact]
	public void Window_OpensFromModHub_ClosesByHubOrEsc_BlocksInputWhileOpen()
	{
		Player.Start([]);
		Do("hub");
		var screen = Player.Show();
		foreach (var text in new[] { "SapTweaks", "Main menu — settings will be saved to the config.", "Mod enabled",
			"Root capacity   vanilla", "Regeneration   x1,0", "Language   <   Auto (game)   >", "Vanilla   Cancel   Apply", "Esc — close" })
			Assert.Contains(text, screen);
		Assert.Equal(["saptweaks"], ModHubAPI.Blocked);
		Do("hub");
		Assert.Empty(GUI.Labels);
		Assert.Empty(ModHubAPI.Blocked);
		Do("hub", "esc");
		Assert.Empty(GUI.Labels);
		Assert.Empty(ModHubAPI.Blocked);
	}

	[Fact]
	public void Settings_ApplyWritesTheDraft_CancelDropsIt_VanillaBringsDefaults()
	{
		Player.Start([]);
		Do("hub", "click Infinite roots", "slide Capacity 0.5");
		Assert.Contains("Бесконечные корни = False", Cfg);
		Do("click Apply");
		Assert.Contains("Бесконечные корни = True", Cfg);
		Assert.Contains("Вместимость = 500", Cfg);
		Do("slide Regeneration 0.5");
		Assert.Contains("Regeneration   x50,0", Player.Show());
		// Cancel reloads the draft from the config, where regeneration was never applied, so x50,0
		// falls back to x1,0. Vanilla then changes only the draft until the second Apply writes
		// it.
		Do("click Cancel");
		Assert.Contains("Regeneration   x1,0", Player.Show());
		Do("click Vanilla");
		Assert.Contains("Capacity   vanilla", Player.Show());
		Assert.Contains("Вместимость = 500", Cfg);
		Do("click Apply");
		Assert.Contains("Бесконечные корни = False", Cfg);
		Assert.Contains("Вместимость = 0", Cfg);
	}

	[Fact]
	public void Language_AutoFollowsTheGame_AStepIsSavedAtOnce_AndNeverSynced()
	{
		Localization.instance.language = "Ukrainian";
		Player.Start(["host", "0"]);
		var (peer, _) = Join();
		Do("hub");
		Assert.Contains("Мод увімкнено", Player.Show());
		// With the game in Ukrainian, Auto shows Ukrainian text; one step to the right selects
		// English, which is written to the file at once.
		Do("click >");
		Assert.Contains("Mod enabled", Player.Show());
		Assert.Contains("Язык = English", Cfg);
		Do("click <", "click <");
		Assert.Contains("Мова   <   Українська   >", Player.Show());
		Do("wait 1");
		// After a second of frames the peer has received nothing, since a language step changes no
		// synced setting.
		Assert.False(peer.DataAvailable);
	}

	[Fact]
	public void Roots_InfiniteKeepsTheLevel_CapacitySetsTheMaximum_RegenerationMultiplies()
	{
		Player.Start(["host", "0"]);
		Player.Root.level = 50f;
		// Root capacity raises the maximum to 200. With the root starting at 50 and regeneration
		// raised, sixty seconds of frames bring it to about 56 while the extractor takes one unit.
		Do("hub", "click Infinite roots", "slide Root capacity 0.002", "slide Regeneration 0.1", "click Apply", "wait 60");
		Assert.Equal(1, Player.Extractor.level);
		Assert.Equal(200f, Player.Root.GetMaxLevel());
		Assert.InRange(Player.Root.level, 55.9f, 56.1f);
		Assert.Contains("(vanilla: 100)", Player.Show());
	}

	[Fact]
	public void Extractor_SpeedDividesThePeriod_CapacityStopsIt()
	{
		Player.Start(["host", "0"]);
		Do("hub", "slide Extraction speed 0.099", "slide Capacity 0.003", "click Apply", "wait 13");
		Assert.Equal(2, Player.Extractor.level);
		Do("wait 60");
		Assert.Equal((3, 3), (Player.Extractor.level, Player.Extractor.GetMaxLevel()));
	}

	[Fact]
	public void ModOff_MakesAllVanilla_AndOnAgainRestores()
	{
		Player.Start(["host", "0"]);
		Do("hub", "click Infinite roots", "slide Root capacity 0.002", "slide Extraction speed 1", "slide Capacity 0.003",
			"click Apply", "wait 1");
		Assert.Equal((200f, 3, 0.6f), (Player.Root.GetMaxLevel(), Player.Extractor.GetMaxLevel(), Player.Extractor.GetSecondsPerUnit()));
		// Turning the mod off and applying gives back the game's own values: a root maximum of
		// 100, an extractor maximum of 10 and 60 seconds per unit. Taking sap then lowers the root
		// again.
		Do("click Mod enabled", "click Apply", "wait 1");
		Assert.Equal((100f, 10, 60f), (Player.Root.GetMaxLevel(), Player.Extractor.GetMaxLevel(), Player.Extractor.GetSecondsPerUnit()));
		Assert.True(Player.Root.RemoveResource(1f));
		Assert.Equal(99f, Player.Root.level);
		Do("click Mod enabled", "click Apply", "wait 1");
		Assert.Equal((200f, 3), (Player.Root.GetMaxLevel(), Player.Extractor.GetMaxLevel()));
	}

	[Fact]
	public void Sync_HostSendsToAJoiningClient_AndOnceAfterApply()
	{
		Player.Start(["host", "0"]);
		var (peer, joined) = Join();
		Assert.Equal("True False 0 1 1 0", joined);
		Do("hub", "click Infinite roots", "slide Capacity 0.003", "click Apply", "wait 1");
		Assert.Contains("You are the host", Player.Show());
		Assert.Equal("True True 0 1 1 3", Values(ZRoutedRpc.Receive(peer).package));
		Assert.False(peer.DataAvailable);
	}

	[Fact]
	public void Sync_ClientWaits_ThenFollowsTheHostNotItsOwnConfig_UntilItLeaves()
	{
		var host = new TcpListener(IPAddress.Loopback, 0);
		host.Start();
		// Port 0 lets the system choose a free port; the game joins it as a client, and the
		// listener stops after accepting that one connection.
		Player.Start(["join", ((IPEndPoint)host.LocalEndpoint).Port.ToString()]);
		using var peer = host.AcceptTcpClient();
		host.Stop();
		Do("hub");
		Assert.Contains("Waiting for settings from the host…", Player.Show());
		var p = new ZPackage();
		p.Write(true);
		p.Write(false);
		p.Write(300);
		p.Write(2f);
		p.Write(1f);
		p.Write(0);
		ZRoutedRpc.Send(peer.GetStream(), "SapTweaks_Settings", p);
		Do("wait 1");
		Assert.Contains("Settings are set by the host — view only.", Player.Show());
		Assert.Contains("Root capacity   300", Player.Show());
		// Neither the client's own config nor its clicks change what is in force: the window is
		// view only, so Apply writes nothing and the root follows the host's 300.
		SapTweaksPlugin.CfgRootCapacity.Value = 7;
		Do("click Infinite roots", "click Apply", "wait 1");
		Assert.Equal(300f, Player.Root.GetMaxLevel());
		Assert.Contains("Бесконечные корни = False", Cfg);

		// Destroying the network object ends the session, and after one frame the client falls
		// back to its own config value of 7.
		UnityEngine.Object.Destroy(ZNet.instance.gameObject);
		Player.Frame();
		Assert.Equal(7f, Player.Root.GetMaxLevel());
	}
}
