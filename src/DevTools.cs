/*
 * Gives the ticker a per-frame hook, called in and out of matches, whose body does nothing.
 */
namespace FMTweaks;

internal static class DevTools
{
	public static void Tick()
	{
	}
}
