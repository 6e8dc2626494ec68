/*
 * Exercises the chat controls inside live forms: ChatSuporteControl sends trimmed text through
 * OnEnviarMensagemAsync, adds rows aligned by sender and shows a status, while ConversaControl
 * sorts message balloons, marks day changes, draws an invitation when empty and reacts to clicks.
 * Each test shows its form so handles and layout exist, acts on the control, then pumps messages
 * with Processar before asserting. Members such as flpMensagens, _baloes and _menu and the
 * balloons' public fields are reached by name, so renaming them breaks these tests.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Xunit;

namespace Principal.Tests
{
    public class ChatTests
    {
        /// <summary>
        /// Pumps the message loop for about 300 ms in 10 ms steps, so continuations of awaited send
        /// handlers and pending layout have run before the asserts read the controls.
        /// </summary>
        static void Processar()
        {
            var fim = DateTime.Now.AddMilliseconds(300);
            while (DateTime.Now < fim) { Application.DoEvents(); Thread.Sleep(10); }
        }

        /// <summary>
        /// Joins the label texts of a row's first child with '|': the header label comes first and
        /// the message last, so a row reads like 'Suporte  09:30|Bom dia'.
        /// </summary>
        static string TextoDaLinha(Control linha) => string.Join("|", linha.Controls[0].Controls.OfType<Label>().Select(l => l.Text));

        [Fact]
        public void EnviaODigitadoEAvisaQuandoOEnvioFalha()
        {
            Ui.Executar(() =>
            {
                using (var form = new Form { Width = 520, Height = 420 })
                {
                    var chat = new ChatSuporteControl();
                    var enviadas = new List<string>();
                    chat.OnEnviarMensagemAsync = t => { enviadas.Add(t); return Task.CompletedTask; };
                    form.Controls.Add(chat);
                    form.Show();
                    var texto = Ui.Campo<TextBox>(chat, "txtMensagem");
                    var enviar = Ui.Campo<Button>(chat, "btnEnviar");
                    var mensagens = Ui.Campo<FlowLayoutPanel>(chat, "flpMensagens");

                    // Whitespace-only input is neither sent nor shown as a row.
                    texto.Text = "   ";
                    enviar.PerformClick();
                    Processar();
                    Assert.Equal(0, mensagens.Controls.Count);

                    // Surrounding spaces are trimmed before sending, the box is emptied and the
                    // row is headed by the own-side sender label.
                    texto.Text = " Olá ";
                    enviar.PerformClick();
                    Processar();
                    Assert.Equal(new[] { "Olá" }, enviadas);
                    Assert.Equal("", texto.Text);
                    Assert.StartsWith("Você", TextoDaLinha(mensagens.Controls[0]));
                    Assert.EndsWith("|Olá", TextoDaLinha(mensagens.Controls[0]));

                    // A faulted send keeps the attempted message as row 1 and appends a notice as
                    // row 2, so the count goes from one to three.
                    chat.OnEnviarMensagemAsync = t => Task.FromException(new IOException("sem rede"));
                    texto.Text = "Oi";
                    enviar.PerformClick();
                    Processar();
                    Assert.Equal(3, mensagens.Controls.Count);
                    Assert.EndsWith("|Falha ao enviar. Verifique a conexão.", TextoDaLinha(mensagens.Controls[2]));
                }
            });
        }

        [Fact]
        public void AddMensagemAlinhaPeloRemetenteESetStatusMostraOEstado()
        {
            Ui.Executar(() =>
            {
                using (var form = new Form { Width = 520, Height = 420 })
                {
                    var chat = new ChatSuporteControl();
                    form.Controls.Add(chat);
                    form.Show();
                    // The last argument selects the side: false places the bubble 10 pixels from
                    // the left edge, true ends it 10 pixels before the row's right edge.
                    chat.AddMensagem("Suporte", new DateTime(2026, 12, 15, 9, 30, 0), "Bom dia", false);
                    chat.AddMensagem("Você", new DateTime(2026, 12, 15, 9, 31, 0), "Preciso de ajuda", true);
                    chat.SetStatus("Digitando...");
                    Processar();

                    var linhas = Ui.Campo<FlowLayoutPanel>(chat, "flpMensagens").Controls;
                    // The header is the sender, two spaces and the time as hours:minutes.
                    Assert.Equal("Suporte  09:30|Bom dia", TextoDaLinha(linhas[0]));
                    Assert.Equal(10, linhas[0].Controls[0].Left);
                    Assert.Equal(linhas[1].Width - 10, linhas[1].Controls[0].Right);
                    Assert.Equal("Digitando...", Ui.Campo<Label>(chat, "lblStatus").Text);
                }
            });
        }

        /// <summary>
        /// The conversation's balloons, in display order once Recalcular has run.
        /// </summary>
        static IList Baloes(ConversaControl c) => Ui.Campo<IList>(c, "_baloes");
        /// <summary>
        /// Balloons are handled as object, so a public field is read by name through reflection and
        /// cast to T; a missing field makes GetField return null and the call throw.
        /// </summary>
        static T DoBalao<T>(object balao, string campo) => (T)balao.GetType().GetField(campo).GetValue(balao);

        [Fact]
        public void ConversaOrdenaPorDataECodigoComSeparadorDeDia()
        {
            Ui.Executar(() =>
            {
                using (var form = new Form { Width = 440, Height = 500 })
                {
                    var conversa = new ConversaControl { Width = 400 };
                    form.Controls.Add(conversa);
                    form.Show();
                    // Messages arrive out of order; Recalcular must sort by DataHora and then
                    // Codigo, giving yesterday's 1, then 2 and 3 at nine o'clock, then 4 two hours
                    // later.
                    var hoje = DateTime.Today.AddHours(9);
                    // Three bytes that form no image: the control rewrites this same message
                    // object, clearing ImagemBytes and prefixing the text with an
                    // unavailable-image line.
                    var foto = new MensagemChat { Codigo = 4, Texto = "foto", DataHora = hoje.AddHours(2), ImagemBytes = new byte[] { 1, 2, 3 } };
                    conversa.Adicionar(new MensagemChat { Codigo = 3, Texto = "c", DataHora = hoje });
                    conversa.Adicionar(foto);
                    conversa.Adicionar(new MensagemChat { Codigo = 2, Texto = "b", DataHora = hoje });
                    conversa.Adicionar(new MensagemChat { Codigo = 1, Texto = "a", DataHora = hoje.AddDays(-1), Cliente = true });
                    conversa.Recalcular();

                    var baloes = Baloes(conversa).Cast<object>().ToList();
                    Assert.Equal(new[] { 1, 2, 3, 4 }, baloes.Select(b => DoBalao<MensagemChat>(b, "Mensagem").Codigo));
                    // MostrarData marks the first balloon of each day: 1 opens yesterday, 2 opens
                    // today, and 3 and 4 share its day.
                    Assert.Equal(new[] { true, true, false, false }, baloes.Select(b => DoBalao<bool>(b, "MostrarData")));
                    Assert.Equal("[Imagem indisponível]\nfoto", foto.Texto);
                    Assert.Null(foto.ImagemBytes);
                    // The Cliente balloon sits on the right side, so its body ends beyond x 300 of
                    // the 400-pixel control.
                    Assert.True(DoBalao<Rectangle>(baloes[0], "Corpo").Right > 300);
                    Assert.True(conversa.Height >= DoBalao<Rectangle>(baloes[3], "Corpo").Bottom);
                }
            });
        }

        /// <summary>Dark text pixels in the band where the empty conversation shows its invitation.</summary>
        static int TextoDoConvite(ConversaControl conversa)
        {
            using (var imagem = new Bitmap(conversa.Width, conversa.Height))
            {
                conversa.DrawToBitmap(imagem, new Rectangle(Point.Empty, imagem.Size));
                // The band is 76 rows tall and starts 48 above the middle, never above row 30; for
                // a height of 460 it covers rows 182 to 257, and a pixel counts as dark text when
                // its green channel is below 140.
                int escuros = 0, topo = Math.Max(30, conversa.Height / 2 - 48);
                for (int y = topo; y < topo + 76; y++)
                    for (int x = 0; x < imagem.Width; x++)
                        if (imagem.GetPixel(x, y).G < 140) escuros++;
                return escuros;
            }
        }

        [Fact]
        public void ConversaVaziaConvidaAEscreverTambemDepoisDeLimpar()
        {
            Ui.Executar(() =>
            {
                using (var form = new Form { Width = 440, Height = 500 })
                {
                    var conversa = new ConversaControl { Width = 400 };
                    form.Controls.Add(conversa);
                    form.Show();
                    // Even with no messages, Recalcular must leave the invitation drawn, measured
                    // as over 100 dark pixels.
                    conversa.Recalcular();
                    Assert.True(TextoDoConvite(conversa) > 100);

                    for (int i = 0; i < 8; i++)
                        conversa.Adicionar(new MensagemChat { Codigo = i, Texto = "linha " + i, DataHora = DateTime.Now });
                    conversa.Recalcular();
                    Assert.True(conversa.Height > form.ClientSize.Height);
                    // Limpar must drop every balloon, shrink back to exactly the client height and
                    // draw the invitation again.
                    conversa.Limpar();
                    Assert.Empty(Baloes(conversa));
                    Assert.Equal(form.ClientSize.Height, conversa.Height);
                    Assert.True(TextoDoConvite(conversa) > 100);
                }
            });
        }

        [Fact]
        public void ConversaAbreImagemNoCliqueECopiaPeloMenu()
        {
            // The results are kept in outer locals and asserted only after the UI run has
            // finished.
            Size? aberta = null;
            string copiado = null;
            Ui.Executar(() =>
            {
                using (var form = new Form { Width = 440, Height = 500 })
                using (var bitmap = new Bitmap(50, 40))
                using (var png = new MemoryStream())
                {
                    // A blank 50 by 40 PNG, so the size handed to AbrirImagem shows the bytes were
                    // decoded.
                    bitmap.Save(png, ImageFormat.Png);
                    var conversa = new ConversaControl { Width = 400 };
                    conversa.AbrirImagem += i => aberta = i.Size;
                    form.Controls.Add(conversa);
                    form.Show();
                    conversa.Adicionar(new MensagemChat { Codigo = 1, Texto = "veja", Remetente = "Ana", DataHora = DateTime.Now, ImagemBytes = png.ToArray() });
                    conversa.Recalcular();
                    var balao = Baloes(conversa)[0];
                    var foto = DoBalao<Rectangle>(balao, "Foto");
                    var corpo = DoBalao<Rectangle>(balao, "Corpo");

                    // OnMouseDown is protected on Control, so it is called by name: a left click
                    // inside Foto raises AbrirImagem, and a right click near the bottom of Corpo
                    // opens _menu.
                    Ui.Chamar(conversa, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, foto.X + 5, foto.Y + 5, 0));
                    Ui.Chamar(conversa, "OnMouseDown", new MouseEventArgs(MouseButtons.Right, 1, corpo.X + 5, corpo.Bottom - 5, 0));
                    var menu = Ui.Campo<ContextMenuStrip>(conversa, "_menu");
                    // The first menu item copies only the message text, without the sender.
                    menu.Items[0].PerformClick();
                    menu.Close();
                    copiado = Clipboard.GetText();
                }
            });

            Assert.Equal(new Size(50, 40), aberta);
            Assert.Equal("veja", copiado);
        }
    }
}
