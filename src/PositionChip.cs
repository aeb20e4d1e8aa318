/*
 * Position label for one team name: its rectangle, text and side.
 */
using UnityEngine;

namespace FMTweaks;

internal readonly record struct PositionChip(Rect Name, string Position, bool Before);
