/*
 * Loads the plugin under BepInEx's IL2CPP host. It sets up the shared logger, loads the tweaks,
 * registers and attaches a MonoBehaviour whose Update drives the per-frame work, and starts the
 * auto-updater. Each frame the ticker runs either the action in Forward or Step. In a match Step
 * only hides the padlocks; otherwise it refreshes texts, then ticks ScreenWatch, Tweaks and
 * TweaksMenu.
 */
using System.IO;
using BepInEx;
using BepInEx.Logging;
using BepInEx.Unity.IL2CPP;
using FM.UI;
using FMActionLink.Cadeado;
using FMActionLink.Updater;
using Il2CppInterop.Runtime.Injection;
using UnityEngine;

namespace FMTweaks;

[BepInPlugin(Guid, "FM Tweaks", Version)]
public class FMTweaksPlugin : BasePlugin
{
	public const string Guid = "fmtweaks";
	public const string Version = "1.0.0";
	public const string CatalogId = "FMTweaks.FM27";

	internal static ManualLogSource Logger;

	// The padlock's positions go in FMTweaks.posicoes.txt, in the configuration folder.
	internal static CadeadoDosBotoes NewPadlock() => new(Path.Combine(Paths.ConfigPath, "FMTweaks.posicoes.txt"),
		(mensagem) => Logger.LogInfo($"[FMTweaks] {mensagem}"));

	public override void Load()
	{
		// Set first, so everything loaded below can log.
		Logger = Log;
		Tweaks.Load();
		// An injected type must be registered with IL2CPP before AddComponent can create it.
		ClassInjector.RegisterTypeInIl2Cpp<FMTweaksTicker>();
		AddComponent<FMTweaksTicker>();
		PluginAutoUpdater.Start(CatalogId, Version, Log);
		Log.LogInfo($"[FMTweaks] {Version} loaded");
	}
}

// The per-frame work, in an IL2CPP-registered component.
public class FMTweaksTicker : MonoBehaviour
{
	public static FMTweaksTicker Instance;

	private const float MatchCheckSeconds = 0.5f;
	private static float nextMatchCheck;
	private static bool inMatch;
	private static bool matchCheckFailed;

	/// <summary>
	/// Il2CppInterop builds injected components through this pointer constructor; the latest one
	/// built becomes Instance.
	/// </summary>
	public FMTweaksTicker(System.IntPtr pointer) : base(pointer) => Instance = this;

	private static bool InMatch()
	{
		// Cached between checks.
		if (matchCheckFailed || Time.unscaledTime < nextMatchCheck)
		{
			return inMatch;
		}

		nextMatchCheck = Time.unscaledTime + MatchCheckSeconds;
		try
		{
			inMatch = FMUtilities.IsMatchScene();
		}
		catch (System.Exception ex)
		{
			// Never silent: once the check fails the plugin runs in every scene, and the log says so.
			matchCheckFailed = true;
			inMatch = false;
			FMTweaksPlugin.Logger.LogWarning($"[FMTweaks] sem saber se é partida, o plugin roda em toda cena: {ex.Message}");
		}

		return inMatch;
	}

	// In a match only the padlocks are hidden.
	public static void Step()
	{
		if (InMatch())
		{
			TweaksMenu.Padlock.Esconder();
			CopyId.Padlock.Esconder();
			DevTools.Tick();
			return;
		}

		Texts.Refresh();
		ScreenWatch.Tick();
		Tweaks.Tick();
		TweaksMenu.Tick();
		DevTools.Tick();
	}

	private void Update()
	{
		// A set Forward replaces Step entirely, so only Forward's work runs.
		if (Forward != null)
		{
			Forward();
		}
		else
		{
			Step();
		}
	}

	public System.Action Forward;
}
