/*
 * The padlock of the buttons: keeps the plug-in's buttons where the user put them. Passo, each
 * frame, shows a small lock left of the anchor and moves each vehicle by its saved offset (by key,
 * skin and papel, its role). A left click on the lock toggles Destrancado; while unlocked the left
 * button drags a vehicle, and on release its offset from where the game lays it out is written to
 * the positions file, one line "key<TAB>skin<TAB>papel<TAB>x<TAB>y" each, read again at the next
 * start. A bad line is logged and skipped. Pointing at the lock shows Dica's text.
 */
using System.Globalization;
using Il2CppInterop.Runtime;
using SI.Bindable;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UIElements;

namespace FMActionLink.Cadeado;

/// <summary>Cadeado que guarda a posi&#231;&#227;o dos bot&#245;es do plugin.</summary>
public sealed class CadeadoDosBotoes
{
    private const float Tamanho = 16f;
    private const float Folga = 4f;

    private readonly string arquivo;
    private readonly Action<string> log;
    private readonly Dictionary<string, Vector2> posicoes;
    private VisualElement cadeado;
    private TextElement dica;
    /// <summary>The vehicle being dragged: its line key, the pointer where it was taken and its offset then.</summary>
    private (string Linha, Vector2 Inicio, Vector2 Antes)? arrasto;

    public CadeadoDosBotoes(string arquivo, Action<string> log)
    {
        this.arquivo = arquivo;
        this.log = log;
        posicoes = Ler(log);
    }

    /// <summary>While true a drag moves the buttons and no click on them acts.</summary>
    public bool Destrancado { get; private set; }

    /// <summary>What pointing at the lock shows.</summary>
    public Textos Dica { get; set; } = DoIdioma(null);

    /// <summary>The skin the game's UI is drawn with: its theme style sheet's name, "" when there is none.</summary>
    public static string SkinCarregada =>
        UnityEngine.Object.FindObjectsByType(Il2CppType.Of<UIDocument>(), FindObjectsSortMode.None)
            .Select(documento => documento.TryCast<UIDocument>()?.panelSettings?.themeStyleSheet?.name)
            .FirstOrDefault(nome => !string.IsNullOrEmpty(nome)) ?? "";

    /// <summary>Portuguese for a Portuguese game language ("Português", "Portuguese (Brazil)"), else English.</summary>
    public static Textos DoIdioma(string idiomaDoJogo) =>
        idiomaDoJogo != null && idiomaDoJogo.StartsWith("Portugu", StringComparison.OrdinalIgnoreCase)
            ? new Textos { Trancado = "Trancado. Clique para mover os botões.", Destrancado = "Destrancado: arraste os botões e clique para trancar." }
            : new Textos { Trancado = "Locked. Click to move the buttons.", Destrancado = "Unlocked: drag the buttons, then click to lock." };

    public void Passo(string chave, string skin, List<(string papel, VisualElement veiculo)> veiculos, VisualElement ancora)
    {
        var raiz = ancora;
        while (raiz.hierarchy.parent != null) raiz = raiz.hierarchy.parent;
        if (cadeado?.hierarchy.parent != raiz) Montar(raiz);
        var painel = raiz.panel;
        var mouse = Mouse.current;
        if (painel != null && mouse != null)
        {
            var tela = mouse.position.ReadValue();
            // The Input System counts y from the bottom, panels from the top.
            var ponto = RuntimePanelUtils.ScreenToPanel(painel, new Vector2(tela.x, Screen.height - tela.y));
            var sobre = cadeado.worldBound.Contains(ponto) && painel.Pick(ponto)?.Pointer == cadeado.Pointer;
            dica.style.display = sobre ? DisplayStyle.Flex : DisplayStyle.None;
            if (sobre && mouse.leftButton.wasPressedThisFrame)
            {
                Destrancado = !Destrancado;
                arrasto = null;
                cadeado.MarkDirtyRepaint();
            }
            else if (Destrancado)
            {
                Arrastar(mouse, ponto, chave, skin, veiculos);
            }
        }

        dica.text = Destrancado ? Dica.Destrancado : Dica.Trancado;
        foreach (var (papel, veiculo) in veiculos)
        {
            var deslocamento = posicoes.GetValueOrDefault(Linha(chave, skin, papel));
            veiculo.style.translate = new Translate(deslocamento.x, deslocamento.y);
        }

        // Left of the anchor, centred on it; example: an anchor at [500, 100, 80x20] puts the lock at [480, 102].
        var lugar = raiz.WorldToLocal(new Rect(ancora.worldBound.xMin - Tamanho - Folga, ancora.worldBound.center.y - (Tamanho / 2f), Tamanho, Tamanho));
        cadeado.style.left = lugar.x;
        cadeado.style.top = lugar.y;
        cadeado.style.display = DisplayStyle.Flex;
        dica.style.left = lugar.x;
        dica.style.top = lugar.y + Tamanho + Folga;
    }

