/*
 * Drives the Produto screen through its controls against the test database. The tests cover saving
 * a new product and the order in which its checks fail, fiscal fields demanded by parameters,
 * loading by code, altering a product with a kit, a supplier and pending invoices, opening from
 * goods entry, and scheduling labels. Helpers fill boxes by control name, press the save menu item
 * and insert rows with Banco. Every test compares the messages the screen showed and then reads
 * the saved rows back. Parameters in ParametroDinamico are switched on only for the length of a
 * test.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace Principal.Tests
{
    public class ProdutoTests
    {
        /// <summary>
        /// Forwards to Ui.NaTela. The asserts compare the returned list, in order, with the
        /// screen's message texts, and respostas carries the extra inputs a test supplies: dialog
        /// results or a handler for a form.
        /// </summary>
        static List<string> NaTela(Func<Produto> abrir, Action<Produto> passos, params object[] respostas) => Ui.NaTela(abrir, passos, respostas);

        /// <summary>
        /// Finds a control on the screen by its name and returns it typed as T.
        /// </summary>
        static T C<T>(Produto tela, string nome) where T : Control => Ui.Campo<T>(tela, nome);
        /// <summary>
        /// Only sets Text and never moves focus; boxes whose lookup runs on leaving are filled with
        /// Digitar instead.
        /// </summary>
        static void Por(Produto tela, string caixa, string texto) => C<Control>(tela, caixa).Text = texto;

        /// <summary>Types into a box and leaves it, which runs its lookup.</summary>
        static void Digitar(Produto tela, string caixa, string texto)
        {
            // Focusing the box before typing makes the later move to txbDescricaoResumida count as
            // leaving it.
            C<Control>(tela, caixa).Focus();
            Por(tela, caixa, texto);
            C<Control>(tela, "txbDescricaoResumida").Focus();
        }

        /// <summary>What a new product needs: description, section 1 and prices.</summary>
        static void Preencher(Produto tela, string descricao, string custo, string venda)
        {
            Por(tela, "txbDescricao", descricao);
            // The section goes through Digitar so its lookup runs, while description and prices
            // are plain text in decimal-comma format.
            Digitar(tela, "txbCodSecao", "1");
            Por(tela, "txbPrecoCusto", custo);
            Por(tela, "txbPrecoVenda", venda);
        }

        static void Salvar(Produto tela) => Ui.Campo<ToolStripMenuItem>(tela, "salvarToolStripMenuItem").PerformClick();

        /// <summary>
        /// Deletes and then inserts, so repeated calls leave one row per name for company 1 in
        /// group PRODUTO.
        /// </summary>
        static void Parametro(string nome, string valor) =>
            Banco.Valor("DELETE FROM ParametroDinamico WHERE Nome = @p0 AND CodEmp = 1; INSERT INTO ParametroDinamico (Nome, CodEmp, Grupo, Valor) VALUES (@p0, 1, 'PRODUTO', @p1)", nome, valor);

        /// <summary>Runs the steps with the company's parameters set to "S", then back to "N".</summary>
        static List<string> ComParametros(Func<List<string>> passos, params string[] nomes)
        {
            foreach (string nome in nomes) Parametro(nome, "S");
            // The finally sets every named parameter to N even when the steps throw, so later
            // tests don't inherit them; an earlier value other than N is not restored.
            try { return passos(); }
            finally { foreach (string nome in nomes) Parametro(nome, "N"); }
        }

        /// <summary>
        /// This and Ncm insert only when the row is missing, so tests can call them repeatedly.
        /// </summary>
        static void EmpresaDois() => Banco.Valor("IF NOT EXISTS (SELECT 1 FROM Empresa WHERE Codigo = 2) INSERT INTO Empresa (Codigo, Fantasia) VALUES (2, 'LOJA 2')");

        static void Ncm(string ncm, string descricao) => Banco.Valor("IF NOT EXISTS (SELECT 1 FROM NCM WHERE NCM = @p0) INSERT INTO NCM (NCM, Descricao) VALUES (@p0, @p1)", ncm, descricao);

        /// <summary>A product as the save writes it, in company 1.</summary>
        static int ProdutoNoBanco(string descricao, string ean, decimal custo, string ncm = "")
        {
            // Inserts the product with section 1 GERAL and unit UN, then its company-1 price,
            // stock and one EAN. The sale price is the cost times two, so 3.25 gives 6.50, and a
            // stock maximum of 9 shows as 9,00 on load.
            int codigo = Banco.Inserir("INSERT INTO Produto (Descricao, CodSecao, NomeSecao, Unidade, NCM, CodTributacao, CSTPisCofins, TipoProduto, Ativo, ProdutoBal, CodigoBalanca, QuantidadeEmbalagem) " +
                "VALUES (@p0, '1', 'GERAL', 'UN', @p1, '0', '01', '0', 'S', 'N', 0, 1)", descricao, ncm);
            Banco.Valor("INSERT INTO ProdutoPreco (CodProduto, CodEmp, PrecoCusto, PrecoVenda, PrecoVendaPrazo, PrecoPromocao, DataInicioPromocao, DataFimPromocao, DiferencaGelado, CodPromocaoC) " +
                "VALUES (@p0, 1, @p1, @p1 * 2, 0, 0, '1900-01-01', '1900-01-01', 0, 0); INSERT INTO ProdutoEstoque (CodProduto, CodEmp, EstoqueAtual, EstoqueMinimo, EstoqueMaximo, EstoqueCongelado) VALUES (@p0, 1, 0, 1, 9, 'N'); " +
                "INSERT INTO EAN (EAN, CodProduto) VALUES (@p2, @p0)", codigo, custo, ean);
            return codigo;
        }

        [Fact]
        public void NovoProdutoValidaNaOrdemEGravaEmTodasAsEmpresas()
        {
            // Company 2 exists so the save writes its rows too. The NCM exists for the valid case,
            // and the existing product owns the EAN used by the duplicate check.
            EmpresaDois();
            Ncm("10063021", "Arroz semibranqueado");
            int existente = ProdutoNoBanco("Produto Ja Existente", "7890000000017", 1m);
            var mensagens = NaTela(() => new Produto(), tela =>
            {
                // Each Salvar below fails on the next unmet check and adds one message; a 3-digit
                // CEST is refused and 7 digits pass.
                Por(tela, "txbCEST", "123");
                Salvar(tela);
                Por(tela, "txbCEST", "1234567");
                Salvar(tela);
                Por(tela, "txbDescricao", "Feijao Novo");
                Salvar(tela);
                Digitar(tela, "txbCodSecao", "1");
                Salvar(tela);
                // With a cost but no sale price, the same price message appears a second time.
                Por(tela, "txbPrecoCusto", "5,00");
                Salvar(tela);
                // Thousands dot and decimal comma, so the value is stored as 1007.5.
                Por(tela, "txbPrecoVenda", "1.007,50");
                // An NCM missing from the NCM table is refused before the Consumer and EAN checks.
                Por(tela, "txbNCM", "99999999");
                Salvar(tela);
                Por(tela, "txbNCM", "10063021");
                C<CheckBox>(tela, "chkBotaoConsumer").Checked = true;
                Salvar(tela);
                Por(tela, "txbDescricaoConsumer", "Feijao");
                // This EAN belongs to the product inserted above, so the message names that
                // product's code.
                Por(tela, "txbEAN", "7890000000017");
                Salvar(tela);
                Por(tela, "txbEAN", "7891000100103");
                Por(tela, "txbDescricao", "Produto Ja Existente");
                Salvar(tela);
                Por(tela, "txbDescricao", "Feijao Novo");
                Por(tela, "txbEstoque", "12");
                C<DataGridView>(tela, "dgvEAN").Rows.Add("7891000100110");
                C<PictureBox>(tela, "picImagemProduto").Image = new Bitmap(20, 10);
                // The last save passes every check and writes stock 12, the extra grid EAN and the
                // image.
                Salvar(tela);
                // A successful save clears the screen, including the EAN grid.
                Assert.Equal("", C<TextBox>(tela, "txbDescricao").Text);
                Assert.Equal(0, C<DataGridView>(tela, "dgvEAN").Rows.Count);
            });
            // There are ten saves and nine messages, because the last save adds none.
            Assert.Equal(new[]
            {
                "CEST inválido ou faltando numeração, verifique!!!", "Descrição não pode ficar em branco!", "Seção não pode ficar em branco!",
                "Preço não pode ficar em branco!", "Preço não pode ficar em branco!", "NCM não encontrado, verifique se o cadastro existe!!!",
                "Descrição Consumer não pode ficar em branco quando escolhido botão Consumer!", "EAN já existente para o produto " + existente,
                "Essa descrição de produto já existe no sistema!\n Será necessário verificar esse produto, ou\n alterar a descrição para gravar, verifique!"
            }, mensagens);
            int codigo = Convert.ToInt32(Banco.Valor("SELECT Codigo FROM Produto WHERE Descricao = 'Feijao Novo'"));
            // DescricaoNCM is filled from the NCM table.
            Assert.Equal("Arroz semibranqueado", Banco.Valor("SELECT DescricaoNCM FROM Produto WHERE Codigo = @p0", codigo));
            Assert.Equal(1007.5m, Banco.Valor("SELECT PrecoVenda FROM ProdutoPreco WHERE CodProduto = @p0 AND CodEmp = 1", codigo));
            // Company 2 gets price and stock rows with zeroes. The sale price and the stock of 12,
            // recorded as an entry movement, belong to company 1 only.
            Assert.Equal(0m, Banco.Valor("SELECT PrecoVenda FROM ProdutoPreco WHERE CodProduto = @p0 AND CodEmp = 2", codigo));
            Assert.Equal(2, Banco.Valor("SELECT COUNT(*) FROM ProdutoEstoque WHERE CodProduto = @p0", codigo));
            Assert.Equal(12m, Banco.Valor("SELECT Quantidade FROM Estoque WHERE CodProduto = @p0 AND TipoMovimento = 'E' AND CodEmp = 1", codigo));
            Assert.Equal(new object[] { 12m, 0m }, new[] { 1, 2 }.Select(empresa => Banco.Valor("SELECT EstoqueAtual FROM ProdutoEstoque WHERE CodProduto = @p0 AND CodEmp = @p1", codigo, empresa)));
            Assert.Equal(2, Banco.Valor("SELECT COUNT(*) FROM EAN WHERE CodProduto = @p0 AND EAN IN ('7891000100103', '7891000100110')", codigo));
            Assert.NotNull(Banco.Valor("SELECT Imagem FROM Produto WHERE Codigo = @p0", codigo));
        }

        [Fact]
        public void DadosFiscaisExigidosQuandoOsParametrosPedem()
        {
            Ncm("10063021", "Arroz semibranqueado");
            // With ObrigaDadosFiscais and EmiteFiscal on, NCM, tributação and unit are demanded in
            // that order, one message per save.
            var mensagens = ComParametros(() => NaTela(() => new Produto(), tela =>
            {
                Preencher(tela, "Produto Fiscal", "1,00", "2,00");
                Salvar(tela);
                Por(tela, "txbNCM", "10063021");
                Salvar(tela);
                Por(tela, "txbCodTributacao", "3");
                Salvar(tela);
            }), "ObrigaDadosFiscais", "EmiteFiscal");
            Assert.Equal(new[] { "Quando emite fiscal, o NCM não pode ficar em branco!", "Quando emite fiscal, a tributação não pode ficar em branco!",
                "Quando emite fiscal, a unidade não pode ficar em branco!" }, mensagens);
        }

        [Fact]
        public void CarregaProdutoPeloCodigoOuAvisaQueNaoExiste()
        {
            // The promotion price and dates are set so the load has them to show.
            int codigo = ProdutoNoBanco("Macarrao Carregado", "7891000200100", 3.25m);
            Banco.Valor("UPDATE ProdutoPreco SET PrecoPromocao = 5.99, DataInicioPromocao = '2026-01-10', DataFimPromocao = '2026-01-20' WHERE CodProduto = @p0", codigo);
            var mensagens = NaTela(() => new Produto(), tela =>
            {
                Digitar(tela, "txbCodigo", codigo.ToString());
                Assert.Equal("Macarrao Carregado", C<TextBox>(tela, "txbDescricao").Text);
                Assert.Equal("GERAL", C<TextBox>(tela, "txbSecao").Text);
                // Decimals show with a comma and two places, and dates as day/month/year.
                Assert.Equal("3,25", C<TextBox>(tela, "txbPrecoCusto").Text);
                Assert.Equal("6,50", C<TextBox>(tela, "txbPrecoVenda").Text);
                Assert.Equal("5,99", C<TextBox>(tela, "txbPrecoPromocao").Text);
                Assert.Equal("10/01/2026", C<TextBox>(tela, "txbDataInicialPromocao").Text);
                Assert.Equal("9,00", C<TextBox>(tela, "txbEstoqueMaximo").Text);
                Assert.Equal("7891000200100", C<TextBox>(tela, "txbEAN").Text);
                Assert.Equal("0 - Mercadoria para revenda", C<ComboBox>(tela, "cmbTipoProduto").Text);
                Assert.Equal("01", C<ComboBox>(tela, "cmbCSTPISCOFINS").Text);
                // After a load the code box is locked. It is re-enabled to type a code that
                // doesn't exist, which shows the not-found message and clears the screen.
                Assert.False(C<TextBox>(tela, "txbCodigo").Enabled);

                C<TextBox>(tela, "txbCodigo").Enabled = true;
                Digitar(tela, "txbCodigo", "999999");
                Assert.Equal("", C<TextBox>(tela, "txbDescricao").Text);
            });
            Assert.Equal(new[] { "Produto não encontrado!" }, mensagens);
        }

        [Fact]
        public void AlteraProdutoRefazVinculosComponentesENotasPendentes()
        {
            Ncm("10063021", "Arroz semibranqueado");
            Ncm("10063011", "Arroz parboilizado");
            int codigo = ProdutoNoBanco("Arroz Alterado", "7891000300100", 10m, "10063021");
            int kit = ProdutoNoBanco("Kit Dois Arroz", "7891000300117", 20m);
            // The kit holds 2 of this product, so raising its cost to 12,50 makes the kit cost 2 ×
            // 12.50 = 25.
            Banco.Valor("INSERT INTO ProdutoComponente (CodProdutoBase, CodProduto, Quantidade) VALUES (@p0, @p1, 2)", kit, codigo);
            Banco.Valor("INSERT INTO ProdutoFornecedor (CodProduto, CodFornecedor, NomeFornecedor, CodProdutoFornecedor, QuantidadeEmbalagem) VALUES (@p0, 7, 'Cerealista', 'ARZ-1', 10)", codigo);
            // Two pending notes share one number, an NFE and an NFCE, each with this product; only
            // the NFE item takes the new NCM.
            int nota = Banco.Inserir("INSERT INTO NotaFiscalC (CodEmp, NumeroNota, ModeloNota, Status) VALUES (1, 4321, 'NFE', 'PENDENTE')");
            Banco.Valor("INSERT INTO NotaFiscalD (CodNotaFiscalC, CodProduto, NCM, CSTPisCofins) VALUES (@p0, @p1, '10063021', '01')", nota, codigo);
            int nfce = Banco.Inserir("INSERT INTO NotaFiscalC (CodEmp, NumeroNota, ModeloNota, Status) VALUES (1, 4321, 'NFCE', 'PENDENTE')");
            Banco.Valor("INSERT INTO NotaFiscalD (CodNotaFiscalC, CodProduto, NCM, CSTPisCofins) VALUES (@p0, @p1, '10063021', '01')", nfce, codigo);
            // OK and Yes are the answers supplied for the dialogs. The NFE item ends with the new
            // NCM, so the pending-notes update ran.
            var mensagens = NaTela(() => new Produto(), tela =>
            {
                Digitar(tela, "txbCodigo", codigo.ToString());
                Por(tela, "txbNCM", "10063011");
                Por(tela, "txbPrecoCusto", "12,50");
                // An end date before the start date is refused. The next save, with a later end,
                // succeeds and asks about pending notes.
                Por(tela, "txbDataInicialPromocao", "20/12/2026");
                Por(tela, "txbDataFinalPromocao", "10/12/2026");
                Salvar(tela);
                Por(tela, "txbDataFinalPromocao", "31/12/2026");
                Salvar(tela);
                Assert.Equal("", C<TextBox>(tela, "txbDescricao").Text);
                Assert.Equal(new DateTime(2026, 12, 31), Banco.Valor("SELECT DataFimPromocao FROM ProdutoPreco WHERE CodProduto = @p0 AND CodEmp = 1", codigo));

                // A promotion with a start date and no end date.
                Digitar(tela, "txbCodigo", codigo.ToString());
                // Clearing the end date saves with the start date kept and the end date back to
                // the value the product was inserted with.
                Por(tela, "txbDataFinalPromocao", "");
                Salvar(tela);
                Assert.Equal("", C<TextBox>(tela, "txbDescricao").Text);
            }, DialogResult.OK, DialogResult.Yes);
            Assert.Equal("Data fim da promoção menor que a data inicio da promoção", mensagens[0]);
            Assert.Equal("Existem notas fiscais pendentes com este produto, deseja atualizar os dados fiscais das notas?", mensagens[1]);
            Assert.StartsWith("Atualização dos produtos realizadas com sucesso!", mensagens[2]);
            Assert.Contains(" / 4321", mensagens[2]);
            // Only three messages, so the second alteration shows neither the date error nor the
            // notes question.
            Assert.Equal(3, mensagens.Count);
            Assert.Equal("Arroz parboilizado", Banco.Valor("SELECT DescricaoNCM FROM Produto WHERE Codigo = @p0", codigo));
            Assert.Equal("10063011", Banco.Valor("SELECT NCM FROM NotaFiscalD WHERE CodNotaFiscalC = @p0", nota));
            Assert.Equal("10063021", Banco.Valor("SELECT NCM FROM NotaFiscalD WHERE CodNotaFiscalC = @p0", nfce));
            Assert.Equal(25m, Banco.Valor("SELECT PrecoCusto FROM ProdutoPreco WHERE CodProduto = @p0 AND CodEmp = 1", kit));
            Assert.Equal(new DateTime(2026, 12, 20), Banco.Valor("SELECT DataInicioPromocao FROM ProdutoPreco WHERE CodProduto = @p0 AND CodEmp = 1", codigo));
            Assert.Equal(new DateTime(1900, 1, 1), Banco.Valor("SELECT DataFimPromocao FROM ProdutoPreco WHERE CodProduto = @p0 AND CodEmp = 1", codigo));
            // The supplier link and the single EAN survive the rewrite, still one row each.
            Assert.Equal("ARZ-1", Banco.Valor("SELECT CodProdutoFornecedor FROM ProdutoFornecedor WHERE CodProduto = @p0 AND CodFornecedor = 7", codigo));
            Assert.Equal(1, Banco.Valor("SELECT COUNT(*) FROM ProdutoFornecedor WHERE CodProduto = @p0", codigo));
            Assert.Equal(1, Banco.Valor("SELECT COUNT(*) FROM EAN WHERE CodProduto = @p0", codigo));
        }

        [Fact]
        public void AbertoPelaEntradaDeMercadoriaVemPreenchidoEFechaAoGravar()
        {
            bool fechou = false;
            // Reset first so the later assert proves that this save set it.
            parametros.cadastrouproduto = false;
            // Opened with goods-entry data; the cost 6.789 shows rounded to 6,79.
            NaTela(() => new Produto("7891000400104", "Oleo de Soja 900ml", "", "CX", 6.789m, "5102", 1, true), tela =>
            {
                Assert.Equal("7891000400104", C<TextBox>(tela, "txbEAN").Text);
                Assert.Equal("Oleo de Soja 900ml", C<TextBox>(tela, "txbDescricao").Text);
                Assert.Equal("CX", C<TextBox>(tela, "txbUnidade").Text);
                Assert.Equal("6,79", C<TextBox>(tela, "txbPrecoCusto").Text);
                Digitar(tela, "txbCodSecao", "1");
                Por(tela, "txbPrecoVenda", "9,90");
                Salvar(tela);
                // Checked right after saving, because the save must have disposed or hidden the
                // screen.
                fechou = tela.IsDisposed || !tela.Visible;
            });
            Assert.True(fechou);
            Assert.True(parametros.cadastrouproduto);
            Assert.Equal("Oleo de Soja 900ml", Banco.Valor("SELECT p.Descricao FROM Produto p INNER JOIN EAN e ON e.CodProduto = p.Codigo WHERE e.EAN = '7891000400104'"));
        }

        [Fact]
        public void AgendaEtiquetasQuandoOParametroPede()
        {
            var mensagens = ComParametros(() => NaTela(() => new Produto(), tela =>
            {
                Preencher(tela, "Cafe Etiquetado", "8,00", "12,00");
                Salvar(tela);
            }, (Action<Form>)(f =>
            {
                // This handler fills the quantity on the form that opens after the save and
                // presses btnAgendar.
                Ui.Campo<NumericUpDown>(f, "nudQuantidade").Value = 3;
                Ui.Campo<Button>(f, "btnAgendar").PerformClick();
            })), "AgendamentoEtiqueta");
            Assert.Equal(new[] { "Etiquetas agendadas!" }, mensagens);
            // The schedule row keeps the quantity 3, the sale price as text with a decimal comma
            // and the user ADMIN.
            Assert.Equal(3, Banco.Valor("SELECT a.Quantidade FROM AgendamentoEtiqueta a INNER JOIN Produto p ON p.Codigo = a.CodProduto WHERE p.Descricao = 'Cafe Etiquetado' AND a.PrecoVenda = '12,00' AND a.Usuario = 'ADMIN'"));
        }
    }
}
