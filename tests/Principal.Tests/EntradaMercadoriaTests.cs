/*
 * Imports supplier NF-e files into the EntradaMercadoria screen and checks the item grid, the
 * per-item dialogs and the links written to the database. Nota writes a minimal nfeProc from Item
 * rows, while Fornecedor, Produto and Vinculo seed the supplier, products with prices and stock,
 * and supplier-code links. Importar opens a fresh screen, answers the file dialog first, waits in
 * AbrirXml until processandoFilaXml clears, and hands the remaining answers to the dialogs the
 * import opens, in order. Grid cells are read as Brazilian-formatted strings, and the returned
 * messages are compared afterwards.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace Principal.Tests
{
    public class EntradaMercadoriaTests
    {
        /// <summary>
        /// Registration number of the shared test supplier; Fornecedor creates its row on first
        /// use.
        /// </summary>
        const string Cnpj = "11222333000181";

        sealed class Item
        {
            /// <summary>
            /// Values are XML text with point decimals; a null adjustment or tax field leaves its
            /// tag out of the note.
            /// </summary>
            public string Codigo, Ean = "SEM GTIN", Nome = "Item da nota", Quantidade = "1", Unitario = "10.00", Desconto, Outras, Icms, IcmsSt, Fcp, Ipi;
        }

        /// <summary>A supplier's NF-e (nfeProc) with the items given, written to a temporary file.</summary>
        static string Nota(string cnpj, params Item[] itens)
        {
            string V(string nome, string valor) => valor == null ? "" : "<" + nome + ">" + valor + "</" + nome + ">";
            // Items are numbered from 1, and vProd is quantity times unit price in invariant
            // culture, so 2 by 12.00 gives 24.00; ICMS base and value appear only when Icms is
            // set, and IPI only when Ipi is.
            string dets = string.Concat(itens.Select((i, n) =>
                "<det nItem=\"" + (n + 1) + "\"><prod><cProd>" + i.Codigo + "</cProd><cEAN>" + i.Ean + "</cEAN><xProd>" + i.Nome + "</xProd><NCM>10063021</NCM><CFOP>5102</CFOP><uCom>CX</uCom>" +
                "<qCom>" + i.Quantidade + "</qCom><vUnCom>" + i.Unitario + "</vUnCom><vProd>" + (decimal.Parse(i.Quantidade, CultureInfo.InvariantCulture) * decimal.Parse(i.Unitario, CultureInfo.InvariantCulture)).ToString(CultureInfo.InvariantCulture) + "</vProd>" +
                V("vDesc", i.Desconto) + V("vOutro", i.Outras) + "</prod><imposto><ICMS><ICMS10><orig>0</orig><CST>10</CST>" + (i.Icms == null ? "" : "<vBC>" + i.Unitario + "</vBC><vICMS>" + i.Icms + "</vICMS>") +
                V("vICMSST", i.IcmsSt) + V("vFCPST", i.Fcp) + "</ICMS10></ICMS>" + (i.Ipi == null ? "" : "<IPI><IPITrib><vBC>" + i.Unitario + "</vBC><vIPI>" + i.Ipi + "</vIPI></IPITrib></IPI>") + "</imposto></det>"));
            // A unique temporary file per call, so notes never collide.
            string arquivo = Path.Combine(Path.GetTempPath(), "nfe-" + Guid.NewGuid().ToString("N") + ".xml");
            File.WriteAllText(arquivo, "<nfeProc xmlns=\"http://www.portalfiscal.inf.br/nfe\"><NFe><infNFe Id=\"NFe1\"><ide><nNF>555</nNF></ide><emit><CNPJ>" + cnpj + "</CNPJ><xNome>Atacado Teste</xNome></emit>" +
                dets + "<total><ICMSTot><vST>0.00</vST><vIPI>0.00</vIPI><vDesc>0.00</vDesc><vOutro>0.00</vOutro></ICMSTot></total></infNFe></NFe></nfeProc>");
            return arquivo;
        }

        static int Fornecedor()
        {
            object codigo = Banco.Valor("SELECT Codigo FROM Fornecedor WHERE CNPJ = @p0", Cnpj);
            // Reusing the row keeps one supplier for every test, so links made by earlier tests
            // stay attached to it.
            return codigo != null ? Convert.ToInt32(codigo) : Banco.Inserir("INSERT INTO Fornecedor (Nome, CNPJ, Inativo) VALUES ('Atacado Teste', @p0, 'N')", Cnpj);
        }

        static int Produto(string descricao, decimal custo, decimal venda, string ean = null)
        {
            // Each product gets cost and equal sale prices for CodEmp 1 and a stock of 5; an EAN,
            // when given, lets the import find it by barcode.
            int codigo = Banco.Inserir("INSERT INTO Produto (Descricao, Unidade, PermiteDecimal, NCM, CodTributacao, Ativo) VALUES (@p0, 'UN', 'S', '10063021', '1', 'S')", descricao);
            Banco.Valor("INSERT INTO ProdutoPreco (CodProduto, CodEmp, PrecoCusto, PrecoVenda, PrecoVendaPrazo) VALUES (@p0, 1, @p1, @p2, @p2); INSERT INTO ProdutoEstoque (CodProduto, CodEmp, EstoqueAtual) VALUES (@p0, 1, 5)", codigo, custo, venda);
            if (ean != null) Banco.Valor("INSERT INTO EAN (EAN, CodProduto) VALUES (@p0, @p1)", ean, codigo);
            return codigo;
        }

        /// <summary>
        /// QuantidadeEmbalagem is units per supplier package: 12 turns 2 boxes into 24 units in the
        /// first test.
        /// </summary>
        static void Vinculo(int produto, string codigoNota, decimal embalagem) =>
            Banco.Valor("INSERT INTO ProdutoFornecedor (CodProduto, CodProdutoFornecedor, CodFornecedor, NomeFornecedor, QuantidadeEmbalagem) VALUES (@p0, @p1, @p2, 'Atacado Teste', @p3)", produto, codigoNota, Fornecedor(), embalagem);

        /// <summary>Opens the screen, imports the XML through its file dialog and waits for the item queue.</summary>
        static List<string> Importar(string xml, Action<EntradaMercadoria> conferir, params object[] respostas) => Ui.NaTela(() => new EntradaMercadoria(), tela =>
        {
            AbrirXml(tela);
            conferir(tela);
        }, new object[] { (Action<Form>)(f => Ui.EscolherArquivo(f, xml)) }.Concat(respostas).ToArray());

        static void AbrirXml(EntradaMercadoria tela)
        {
            Ui.Campo<Button>(tela, "btnAbrirXml").PerformClick();
            // Waits up to 30 seconds for the import queue, pumping messages so its dialogs can
            // open and be answered; the loop body runs at least once.
            var limite = DateTime.Now.AddSeconds(30);
            do { Application.DoEvents(); Thread.Sleep(10); } while (Ui.Campo<bool>(tela, "processandoFilaXml") && DateTime.Now < limite);
        }

        /// <summary>
        /// Null cell values become empty strings through Convert.ToString.
        /// </summary>
        static string[][] Grade(EntradaMercadoria tela) => Ui.Campo<DataGridView>(tela, "dgvProduto").Rows.Cast<DataGridViewRow>()
            .Select(r => r.Cells.Cast<DataGridViewCell>().Select(c => Convert.ToString(c.Value)).ToArray()).ToArray();

        /// <summary>
        /// Picks the dialog button by caption; Single throws when none or several match.
        /// </summary>
        static void Clicar(Form dialogo, string botao) => dialogo.Controls.OfType<Button>().Single(b => b.Text == botao).PerformClick();

        [Fact]
        public void ItemVinculadoAoFornecedorTemCustoPorUnidadeEPrecoPelaPolitica()
        {
            int arroz = Produto("Arroz Vinculado", 2m, 3m);
            Vinculo(arroz, "A-1", 12m);
            // 2 boxes of 12 give 24 units; 24.00 plus 4.80 other costs minus 2.40 discount is
            // 26.40, or 1.10 per unit. The old prices' margin, 3 over 2, is 50%, so the new price
            // is 1.65, and stock becomes 5 + 24 = 29.
            string xml = Nota(Cnpj, new Item { Codigo = "A-1", Quantidade = "2", Unitario = "12.00", Outras = "4.80", Desconto = "2.40" });
            string titulo = null;
            Importar(xml, tela =>
            {
                var linha = Grade(tela).Single();
                Assert.Equal(new[] { "1", arroz.ToString(), "Arroz Vinculado", "CX", "1,100000", "24,000", "26,40", "1,100000", "1,65", "50,00", "29,000" }, linha.Take(11));
                titulo = tela.Text;
            });
            Assert.Equal("Entrada de Mercadoria - XML processado", titulo);

            // With MantemValorMargem 'V' the current sale price 3.00 is kept; finally restores 'M'
            // for the other tests.
            Banco.Valor("UPDATE ParametroDinamico SET Valor = 'V' WHERE Nome = 'MantemValorMargem' AND CodEmp = 1");
            try { Importar(xml, tela => Assert.Equal("3,00", Grade(tela).Single()[8])); }
            finally { Banco.Valor("UPDATE ParametroDinamico SET Valor = 'M' WHERE Nome = 'MantemValorMargem' AND CodEmp = 1"); }
        }

        [Fact]
        public void ItemAchadoPeloEanPedeAEmbalagemEGravaOVinculo()
        {
            int feijao = Produto("Feijao Pelo EAN", 1m, 2m, "7891111111116");
            // With no link, the EAN finds the product and the package dialog asks for units per
            // box: 6 turns 3 boxes into 18 units at 6.00 / 6 = 1.00, and the link is stored with
            // 6.
            Importar(Nota(Cnpj, new Item { Codigo = "B-9", Ean = "7891111111116", Quantidade = "3", Unitario = "6.00" }), tela =>
            {
                var linha = Grade(tela).Single();
                Assert.Equal(feijao.ToString(), linha[1]);
                Assert.Equal("1,000000", linha[4]);
                Assert.Equal("18,000", linha[5]);
            }, (Action<Form>)(f =>
            {
                Ui.Campo<NumericUpDown>(f, "nudEmbalagem").Value = 6;
                Clicar(f, "Confirmar");
            }));
            Assert.Equal(6m, Banco.Valor("SELECT QuantidadeEmbalagem FROM ProdutoFornecedor WHERE CodProduto = @p0 AND CodProdutoFornecedor = 'B-9' AND CodFornecedor = @p1", feijao, Fornecedor()));
        }

        [Fact]
        public void ItemDesconhecidoSeVinculaSeCadastraViraConsumoOuEPulado()
        {
            int existente = Produto("Oleo Existente", 5m, 8m);
            // Makes sure the note's NCM is registered before a product is created from the note.
            Banco.Valor("IF NOT EXISTS (SELECT 1 FROM NCM WHERE NCM = '10063021') INSERT INTO NCM (NCM, Descricao) VALUES ('10063021', 'Arroz semibranqueado')");
            // A unique description lets the final query find only this run's product.
            string novo = "Acucar Cadastrado " + Guid.NewGuid().ToString("N").Substring(0, 6);
            bool consumo = false;
            var mensagens = Importar(Nota(Cnpj,
                new Item { Codigo = "X-1", Nome = "Pulado depois vinculado" },
                new Item { Codigo = "X-2", Nome = "Vinculado" },
                new Item { Codigo = "X-3", Nome = "Consumo" },
                new Item { Codigo = "X-4", Nome = novo, Ean = "7891000500100", Quantidade = "2", Unitario = "20.00" }), tela =>
            {
                var linhas = Grade(tela);
                // Three rows: two items linked to existente and the new product, whose code is
                // masked because it is only known after saving; the consumption item gets no row
                // and shows lblProdutoConsumo.
                Assert.Equal(new[] { existente.ToString(), "", existente.ToString() }, linhas.Select(l => l[1]).Select((c, i) => i == 1 ? "" : c));
                Assert.Equal(novo, linhas[1][2]);
                // 2 boxes of 20 give 40 units.
                Assert.Equal("40,000", linhas[1][5]);
                consumo = Ui.Campo<Label>(tela, "lblProdutoConsumo").Visible;
                Assert.Equal("Entrada de Mercadoria - XML processado", tela.Text);
            },
                (Action<Form>)(f => Clicar(f, "Pular")),
                (Action<Form>)(f => { Ui.Campo<TextBox>(f, "txbCodigoProduto").Text = existente.ToString(); Clicar(f, "Vincular"); }),
                (Action<Form>)(f => Clicar(f, "Uso e consumo")),
                (Action<Form>)(f => { Ui.Campo<NumericUpDown>(f, "nudEmbalagem").Value = 20; Clicar(f, "Cadastrar novo"); }),
                (Action<Form>)(f => f.Close()),
                (Action<Form>)(f => { Ui.Campo<NumericUpDown>(f, "nudEmbalagem").Value = 20; Clicar(f, "Cadastrar novo"); }),
                (Action<Form>)(f =>
                {
                    Ui.Campo<TextBox>(f, "txbCodSecao").Text = "1";
                    Ui.Campo<TextBox>(f, "txbSecao").Text = "GERAL";
                    Ui.Campo<TextBox>(f, "txbPrecoVenda").Text = "1,50";
                    Ui.Campo<ToolStripMenuItem>(f, "salvarToolStripMenuItem").PerformClick();
                }),
                (Action<Form>)(f => { Ui.Campo<TextBox>(f, "txbCodigoProduto").Text = existente.ToString(); Clicar(f, "Vincular"); }));
            // The answers ran in dialog order: skip X-1, link X-2, mark X-3 as consumption, pick a
            // new product for X-4 and close its form, pick new again and save the filled form,
            // then link X-1 when it is offered again, all without a message.
            Assert.Empty(mensagens);
            Assert.True(consumo);
            Assert.Equal(20m, Banco.Valor("SELECT f.QuantidadeEmbalagem FROM ProdutoFornecedor f INNER JOIN Produto p ON p.Codigo = f.CodProduto WHERE p.Descricao = @p0 AND f.CodProdutoFornecedor = 'X-4'", novo));
            // Both the skipped-then-linked item and the linked item end up tied to existente.
            Assert.Equal(2, Banco.Valor("SELECT COUNT(*) FROM ProdutoFornecedor WHERE CodProduto = @p0 AND CodProdutoFornecedor IN ('X-1', 'X-2')", existente));
        }

        [Fact]
        public void KitRateiaCustoEImpostosERecusaComposicaoInvalida()
        {
            int d = Produto("Kit Parte D", 10m, 20m), e = Produto("Kit Parte E", 5m, 8m);
            // Fills dgvKit with product, quantity and percentage rows and asks to split the kit.
            void Kit(Form f, params string[][] linhas)
            {
                var grade = Ui.Campo<DataGridView>(f, "dgvKit");
                foreach (var l in linhas) grade.Rows.Add(l);
                Clicar(f, "Desmembrar kit");
            }
            // One kit of 100.00 minus a 4.00 discount, plus 5.00 ST, 1.00 FCP and 10.00 IPI, costs
            // 112.00; split 60/40, it gives 67.20 for 2 of D (33.60 each) and 44.80 for 3 of E
            // (14.933333 each).
            var mensagens = Importar(Nota(Cnpj, new Item { Codigo = "K-1", Unitario = "100.00", Desconto = "4.00", Icms = "18.00", IcmsSt = "5.00", Fcp = "1.00", Ipi = "10.00" }), tela =>
            {
                var linhas = Grade(tela);
                Assert.Equal(2, linhas.Length);
                Assert.Equal(new[] { "1", d.ToString(), "Kit Parte D", "UN", "33,600000", "2,000", "67,20" }, linhas[0].Take(7));
                Assert.Equal(new[] { "2", e.ToString(), "Kit Parte E", "UN", "14,933333", "3,000", "44,80" }, linhas[1].Take(7));
                // The discount and every tax are split by the same 60/40 share, e.g. ICMS 18.00
                // into 10.80 and 7.20.
                Assert.Equal(new[] { "2,40", "1,60" }, linhas.Select(l => l[11]));
                Assert.Equal(new[] { "6,00", "4,00" }, linhas.Select(l => l[17]));
                Assert.Equal(new[] { "10,80", "7,20" }, linhas.Select(l => l[19]));
                Assert.Equal(new[] { "3,00", "2,00" }, linhas.Select(l => l[22]));
                Assert.Equal(new[] { "0,60", "0,40" }, linhas.Select(l => l[23]));
                // The second split row is tagged with the kit's supplier code.
                Assert.Equal("KIT XML: K-1", Ui.Campo<DataGridView>(tela, "dgvProduto").Rows[1].Tag);
            },
                (Action<Form>)(f => Kit(f, new[] { d.ToString(), "2", "100" })),
                (Action<Form>)(f => Kit(f, new[] { d.ToString(), "2", "60" }, new[] { e.ToString(), "3", "30" })),
                (Action<Form>)(f => Kit(f, new[] { d.ToString(), "2", "60" }, new[] { e.ToString(), "3", "40" })));
            // The three kit answers: a single product at 100% is refused for lacking different
            // products, 60 plus 30 is refused for not reaching 100%, and 60 plus 40 is accepted.
            Assert.Equal(new[] { "A composicao do kit deve conter produtos diferentes.", "O rateio do kit deve totalizar 100%." }, mensagens);
        }

        [Fact]
        public void SegundaNotaNaMesmaJanelaEntraComoAPrimeira()
        {
            int oleo = Produto("Oleo Duas Notas", 5m, 8m);
            Vinculo(oleo, "O-1", 1m);
            string primeira = Nota(Cnpj, new Item { Codigo = "O-1", Quantidade = "2" });
            string segunda = Nota(Cnpj, new Item { Codigo = "O-1", Quantidade = "3" }, new Item { Codigo = "O-1", Quantidade = "1" });
            var mensagens = Ui.NaTela(() => new EntradaMercadoria(), tela =>
            {
                // Two imports in the same window; the second note must replace the first entirely,
                // leaving rows of 3 and 1 for a total of 4.
                AbrirXml(tela);
                AbrirXml(tela);
                Assert.Equal(new[] { "3,000", "1,000" }, Grade(tela).Select(linha => linha[5]));
                Assert.StartsWith("Itens: 2    Quantidade: 4,000", Ui.Campo<Label>(tela, "lblTotais").Text);
                Assert.Equal("Entrada de Mercadoria - XML processado", tela.Text);
            }, (Action<Form>)(f => Ui.EscolherArquivo(f, primeira)), (Action<Form>)(f => Ui.EscolherArquivo(f, segunda)));
            Assert.Empty(mensagens);
        }

        [Fact]
        public void CancelarParaAEntradaELimpaATela()
        {
            // Cancelling at the first item's dialog stops the entry, so neither item reaches the
            // grid, the supplier box is emptied and the plain title returns.
            var mensagens = Importar(Nota(Cnpj, new Item { Codigo = "C-1" }, new Item { Codigo = "C-2" }), tela =>
            {
                Assert.Empty(Grade(tela));
                Assert.Equal("", Ui.Campo<TextBox>(tela, "txbFornecedor").Text);
                Assert.Equal("Entrada de Mercadoria", tela.Text);
            }, (Action<Form>)(f => Clicar(f, "Cancelar entrada")));
            Assert.Equal(new[] { "Entrada de mercadoria cancelada!" }, mensagens);
        }

        [Fact]
        public void RecusaXmlQueNaoENFeOuDeFornecedorSemCadastro()
        {
            string texto = Path.Combine(Path.GetTempPath(), "nao-nfe.xml");
            // An XML that is no nfeProc is refused before any row appears.
            File.WriteAllText(texto, "<pedido><item/></pedido>");
            Assert.Equal(new[] { "O arquivo não é o XML de uma NF-e!" }, Importar(texto, tela => Assert.Empty(Grade(tela))));
            // A well-formed note from an unregistered supplier is refused with a message naming
            // it.
            Assert.Equal(new[] { "Fornecedor Atacado Teste (CNPJ 99888777000166) não cadastrado!" }, Importar(Nota("99888777000166", new Item { Codigo = "Z" }), tela => Assert.Empty(Grade(tela))));
        }
    }
}
