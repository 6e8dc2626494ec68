/*
 * Runs small modal forms with Dialogos handlers acting on each dialog as it opens, so ShowDialog
 * returns without a person: name entry with its blank warning and trimming, Esc cancellation, the
 * NFS-e yes/no question and a screen opened by name.
 */
using System;
using System.Windows.Forms;
using Xunit;

namespace Principal.Tests
{
    public class DialogosTests
    {
        [Fact]
        public void SolicitarNomeAvisaQuandoEmBrancoEConfirmaAparado()
        {
            bool abertaAposAviso = false;
            DialogResult resultado = DialogResult.None;
            string nome = null;
            Dialogos dialogos = null;
            Ui.Executar(() =>
            {
                using (dialogos = new Dialogos((Action<Form>)(f =>
                {
                    // A blank name must warn and keep the form visible; the padded name is then
                    // accepted trimmed.
                    Ui.Campo<TextBox>(f, "txtNome").Text = "   ";
                    Ui.Campo<Button>(f, "btnConfirmar").PerformClick();
                    abertaAposAviso = f.Visible;
                    Ui.Campo<TextBox>(f, "txtNome").Text = "  Ana  ";
                    Ui.Campo<Button>(f, "btnConfirmar").PerformClick();
                })))
                using (var form = new FormSolicitarNome())
                {
                    resultado = form.ShowDialog();
                    nome = form.NomeInformado;
                }
            });

            // The warning appears exactly once, for the blank attempt.
            Assert.Equal(new[] { "Por favor, informe seu nome para continuar!" }, dialogos.Mensagens);
            Assert.True(abertaAposAviso);
            Assert.Equal(DialogResult.OK, resultado);
            Assert.Equal("Ana", nome);
        }

        [Fact]
        public void SolicitarNomeEscCancela()
        {
            DialogResult resultado = DialogResult.None;
            // Preset to a non-null value so the null assert shows that cancelling clears it.
            string nome = "x";
            Ui.Executar(() =>
            {
                using (new Dialogos((Action<Form>)(f =>
                {
                    Ui.Campo<TextBox>(f, "txtNome").Text = "Ana";
                    // txtNome_KeyDown receives Esc directly, which must cancel and leave
                    // NomeInformado null even though text was typed.
                    Ui.Chamar(f, "txtNome_KeyDown", Ui.Campo<TextBox>(f, "txtNome"), new KeyEventArgs(Keys.Escape));
                })))
                using (var form = new FormSolicitarNome())
                {
                    resultado = form.ShowDialog();
                    nome = form.NomeInformado;
                }
            });

            Assert.Equal(DialogResult.Cancel, resultado);
            Assert.Null(nome);
        }

        [Fact]
        public void PerguntaEmiteNFSeSoEhSimPeloBotaoSim()
        {
            bool sim = false, fechada = true;
            Ui.Executar(() =>
            {
                // The first dialog is answered with btnSim and the second is just closed; only Sim
                // makes opcao true.
                using (new Dialogos((Action<Form>)(f => Ui.Campo<Button>(f, "btnSim").PerformClick()), (Action<Form>)(f => f.Close())))
                {
                    using (var pergunta = new PerguntaEmiteNFSe()) { pergunta.ShowDialog(); sim = pergunta.opcao; }
                    using (var pergunta = new PerguntaEmiteNFSe()) { pergunta.ShowDialog(); fechada = pergunta.opcao; }
                }
            });

            Assert.True(sim);
            Assert.False(fechada);
        }

        [Fact]
        public void TelaAbertaPeloNomeFechaPeloBotaoDoDialogo()
        {
            // Ui.Executar fails when the screen is still open after the time given.
            Ui.Executar(() =>
            {
                // Program.AbrirTela opens PerguntaEmiteNFSe from its name, and btnNao must close
                // it in time.
                using (new Dialogos((Action<Form>)(f => Ui.Campo<Button>(f, "btnNao").PerformClick())))
                    Program.AbrirTela("PerguntaEmiteNFSe");
            }, 20);
        }
    }
}
