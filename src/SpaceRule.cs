/*
 * Decides the space the bookmarks list may have. While the tabs' more button is hidden the list
 * may take its own width plus the free room after the tabs; once the more button shows, the tabs
 * are short of room and the game's own space is given back. A space that made the more button show
 * is not offered again while the row measures the same, so the row does not flip on every check.
 */
namespace FMTweaks;

internal sealed class SpaceRule
{
    /// <summary>The space that was written when the more button came up; null while none did.</summary>
    private float? tooMuch;

    /// <summary>
    /// The space to write, or null when it equals what is written. Example: a list 400 wide with
    /// 600 free after the tabs gives 1000; with the more button shown it gives the baseline.
    /// </summary>
    public float? Next(RowMeasure measure, float baseline, float current)
    {
        float space;
        if (measure.MoreShown)
        {
            if (current > baseline) tooMuch = current;
            space = baseline;
        }
        else
        {
            space = MathF.Round(measure.ListWidth + measure.Slack);
            if (space == tooMuch) return null;
        }

        return MathF.Round(space) == MathF.Round(current) ? null : space;
    }
}
