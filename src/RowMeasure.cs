/*
 * What one look at the tabs row measured: the bookmark list's width, the free room after the tabs
 * and whether the tabs' more button shows.
 */
namespace FMTweaks;

internal readonly record struct RowMeasure(float ListWidth, float Slack, bool MoreShown);
