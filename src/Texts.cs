/*
 * Reads JSON language files and serves translated interface text, keyed by the English wording,
 * for the language the game is currently set to. Refresh checks the game's language at most twice
 * a second and calls Load only when it changes. Load uses Find to pick a language, merges that
 * language's base chain and then its own texts, and swaps in the finished table, so T falls back
 * to English for anything missing. All reads every file once and caches the result; a file in the
 * lang folder next to the assembly takes precedence over an embedded resource with the same name.
 */
using System.Text.Json;
using UnityEngine;

namespace FMTweaks;

/// <summary>Leitura dos arquivos de idioma da pasta lang. A escolha é pela linguagem do jogo, não da máquina.</summary>
internal static class Texts
{
    private const string Resources = "FMTweaks.lang.";

    private static Dictionary<string, Language> languages;
    private static float nextCheck;
    private static Dictionary<string, string> translations = new();
    /// <summary>
    /// Starts at a value no game language returns, so the first Refresh always loads, even when the
    /// game language comes back null.
    /// </summary>
    private static string shownName = "\0";

    /// <summary>Textos do cadeado conforme o idioma do jogo.</summary>
    public static FMActionLink.Cadeado.CadeadoDosBotoes.Textos PadlockTexts
    {
        get
        {
            return FMActionLink.Cadeado.CadeadoDosBotoes.DoIdioma(shownName);
        }
    }

    /// <summary>
    /// Any text with no entry, including every text while English is in use, is returned unchanged.
    /// </summary>
    public static string T(string english) => translations.TryGetValue(english, out var translated) ? translated : english;

    /// <summary>Olha o idioma do jogo quando muda e mantém a tabela aberta combinando com ele.</summary>
    public static void Refresh()
    {
        if (Time.unscaledTime < nextCheck) return;
        // Polling is throttled to every half second of unscaled time, so it keeps working while
        // the game is paused.
        nextCheck = Time.unscaledTime + 0.5f;
        string current = null;
        // If the game's language cannot be read, current stays null, Letters turns it into an
        // empty name, and English is used.
        try { current = SI.Translation.TranslationManager.CurrentLanguage; } catch { }
        if (current == shownName) return;
        shownName = current;
        Load(current);
    }

    private static void Load(string gameLanguage)
    {
        var merged = new Dictionary<string, string>();
        Language chosen = null;
        try
        {
            chosen = Find(gameLanguage);
            if (chosen != null) Merge(merged, chosen, 0);
        }
        catch (Exception exception)
        {
            FMTweaksPlugin.Logger.LogWarning($"[FMTweaks] textos: {chosen?.File ?? gameLanguage} não pôde ser lido, inglês usado: {exception.Message}");
            chosen = null;
            // Part of a merge is never kept: on any failure the table is emptied, so every text
            // shows in English.
            merged.Clear();
        }

        // The table is replaced in a single assignment, so T sees either the old table or the
        // finished new one.
        translations = merged;
        FMTweaksPlugin.Logger.LogInfo($"[FMTweaks] idioma do jogo \"{gameLanguage}\": textos {chosen?.File ?? "em inglês"}");
    }

    private static Language Find(string gameLanguage)
    {
        // Names are compared as lowercase letters and digits only, so "English (UK)" and "english
        // uk" both become "englishuk".
        string name = Letters(gameLanguage);
        if (name.Length == 0) return null;
        var names = new Dictionary<string, Language>();
        foreach (var language in All().Values)
        foreach (string alias in language.GameNames)
        {
            string letters = Letters(alias);
            // When two files claim the same alias, the one enumerated later wins.
            if (letters.Length > 0) names[letters] = language;
        }

        if (names.TryGetValue(name, out var exact)) return exact;

        // With no exact match, an alias of five or more letters that begins the game name is
        // accepted, and the longest one wins; alias "english" matches game name "englishuk", but a
        // four-letter alias never matches.
        return names.Where(pair => pair.Key.Length >= 5 && name.StartsWith(pair.Key, StringComparison.Ordinal))
                    .OrderByDescending(pair => pair.Key.Length)
                    .Select(pair => pair.Value)
                    .FirstOrDefault();
    }

