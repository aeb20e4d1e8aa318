/*
 * Defines the switchable tweaks, each bound to a bool entry in the Tweaks section of fmtweaks.cfg
 * that defaults to on, and drives them through Tick. Load has to run before Tick, Set or
 * TurnAllOff, because it builds the list they walk. A tweak runs only while it is enabled, has not
 * failed and is not blocked. If a tweak's Tick throws, the tweak is marked failed, logged and
 * turned off for the rest of the session, and errors while turning off are logged and swallowed so
 * they do not stop the other tweaks.
 */
using System.IO;
using BepInEx.Configuration;

namespace FMTweaks;

/// <summary>Cada ajuste liga e desliga por uma chave na configuração.</summary>
internal sealed class Tweak
{
    public string Name;
    public string Description;
    public ConfigEntry<bool> Enabled;
    /// <summary>
    /// A null result means the tweak may run; any other string is a reason that keeps it idle.
    /// </summary>
    public Func<string> Blocked = () => null;
    public Action Tick;
    public Action TurnOff;
    /// <summary>
    /// Nothing shown here clears this flag once it is set.
    /// </summary>
    public bool Failed;

    /// <summary>
    /// Blocked is called again on every check, so a block lifts as soon as its reason goes away.
    /// </summary>
    public bool Running => Enabled.Value && !Failed && Blocked() == null;
}

internal static class Tweaks
{
    public static List<Tweak> All = new();

    public static void Load()
    {
        var config = new ConfigFile(Path.Combine(BepInEx.Paths.ConfigPath, "fmtweaks.cfg"), saveOnInit: true);
        ConfigEntry<bool> Switch(string key, string description) => config.Bind("Tweaks", key, true, description);

        All = new()
        {
            new Tweak { Name = "Match highlight in the table", Description = "In Breaking News, pointing at a match or at a team highlights both teams in the table and shows where each one stands.", Enabled = Switch("DestaqueDoJogoNaTabela", "Match highlight in the table (Breaking News)"), Tick = MatchTableHighlight.Tick, TurnOff = MatchTableHighlight.Reset },
            new Tweak { Name = "Bookmarks Unlocked", Description = "The bookmarks bar uses all the free space in the tabs row.", Enabled = Switch("BookmarksUnlocked", "Bookmarks Unlocked (bookmarks bar uses the free space)"), Tick = BarWatch.Tick, TurnOff = BarWatch.RestoreOriginal, Blocked = BarWatch.Blocked },
            new Tweak { Name = "Partnerships in Combined", Description = "Combined shows the same lines for Player Partnerships as the In Possession and Out of Possession tabs.", Enabled = Switch("ParceriasNoPanoramico", "Partnerships in Combined (player partnership lines)"), Tick = OverviewPartnershipLines.Tick, TurnOff = OverviewPartnershipLines.TurnOff },
            new Tweak { Name = "Copy ID", Description = "On player and staff profiles, an icon next to the unique ID copies the number. The ID only shows when it is turned on in the game preferences.", Enabled = Switch("CopiarID", "Copy ID (icon next to the unique ID on profiles)"), Tick = CopyId.Tick, TurnOff = CopyId.TurnOff },
        };
    }

    public static void Tick()
    {
        foreach (var tweak in All)
            if (tweak.Running)
                try { tweak.Tick(); }
                catch (Exception exception)
                {
                    tweak.Failed = true;
                    FMTweaksPlugin.Logger.LogError($"[FMTweaks] {tweak.Name} desligado até o jogo reabrir: {exception}");
                    TurnOff(tweak);
                }
    }

    /// <summary>
    /// Turning a tweak off undoes it immediately, while turning it on only takes effect on the next
    /// Tick.
    /// </summary>
    public static void Set(Tweak tweak, bool on)
    {
        tweak.Enabled.Value = on;
        if (!on) TurnOff(tweak);
    }

    public static void TurnAllOff() { foreach (var tweak in All) TurnOff(tweak); }

    private static void TurnOff(Tweak tweak)
    {
        try { tweak.TurnOff(); }
        catch (Exception exception) { FMTweaksPlugin.Logger.LogError($"[FMTweaks] {tweak.Name}: erro ao desligar: {exception}"); }
    }
}
