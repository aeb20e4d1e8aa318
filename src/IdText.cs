/*
 * Extracts the digits of a trailing "(ID:…)" tag from a cell's text after TeamNames.StripMarkup.
 * For "Name (ID: 123)" it returns "123"; it returns null when the tag is absent or not at the end.
 */
using System.Text.RegularExpressions;

namespace FMTweaks;

/// <summary>Leitura do n&#250;mero de identifica&#231;&#227;o no fim do nome do clube.</summary>
internal static class IdText
{
    /// <summary>
    /// O n&#250;mero entre par&#234;nteses no fim do texto, como em "Nome (ID:123)".
    /// </summary>
    private static readonly Regex Id = new(@"\(ID:\s*(\d+)\)$");

    /// <param name="text">Texto da c&#233;lula.</param>
    /// <returns>O n&#250;mero, ou <c>null</c> se a c&#233;lula n&#227;o tem.</returns>
    public static string Number(string text)
    {
        var match = Id.Match(TeamNames.StripMarkup(text));

        return match.Success ? match.Groups[1].Value : null;
    }
}