    public void Esconder()
    {
        arrasto = null;
        if (cadeado == null) return;
        cadeado.style.display = DisplayStyle.None;
        dica.style.display = DisplayStyle.None;
    }

    // A press on a vehicle takes it; it follows the pointer while the button is held and is saved on release.
    private void Arrastar(Mouse mouse, Vector2 ponto, string chave, string skin, List<(string papel, VisualElement veiculo)> veiculos)
    {
        if (arrasto == null && mouse.leftButton.wasPressedThisFrame)
            foreach (var (papel, veiculo) in veiculos)
                if (veiculo.worldBound.Contains(ponto))
                {
                    var linha = Linha(chave, skin, papel);
                    arrasto = (linha, ponto, posicoes.GetValueOrDefault(linha));
                    break;
                }

        if (arrasto is not var (linhaArrastada, inicio, antes)) return;
        posicoes[linhaArrastada] = antes + (ponto - inicio);
        if (mouse.leftButton.isPressed) return;
        arrasto = null;
        Salvar(linhaArrastada);
    }

    // Other padlocks share the file, so it is read again and only this line replaced.
    private void Salvar(string linha)
    {
        try
        {
            var todas = Ler(null);
            todas[linha] = posicoes[linha];
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(arquivo)));
            File.WriteAllLines(arquivo, todas.Select(par => FormattableString.Invariant($"{par.Key}\t{par.Value.x}\t{par.Value.y}")));
        }
        catch (Exception erro)
        {
            log($"cadeado: {arquivo} não pôde ser gravado: {erro.Message}");
        }
    }

    private Dictionary<string, Vector2> Ler(Action<string> avisar)
    {
        var lidas = new Dictionary<string, Vector2>();
        if (!File.Exists(arquivo)) return lidas;
        foreach (var linha in File.ReadAllLines(arquivo).Where(linha => linha.Length > 0))
        {
            var campos = linha.Split('\t');
            if (campos.Length == 5 && float.TryParse(campos[3], NumberStyles.Float, CultureInfo.InvariantCulture, out var x) && float.TryParse(campos[4], NumberStyles.Float, CultureInfo.InvariantCulture, out var y))
                lidas[Linha(campos[0], campos[1], campos[2])] = new Vector2(x, y);
            else
                avisar?.Invoke($"cadeado: linha ignorada em {arquivo}: {linha}");
        }

        return lidas;
    }

    private static string Linha(string chave, string skin, string papel) => $"{chave}\t{skin}\t{papel}";

    private void Montar(VisualElement raiz)
    {
        cadeado?.RemoveFromHierarchy();
        dica?.RemoveFromHierarchy();
        cadeado = new VisualElement { name = "fmtweaks-cadeado" };
        cadeado.style.position = Position.Absolute;
        cadeado.style.width = Tamanho;
        cadeado.style.height = Tamanho;
        cadeado.generateVisualContent = new Action<MeshGenerationContext>(Desenhar);
        dica = new SIText { name = "fmtweaks-cadeado-dica", pickingMode = PickingMode.Ignore };
        dica.style.position = Position.Absolute;
        dica.style.whiteSpace = WhiteSpace.NoWrap;
        dica.style.display = DisplayStyle.None;
        raiz.Add(cadeado);
        raiz.Add(dica);
    }

    // A body and a shackle on a 16-unit grid; the shackle's right leg lifts off the body when unlocked.
    private void Desenhar(MeshGenerationContext contexto)
    {
        var pincel = contexto.painter2D;
        pincel.strokeColor = Destrancado ? new Color32(0x4e, 0xeb, 0x3d, 0xff) : Color.white;
        pincel.lineWidth = 1.5f;
        Traco(pincel, new(3f, 7f), new(13f, 7f), new(13f, 14f), new(3f, 14f), new(3f, 7f));
        Traco(pincel, new(5f, 7f), new(5f, 3f), new(11f, 3f), new(11f, Destrancado ? 4.5f : 7f));
    }

    private static void Traco(Painter2D pincel, params Vector2[] pontos)
    {
        pincel.BeginPath();
        pincel.MoveTo(pontos[0]);
        foreach (var ponto in pontos.Skip(1)) pincel.LineTo(ponto);
        pincel.Stroke();
    }

    /// <summary>The lock's hint while locked and while unlocked.</summary>
    public sealed class Textos
    {
        public string Trancado;
        public string Destrancado;
    }
}
