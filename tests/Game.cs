/*
 * Starts the example's host with the plug-in loaded through the chainloader, as the game does, in
 * a config folder emptied for each test, and keeps what the plug-in logs. The plug-in keeps static
 * state, so the tests run one at a time.
 */
using FMTweaks.Example;
using SI.Translation;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FMTweaks.Tests;

public sealed class Game : IDisposable
{
    public static readonly string Config = Path.Combine(Path.GetTempPath(), $"fmtweaks-tests-{Environment.ProcessId}");

    public readonly StringWriter Log = new();
    public readonly Host Host;
    private readonly TextWriter console = Console.Out;

    /// <summary>Files written into the config folder before the plug-in loads, e.g. ("fmtweaks.cfg", "[Tweaks]\nCopiarID = false").</summary>
    public Game(params (string File, string Text)[] files)
    {
        if (Directory.Exists(Config)) Directory.Delete(Config, true);
        Directory.CreateDirectory(Config);
        foreach (var (file, text) in files) File.WriteAllText(Path.Combine(Config, file), text);
        Console.SetOut(Log);
        TranslationManager.CurrentLanguage = "English (UK)";
        Host = new Host(Config);
        Host.LoadPlugin();
    }

    public void Dispose()
    {
        Host.Dispose();
        Console.SetOut(console);
    }
}