    private static void Merge(Dictionary<string, string> into, Language language, int depth)
    {
        // Base is a file name. The base is merged first so this language's own entries override
        // it, an unknown base is ignored, and the depth limit stops a chain of bases that loops
        // back on itself.
        if (language.Base != null && depth < 3 && All().TryGetValue(language.Base, out var baseLanguage)) Merge(into, baseLanguage, depth + 1);
        foreach (var (english, translated) in language.Entries) into[english] = translated;
    }

    private static Dictionary<string, Language> All()
    {
        if (languages != null) return languages;
        var list = new Dictionary<string, Language>();
        // Distinct makes a name present both in the folder and among the resources get read once,
        // and Read decides which copy is used.
        foreach (string file in BuiltInFiles().Concat(OwnFiles()).Distinct())
        {
            var language = Read(file);
            if (language != null) list[file] = language;
        }

        return languages = list;
    }

    private static Language Read(string file)
    {
        // The folder copy is tried first; if it fails to parse, a warning is logged and the
        // embedded copy is used.
        string path = OwnFolder == null ? null : Path.Combine(OwnFolder, file + ".json");
        if (path != null && File.Exists(path))
        {
            try { return Parse(file, File.ReadAllText(path)); }
            catch (Exception exception) { FMTweaksPlugin.Logger.LogWarning($"[FMTweaks] textos: {path} com defeito, usado o embutido: {exception.Message}"); }
        }

        using var stream = typeof(Texts).Assembly.GetManifestResourceStream(Resources + file + ".json");
        if (stream == null) return null;
        using var reader = new StreamReader(stream);
        return Parse(file, reader.ReadToEnd());
    }

    /// <summary>Campos que não vierem ficam com o inglês.</summary>
    private static Language Parse(string file, string json)
    {
        using var document = JsonDocument.Parse(json);
        var language = new Language() { File = file };
        foreach (var property in document.RootElement.EnumerateObject())
            switch (property.Name)
            {
                case "gameLanguages": language.GameNames = property.Value.EnumerateArray().Select(item => item.GetString()).Where(item => !string.IsNullOrWhiteSpace(item)).ToList(); break;
                case "base": language.Base = property.Value.GetString(); break;
                // Blank or whitespace-only values are skipped, so those texts stay in English;
                // unknown top-level properties are ignored.
                case "texts": foreach (var text in property.Value.EnumerateObject()) if (!string.IsNullOrWhiteSpace(text.Value.GetString())) language.Entries[text.Name] = text.Value.GetString(); break;
            }

        return language;
    }

    private static string OwnFolder => !string.IsNullOrEmpty(typeof(Texts).Assembly.Location) ? Path.Combine(Path.GetDirectoryName(typeof(Texts).Assembly.Location) ?? "", "lang") : null;

    private static IEnumerable<string> BuiltInFiles() => typeof(Texts).Assembly.GetManifestResourceNames()
    .Where(name => name.StartsWith(Resources) && name.EndsWith(".json")).Select(name => name[Resources.Length..^5]);

    private static IEnumerable<string> OwnFiles()
    {
        try { return OwnFolder != null && Directory.Exists(OwnFolder) ? Directory.GetFiles(OwnFolder, "*.json").Select(Path.GetFileNameWithoutExtension).ToList() : new List<string>(); }
        catch { return new List<string>(); }
    }

    private static string Letters(string text) => new string((text ?? "").ToLowerInvariant().Where(char.IsLetterOrDigit).ToArray());

    private sealed class Language
    {
        public string File;
        public string Base;
        public List<string> GameNames = new();
        public Dictionary<string, string> Entries = new();
    }
}
