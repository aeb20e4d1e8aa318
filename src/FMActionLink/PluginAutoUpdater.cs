/*
 * Keeps the plug-in up to date from the maker's catalog. Start checks once, in the background, and
 * never blocks or throws into the game: it reads the catalog's address from FMActionLink.Updater.cfg
 * in BepInEx's config folder (empty by default: then it only logs that none is set), fetches the
 * catalog, JSON such as {"FMTweaks.FM27": {"version": "1.0.1", "url": "FMTweaks.dll"}} (url taken
 * relative to the catalog's address), and when a newer version is listed it downloads it in place
 * of the plug-in's DLL, keeping the old one aside as .old; the next start runs it. Errors are
 * logged as warnings.
 */
using System.Net.Http;
using System.Text.Json;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;

namespace FMActionLink.Updater;

/// <summary>Atualiza&#231;&#227;o autom&#225;tica do plugin pelo cat&#225;logo.</summary>
public static class PluginAutoUpdater
{
    public static Task Start(string catalogo, string versao, ManualLogSource log) => Task.Run(async () =>
    {
        try
        {
            var config = new ConfigFile(Path.Combine(Paths.ConfigPath, "FMActionLink.Updater.cfg"), saveOnInit: true);
            var endereco = config.Bind("Atualizador", "Catalogo", "", "Address of the plug-in catalog (JSON); empty: no update check").Value;
            if (string.IsNullOrWhiteSpace(endereco))
            {
                log.LogInfo("[FMTweaks] atualizador: nenhum catálogo configurado");
                return;
            }

            using var http = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
            var catalogoUri = new Uri(endereco);
            using var lista = JsonDocument.Parse(await http.GetStringAsync(catalogoUri));
            var item = lista.RootElement.GetProperty(catalogo);
            var nova = item.GetProperty("version").GetString();
            if (Version.Parse(nova) <= Version.Parse(versao))
            {
                log.LogInfo($"[FMTweaks] atualizador: {versao} está em dia");
                return;
            }

            var dll = typeof(PluginAutoUpdater).Assembly.Location;
            var bytes = await http.GetByteArrayAsync(new Uri(catalogoUri, item.GetProperty("url").GetString()));
            // A loaded DLL may be renamed but not overwritten, so the old one moves aside first.
            File.Move(dll, dll + ".old", true);
            File.WriteAllBytes(dll, bytes);
            log.LogInfo($"[FMTweaks] atualizador: {nova} baixada em {dll}; reinicie o jogo para aplicar");
        }
        catch (Exception erro)
        {
            log.LogWarning($"[FMTweaks] atualizador: {erro.Message}");
        }
    });
}
