/*
 * Opens the ReceberPagarVendas screen through Ui.NaTela, seeds payments, receipts and sales, and
 * checks the monthly results grid, the status label, the button states and the exported Excel and
 * PDF files. NaTela returns the messages the screen showed, and those are compared at the end of
 * each test. The order is always the same: set the period, click Buscar, wait for the search to
 * finish, then read the grid or press an export button. Both export tests share Exportar, which
 * writes to a new temporary file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using OfficeOpenXml;
using Principal.Relatorios;
using Xunit;

namespace Principal.Tests
{
    public class ReceberPagarVendasTests
    {
        /// <summary>
        /// The extra respostas are passed straight to Ui.NaTela. Exportar uses this to hand over an
        /// Action&lt;Form&gt; for the file dialog.
        /// </summary>
        static List<string> NaTela(Action<ReceberPagarVendas> passos, params object[] respostas) => Ui.NaTela(() => new ReceberPagarVendas(), passos, respostas);

        static void Periodo(ReceberPagarVendas tela, DateTime inicio, DateTime fim)
        {
            Ui.Campo<DateTimePicker>(tela, "dtpInicio").Value = inicio;
            Ui.Campo<DateTimePicker>(tela, "dtpFim").Value = fim;
        }

        /// <summary>Clicks Buscar and waits for the query, which runs off the UI thread.</summary>
        static void Buscar(ReceberPagarVendas tela)
        {
            Ui.Campo<Button>(tela, "btnBuscar").PerformClick();
            // The filters panel is expected to stay disabled while the query runs. The loop pumps
            // UI events every 10 ms until the panel is enabled again or 20 seconds pass. Running
            // out of time does not fail here, but the asserts that follow will.
            var limite = DateTime.Now.AddSeconds(20);
            do { Application.DoEvents(); Thread.Sleep(10); } while (!Ui.Campo<Panel>(tela, "pnlFiltros").Enabled && DateTime.Now < limite);
        }

        static string[][] Grade(ReceberPagarVendas tela) => Ui.Campo<DataGridView>(tela, "dgvResultado").Rows.Cast<DataGridViewRow>()
            .Select(r => r.Cells.Cast<DataGridViewCell>().Select(c => Convert.ToString(c.FormattedValue)).ToArray()).ToArray();

        /// <summary>
        /// Records one payment, one receipt and one sale with a single detail line, all for the
        /// same company and timestamp.
        /// </summary>
        static void Movimento(int empresa, string data, decimal pago, decimal recebido, decimal venda, decimal desconto, decimal custo, decimal quantidade)
        {
            Banco.Valor("INSERT INTO ContaPagar (CodEmp, DataPagamento, ValorPago) VALUES (@p0, @p1, @p2); INSERT INTO ContaReceber (CodEmp, DataPagamento, ValorPago) VALUES (@p0, @p1, @p3)",
                empresa, data, pago, recebido);
            // The value returned by Banco.Inserir becomes the detail's CodigoVendaC.
            int venda1 = Banco.Inserir("INSERT INTO VendaC (CodEmp, DataMovimento) VALUES (@p0, @p1)", empresa, data);
            Banco.Valor("INSERT INTO VendaD (CodigoVendaC, PrecoTotal, DescontoTotal, PrecoCusto, Quantidade) VALUES (@p0, @p1, @p2, @p3, @p4)", venda1, venda, desconto, custo, quantidade);
        }

        [Fact]
        public void AbreComOMesAtualAteHoje()
        {
            NaTela(tela =>
            {
                // The default period runs from the first day of the current month to today. Excel
                // export stays disabled until a search has run.
                Assert.Equal(new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1), Ui.Campo<DateTimePicker>(tela, "dtpInicio").Value.Date);
                Assert.Equal(DateTime.Today, Ui.Campo<DateTimePicker>(tela, "dtpFim").Value.Date);
                Assert.False(Ui.Campo<Button>(tela, "btnExcel").Enabled);
            });
        }

        [Fact]
        public void BuscarMostraCadaMesDoPeriodoComTotalPelaEmpresaDoParametro()
        {
            // January: Caixa = 1000 − 400 = 600, net sales = 800 − 50 = 750, cost = 12.5 × 40 =
            // 500, and profit = 750 − 500 = 250.
            Movimento(1, "2025-01-20 10:00:00", 400m, 1000m, 800m, 50m, 12.5m, 40m);
            Movimento(1, "2025-03-10 23:59:00", 100m, 300m, 200m, 0m, 10m, 5m);
            // This row falls just after the 10/03 end date, so it must not appear. The company-2
            // row on the next line only counts once the all-companies parameter is set.
            Movimento(1, "2025-03-11 00:00:00", 9999m, 9999m, 9999m, 0m, 1m, 1m);
            Movimento(2, "2025-01-21 10:00:00", 1m, 2m, 3m, 0m, 1m, 1m);
            var mensagens = NaTela(tela =>
            {
                Periodo(tela, new DateTime(2025, 1, 15), new DateTime(2025, 3, 10));
                Buscar(tela);
                // February has no movement but still gets a zero row. March gives 300 − 100 = 200,
                // 10 × 5 = 50 and 200 − 50 = 150. January 20 counts even though the period starts
                // on the 15th.
                Assert.Equal(new[]
                {
                    new[] { "01/2025", "R$ 400,00", "R$ 1.000,00", "R$ 600,00", "R$ 750,00", "R$ 500,00", "R$ 250,00" },
                    new[] { "02/2025", "R$ 0,00", "R$ 0,00", "R$ 0,00", "R$ 0,00", "R$ 0,00", "R$ 0,00" },
                    new[] { "03/2025", "R$ 100,00", "R$ 300,00", "R$ 200,00", "R$ 200,00", "R$ 50,00", "R$ 150,00" },
                    new[] { "Total do período", "R$ 500,00", "R$ 1.300,00", "R$ 800,00", "R$ 950,00", "R$ 550,00", "R$ 400,00" }
                }, Grade(tela));
                Assert.Equal("15/01/2025 a 10/03/2025  |  Empresa 1", Ui.Campo<Label>(tela, "lblSituacao").Text);
                Assert.True(Ui.Campo<Button>(tela, "btnPdf").Enabled);

                // With TodasEmpresasPainelComercial set to 'S', company 2 is included and adds 1,
                // 2, 1, 3, 1 and 2 to the totals. The finally block removes the parameter even if
                // the search throws, so other tests are not affected.
                Banco.Valor("INSERT INTO Parametros (Nome, Valor) VALUES ('TodasEmpresasPainelComercial', 'S')");
                try { Buscar(tela); }
                finally { Banco.Valor("DELETE FROM Parametros WHERE Nome = 'TodasEmpresasPainelComercial'"); }
                Assert.Equal(new[] { "Total do período", "R$ 501,00", "R$ 1.302,00", "R$ 801,00", "R$ 953,00", "R$ 551,00", "R$ 402,00" }, Grade(tela).Last());
                Assert.Equal("15/01/2025 a 10/03/2025  |  Todas as empresas", Ui.Campo<Label>(tela, "lblSituacao").Text);

                // Changing the period after a search disables Excel export until the next search.
                Ui.Campo<DateTimePicker>(tela, "dtpFim").Value = new DateTime(2025, 3, 31);
                Assert.False(Ui.Campo<Button>(tela, "btnExcel").Enabled);
                // A start date after the end date stops the search. Its message is the only one
                // shown in the whole test.
                Periodo(tela, new DateTime(2025, 4, 1), new DateTime(2025, 3, 1));
                Buscar(tela);
            });
            Assert.Equal(new[] { "A data inicial deve ser anterior ou igual à data final." }, mensagens);
        }

        /// <summary>
        /// Each test passes its own year, so the June movement it seeds is not counted in the other
        /// export test. The GUID gives every run a fresh file.
        /// </summary>
        static string Exportar(string botao, string extensao, int ano)
        {
            string arquivo = Path.Combine(Path.GetTempPath(), "resultado-" + Guid.NewGuid().ToString("N") + "." + extensao);
            Movimento(1, ano + "-06-05 09:00:00", 1234.5m, 2000m, 1500m, 100m, 20m, 30m);
            var mensagens = NaTela(tela =>
            {
                Periodo(tela, new DateTime(ano, 6, 1), new DateTime(ano, 7, 31));
                Buscar(tela);
                Ui.Campo<Button>(tela, botao).PerformClick();
            }, (Action<Form>)(f => Ui.EscolherArquivo(f, arquivo)));
            Assert.Equal(new[] { "Relatório exportado." }, mensagens);
            return arquivo;
        }

        [Fact]
        public void ExportaParaExcelAsLinhasDaGrade()
        {
            using (var pacote = new ExcelPackage(new FileInfo(Exportar("btnExcel", "xlsx", 2024))))
            {
                // Row 2 holds the period and company line, row 4 the headers, rows 5 and 6 June
                // and July, and row 7 the total.
                var planilha = pacote.Workbook.Worksheets[1];
                Assert.Equal("01/06/2024 a 31/07/2024  |  Empresa 1", planilha.Cells[2, 1].Value);
                Assert.Equal(new object[] { "Mês", "Pagos", "Recebidos", "Caixa", "Vendas líquidas", "Custo", "Lucro" }, Enumerable.Range(1, 7).Select(c => planilha.Cells[4, c].Value));
                // Caixa = 2000 − 1234.5 = 765.5, net sales = 1500 − 100 = 1400, cost = 20 × 30 =
                // 600, and profit = 1400 − 600 = 800. Every column except the month is converted
                // to double before comparing.
                Assert.Equal(new object[] { "06/2024", 1234.5, 2000.0, 765.5, 1400.0, 600.0, 800.0 }, Enumerable.Range(1, 7).Select(c => c == 1 ? planilha.Cells[5, c].Value : Convert.ToDouble(planilha.Cells[5, c].Value)));
                Assert.Equal("07/2024", planilha.Cells[6, 1].Value);
                Assert.Equal("Total do período", planilha.Cells[7, 1].Value);
                Assert.Contains("R$", planilha.Cells[5, 2].Style.Numberformat.Format);
            }
        }

        [Fact]
        public void ExportaParaPdfAsLinhasDaGrade()
        {
            var pdf = new iTextSharp.text.pdf.PdfReader(Exportar("btnPdf", "pdf", 2023));
            // The page content is decoded as Windows-1252 so that accented labels match. Each text
            // is then looked up as a parenthesised string in the content stream.
            string pagina = Encoding.GetEncoding(1252).GetString(pdf.GetPageContent(1));
            Assert.Equal(1, pdf.NumberOfPages);
            foreach (string texto in new[] { "Resultado por período", "01/06/2023 a 31/07/2023  |  Empresa 1", "06/2023", "R$ 1.234,50", "R$ 765,50", "Total do período" })
                Assert.Contains("(" + texto + ")", pagina);
        }
    }
}
