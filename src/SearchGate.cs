/*
 * Paces a search of the screen: a new search opens when ScreenWatch.Changes moved since the last
 * one opened, or when RetrySeconds have passed, so an unchanged screen is not searched every frame.
 */
namespace FMTweaks;

internal sealed class SearchGate
{
    private const float RetrySeconds = 5f;

    private int openedChanges = int.MinValue;
    private float openedTime = float.NegativeInfinity;

    /// <summary>Example: opened at 10 s with 3 changes, it stays shut at 12 s with 3 and opens at 12 s with 4, or at 15 s.</summary>
    public bool Open(float now, int changes)
    {
        if (changes == openedChanges && now < openedTime + RetrySeconds) return false;
        openedChanges = changes;
        openedTime = now;
        return true;
    }
}
