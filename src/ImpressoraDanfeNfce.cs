/*
 * Prints the auxiliary receipt of an NFC-e on a 58 or 80 mm thermal roll using Windows Forms
 * printing and a QR code matrix from QRCoder. Imprimir validates its arguments, LerCupom checks
 * the XML and turns it into a Cupom of ready-to-print strings, and the QR data is built once from
 * the qrCode URL and shared by every pass. Renderizar lays out the whole receipt through Layout,
 * which moves a vertical cursor in millimetres; it runs once to measure (nothing drawn) and once
 * to draw, so the measured height matches what is printed. That height sizes the paper or is
 * checked against the queue's paper, and each copy is sent as its own print job, optionally after
 * a preview window.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Linq;
using QRCoder;

// Impressão nativa do DANFE NFC-e em bobina de 58/80 mm pelo .NET Framework / Windows Forms.
// Não depende de DLLs de PDF, renderização por HTML/CSS nem de adaptador da impressora.
public static class ImpressoraDanfeNfce
{
    /// <summary>
    /// Parsed receipt data; every string is already formatted for display, and optional text fields
    /// hold an empty string rather than null when absent, which the renderer relies on to skip
    /// lines.
    /// </summary>
    private sealed class Cupom
    {
        public string Numero, Serie, Protocolo;
        public string Chave, UrlChave, UrlQr;
        public string Emitente, DocumentoEmitente, EnderecoEmitente;
        public string Consumidor, NomeConsumidor, EnderecoConsumidor;
        public string MensagemFiscal, Complemento;
        /// <summary>
        /// Autorizacao is set only for authorized notes and is shifted to the emission offset; for
        /// pending contingency it keeps its default value and is never printed.
        /// </summary>
        public DateTimeOffset Emissao, Autorizacao;
        public bool Pendente, Homologacao, ViaEstabelecimento;
        /// <summary>
        /// Money values parsed from the XML; TotalItens and TotalNota decide whether the totals
        /// block shows the subtotal, additions and discount separately.
        /// </summary>
        public decimal TotalItens, TotalNota, Acrescimos, Desconto, Troco;
        public readonly List<Item> Itens = new List<Item>();
        public readonly List<string> Pagamentos = new List<string>();
    }

    /// <summary>
    /// One product line; quantity, unit price and total are already culture-formatted strings, so
    /// the layout only concatenates them.
    /// </summary>
    private sealed class Item
    {
        public string Descricao, Quantidade, Unidade, ValorUnitario, Total;
    }

    /// <summary>
    /// Vertical flow layout over a Graphics in millimetre units: each call advances the cursor y,
    /// and draws only when desenhar is true, so a measuring pass and a drawing pass over the same
    /// calls end at the same height.
    /// </summary>
    private sealed class Layout : IDisposable
    {
        private readonly Graphics grafico;
        private readonly RectangleF area;
        private readonly bool desenhar;
        /// <summary>
        /// Compact mode is chosen for 80 mm rolls; it tightens spacing and tries to fit each item
        /// on one line.
        /// </summary>
        private readonly bool compacto;
        /// <summary>
        /// Current top of the next element, in page units (millimetres as set by every caller);
        /// starts at area.Top.
        /// </summary>
        private float y;
        private readonly Font normal = new Font("Arial", 8F, FontStyle.Regular, GraphicsUnit.Point);
        private readonly Font negrito = new Font("Arial", 8F, FontStyle.Bold, GraphicsUnit.Point);
        private readonly StringFormat formato = new StringFormat { Trimming = StringTrimming.None };

        public Layout(Graphics grafico, RectangleF area, bool desenhar, bool compacto)
        {
            this.grafico = grafico;
            this.area = area;
            this.desenhar = desenhar;
            this.compacto = compacto;
            y = area.Top;
            // Single-bit grid-fitted text gives crisp monochrome glyphs for a thermal head and is
            // set before any measuring, so measured and drawn widths agree.
            grafico.TextRenderingHint = System.Drawing.Text.TextRenderingHint.SingleBitPerPixelGridFit;
        }

        /// <summary>
        /// Height consumed so far; Renderizar returns this as the content height used for paper
        /// sizing and fit checks.
        /// </summary>
        public float Altura { get { return y - area.Top; } }
        public float PosicaoY { get { return y; } }

        /// <summary>
        /// In compact mode an item becomes one line "description  |  values" when that fits the
        /// width; otherwise, and in normal mode, the description is bold on its own line and the
        /// values follow, with 0.6 mm extra spacing in normal mode only.
        /// </summary>
        public void Item(string descricao, string valores)
        {
            if (compacto)
            {
                string linha = descricao + "  |  " + valores;
                if (grafico.MeasureString(linha, normal).Width <= area.Width)
                {
                    Texto(linha);
                    return;
                }
            }
            Texto(descricao, true);
            Texto(valores);
            if (!compacto) Espaco(0.6F);
        }

        /// <summary>
        /// Null or blank text adds nothing, not even spacing, which is how optional fields
        /// disappear from the receipt.
        /// </summary>
        public void Texto(string texto, bool forte = false, bool centralizar = false)
        {
            if (string.IsNullOrWhiteSpace(texto)) return;
            var fonte = forte ? negrito : normal;
            formato.Alignment = centralizar ? StringAlignment.Center : StringAlignment.Near;
            int caracteres, linhas;
            // Measures with the area width and a 10000-unit height so the text wraps freely;
            // caracteres reports how many characters fit in that box.
            var medida = grafico.MeasureString(texto, fonte, new SizeF(area.Width, 10000F), formato, out caracteres, out linhas);
            // Fails instead of truncating: fewer characters fitted than the text holds, or a width
            // beyond the area plus 0.15 mm (an unbreakable run wider than the roll), aborts the
            // whole print.
            if (caracteres < texto.Length || medida.Width > area.Width + 0.15F)
                throw new InvalidOperationException("Há texto que excede a área de impressão do DANFE.");
            // Line height is the wrapped text height plus 0.15 mm (compact) or 0.45 mm gap; the
            // cursor advances by this even when not drawing.
            float altura = medida.Height + (compacto ? 0.15F : 0.45F);
            if (desenhar) grafico.DrawString(texto, fonte, Brushes.Black, new RectangleF(area.Left, y, area.Width, altura), formato);
            y += altura;
        }

        public void Espaco(float altura) { y += altura; }

        /// <summary>
        /// Adds space above, draws a 0.2 mm rule 0.1 mm inside each side, then adds space below;
        /// compact mode halves both gaps (0.5 and 0.65 mm instead of 1 and 1.3 mm).
        /// </summary>
        public void Separador()
        {
            y += compacto ? 0.5F : 1F;
            if (desenhar) using (var caneta = new Pen(Color.Black, 0.2F)) grafico.DrawLine(caneta, area.Left + 0.1F, y, area.Right - 0.1F, y);
            y += compacto ? 0.65F : 1.3F;
        }

        public void Contingencia()
        {
            Texto("EMITIDA EM CONTINGÊNCIA", true, true);
            Texto("Pendente de autorização", true, true);
        }

        /// <summary>
        /// Draws the QR code as a 30 mm square; lateral places it at the left edge with no top gap,
        /// otherwise it is centred with 1.5 mm added above. The cursor moves down 30 mm in both
        /// modes and in both passes.
        /// </summary>
        public void QrCode(QRCodeData qr, bool lateral = false)
        {
            if (!lateral) y += 1.5F;
            if (desenhar)
            {
                // The outer four rows and columns on each side of ModuleMatrix are skipped, so
                // tamanho is the module count without that border, and indices below are offset by
                // 4.
                int tamanho = qr.ModuleMatrix.Count - 8;
                // The white margin inside the 30 mm square is at least 3 mm and grows for small
                // codes; e.g. a 33-entry matrix gives margin 120/33 ≈ 3.64 mm, 25 modules and a
                // module of (30 − 7.27)/25 ≈ 0.91 mm.
                float margem = Math.Max(3F, 120F / qr.ModuleMatrix.Count);
                float modulo = (TamanhoQrMm - 2F * margem) / tamanho;
                float x = lateral ? area.Left : area.Left + (area.Width - TamanhoQrMm) / 2F;
                // Smoothing is changed only between Save and Restore so the caller's Graphics
                // state is unchanged after the QR code.
                var estado = grafico.Save();
                try
                {
                    grafico.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.None;
                    // White background under the whole square keeps the quiet margin light
                    // regardless of what is behind it.
                    grafico.FillRectangle(Brushes.White, x, y, TamanhoQrMm, TamanhoQrMm);
                    for (int linha = 0; linha < tamanho; linha++)
                    {
                        int coluna = 0;
                        // Runs of consecutive dark modules in a row are filled as one rectangle,
                        // which needs fewer fill calls and leaves no hairline gaps between
                        // neighbouring modules.
                        while (coluna < tamanho)
                        {
                            if (!qr.ModuleMatrix[linha + 4][coluna + 4]) { coluna++; continue; }
                            int inicio = coluna++;
                            while (coluna < tamanho && qr.ModuleMatrix[linha + 4][coluna + 4]) coluna++;
                            grafico.FillRectangle(Brushes.Black, x + margem + inicio * modulo, y + margem + linha * modulo, (coluna - inicio) * modulo, modulo);
                        }
                    }
                }
                finally { grafico.Restore(estado); }
            }
            y += TamanhoQrMm;
        }

        /// <summary>
        /// Releases only the fonts and format the Layout created; the Graphics belongs to the
        /// caller.
        /// </summary>
        public void Dispose()
        {
            formato.Dispose();
            negrito.Dispose();
            normal.Dispose();
        }
    }

    /// <summary>
    /// PaperSize, PrintableArea and hard margins are in hundredths of an inch, and each hundredth
    /// is 0.254 mm; every conversion between them and layout millimetres uses this factor.
    /// </summary>
    private const float MmPorUnidadePapel = 0.254F;
    /// <summary>
    /// Minimum blank border, applied on the left, the right and (for the fixed-width path) the top
    /// of the roll.
    /// </summary>
    private const float MargemLateralMm = 2F;
    /// <summary>
    /// Blank paper after the last line; every height check and every computed paper height includes
    /// it.
    /// </summary>
    private const float AvancoFinalMm = 4F;
    /// <summary>
    /// Extra paper height on fixed-width rolls and the width tolerance when recognizing a 58 or 80
    /// mm paper from its size.
    /// </summary>
    private const float ToleranciaBobinaMm = 2F;
    /// <summary>
    /// Side of the QR square; also the narrowest printable width accepted.
    /// </summary>
    private const float TamanhoQrMm = 30F;
    /// <summary>
    /// Resolution of the preview bitmap and of the graphics used to measure fixed-width rolls, so
    /// both agree on text sizes.
    /// </summary>
    private const float DpiBobina = 203F;
    private static readonly XNamespace Ns = "http://www.portalfiscal.inf.br/nfe";
    private static readonly CultureInfo PtBr = CultureInfo.GetCultureInfo("pt-BR");
    /// <summary>
    /// Recognizes paper names containing "58 mm" or "80 mm" (space optional, any case), rejecting a
    /// match preceded by another digit so "158mm" does not count.
    /// </summary>
    private static readonly Regex NomeBobina = new Regex(
        @"(?<![0-9])(58|80)\s*mm\b",
        RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

    /// <summary>
    /// Reads device capabilities from the printer handle; used to learn the resolution, physical
    /// offset and printable size in device pixels.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("gdi32.dll", EntryPoint = "GetDeviceCaps", ExactSpelling = true)]
    private static extern int GetDeviceCaps(IntPtr hdc, int indice);

    /// <summary>
    /// Entry point. larguraBobinaMm 58 or 80 fixes the roll width; 0 infers it from the queue's
    /// paper. visualizar shows a preview window from which the user prints, otherwise printing
    /// starts at once.
    /// </summary>
    public static void Imprimir(string xmlNFCe, string impressora, int copias = 1, bool visualizar = false,
        int larguraBobinaMm = 80, bool usarAlturaPersonalizada = true, bool viaEstabelecimento = false,
        IWin32Window proprietario = null, float margemDireitaExtraMm = 0F)
    {
        if (string.IsNullOrWhiteSpace(impressora)) throw new ArgumentException("Informe o nome da impressora cadastrada no Windows.", "impressora");
        if (copias < 1) throw new ArgumentOutOfRangeException("copias", "Informe pelo menos uma cópia.");
        if (larguraBobinaMm != 0 && larguraBobinaMm != 58 && larguraBobinaMm != 80)
            throw new ArgumentOutOfRangeException("larguraBobinaMm", "Informe 0, 58 ou 80 mm.");
        if (float.IsNaN(margemDireitaExtraMm) || float.IsInfinity(margemDireitaExtraMm) || margemDireitaExtraMm < 0F)
            throw new ArgumentOutOfRangeException("margemDireitaExtraMm", "Informe uma margem extra válida em milímetros.");

        // The XML is parsed and validated before any printer work, so bad documents fail without
        // touching the queue.
        var cupom = LerCupom(xmlNFCe, viaEstabelecimento);
        using (var geradorQr = new QRCodeGenerator())
        using (var qr = geradorQr.CreateQrCode(cupom.UrlQr, QRCodeGenerator.ECCLevel.M, true, false, QRCodeGenerator.EciMode.Utf8, -1))
        using (var documento = new PrintDocument())
        {
            documento.DocumentName = "DANFE NFC-e " + cupom.Numero;
            // Printer configuration is deferred in a delegate so the bitmap preview can open
            // without touching the queue and configure it only when the user presses Print.
            Action aplicar = () => ConfigurarDocumento(documento, cupom, qr, impressora, larguraBobinaMm, usarAlturaPersonalizada, margemDireitaExtraMm);
            if (!visualizar)
            {
                aplicar();
                EnviarCopias(documento, copias);
                return;
            }
            // With a known roll width the preview is a bitmap drawn independently of the driver;
            // with width 0 the document must be configured first because PrintPreviewControl
            // renders through the driver's page settings.
            if (larguraBobinaMm > 0)
            {
                using (var imagem = RenderizarPrevia(cupom, qr, larguraBobinaMm, margemDireitaExtraMm))
                    MostrarPrevia(documento, copias, proprietario, imagem, aplicar);
                return;
            }
            aplicar();
            MostrarPrevia(documento, copias, proprietario);
        }
    }

    /// <summary>
    /// Points the document at the named queue and installs the page handler; the fixed-width path
    /// and the width-from-queue path split here.
    /// </summary>
    private static void ConfigurarDocumento(PrintDocument documento, Cupom cupom, QRCodeData qr, string impressora,
        int larguraBobinaMm, bool usarAlturaPersonalizada, float margemDireitaExtraMm)
    {
        documento.DocumentName = "DANFE NFC-e " + cupom.Numero;
        try
        {
            documento.PrinterSettings.PrinterName = impressora;
            if (!documento.PrinterSettings.IsValid) throw new InvalidOperationException("Impressora indisponível no Windows: " + impressora);
            documento.OriginAtMargins = false;
            // The driver is asked for one copy because EnviarCopias sends each copy as a separate
            // job.
            documento.PrinterSettings.Copies = 1;
            // Starts from the printer's own default page, forces portrait and zero margins; the
            // layout keeps its own margins from the printable area.
            documento.DefaultPageSettings = documento.PrinterSettings.DefaultPageSettings;
            documento.DefaultPageSettings.Landscape = false;
            documento.DefaultPageSettings.Margins = new Margins(0, 0, 0, 0);

            if (larguraBobinaMm > 0)
            {
                ConfigurarBobinaInformada(documento, cupom, qr, larguraBobinaMm, usarAlturaPersonalizada, margemDireitaExtraMm);
                return;
            }

            // Width is taken from the paper name or size; 0 means not recognisable, and the call
            // is rejected asking for an explicit width.
            int largura = LarguraNominal(documento.DefaultPageSettings.PaperSize,
                documento.PrinterSettings.PaperSizes.Cast<PaperSize>().ToList());
            if (largura == 0) throw new InvalidOperationException("Informe a largura da bobina (58 ou 80 mm) na chamada de impressão.");
            bool compacto = largura == 80;
            ConfigurarPapelDaFila(documento, cupom, qr, usarAlturaPersonalizada, margemDireitaExtraMm, compacto);
            documento.PrintPage += delegate(object remetente, PrintPageEventArgs pagina)
            {
                RectangleF areaFisica = AreaUtil(pagina.PageSettings, margemDireitaExtraMm);
                RectangleF area = areaFisica;
                if (documento.PrintController.IsPreview)
                {
                    // Prévia do .NET desenha em coordenadas da área de impressão, sem a margem física.
                    area.Offset(pagina.PageSettings.HardMarginX * MmPorUnidadePapel,
                        pagina.PageSettings.HardMarginY * MmPorUnidadePapel);
                }
                pagina.Graphics.PageUnit = GraphicsUnit.Millimeter;
                pagina.Graphics.PageScale = 1F;
                // Measuring pass on the real page Graphics first, so the fit checks use the
                // driver's actual metrics before anything is drawn.
                float alturaRequerida = Renderizar(pagina.Graphics, area, cupom, qr, false, compacto);
                ConferirAltura(area, alturaRequerida);
                // The device-size check runs only for real jobs; in preview the Graphics does not
                // describe the printer surface.
                if (!documento.PrintController.IsPreview)
                    ConferirAreaDoTrabalho(pagina.Graphics, areaFisica, alturaRequerida);
                Renderizar(pagina.Graphics, area, cupom, qr, true, compacto);
                pagina.HasMorePages = false;
            };
        }
        catch (Exception excecao)
        {
            // Only driver-type exceptions are wrapped with a message about the queue; the
            // validation exceptions raised here, such as InvalidOperationException, pass through
            // unchanged.
            if (!ErroDoDriver(excecao)) throw;
            throw new InvalidOperationException("O Windows não conseguiu preparar a fila '" + impressora +
                "'. Confira o driver e o tamanho do papel. " + excecao.Message, excecao);
        }
    }

    /// <summary>
    /// Fixed-width path: measures the receipt off-screen, sets a custom paper of the roll width and
    /// the needed height, and draws with the origin corrected for the printer's physical offset.
    /// </summary>
    private static void ConfigurarBobinaInformada(PrintDocument documento, Cupom cupom, QRCodeData qr,
        int larguraBobinaMm, bool usarAlturaPersonalizada, float margemDireitaExtraMm)
    {
        RectangleF area = AreaBobina(larguraBobinaMm, margemDireitaExtraMm);
        bool compacto = larguraBobinaMm == 80;
        float alturaConteudo = MedirBobina(cupom, qr, area, compacto);
        // Paper height is top margin + content + final feed + tolerance; e.g. 150 mm of content
        // gives 2 + 150 + 4 + 2 = 158 mm.
        float alturaPapel = area.Top + alturaConteudo + AvancoFinalMm + ToleranciaBobinaMm;
        // Without custom height the queue's current paper height is kept and the content is
        // checked against it; the custom paper below then uses that height with the roll width.
        if (!usarAlturaPersonalizada)
        {
            alturaPapel = documento.DefaultPageSettings.PaperSize.Height * MmPorUnidadePapel;
            RectangleF disponivel = area;
            disponivel.Height = alturaPapel - area.Top;
            ConferirAltura(disponivel, alturaConteudo);
        }
        documento.DefaultPageSettings.PaperSize = PapelPersonalizado(larguraBobinaMm, alturaPapel);
        documento.PrintPage += delegate(object remetente, PrintPageEventArgs pagina)
        {
            pagina.Graphics.PageUnit = GraphicsUnit.Millimeter;
            pagina.Graphics.PageScale = 1F;
            // Layout coordinates are measured from the paper edge, but the printer Graphics origin
            // sits at the printable area, so the origin is corrected per page.
            RectangleF ajustada = AjustarOrigemBobina(pagina.Graphics, area);
            Renderizar(pagina.Graphics, ajustada, cupom, qr, true, compacto);
            pagina.HasMorePages = false;
        };
    }

    /// <summary>
    /// Width-from-queue path: measures with the driver, optionally grows the queue's paper to the
    /// measured length, and otherwise only checks that the content fits the existing paper.
    /// </summary>
    private static void ConfigurarPapelDaFila(PrintDocument documento, Cupom cupom, QRCodeData qr,
        bool usarAlturaPersonalizada, float margemDireitaExtraMm, bool compacto = false)
    {
        var pagina = documento.DefaultPageSettings;
        var papel = pagina.PaperSize;
        var area = AreaUtil(pagina, margemDireitaExtraMm);
        float alturaConteudo = Medir(documento, cupom, qr, area, compacto);
        if (usarAlturaPersonalizada)
        {
            float alturaPapel = papel.Height * MmPorUnidadePapel;
            // Keeps the paper's unprintable bottom strip so the enlarged page still leaves the
            // measured content inside the printable area.
            float folgaInferior = Math.Max(0F, alturaPapel - pagina.PrintableArea.Bottom * MmPorUnidadePapel);
            float inicio = Math.Max(pagina.HardMarginY, pagina.PrintableArea.Top) * MmPorUnidadePapel;
            // New height in hundredths of an inch: top offset + content + final feed + bottom
            // strip + 1 mm, rounded up.
            int altura = (int)Math.Ceiling((inicio + alturaConteudo + AvancoFinalMm + folgaInferior +
                1F) / MmPorUnidadePapel);
            pagina.PaperSize = new PaperSize("DANFE NFC-e", papel.Width, altura);
            try
            {
                // The printable area can change with the paper size, so area and content are
                // recomputed on the new page before accepting it.
                RectangleF areaAjustada = AreaUtil(pagina, margemDireitaExtraMm);
                float alturaAjustada = Medir(documento, cupom, qr, areaAjustada, compacto);
                ConferirAltura(areaAjustada, alturaAjustada);
                return;
            }
            catch (InvalidOperationException)
            {
                // Alguns drivers rejeitam a página personalizada e só aceitam os formatos publicados.
                pagina.PaperSize = papel;
            }
        }
        // Reached when custom height is off or was rejected; the content must fit the original
        // paper or printing stops.
        ConferirAltura(area, alturaConteudo);
    }

    /// <summary>
    /// Exception types treated as queue or driver failures; ArgumentException also covers its
    /// derived types such as ArgumentOutOfRangeException.
    /// </summary>
    private static bool ErroDoDriver(Exception erro)
    {
        return erro is System.Runtime.InteropServices.ExternalException || erro is ArgumentException ||
            erro is OutOfMemoryException || erro is InvalidPrinterException;
    }

    /// <summary>
    /// Converts millimetres to hundredths of an inch: width rounded, height rounded up so the page
    /// is never shorter than asked; e.g. 80 × 158 mm becomes 315 × 623.
    /// </summary>
    private static PaperSize PapelPersonalizado(float larguraMm, float alturaMm)
    {
        return new PaperSize("DANFE NFC-e", (int)Math.Round(larguraMm / MmPorUnidadePapel),
            (int)Math.Ceiling(alturaMm / MmPorUnidadePapel));
    }

    /// <summary>
    /// Returns 58 or 80 from the paper name; failing that, from a listed paper with the same size
    /// and a matching name; failing that, from the width within ±2 mm (e.g. 228 hundredths ≈ 57.9
    /// mm → 58); otherwise 0.
    /// </summary>
    private static int LarguraNominal(PaperSize papel, List<PaperSize> formatos)
    {
        var nome = NomeBobina.Match(papel.PaperName ?? "");
        if (!nome.Success)
        {
            var combinado = formatos.FirstOrDefault(p => p.Width == papel.Width && p.Height == papel.Height &&
                NomeBobina.IsMatch(p.PaperName ?? ""));
            if (combinado != null) nome = NomeBobina.Match(combinado.PaperName);
        }
        if (nome.Success) return int.Parse(nome.Groups[1].Value, CultureInfo.InvariantCulture);
        float largura = papel.Width * MmPorUnidadePapel;
        if (Math.Abs(largura - 58F) <= ToleranciaBobinaMm) return 58;
        if (Math.Abs(largura - 80F) <= ToleranciaBobinaMm) return 80;
        return 0;
    }

    /// <summary>
    /// Printable rectangle in millimetres, relative to the printer Graphics origin, with at least 2
    /// mm on each side and the extra right margin subtracted.
    /// </summary>
    private static RectangleF AreaUtil(PageSettings pagina, float margemDireitaExtraMm)
    {
        var area = pagina.PrintableArea;
        float x = Math.Max(area.Left * MmPorUnidadePapel, MargemLateralMm);
        float direita = Math.Min(area.Right * MmPorUnidadePapel, pagina.PaperSize.Width * MmPorUnidadePapel - MargemLateralMm) - margemDireitaExtraMm;
        float y = Math.Max(area.Top, pagina.HardMarginY) * MmPorUnidadePapel;
        float baixo = Math.Min(area.Bottom, pagina.PaperSize.Height) * MmPorUnidadePapel;
        // Written with negations so NaN widths or heights from a driver also fail; the width must
        // hold the 30 mm QR code.
        if (!(direita - x >= TamanhoQrMm) || !(baixo > y))
            throw new InvalidOperationException("Área insuficiente para o DANFE. Confira a largura da bobina e a margem direita extra. Se o driver não informar a área, revise as preferências da fila no Windows.");
        // Subtracting the hard margins moves the rectangle from paper coordinates to
        // printable-area coordinates, where the Graphics origin lies when OriginAtMargins is
        // false.
        return new RectangleF(x - pagina.HardMarginX * MmPorUnidadePapel, y - pagina.HardMarginY * MmPorUnidadePapel,
            direita - x, baixo - y);
    }

    /// <summary>
    /// Measures with the printer's measurement graphics for the current page, so wrapping matches
    /// the driver's resolution and fonts.
    /// </summary>
    private static float Medir(PrintDocument documento, Cupom cupom, QRCodeData qr, RectangleF area, bool compacto)
    {
        using (var grafico = documento.PrinterSettings.CreateMeasurementGraphics(documento.DefaultPageSettings))
        {
            grafico.PageUnit = GraphicsUnit.Millimeter;
            grafico.PageScale = 1F;
            return Renderizar(grafico, area, cupom, qr, false, compacto);
        }
    }

    /// <summary>
    /// Content plus the 4 mm feed must fit the area height; e.g. 150 mm of content needs 154 mm,
    /// and a 140 mm area is rejected with both figures in the message.
    /// </summary>
    private static void ConferirAltura(RectangleF area, float altura)
    {
        if (altura + AvancoFinalMm > area.Height)
            throw new InvalidOperationException(string.Format(PtBr,
                "O DANFE precisa de {0:0} mm de altura útil e o driver oferece {1:0} mm. Configure um formato de bobina mais longo no Windows ou habilite a altura personalizada.",
                Math.Ceiling(altura + AvancoFinalMm), area.Height));
    }

    /// <summary>
    /// Subtracts the device's physical offset, read in pixels and converted with the resolution,
    /// from the area origin, never going below 0; e.g. 16 pixels at 203 dpi is about 2 mm, turning
    /// X = 2 into 0. Axes with no reported resolution are left unchanged.
    /// </summary>
    private static RectangleF AjustarOrigemBobina(Graphics grafico, RectangleF area)
    {
        IntPtr hdc = grafico.GetHdc();
        try
        {
            int dpiX = GetDeviceCaps(hdc, 88);
            int dpiY = GetDeviceCaps(hdc, 90);
            // Negative offsets from the driver are treated as zero.
            if (dpiX > 0) area.X = Math.Max(0F, area.X - Math.Max(0, GetDeviceCaps(hdc, 112)) * 25.4F / dpiX);
            if (dpiY > 0) area.Y = Math.Max(0F, area.Y - Math.Max(0, GetDeviceCaps(hdc, 113)) * 25.4F / dpiY);
            return area;
        }
        finally { grafico.ReleaseHdc(hdc); }
    }

    /// <summary>
    /// Compares the device's printable size in pixels, converted to millimetres, with the area's
    /// right edge and the needed bottom (top + content + feed), allowing 0.5 mm; a smaller surface
    /// means the driver reduced the page.
    /// </summary>
    private static void ConferirAreaDoTrabalho(Graphics grafico, RectangleF area, float alturaConteudo)
    {
        IntPtr hdc = grafico.GetHdc();
        try
        {
            int dpiX = GetDeviceCaps(hdc, 88);
            int dpiY = GetDeviceCaps(hdc, 90);
            // Without a resolution the sizes cannot be converted, so the job is refused rather
            // than printed unchecked.
            if (dpiX <= 0 || dpiY <= 0) throw new InvalidOperationException("O driver não informou a resolução de impressão.");
            float larguraFisica = GetDeviceCaps(hdc, 8) * 25.4F / dpiX; // HORZRES
            float alturaFisica = GetDeviceCaps(hdc, 10) * 25.4F / dpiY; // VERTRES
            if (larguraFisica + 0.5F < area.Right || alturaFisica + 0.5F < area.Top + alturaConteudo + AvancoFinalMm)
                throw new InvalidOperationException("O driver reduziu a área do trabalho. Confirme o formato da bobina no Windows e teste com usarAlturaPersonalizada: false.");
        }
        finally { grafico.ReleaseHdc(hdc); }
    }

    private static void EnviarCopias(PrintDocument documento, int copias)
    {
        int enviadas = 0;
        EnviarCopias(documento, copias, ref enviadas);
    }

    /// <summary>
    /// Sends one job per copy until enviadas reaches copias; the counter rises only after Print
    /// returns, so a retry with the same counter sends just the copies still missing.
    /// </summary>
    private static void EnviarCopias(PrintDocument documento, int copias, ref int enviadas)
    {
        // StandardPrintController prints without the status dialog and replaces any controller
        // left on the document.
        documento.PrintController = new StandardPrintController();
        while (enviadas < copias)
        {
            documento.Print();
            enviadas++;
        }
    }

    private static RectangleF AreaBobina(int larguraMm, float margemDireitaExtraMm)
    {
        // MargemLateralMm on left, top and right. The 10000 mm height
        // means an area with no bottom limit, since the page is later sized to the measured
        // content. Example: 58 mm with no extra margin leaves 54 mm of width.
        RectangleF area = new RectangleF(MargemLateralMm, MargemLateralMm, larguraMm - 2 * MargemLateralMm - margemDireitaExtraMm, 10000F);
        // Example: a 58 mm roll with 25 mm extra margin leaves 58 − 4 − 25 = 29 mm, too narrow for
        // the QR code.
        if (area.Width < TamanhoQrMm)
            throw new InvalidOperationException("Reduza a margem direita extra para caber o QR Code na bobina.");
        return area;
    }

    /// <summary>
    /// Measures on a 1×1 bitmap at the preview resolution; PageScale keeps its default of 1, so
    /// results are in millimetres.
    /// </summary>
    private static float MedirBobina(Cupom cupom, QRCodeData qr, RectangleF area, bool compacto)
    {
        using (var imagem = new Bitmap(1, 1))
        {
            imagem.SetResolution(DpiBobina, DpiBobina);
            using (var grafico = Graphics.FromImage(imagem))
            {
                grafico.PageUnit = GraphicsUnit.Millimeter;
                return Renderizar(grafico, area, cupom, qr, false, compacto);
            }
        }
    }

    private static Bitmap RenderizarPrevia(Cupom cupom, QRCodeData qr, int larguraMm, float margemDireitaExtraMm)
    {
        RectangleF area = AreaBobina(larguraMm, margemDireitaExtraMm);
        bool compacto = larguraMm == 80;
        float alturaConteudo = MedirBobina(cupom, qr, area, compacto);
        // Bitmap sized in pixels at 203 dpi; e.g. 80 mm gives ceil(80 × 203 / 25.4) = 640 pixels
        // wide, and the height covers top margin, content and final feed.
        var imagem = new Bitmap((int)Math.Ceiling(larguraMm * DpiBobina / 25.4F),
            (int)Math.Ceiling((area.Top + alturaConteudo + AvancoFinalMm) * DpiBobina / 25.4F));
        try
        {
            imagem.SetResolution(DpiBobina, DpiBobina);
            using (var grafico = Graphics.FromImage(imagem))
            {
                grafico.Clear(Color.White);
                grafico.PageUnit = GraphicsUnit.Millimeter;
                Renderizar(grafico, area, cupom, qr, true, compacto);
            }
            // On success the caller owns and disposes the bitmap; on any failure it is disposed
            // before rethrowing.
            return imagem;
        }
        catch { imagem.Dispose(); throw; }
    }

    /// <summary>
    /// Modal preview window: shows either the driver-based PrintPreviewControl (no bitmap) or the
    /// ready bitmap in a scrolling panel, with Print, Close and zoom controls.
    /// </summary>
    private static void MostrarPrevia(PrintDocument documento, int copias, IWin32Window proprietario, Bitmap imagem = null,
        Action prepararImpressao = null)
    {
        using (var janela = new Form())
        {
            janela.Text = "Visualizar " + documento.DocumentName;
            janela.StartPosition = proprietario == null ? FormStartPosition.CenterScreen : FormStartPosition.CenterParent;
            janela.ClientSize = new Size(600, 680);
            janela.MinimumSize = new Size(420, 350);
            janela.ShowInTaskbar = proprietario == null;
            Action<double> ajustarZoom;
            Control conteudo;
            if (imagem == null)
            {
                var previa = new PrintPreviewControl();
                previa.Dock = DockStyle.Fill;
                previa.Document = documento;
                previa.Zoom = 1;
                conteudo = previa;
                ajustarZoom = valor => { previa.Zoom = valor; };
            }
            else
            {
                var rolagem = new Panel();
                rolagem.Dock = DockStyle.Fill;
                rolagem.AutoScroll = true;
                rolagem.BackColor = SystemColors.AppWorkspace;
                var previa = new PictureBox();
                previa.Image = imagem;
                previa.SizeMode = PictureBoxSizeMode.StretchImage;
                previa.Location = new Point(12, 12);
                rolagem.Controls.Add(previa);
                conteudo = rolagem;
                // The bitmap is shown at its pixel size divided by 1.5 and multiplied by the zoom;
                // e.g. 640 pixels at 100% displays as 426.
                ajustarZoom = valor => { previa.Size = new Size((int)(imagem.Width * valor / 1.5),
                    (int)(imagem.Height * valor / 1.5)); };
            }
            var barra = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 42, WrapContents = false, Padding = new Padding(6) };
            var comandoImprimir = new Button { Text = "Imprimir", AutoSize = true };
            var comandoFechar = new Button { Text = "Fechar", AutoSize = true, DialogResult = DialogResult.Cancel };
            var zoom = new ComboBox();
            zoom.DropDownStyle = ComboBoxStyle.DropDownList;
            zoom.Width = 85;
            zoom.AccessibleName = "Zoom da prévia";
            zoom.Items.AddRange(new object[] { "75%", "100%", "125%", "150%" });
            zoom.SelectedIndex = 1;
            // Zoom options map index 0–3 to 0.75, 1.0, 1.25 and 1.5.
            zoom.SelectedIndexChanged += delegate { ajustarZoom(0.75 + zoom.SelectedIndex * 0.25); };
            ajustarZoom(1);
            // Lives across clicks so that after a failure a new click resumes from the copies
            // already sent.
            int enviadas = 0;
            comandoImprimir.Click += delegate
            {
                // Disabled while sending to avoid overlapping jobs; re-enabled only on failure,
                // since success closes the window.
                comandoImprimir.Enabled = false;
                try
                {
                    if (prepararImpressao != null)
                    {
                        prepararImpressao();
                        prepararImpressao = null; // protege cliques/eventos repetidos da prévia
                    }
                    EnviarCopias(documento, copias, ref enviadas);
                    janela.DialogResult = DialogResult.OK;
                }
                catch (Exception excecao)
                {
                    // When some copies already went to the queue, the message says how many, so
                    // the user can check the queue before retrying.
                    string mensagem = enviadas == 0 ? excecao.Message :
                        string.Format(PtBr, "{0} de {1} cópias já enviadas ao Windows. Confira a fila.\n\n{2}",
                        enviadas, copias, excecao.Message);
                    MessageBox.Show(janela, mensagem, "Falha ao imprimir o DANFE", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    comandoImprimir.Enabled = true;
                }
            };
            barra.Controls.Add(comandoImprimir);
            barra.Controls.Add(comandoFechar);
            barra.Controls.Add(zoom);
            // The filled content is added before the top bar so the docking leaves the bar at the
            // top and the content in the remaining space.
            janela.Controls.Add(conteudo);
            janela.Controls.Add(barra);
            janela.CancelButton = comandoFechar;
            janela.ShowDialog(proprietario);
        }
    }

    /// <summary>
    /// Lays out the whole receipt in a fixed order (issuer, items, totals, payments, key lookup,
    /// consumer and number, notices, QR code, fiscal messages) and returns the height used;
    /// desenhar false only measures.
    /// </summary>
    private static float Renderizar(Graphics grafico, RectangleF area, Cupom cupom, QRCodeData qr, bool desenhar, bool compacto)
    {
        using (var layout = new Layout(grafico, area, desenhar, compacto))
        {
            layout.Texto(cupom.Emitente, true, true);
            layout.Texto(cupom.DocumentoEmitente, false, true);
            layout.Texto(cupom.EnderecoEmitente, false, true);
            layout.Texto("Documento Auxiliar da Nota Fiscal de Consumidor Eletrônica", true, true);
            layout.Separador();
            if (cupom.Pendente)
            {
                layout.Contingencia();
                layout.Separador();
            }
            foreach (Item item in cupom.Itens)
            {
                string valores = item.Quantidade + " " + item.Unidade + " x R$ " + item.ValorUnitario + " = " + item.Total;
                layout.Item(item.Descricao, valores);
            }
            layout.Separador();
            layout.Texto("Qtd. total de itens " + cupom.Itens.Count.ToString(PtBr));
            // Separate lines are shown when there are additions or a discount or the totals
            // differ; e.g. items 100, discount 10, note 90 prints a plain total of 100, the
            // discount and a bold amount to pay of 90, otherwise one bold total.
            bool detalhar = cupom.Acrescimos != 0M || cupom.Desconto != 0M || cupom.TotalItens != cupom.TotalNota;
            layout.Texto("Valor total " + Moeda(detalhar ? cupom.TotalItens : cupom.TotalNota), !detalhar);
            if (cupom.Acrescimos != 0M) layout.Texto("Acréscimos " + Moeda(cupom.Acrescimos));
            if (cupom.Desconto != 0M) layout.Texto("Desconto " + Moeda(cupom.Desconto));
            if (detalhar) layout.Texto("Valor a pagar " + Moeda(cupom.TotalNota), true);
            layout.Texto("FORMA DE PAGAMENTO / VALOR PAGO", true);
            foreach (string pagamento in cupom.Pagamentos) layout.Texto(pagamento);
            layout.Texto("Troco " + Moeda(cupom.Troco));
            layout.Separador();
            layout.Texto("Consulte pela Chave de Acesso em", false, true);
            layout.Texto(cupom.UrlChave, false, true);
            layout.Texto(cupom.Chave, true, true);
            layout.Separador();
            // On compact layouts at least 68 mm wide (an 80 mm roll has 76 mm unless the extra
            // margin exceeds 8 mm) the identification text goes in a column to the right of the QR
            // code.
            if (compacto && area.Width >= 68F)
            {
                var areaLateral = new RectangleF(area.Left + TamanhoQrMm + 2F, layout.PosicaoY,
                    area.Width - TamanhoQrMm - 2F, area.Height);
                using (var lateral = new Layout(grafico, areaLateral, desenhar, true))
                {
                    RenderizarIdentificacao(lateral, cupom, false);
                    layout.QrCode(qr, true);
                    // The QR advance already moved the cursor 30 mm, so only the part of the text
                    // column taller than that is added; e.g. text ending 40 mm below the start
                    // adds 10 mm.
                    layout.Espaco(Math.Max(0F, lateral.PosicaoY - layout.PosicaoY));
                }
                RenderizarAvisos(layout, cupom);
            }
            else
            {
                RenderizarIdentificacao(layout, cupom, true);
                RenderizarAvisos(layout, cupom);
                layout.QrCode(qr, false);
            }
            // Fields are empty strings when absent, so the length checks skip the whole block,
            // separator included, when both are missing.
            if (cupom.MensagemFiscal.Length != 0 || cupom.Complemento.Length != 0)
            {
                layout.Separador();
                layout.Texto(cupom.MensagemFiscal);
                layout.Texto(cupom.Complemento);
            }
            return layout.Altura;
        }
    }

    /// <summary>
    /// Consumer lines, number and series, emission time, and, only for authorized notes, the
    /// protocol and its time; the via suffix appears only when viaEstabelecimento was requested.
    /// </summary>
    private static void RenderizarIdentificacao(Layout layout, Cupom cupom, bool centralizar)
    {
        layout.Texto(cupom.Consumidor, true, centralizar);
        layout.Texto(cupom.NomeConsumidor, false, centralizar);
        layout.Texto(cupom.EnderecoConsumidor, false, centralizar);
        layout.Texto("NFC-e nº " + cupom.Numero + "  Série " + cupom.Serie, false, centralizar);
        layout.Texto(cupom.Emissao.ToString("dd/MM/yyyy HH:mm:ss", PtBr) + (cupom.ViaEstabelecimento ? " - Via do Estabelecimento" : ""), false, centralizar);
        if (cupom.Protocolo.Length != 0)
        {
            layout.Texto("Protocolo de autorização: " + cupom.Protocolo, false, centralizar);
            layout.Texto(cupom.Autorizacao.ToString("dd/MM/yyyy HH:mm:ss", PtBr), false, centralizar);
        }
    }

    /// <summary>
    /// Notices for a pending contingency and for the test environment, in bold and centred.
    /// </summary>
    private static void RenderizarAvisos(Layout layout, Cupom cupom)
    {
        if (cupom.Pendente) layout.Contingencia();
        if (cupom.Homologacao) layout.Texto("EMITIDA EM AMBIENTE DE HOMOLOGAÇÃO - SEM VALOR FISCAL", true, true);
    }

    /// <summary>
    /// Accepts the XML itself or, when the trimmed text does not start with "&lt;", a file path;
    /// requires an NFe or nfeProc root, model 65, a valid key and either an authorization protocol
    /// or offline contingency.
    /// </summary>
    private static Cupom LerCupom(string xmlNFCe, bool viaEstabelecimento)
    {
        if (string.IsNullOrWhiteSpace(xmlNFCe)) throw new ArgumentException("O XML da NFC-e está vazio.", "xmlNFCe");
        // Removes surrounding whitespace and a leading byte order mark so the "<" test sees the
        // first real character.
        string texto = xmlNFCe.Trim().TrimStart('\uFEFF').TrimStart();
        XDocument documento;
        // DTDs are rejected and no external resources are resolved while reading.
        var configuracaoXml = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
        if (texto.StartsWith("<", StringComparison.Ordinal))
        {
            using (var leitor = new StringReader(texto))
            using (var reader = XmlReader.Create(leitor, configuracaoXml)) documento = XDocument.Load(reader);
        }
        else
        {
            using (var leitor = File.OpenRead(texto))
            using (var reader = XmlReader.Create(leitor, configuracaoXml)) documento = XDocument.Load(reader);
        }
        XElement raiz = documento.Root;
        // When the root is nfeProc the NFe is its child; for any other root the check on the next
        // line rejects the document.
        XElement nfe = raiz.Name == Ns + "NFe" ? raiz : Filho(raiz, "NFe");
        if (raiz.Name != Ns + "nfeProc" && raiz.Name != Ns + "NFe")
            throw new InvalidDataException("Forneça o XML NFe ou nfeProc da NFC-e.");
        XElement infNFe = Filho(nfe, "infNFe");
        XElement ide = Filho(infNFe, "ide");
        if (Valor(ide, "mod") != "65")
            throw new InvalidDataException("O documento informado deve ser uma NFC-e (modelo 65).");

        string id = (string)infNFe.Attribute("Id") ?? "";
        // Id must be "NFe" followed by exactly 44 digits (47 characters); the 44 digits become the
        // access key.
        if (!id.StartsWith("NFe", StringComparison.Ordinal) || id.Length != 47 || id.Skip(3).Any(c => c < '0' || c > '9'))
            throw new InvalidDataException("Chave de acesso inválida no atributo infNFe/@Id.");
        string chave = id.Substring(3);
        // Null when the root is a bare NFe or the protocol is absent, which marks the document as
        // not yet authorized.
        XElement protocolo = Filho(Filho(raiz, "protNFe"), "infProt");
        string status = Valor(protocolo, "cStat");
        string numeroProtocolo = Valor(protocolo, "nProt");
        // Authorized only with status 100 or 150 and a protocol number; any other status is
        // rejected below unless it is offline contingency without a protocol.
        bool autorizada = (status == "100" || status == "150") && numeroProtocolo.Length > 0;
        bool contingenciaOffline = Valor(ide, "tpEmis") == "9" && protocolo == null;
        if (protocolo != null && Valor(protocolo, "chNFe") != chave)
            throw new InvalidDataException("A chave do protocolo difere da chave da NFC-e.");
        if (!autorizada && !contingenciaOffline)
            throw new InvalidDataException("Forneça o XML processado com protocolo de autorização, ou o XML da NFC-e emitida em contingência offline pendente.");
        // The establishment copy is accepted only for pending offline contingency.
        if (viaEstabelecimento && !contingenciaOffline)
            throw new ArgumentException("A via do estabelecimento se aplica à contingência offline pendente.", "viaEstabelecimento");
        string ambiente = ValorObrigatorio(ide, "tpAmb");
        if (ambiente != "1" && ambiente != "2") throw new InvalidDataException("Ambiente inválido no XML da NFC-e.");
        if (protocolo != null && Valor(protocolo, "tpAmb") != ambiente)
            throw new InvalidDataException("O ambiente do protocolo difere do ambiente da NFC-e.");
        XElement emit = Filho(infNFe, "emit");
        string cnpj = Valor(emit, "CNPJ"), cpf = Valor(emit, "CPF");
        if (cnpj.Length == 0 && cpf.Length == 0) throw new InvalidDataException("CNPJ ou CPF do emitente ausente no XML da NFC-e.");
        XElement supl = Filho(nfe, "infNFeSupl");
        XElement dest = Filho(infNFe, "dest");
        // The delivery address is preferred over the consumer's own address when both exist.
        XElement enderecoEntrega = Filho(infNFe, "entrega") ?? Filho(dest, "enderDest");
        XElement adicionais = Filho(infNFe, "infAdic");
        var cupom = new Cupom
        {
            Numero = ValorObrigatorio(ide, "nNF"),
            Serie = ValorObrigatorio(ide, "serie"),
            Emissao = XmlConvert.ToDateTimeOffset(ValorObrigatorio(ide, "dhEmi")),
            Protocolo = autorizada ? numeroProtocolo : "",
            Chave = string.Join(" ", Enumerable.Range(0, 11).Select(i => chave.Substring(i * 4, 4)).ToArray()),
            UrlChave = ValorObrigatorio(supl, "urlChave"),
            UrlQr = ValorObrigatorio(supl, "qrCode"),
            Emitente = ValorObrigatorio(emit, "xNome"),
            DocumentoEmitente = cnpj.Length != 0 ? "CNPJ " + FormatarCnpj(cnpj) : "CPF " + FormatarCpf(cpf),
            EnderecoEmitente = Endereco(Filho(emit, "enderEmit")),
            Consumidor = IdentificacaoConsumidor(dest),
            NomeConsumidor = Valor(dest, "xNome"),
            EnderecoConsumidor = Endereco(enderecoEntrega),
            MensagemFiscal = Valor(adicionais, "infAdFisco"),
            Complemento = Valor(adicionais, "infCpl"),
            Pendente = contingenciaOffline,
            Homologacao = ambiente == "2",
            ViaEstabelecimento = viaEstabelecimento
        };
        if (autorizada)
            cupom.Autorizacao = XmlConvert.ToDateTimeOffset(ValorObrigatorio(protocolo, "dhRecbto")).ToOffset(cupom.Emissao.Offset);
        foreach (XElement det in infNFe.Elements(Ns + "det"))
        {
            XElement prod = Filho(det, "prod");
            cupom.Itens.Add(new Item
            {
                Descricao = ValorObrigatorio(prod, "cProd") + " - " + ValorObrigatorio(prod, "xProd"),
                Quantidade = Numero(prod, "qCom", true).ToString("#,0.####", PtBr),
                Unidade = ValorObrigatorio(prod, "uCom"),
                ValorUnitario = Numero(prod, "vUnCom", true).ToString("#,0.00########", PtBr),
                Total = Moeda(Numero(prod, "vProd", true))
            });
        }
        if (cupom.Itens.Count == 0) throw new InvalidDataException("Nenhum item encontrado no XML da NFC-e.");
        XElement total = Filho(infNFe, "total"), icms = Filho(total, "ICMSTot"), issqn = Filho(total, "ISSQNtot");
        // Item total is goods plus services; the services total is optional and counts as 0 when
        // missing.
        cupom.TotalItens = Numero(icms, "vProd", true) + Numero(issqn, "vServ");
        cupom.TotalNota = Numero(icms, "vNF", true);
        cupom.Desconto = Numero(icms, "vDesc");
        // Freight, insurance and other charges are summed into a single additions line.
        cupom.Acrescimos = Numero(icms, "vFrete") + Numero(icms, "vSeg") + Numero(icms, "vOutro");
        foreach (XElement pagamento in infNFe.Elements(Ns + "pag"))
        {
            cupom.Troco += Numero(pagamento, "vTroco");
            var detalhes = pagamento.Elements(Ns + "detPag");
            // A pag element carrying tPag directly is also treated as a payment, alongside any
            // detPag children.
            if (Filho(pagamento, "tPag") != null) detalhes = detalhes.Concat(new[] { pagamento });
            foreach (XElement detalhe in detalhes)
                cupom.Pagamentos.Add(NomePagamento(detalhe) + "  " + Moeda(Numero(detalhe, "vPag", true)));
        }
        // Change is summed across all pag elements; at least one payment line is required.
        if (cupom.Pagamentos.Count == 0) throw new InvalidDataException("Nenhuma forma de pagamento encontrada no XML da NFC-e.");
        return cupom;
    }

    /// <summary>
    /// Returns null for a null parent, so chains of lookups over optional elements never throw.
    /// </summary>
    private static XElement Filho(XElement elemento, string nome) { return elemento == null ? null : elemento.Element(Ns + nome); }
    /// <summary>
    /// Missing elements read as an empty string; values are trimmed.
    /// </summary>
    private static string Valor(XElement elemento, string nome) { XElement filho = Filho(elemento, nome); return filho == null ? "" : filho.Value.Trim(); }
    private static string ValorObrigatorio(XElement elemento, string nome)
    {
        string valor = Valor(elemento, nome);
        if (valor.Length == 0) throw new InvalidDataException("Campo obrigatório ausente no XML da NFC-e: " + nome);
        return valor;
    }
    /// <summary>
    /// Parses with XmlConvert, which expects a dot decimal separator; a missing optional value is
    /// 0, and a malformed one throws.
    /// </summary>
    private static decimal Numero(XElement elemento, string nome, bool obrigatorio = false)
    {
        string valor = obrigatorio ? ValorObrigatorio(elemento, nome) : Valor(elemento, nome);
        return valor.Length == 0 ? 0M : XmlConvert.ToDecimal(valor);
    }
    /// <summary>
    /// Currency in pt-BR style, e.g. 1234.5 becomes "R$ 1.234,50".
    /// </summary>
    private static string Moeda(decimal valor) { return "R$ " + valor.ToString("N2", PtBr); }
    /// <summary>
    /// Joins the non-empty address parts with commas; a null element gives an empty string, which
    /// the layout skips.
    /// </summary>
    private static string Endereco(XElement endereco)
    {
        return string.Join(", ", new[] { Valor(endereco, "xLgr"), Valor(endereco, "nro"), Valor(endereco, "xCpl"),
            Valor(endereco, "xBairro"), Valor(endereco, "xMun"), Valor(endereco, "UF"), Valor(endereco, "CEP") }
            .Where(s => s.Length != 0).ToArray());
    }
    /// <summary>
    /// Precedence is CNPJ, then CPF, then foreign id; a missing dest element yields the
    /// unidentified consumer text.
    /// </summary>
    private static string IdentificacaoConsumidor(XElement destino)
    {
        string cnpj = Valor(destino, "CNPJ"), cpf = Valor(destino, "CPF"), estrangeiro = Valor(destino, "idEstrangeiro");
        if (cnpj.Length != 0) return "CONSUMIDOR CNPJ: " + FormatarCnpj(cnpj);
        if (cpf.Length != 0) return "CONSUMIDOR CPF: " + FormatarCpf(cpf);
        if (estrangeiro.Length != 0) return "CONSUMIDOR ID. ESTRANGEIRO: " + estrangeiro;
        return "CONSUMIDOR NÃO IDENTIFICADO";
    }
    /// <summary>
    /// Only 14-character values are masked as NN.NNN.NNN/NNNN-NN, inserting from the right so
    /// earlier positions stay valid; other lengths are printed unchanged.
    /// </summary>
    private static string FormatarCnpj(string cnpj) { return cnpj.Length == 14 ? cnpj.Insert(12, "-").Insert(8, "/").Insert(5, ".").Insert(2, ".") : cnpj; }
    /// <summary>
    /// Only 11-character values are masked as NNN.NNN.NNN-NN; others are printed unchanged.
    /// </summary>
    private static string FormatarCpf(string cpf) { return cpf.Length == 11 ? cpf.Insert(9, "-").Insert(6, ".").Insert(3, ".") : cpf; }

    /// <summary>
    /// Maps the payment type code to a label; code 99 uses the free-text description when present,
    /// and unknown codes print with the raw code.
    /// </summary>
    private static string NomePagamento(XElement pagamento)
    {
        string tipo = ValorObrigatorio(pagamento, "tPag");
        switch (tipo)
        {
            case "01": return "Dinheiro";
            case "02": return "Cheque";
            case "03": return "Cartão de crédito";
            case "04": return "Cartão de débito";
            case "05": return "Crédito loja / crediário";
            case "10": return "Vale alimentação";
            case "11": return "Vale refeição";
            case "12": return "Vale presente";
            case "13": return "Vale combustível";
            case "14": return "Duplicata mercantil";
            case "15": return "Boleto bancário";
            case "16": return "Depósito bancário";
            case "17": return "Pix dinâmico";
            case "18": return "Transferência bancária / carteira digital";
            case "19": return "Fidelidade / cashback / crédito virtual";
            case "20": return "Pix estático";
            case "21": return "Crédito em loja";
            case "22": return "Pagamento eletrônico não informado";
            case "23": return "Pix automático";
            case "24": return "TEF (Book Transfer)";
            case "90": return "Sem pagamento";
            case "91": return "Pagamento posterior";
            case "99":
                string outros = Valor(pagamento, "xPag");
                return outros.Length > 0 ? outros : "Outros";
            default: return "Meio de pagamento " + tipo;
        }
    }

}
