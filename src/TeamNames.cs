/*
 * Team names as the screens show them. StripMarkup drops rich-text tags, Normalize also folds white
 * space, so "<b>Real  Madrid</b>" in a result and "Real Madrid" in the table compare equal.
 * ResolveHoveredMatch finds the match under the pointer from the texts around it.
 */
using System.Text.RegularExpressions;

namespace FMTweaks;

internal static class TeamNames
{
    private static readonly Regex Tag = new("<[^<>]*>");
    private static readonly Regex Space = new(@"\s+");

    /// <summary>"<color=#fff>Porto</color> " gives "Porto"; null gives "".</summary>
    public static string StripMarkup(string text) => Tag.Replace(text ?? "", "").Trim();

    public static string Normalize(string text) => Space.Replace(StripMarkup(text), " ");

    /// <summary>
    /// Levels are the texts under the hovered element and under each ancestor, nearest first. The
    /// nearest level that names two or more table teams decides: exactly two are returned in the
    /// order they appear, with that level's index; more than two (the table itself, a list of
    /// matches) give none. Example: a score text names none, its result names "Porto" and "Braga".
    /// </summary>
    public static IReadOnlyList<string> ResolveHoveredMatch(IEnumerable<IEnumerable<string>> levels, ISet<string> tableNames, out int index)
    {
        index = -1;
        var level = 0;
        foreach (var texts in levels)
        {
            var named = texts.Select(Normalize).Where(tableNames.Contains).Distinct().ToList();
            if (named.Count == 2)
            {
                index = level;
                return named;
            }

            if (named.Count > 2) return Array.Empty<string>();
            level++;
        }

        return Array.Empty<string>();
    }
}
