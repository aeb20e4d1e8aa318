/*
 * Stand-in for BepInEx.Configuration: a config file of [sections] and "Key = value" lines. Values
 * in the file win over the defaults that Bind gives; every bind and every Value set saves the file,
 * so "CopiarID = false" typed by the user keeps that switch off and a switch set in code is kept.
 */
using System.ComponentModel;
using System.Text;

namespace BepInEx.Configuration;

public class ConfigFile
{
    private readonly string path;
    private readonly Dictionary<(string Section, string Key), string> read = new();
    private readonly List<(string Section, string Key, string Description, Func<string> Text)> entries = new();

    public ConfigFile(string configPath, bool saveOnInit)
    {
        path = configPath;
        if (File.Exists(path))
        {
            var section = "";
            foreach (var line in File.ReadAllLines(path).Select(line => line.Trim()))
            {
                if (line.StartsWith('[') && line.EndsWith(']'))
                    section = line[1..^1];
                else if (!line.StartsWith('#') && line.IndexOf('=') is var at and > 0)
                    read[(section, line[..at].Trim())] = line[(at + 1)..].Trim();
            }
        }
        else if (saveOnInit)
        {
            Save();
        }
    }

    public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
    {
        var entry = new ConfigEntry<T>(this, defaultValue);
        if (read.TryGetValue((section, key), out var text))
        {
            // A value that does not parse leaves the default, as BepInEx does.
            try { entry.value = (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFromInvariantString(text); }
            catch (Exception) { }
        }

        entries.Add((section, key, description, () => entry.value is bool on ? (on ? "true" : "false") : $"{entry.value}"));
        Save();
        return entry;
    }

    internal void Save()
    {
        var file = new StringBuilder();
        foreach (var section in entries.GroupBy(entry => entry.Section))
        {
            file.Append($"[{section.Key}]\n");
            foreach (var entry in section)
                file.Append($"\n## {entry.Description}\n{entry.Key} = {entry.Text()}\n");
            file.Append('\n');
        }

        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
        File.WriteAllText(path, file.ToString());
    }
}

public class ConfigEntry<T>
{
    private readonly ConfigFile file;
    internal T value;

    internal ConfigEntry(ConfigFile file, T value) => (this.file, this.value) = (file, value);

    public T Value
    {
        get => value;
        set
        {
            this.value = value;
            file.Save();
        }
    }
}
