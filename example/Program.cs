/*
 * The start: plays the game with the plug-in loaded. The first argument is the config folder
 * (default BepInEx/config). Then one host event a line from standard input, e.g. "move 1040 730",
 * "click", "wait 2", "language Português", "match on", "plugin fm.bookmarksunlocked",
 * "display CombinedPitch none", "text UniqueId Some Name", "dump", "quit". At the end of input it
 * waits a few seconds and dumps.
 */
using System.Globalization;
using BepInEx;
using BepInEx.Unity.IL2CPP;
using FM.UI;
using FMTweaks.Example;
using SI.Translation;
using UnityEngine.UIElements;

var host = new Host(args.Length > 0 ? args[0] : Path.Combine("BepInEx", "config"));
host.LoadPlugin();
float Number(string word) => float.Parse(word, CultureInfo.InvariantCulture);
while (Console.ReadLine() is { } line)
{
    var words = line.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
    switch (words.FirstOrDefault())
    {
        case "move": host.Move(Number(words[1]), Number(words[2])); break;
        case "down": host.Press(true); break;
        case "up": host.Press(false); break;
        case "click": host.Click(); break;
        case "wait": host.Wait(Number(words[1])); break;
        case "language": TranslationManager.CurrentLanguage = line["language".Length..].Trim(); break;
        case "match": FMUtilities.MatchScene = words[1] == "on"; break;
        case "plugin": IL2CPPChainloader.Instance.Plugins[words[1]] = new PluginInfo { Metadata = new BepInPlugin(words[1], words[1], "1.0.0") }; break;
        case "display": host.Q(words[1]).style.display = words[2] == "none" ? DisplayStyle.None : DisplayStyle.Flex; break;
        case "text": ((TextElement)host.Q(words[1])).text = words.Length > 2 ? words[2] : ""; break;
        case "dump": host.Dump(Console.Out); break;
        case "quit": return;
        case null: break;
        default: Console.WriteLine($"unknown event: {line}"); break;
    }
}

host.Wait(3);
host.Dump(Console.Out);
