/*
 * The padlock of the buttons: unlock, drag, save, and the same place after a restart; then its rules.
 */
using FMActionLink.Cadeado;
using UnityEngine.UIElements;
using Xunit;

namespace FMTweaks.Tests;

public class PadlockTests
{
    /// <summary>
    /// Game empties the config folder on each start, so this file exists only if the test wrote or
    /// saved it.
    /// </summary>
    private static readonly string File = Path.Combine(Game.Config, "posicoes.txt");

    // Runs the padlock in place of the plug-in's own frame work, through the ticker's Forward.
    private static (CadeadoDosBotoes Padlock, VisualElement Vehicle) Drive(Game game)
    {
        // Messages go to Console, which Game redirected into its Log, so the tests can search the
        // log for what the padlock reports.
        var padlock = new CadeadoDosBotoes(File, message => Console.WriteLine(message));
        var vehicle = game.Host.Q("PlayerName");
        FMTweaksTicker.Instance.Forward = () => padlock.Passo("perfil", "DarkSkin", new() { ("nome", vehicle) }, vehicle);
        // One Step runs Passo once, so positions saved in the file are applied before the caller
        // looks at the element.
        game.Host.Step();
        return (padlock, vehicle);
    }

    private static void Drag(Game game, VisualElement vehicle)
    {
        game.Host.MoveTo(vehicle);
        game.Host.Press(true);
        // The stub's pointer has y up, so lowering it by 30 comes out as a translate of +30. The x
        // step of 50 is kept as it is.
        game.Host.Move(game.Host.Mouse.position.value.x + 50, game.Host.Mouse.position.value.y - 30);
        game.Host.Press(false);
    }

    [Fact]
    public void AnUnlockedDragIsSavedAndKeptAfterARestart()
    {
        using (var game = new Game())
        {
            var (padlock, vehicle) = Drive(game);
            game.Host.MoveTo(game.Host.Q("fmtweaks-cadeado"));
            game.Host.Click();
            Assert.True(padlock.Destrancado);
            Drag(game, vehicle);
            // One tab-separated line per element: screen, skin, element name, then the x and y
            // offsets.
            Assert.Equal("perfil\tDarkSkin\tnome\t50\t30", System.IO.File.ReadAllText(File).Trim());
        }

        // The saved line is written into the fresh config folder before load, as it would sit
        // after a restart.
        using (var game = new Game(("posicoes.txt", "perfil\tDarkSkin\tnome\t50\t30\n")))
        {
            var (_, vehicle) = Drive(game);
            Assert.Equal(new Translate(50, 30), vehicle.style.translate.value);
        }
    }

    [Fact]
    public void LockedNoDragBadLinesSkippedTextsByLanguage()
    {
        // The first line has no tabs and is skipped with a log line, and the valid line after it
        // still applies.
        using var game = new Game(("posicoes.txt", "broken line\nperfil\tDarkSkin\tnome\t5\t6\n"));
        var (padlock, vehicle) = Drive(game);
        Assert.Contains("linha ignorada", game.Log.ToString());
        // While the padlock stays locked, the drag moves nothing and leaves the offset read from
        // the file.
        Drag(game, vehicle);
        Assert.False(padlock.Destrancado);
        Assert.Equal(new Translate(5, 6), vehicle.style.translate.value);

        Assert.StartsWith("Trancado", CadeadoDosBotoes.DoIdioma("Português (Brasil)").Trancado);
        Assert.StartsWith("Locked", CadeadoDosBotoes.DoIdioma("English (UK)").Trancado);
    }
}
