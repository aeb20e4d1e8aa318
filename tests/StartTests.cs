/*
 * The plug-in's start-up jobs: loading, the ticker, the tweaks' rules and the translated texts.
 */
using System.Reflection;
using BepInEx.Configuration;
using FM.UI;
using SI.Translation;
using UnityEngine.UIElements;
using Xunit;

namespace FMTweaks.Tests;

public class StartTests
{
    [Fact]
    public void LoadWritesTheSwitchesLogsAndTicksEveryFrame()
    {
        using (var game = new Game())
        {
            // On load each tweak's switch is written to fmtweaks.cfg with its default of true.
            var config = File.ReadAllText(Path.Combine(Game.Config, "fmtweaks.cfg"));
            foreach (var key in new[] { "DestaqueDoJogoNaTabela", "BookmarksUnlocked", "ParceriasNoPanoramico", "CopiarID" })
                Assert.Contains($"{key} = true", config);
            Assert.Contains("[FMTweaks] 1.0.0 loaded", game.Log.ToString());
            game.Host.Wait(2);
            Assert.NotNull(game.Host.Q("fmtweaks-copy-id"));
        }

        // A switch the user set to false keeps its tweak idle while the others run.
        using (var game = new Game(("fmtweaks.cfg", "[Tweaks]\nCopiarID = false\n")))
        {
            game.Host.Wait(2);
            Assert.Null(game.Host.Q("fmtweaks-copy-id"));
            // The partnership layer still appears, so a switch turned off in the file affects only
            // its own tweak.
            Assert.NotNull(game.Host.Q("fmtweaks-partnership-lines"));
        }
    }

    [Fact]
    public void InAMatchOnlyThePadlocksHideAndForwardReplacesStep()
    {
        using var game = new Game();
        // With a match scene flagged, hiding the profile panel adds no change to the count, so the
        // screen watch is paused in a match.
        FMUtilities.MatchScene = true;
        game.Host.Wait(1);
        var changes = ScreenWatch.Changes;
        game.Host.Q("PlayerProfile").style.display = DisplayStyle.None;
        game.Host.Wait(1);
        Assert.Equal(changes, ScreenWatch.Changes);
        var root = game.Host.Document.rootVisualElement;
        // Each padlock is a direct child of the document root, and in a match each of them must be
        // hidden.
        Assert.All(Enumerable.Range(0, root.hierarchy.childCount).Select(root.hierarchy.ElementAt).Where(element => element.name == "fmtweaks-cadeado"),
            padlock => Assert.Equal(DisplayStyle.None, padlock.resolvedStyle.display));

        FMUtilities.MatchScene = false;
        var forwarded = 0;
        // Forward is counted rather than matched exactly, and the range leaves one call of slack
        // either way.
        FMTweaksTicker.Instance.Forward = () => forwarded++;
        game.Host.Wait(2);
        Assert.InRange(forwarded, 119, 121);
        // The count stays the same even though the profile is still hidden, so with Forward set
        // the plug-in's own frame work did not run.
        Assert.Equal(changes, ScreenWatch.Changes);
    }

    [Fact]
    public void AFailingTweakIsTurnedOffAndTheOthersGoOn()
    {
        using var game = new Game();
        // A separate config file keeps these switches out of fmtweaks.cfg.
        var config = new ConfigFile(Path.Combine(Game.Config, "rules.cfg"), true);
        var turnedOff = new List<string>();
        var good = 0;
        Tweak Make(string name, Action tick, Action turnOff) => new() { Name = name, Enabled = config.Bind("Tweaks", name, true, name), Tick = tick, TurnOff = turnOff };
        var broken = Make("Broken", () => throw new InvalidOperationException("boom"), () => throw new InvalidOperationException("stuck"));
        var fine = Make("Fine", () => good++, () => turnedOff.Add("Fine"));
        // The list is replaced, so only these two tweaks run in the ticks below.
        Tweaks.All = new() { broken, fine };

        // Broken throws on its first tick and its TurnOff throws too. Both failures are logged,
        // Failed is set, and Fine still ticks twice, so good is 2.
        Tweaks.Tick();
        Tweaks.Tick();
        Assert.True(broken.Failed);
        Assert.Equal(2, good);
        Assert.Contains("Broken desligado até o jogo reabrir", game.Log.ToString());
        Assert.Contains("Broken: erro ao desligar", game.Log.ToString());

        // Turning Fine off calls its TurnOff once. The next tick leaves good at 2, and the switch
        // is saved as false in rules.cfg.
        Tweaks.Set(fine, false);
        Assert.Equal(new[] { "Fine" }, turnedOff);
        Tweaks.Tick();
        Assert.Equal(2, good);
        Assert.Contains("Fine = false", File.ReadAllText(Path.Combine(Game.Config, "rules.cfg")));
    }

    [Fact]
    public void TheGameLanguagePicksTheTexts()
    {
        using var game = new Game();
        TranslationManager.CurrentLanguage = "Português";
        game.Host.Wait(1);
        Assert.Equal("Copiado", Texts.T("Copied"));
        // A language that no file lists falls back to the English text.
        TranslationManager.CurrentLanguage = "Klingon";
        game.Host.Wait(1);
        Assert.Equal("Copied", Texts.T("Copied"));

        // A file in lang/ beside the DLL wins over the embedded one, and a base chain merges.
        var folder = Path.Combine(AppContext.BaseDirectory, "lang");
        // The embedded Portuguese file is kept so that the finally block can write it back.
        var embedded = File.ReadAllText(Path.Combine(folder, "pt.json"));
        // The private static cache of loaded languages is cleared by reflection, so the files
        // written below are read again.
        var cache = typeof(Texts).GetField("languages", BindingFlags.NonPublic | BindingFlags.Static);
        try
        {
            // Cases: Zed takes Copied from zz.json, takes off from the overriding pt.json through
            // its base, and gets the English text for on, which neither file has.
            File.WriteAllText(Path.Combine(folder, "pt.json"), """{"gameLanguages": ["Português"], "texts": {"off": "apagado"}}""");
            File.WriteAllText(Path.Combine(folder, "zz.json"), """{"gameLanguages": ["Zed"], "base": "pt", "texts": {"Copied": "Zopied"}}""");
            cache.SetValue(null, null);
            TranslationManager.CurrentLanguage = "Zed";
            game.Host.Wait(1);
            Assert.Equal(("Zopied", "apagado", "on"), (Texts.T("Copied"), Texts.T("off"), Texts.T("on")));
        }
        finally
        {
            // Restoring the file and clearing the cache again leaves later tests with the embedded
            // texts.
            File.WriteAllText(Path.Combine(folder, "pt.json"), embedded);
            File.Delete(Path.Combine(folder, "zz.json"));
            cache.SetValue(null, null);
        }
    }
}
