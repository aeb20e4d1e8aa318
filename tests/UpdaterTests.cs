/*
 * The auto-updater against a catalog server on 127.0.0.1 started by the test.
 */
using System.Net;
using System.Net.Sockets;
using FMActionLink.Updater;
using Xunit;

namespace FMTweaks.Tests;

public class UpdaterTests
{
    /// <summary>
    /// The file the updater replaces is the assembly that holds PluginAutoUpdater.
    /// </summary>
    private static readonly string Dll = typeof(PluginAutoUpdater).Assembly.Location;
    private static readonly byte[] NewBuild = "new build"u8.ToArray();

    // Serves the catalog listing version and the new build beside it, on a free port, until disposed.
    private static HttpListener Serve(string version, out string catalog)
    {
        // Binding to port 0 makes the OS pick a free port. The listener is stopped so the HTTP
        // server can take that port.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        var server = new HttpListener { Prefixes = { $"http://127.0.0.1:{port}/" } };
        server.Start();
        catalog = $"http://127.0.0.1:{port}/catalog.json";
        // The catalog maps the plug-in's key to a version and a url naming FMTweaks.dll beside the
        // catalog.
        var body = System.Text.Encoding.UTF8.GetBytes("{\"FMTweaks.FM27\": {\"version\": \"" + version + "\", \"url\": \"FMTweaks.dll\"}}");
        _ = Task.Run(async () =>
        {
            while (server.IsListening)
            {
                var context = await server.GetContextAsync();
                // Paths ending in .json get the catalog. Any other path, such as the DLL's url,
                // gets the new build's bytes.
                var bytes = context.Request.Url.AbsolutePath.EndsWith(".json") ? body : NewBuild;
                await context.Response.OutputStream.WriteAsync(bytes);
                context.Response.Close();
            }
        });
        return server;
    }

    private static string Run(string catalog)
    {
        using var game = new Game(("FMActionLink.Updater.cfg", $"[Atualizador]\nCatalogo = {catalog}\n"));
        // The plug-in's Load starts the check in the background; its last line says how it ended.
        for (var waited = 0; waited < 100 && !game.Log.ToString().Contains("atualizador:"); waited++) Thread.Sleep(100);
        return game.Log.ToString();
    }

    [Fact]
    public void ANewerVersionReplacesTheDllAndKeepsTheOld()
    {
        // The DLL is read first, so the test can check that the .old copy holds exactly these
        // bytes.
        var original = File.ReadAllBytes(Dll);
        using var server = Serve("1.0.1", out var catalog);
        try
        {
            Assert.Contains("1.0.1 baixada", Run(catalog));
            Assert.Equal(NewBuild, File.ReadAllBytes(Dll));
            Assert.Equal(original, File.ReadAllBytes(Dll + ".old"));
        }
        finally
        {
            // The original DLL is moved back over the new build even when an assertion fails, so
            // later tests run the real assembly.
            File.Move(Dll + ".old", Dll, true);
        }
    }

    [Fact]
    public void TheSameVersionStaysAndAnUnreachableCatalogOnlyWarns()
    {
        var original = File.ReadAllBytes(Dll);
        using (var server = Serve("1.0.0", out var catalog))
            Assert.Contains("1.0.0 está em dia", Run(catalog));
        // When the catalog offers the same version, the DLL is left byte for byte as it was.
        Assert.Equal(original, File.ReadAllBytes(Dll));
        // Nothing the test starts listens on this port, so the check fails and is reported only as
        // a warning in the log.
        Assert.Contains("[Warning:FM Tweaks] [FMTweaks] atualizador:", Run("http://127.0.0.1:9/catalog.json"));
    }
}
