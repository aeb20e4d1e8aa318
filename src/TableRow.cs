/*
 * One row of the league table: its element, the team's name (normalized) and its place in the
 * table. A row's texts are one team name and numbers (place, played, points...); the place is the
 * number shown before the name, null when the row shows none.
 */
using UnityEngine.UIElements;

namespace FMTweaks;

internal sealed class TableRow
{
    public TableRow(VisualElement element) => Element = element;

    public VisualElement Element { get; }
    public string Name { get; private set; }
    public string Position { get; private set; }

    /// <summary>
    /// Reads Name and Position again from the element; false when it is no table row. Example:
    /// "3", "Porto", "10", "22" give Porto in place 3; "Porto", "10", "22" give no place.
    /// </summary>
    public bool Read()
    {
        var texts = TableScanner.TextsUnder(Element, 2, 20).Select(TeamNames.Normalize).Where(text => text.Length > 0).ToList();
        var names = texts.Where(text => !int.TryParse(text, out _)).ToList();
        var at = names.Count == 1 ? texts.IndexOf(names[0]) : -1;
        Name = at < 0 || texts.Count < 2 ? null : names[0];
        Position = Name != null && at > 0 ? texts[at - 1] : null;
        return Name != null;
    }
}
