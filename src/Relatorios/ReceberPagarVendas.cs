/*
 * Shows a report that lists, for each month of a chosen date range, the amounts paid, the amounts
 * received, net sales and cost, plus cash (received minus paid), profit (net sales minus cost) and
 * a highlighted total row. Buscar checks the dates and runs the SQL on a worker task through
 * BuscarValores. That method returns sums keyed by the first day of each month, and
 * MostrarResultado then walks every month of the range and fills any gaps with zeros. The range of
 * the last successful search is kept for the export file name. Changing a date turns off export
 * until a new search runs. SalvarRelatorio copies the grid into arrays and hands them to an Excel
 * or PDF generator.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Principal.Relatorios
{
    public class ReceberPagarVendas : Form
    {
        /// <summary>
        /// Used for the month labels, the status line and the company code text, so they use
        /// Brazilian formats no matter what the machine's culture is.
        /// </summary>
        private static readonly CultureInfo Cultura = CultureInfo.GetCultureInfo("pt-BR");
        /// <summary>
        /// This field and fimConsultado are set only after a search succeeds, so export file names
        /// always describe the range the grid shows.
        /// </summary>
        private DateTime inicioConsultado;
        private DateTime fimConsultado;

        private const string Consulta = @"
WITH Pagamentos AS (
    SELECT DATEADD(MONTH, DATEDIFF(MONTH, 0, p.DataPagamento), 0) AS Mes,
           SUM(p.ValorPago) AS Pago
    FROM ContaPagar AS p
    WHERE p.DataPagamento >= @Inicio AND p.DataPagamento < @FimExclusivo
      AND p.ValorPago IS NOT NULL
      AND (@TodasEmpresas = 1 OR p.CodEmp = @CodEmp)
    GROUP BY DATEADD(MONTH, DATEDIFF(MONTH, 0, p.DataPagamento), 0)
),
Recebimentos AS (
    SELECT DATEADD(MONTH, DATEDIFF(MONTH, 0, r.DataPagamento), 0) AS Mes,
           SUM(r.ValorPago) AS Recebido
    FROM ContaReceber AS r
    WHERE r.DataPagamento >= @Inicio AND r.DataPagamento < @FimExclusivo
      AND r.ValorPago IS NOT NULL
      AND (@TodasEmpresas = 1 OR r.CodEmp = @CodEmp)
    GROUP BY DATEADD(MONTH, DATEDIFF(MONTH, 0, r.DataPagamento), 0)
),
Vendas AS (
    SELECT DATEADD(MONTH, DATEDIFF(MONTH, 0, c.DataMovimento), 0) AS Mes,
           SUM(d.PrecoTotal - d.DescontoTotal) AS VendaLiquida,
           SUM(d.PrecoCusto * d.Quantidade) AS Custo
    FROM VendaC AS c
    INNER JOIN VendaD AS d ON d.CodigoVendaC = c.Codigo
    WHERE c.DataMovimento >= @Inicio AND c.DataMovimento < @FimExclusivo
      AND (@TodasEmpresas = 1 OR c.CodEmp = @CodEmp)
    GROUP BY DATEADD(MONTH, DATEDIFF(MONTH, 0, c.DataMovimento), 0)
)
SELECT COALESCE(p.Mes, r.Mes, v.Mes) AS Mes,
       ISNULL(p.Pago, 0) AS Pago,
       ISNULL(r.Recebido, 0) AS Recebido,
       ISNULL(v.VendaLiquida, 0) AS VendaLiquida,
       ISNULL(v.Custo, 0) AS Custo
FROM Pagamentos AS p
FULL OUTER JOIN Recebimentos AS r ON r.Mes = p.Mes
FULL OUTER JOIN Vendas AS v ON v.Mes = COALESCE(p.Mes, r.Mes);";

        private Panel pnlFiltros;
        private Panel pnlTitulo;
        private Panel pnlDestaque;
        private Label lblTitulo;
        private Label lblInicio;
        private Label lblFim;
        private DateTimePicker dtpInicio;
        private DateTimePicker dtpFim;
        private Button btnBuscar;
        private Button btnExcel;
        private Button btnPdf;
        private DataGridView dgvResultado;
        private DataGridViewTextBoxColumn colMes;
        private DataGridViewTextBoxColumn colPagos;
        private DataGridViewTextBoxColumn colRecebidos;
        private DataGridViewTextBoxColumn colCaixa;
        private DataGridViewTextBoxColumn colVendas;
        private DataGridViewTextBoxColumn colCusto;
        private DataGridViewTextBoxColumn colLucro;
        private Label lblSituacao;
        private IContainer components = null;

        /// <summary>
        /// Holds one month's sums from the query. MostrarResultado also uses it to add up the total
        /// row.
        /// </summary>
        private sealed class Valores
        {
            public decimal Pago;
            public decimal Recebido;
            public decimal VendaLiquida;
            public decimal Custo;
        }

        public ReceberPagarVendas() { InitializeComponent(); }

        /// <summary>
        /// Sets the default range to the first day of the current month through today. The status
        /// text is set last so that it replaces whatever Datas_ValueChanged wrote when these
        /// assignments fired it.
        /// </summary>
        private void ReceberPagarVendas_Load(object sender, EventArgs e)
        {
            var hoje = DateTime.Today;
            dtpInicio.Value = new DateTime(hoje.Year, hoje.Month, 1);
            dtpFim.Value = hoje;
            lblSituacao.Text = "Selecione as datas e clique em Buscar.";
        }

        /// <summary>
        /// Only the export buttons are turned off; the grid keeps its old rows. This keeps an
        /// export from carrying a range other than the one that was searched.
        /// </summary>
        private void Datas_ValueChanged(object sender, EventArgs e)
        {
            btnExcel.Enabled = false;
            btnPdf.Enabled = false;
            lblSituacao.Text = "Clique em Buscar para consultar as datas selecionadas.";
        }

        private async void btnBuscar_Click(object sender, EventArgs e)
        {
            var inicio = dtpInicio.Value.Date;
            var fim = dtpFim.Value.Date;
            if (inicio > fim)
            {
                MessageBox.Show(this, "A data inicial deve ser anterior ou igual à data final.", Text,
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
                dtpInicio.Focus();
                return;
            }

            // Turning off the filter panel stops a second search from starting while this one
            // waits.
            pnlFiltros.Enabled = false;
            btnExcel.Enabled = false;
            btnPdf.Enabled = false;
            UseWaitCursor = true;
            dgvResultado.Rows.Clear();
            lblSituacao.Text = "Consultando o período...";

            try
            {
                // The company code is read on the UI thread before Task.Run. todasEmpresas is
                // assigned inside the task and read only after the await.
                object codigoEmpresa = parametros.CodEmpresa;
                var todasEmpresas = false;
                var valores = await Task.Run(() =>
                {
                    var busca = new BuscaParametros();
                    todasEmpresas = busca.buscaParamentrosString("TodasEmpresasPainelComercial") == "S";
                    // Adding one day lets the query's strict less-than still include the whole
                    // last chosen day.
                    return BuscarValores(inicio, fim.AddDays(1), todasEmpresas, codigoEmpresa);
                });
                // The form may have been closed during the await, and touching its controls then
                // would fail.
                if (IsDisposed || Disposing) return;

                MostrarResultado(inicio, fim, valores);
                var descricaoEmpresa = todasEmpresas ? "Todas as empresas" : "Empresa " + Convert.ToString(codigoEmpresa, Cultura);
                lblSituacao.Text = string.Format(Cultura, "{0:dd/MM/yyyy} a {1:dd/MM/yyyy}  |  {2}{3}",
                    inicio, fim, descricaoEmpresa, valores.Count == 0 ? "  |  Sem movimento no período" : "");
                inicioConsultado = inicio;
                fimConsultado = fim;
                btnExcel.Enabled = true;
                btnPdf.Enabled = true;
            }
            catch (Exception ex)
            {
                if (IsDisposed || Disposing) return;
                lblSituacao.Text = "Não foi possível consultar o período.";
                MessageBox.Show(this, "Falha ao buscar os dados do relatório." + Environment.NewLine + ex.Message,
                    Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                if (!IsDisposed && !Disposing)
                {
                    UseWaitCursor = false;
                    pnlFiltros.Enabled = true;
                }
            }
        }

        /// <summary>
        /// Runs on the worker thread, so it does not touch any control. Dictionary.Add throws if
        /// the reader returns the same month twice.
        /// </summary>
        private static Dictionary<DateTime, Valores> BuscarValores(DateTime inicio, DateTime fimExclusivo, bool todasEmpresas, object codigoEmpresa)
        {
            var retorno = new Dictionary<DateTime, Valores>();
            var conexao = new Conexao();
            try
            {
                using (var comando = new SqlCommand(Consulta, conexao.conectar()))
                {
                    comando.Parameters.Add("@Inicio", SqlDbType.Date).Value = inicio;
                    comando.Parameters.Add("@FimExclusivo", SqlDbType.Date).Value = fimExclusivo;
                    comando.Parameters.Add("@TodasEmpresas", SqlDbType.Bit).Value = todasEmpresas;
                    // AddWithValue takes the SQL type from the object's runtime type, and a null
                    // code is sent as DBNull.
                    comando.Parameters.AddWithValue("@CodEmp", codigoEmpresa ?? DBNull.Value);
                    using (var leitor = comando.ExecuteReader())
                        while (leitor.Read())
                            retorno.Add(leitor.GetDateTime(0), new Valores
                            {
                                Pago = Convert.ToDecimal(leitor.GetValue(1)),
                                Recebido = Convert.ToDecimal(leitor.GetValue(2)),
                                VendaLiquida = Convert.ToDecimal(leitor.GetValue(3)),
                                Custo = Convert.ToDecimal(leitor.GetValue(4))
                            });
                }
            }
            finally
            {
                // Called even when the command or the reader throws.
                conexao.desconectar();
            }
            return retorno;
        }

        /// <summary>
        /// Makes one row for each calendar month from the start month through the end month. For
        /// example, a range from the 15th of one month to the 3rd of two months later gives three
        /// rows. Months missing from the dictionary show zeros and add nothing to the total.
        /// </summary>
        private void MostrarResultado(DateTime inicio, DateTime fim, Dictionary<DateTime, Valores> valores)
        {
            var total = new Valores();
            var atual = new DateTime(inicio.Year, inicio.Month, 1);
            var ultimo = new DateTime(fim.Year, fim.Month, 1);

            for (var periodo = atual; periodo <= ultimo; periodo = periodo.AddMonths(1))
            {
                if (!valores.TryGetValue(periodo, out var valor))
                    valor = new Valores();
                AdicionarLinha(periodo.ToString("MM/yyyy", Cultura), valor);
                total.Pago += valor.Pago;
                total.Recebido += valor.Recebido;
                total.VendaLiquida += valor.VendaLiquida;
                total.Custo += valor.Custo;
            }

            // AdicionarLinha returns the new row's index, which is used to restyle the total row.
            var linhaTotal = AdicionarLinha("Total do período", total);
            var estilo = dgvResultado.Rows[linhaTotal].DefaultCellStyle;
            estilo.BackColor = Color.FromArgb(21, 100, 148);
            estilo.ForeColor = Color.White;
            dgvResultado.ClearSelection();
        }

        private void btnExcel_Click(object sender, EventArgs e)
        {
            SalvarRelatorio("xlsx", "Pasta de trabalho do Excel (*.xlsx)|*.xlsx",
                ReceberPagarVendasExportacao.GerarExcel);
        }

        private void btnPdf_Click(object sender, EventArgs e)
        {
            SalvarRelatorio("pdf", "Documento PDF (*.pdf)|*.pdf", ReceberPagarVendasExportacao.GerarPdf);
        }

        /// <summary>
        /// Headers and cells are placed by column index, so each array follows the grid's column
        /// order. The cells carry the raw decimal values, not the formatted currency text. The
        /// current status line is passed along with them.
        /// </summary>
        private void SalvarRelatorio(string extensao, string filtro, Action<Stream, string, string[], List<object[]>> gerar)
        {
            using (var sfd = new SaveFileDialog())
            {
                sfd.Title = "Salvar relatório";
                sfd.Filter = filtro;
                sfd.DefaultExt = extensao;
                sfd.AddExtension = true;
                sfd.FileName = string.Format(CultureInfo.InvariantCulture,
                    "Resultado_{0:yyyy-MM-dd}_a_{1:yyyy-MM-dd}.{2}", inicioConsultado, fimConsultado, extensao);
                if (sfd.ShowDialog(this) != DialogResult.OK) return;

                UseWaitCursor = true;
                try
                {
                    var cabecalhos = new string[dgvResultado.Columns.Count];
                    foreach (DataGridViewColumn coluna in dgvResultado.Columns)
                        cabecalhos[coluna.Index] = coluna.HeaderText;
                    var linhas = new List<object[]>(dgvResultado.Rows.Count);
                    foreach (DataGridViewRow linha in dgvResultado.Rows)
                    {
                        var valores = new object[cabecalhos.Length];
                        foreach (DataGridViewCell celula in linha.Cells)
                            valores[celula.ColumnIndex] = celula.Value;
                        linhas.Add(valores);
                    }

                    var diretorio = Path.GetDirectoryName(sfd.FileName);
                    // The temporary file sits in the target folder, so Replace or Move stays on
                    // the same volume. An existing report is not changed until the new output is
                    // fully written.
                    var temporario = Path.Combine(diretorio, Path.GetRandomFileName());
                    try
                    {
                        using (var fs = new FileStream(temporario, FileMode.CreateNew, FileAccess.Write))
                            gerar(fs, lblSituacao.Text, cabecalhos, linhas);
                        // File.Replace needs the destination to already exist, so a new file name
                        // goes through File.Move.
                        if (File.Exists(sfd.FileName))
                            File.Replace(temporario, sfd.FileName, null);
                        else
                            File.Move(temporario, sfd.FileName);
                    }
                    finally
                    {
                        // After a successful Replace or Move the temporary path is gone, and
                        // File.Delete does nothing for a missing file. If the generator failed,
                        // this removes the partial output.
                        File.Delete(temporario);
                    }
                    MessageBox.Show(this, "Relatório exportado.", Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(this, "Falha ao exportar o relatório." + Environment.NewLine + ex.Message,
                        Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                finally
                {
                    UseWaitCursor = false;
                }
            }
        }

        private int AdicionarLinha(string periodo, Valores valor)
        {
            // The argument order must match the column order set in InitializeComponent. The cash
            // and profit columns are worked out here; for example, received 500 and paid 300 give
            // a cash value of 200.
            return dgvResultado.Rows.Add(periodo, valor.Pago, valor.Recebido, valor.Recebido - valor.Pago,
                valor.VendaLiquida, valor.Custo, valor.VendaLiquida - valor.Custo);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null) components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the layout. All six currency columns share one cell style that uses the C2 format
        /// with pt-BR, so values show as Brazilian currency with two decimals. The export buttons
        /// start turned off and are turned on only after a search succeeds.
        /// </summary>
        private void InitializeComponent()
        {
            var estiloAlternado = new DataGridViewCellStyle();
            var estiloCabecalho = new DataGridViewCellStyle();
            var estiloMoeda = new DataGridViewCellStyle();
            var recursos = new ComponentResourceManager(typeof(ReceberPagarVendas));
            pnlTitulo = new Panel();
            lblTitulo = new Label();
            pnlDestaque = new Panel();
            pnlFiltros = new Panel();
            lblInicio = new Label();
            dtpInicio = new DateTimePicker();
            lblFim = new Label();
            dtpFim = new DateTimePicker();
            btnBuscar = new Button();
            btnExcel = new Button();
            btnPdf = new Button();
            dgvResultado = new DataGridView();
            colMes = new DataGridViewTextBoxColumn();
            colPagos = new DataGridViewTextBoxColumn();
            colRecebidos = new DataGridViewTextBoxColumn();
            colCaixa = new DataGridViewTextBoxColumn();
            colVendas = new DataGridViewTextBoxColumn();
            colCusto = new DataGridViewTextBoxColumn();
            colLucro = new DataGridViewTextBoxColumn();
            lblSituacao = new Label();
            pnlTitulo.SuspendLayout();
            pnlFiltros.SuspendLayout();
            ((ISupportInitialize)dgvResultado).BeginInit();
            SuspendLayout();

            pnlTitulo.BackColor = Color.FromArgb(21, 100, 148);
            pnlTitulo.Controls.Add(lblTitulo);
            pnlTitulo.Controls.Add(pnlDestaque);
            pnlTitulo.Dock = DockStyle.Top;
            pnlTitulo.Location = new Point(0, 0);
            pnlTitulo.Name = "pnlTitulo";
            pnlTitulo.Size = new Size(920, 60);
            pnlTitulo.TabIndex = 3;

            lblTitulo.AutoSize = true;
            lblTitulo.Font = new Font("Segoe UI", 16f, FontStyle.Bold);
            lblTitulo.ForeColor = Color.White;
            lblTitulo.Location = new Point(14, 12);
            lblTitulo.Name = "lblTitulo";
            lblTitulo.Size = new Size(244, 30);
            lblTitulo.TabIndex = 0;
            lblTitulo.Text = "Resultado por período";

            pnlDestaque.BackColor = Color.FromArgb(1, 150, 170);
            pnlDestaque.Dock = DockStyle.Bottom;
            pnlDestaque.Location = new Point(0, 56);
            pnlDestaque.Name = "pnlDestaque";
            pnlDestaque.Size = new Size(920, 4);
            pnlDestaque.TabIndex = 1;

            pnlFiltros.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            pnlFiltros.Controls.Add(lblInicio);
            pnlFiltros.Controls.Add(dtpInicio);
            pnlFiltros.Controls.Add(lblFim);
            pnlFiltros.Controls.Add(dtpFim);
            pnlFiltros.Controls.Add(btnBuscar);
            pnlFiltros.Controls.Add(btnExcel);
            pnlFiltros.Controls.Add(btnPdf);
            pnlFiltros.Location = new Point(12, 71);
            pnlFiltros.Name = "pnlFiltros";
            pnlFiltros.Size = new Size(896, 57);
            pnlFiltros.TabIndex = 0;

            lblInicio.AutoSize = true;
            lblInicio.Location = new Point(0, 2);
            lblInicio.Name = "lblInicio";
            lblInicio.Size = new Size(65, 15);
            lblInicio.TabIndex = 0;
            lblInicio.Text = "Data inicial";

            dtpInicio.CustomFormat = "dd/MM/yyyy";
            dtpInicio.Format = DateTimePickerFormat.Custom;
            dtpInicio.Location = new Point(0, 23);
            dtpInicio.Name = "dtpInicio";
            dtpInicio.Size = new Size(137, 23);
            dtpInicio.TabIndex = 1;
            dtpInicio.ValueChanged += Datas_ValueChanged;

            lblFim.AutoSize = true;
            lblFim.Location = new Point(153, 2);
            lblFim.Name = "lblFim";
            lblFim.Size = new Size(57, 15);
            lblFim.TabIndex = 2;
            lblFim.Text = "Data final";

            dtpFim.CustomFormat = "dd/MM/yyyy";
            dtpFim.Format = DateTimePickerFormat.Custom;
            dtpFim.Location = new Point(153, 23);
            dtpFim.Name = "dtpFim";
            dtpFim.Size = new Size(137, 23);
            dtpFim.TabIndex = 3;
            dtpFim.ValueChanged += Datas_ValueChanged;

            btnBuscar.BackColor = Color.FromArgb(21, 100, 148);
            btnBuscar.FlatAppearance.BorderSize = 0;
            btnBuscar.FlatStyle = FlatStyle.Flat;
            btnBuscar.ForeColor = Color.White;
            btnBuscar.Location = new Point(308, 20);
            btnBuscar.Name = "btnBuscar";
            btnBuscar.Size = new Size(106, 29);
            btnBuscar.TabIndex = 4;
            btnBuscar.Text = "&Buscar";
            btnBuscar.UseVisualStyleBackColor = false;
            btnBuscar.Click += btnBuscar_Click;

            btnExcel.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            btnExcel.BackColor = Color.White;
            btnExcel.Enabled = false;
            btnExcel.FlatAppearance.BorderColor = Color.FromArgb(1, 150, 170);
            btnExcel.FlatStyle = FlatStyle.Flat;
            btnExcel.ForeColor = Color.FromArgb(21, 100, 148);
            btnExcel.Location = new Point(636, 20);
            btnExcel.Name = "btnExcel";
            btnExcel.Size = new Size(124, 29);
            btnExcel.TabIndex = 5;
            btnExcel.Text = "Exportar &Excel";
            btnExcel.UseVisualStyleBackColor = false;
            btnExcel.Click += btnExcel_Click;

            btnPdf.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            btnPdf.BackColor = Color.White;
            btnPdf.Enabled = false;
            btnPdf.FlatAppearance.BorderColor = Color.FromArgb(1, 150, 170);
            btnPdf.FlatStyle = FlatStyle.Flat;
            btnPdf.ForeColor = Color.FromArgb(21, 100, 148);
            btnPdf.Location = new Point(772, 20);
            btnPdf.Name = "btnPdf";
            btnPdf.Size = new Size(124, 29);
            btnPdf.TabIndex = 6;
            btnPdf.Text = "Exportar &PDF";
            btnPdf.UseVisualStyleBackColor = false;
            btnPdf.Click += btnPdf_Click;

            dgvResultado.AllowUserToAddRows = false;
            dgvResultado.AllowUserToDeleteRows = false;
            dgvResultado.AllowUserToResizeRows = false;
            estiloAlternado.BackColor = Color.FromArgb(240, 254, 253);
            dgvResultado.AlternatingRowsDefaultCellStyle = estiloAlternado;
            dgvResultado.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            dgvResultado.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            dgvResultado.BackgroundColor = SystemColors.Window;
            dgvResultado.CellBorderStyle = DataGridViewCellBorderStyle.SingleHorizontal;
            dgvResultado.ClipboardCopyMode = DataGridViewClipboardCopyMode.EnableAlwaysIncludeHeaderText;
            estiloCabecalho.BackColor = Color.FromArgb(21, 100, 148);
            estiloCabecalho.Font = new Font("Segoe UI", 9f);
            estiloCabecalho.ForeColor = Color.White;
            estiloCabecalho.SelectionBackColor = Color.FromArgb(21, 100, 148);
            estiloCabecalho.SelectionForeColor = Color.White;
            dgvResultado.ColumnHeadersDefaultCellStyle = estiloCabecalho;
            dgvResultado.ColumnHeadersHeight = 32;
            dgvResultado.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
            dgvResultado.Columns.AddRange(new DataGridViewColumn[] { colMes, colPagos, colRecebidos, colCaixa, colVendas, colCusto, colLucro });
            dgvResultado.EnableHeadersVisualStyles = false;
            dgvResultado.GridColor = Color.FromArgb(218, 233, 239);
            dgvResultado.Location = new Point(12, 134);
            dgvResultado.Name = "dgvResultado";
            dgvResultado.ReadOnly = true;
            dgvResultado.RowHeadersVisible = false;
            dgvResultado.RowTemplate.Height = 26;
            dgvResultado.SelectionMode = DataGridViewSelectionMode.CellSelect;
            dgvResultado.Size = new Size(896, 355);
            dgvResultado.TabIndex = 1;

            colMes.HeaderText = "Mês";
            colMes.MinimumWidth = 128;
            colMes.Name = "colMes";
            colMes.ReadOnly = true;
            colMes.SortMode = DataGridViewColumnSortMode.NotSortable;

            estiloMoeda.Alignment = DataGridViewContentAlignment.MiddleRight;
            estiloMoeda.Format = "C2";
            estiloMoeda.FormatProvider = new CultureInfo("pt-BR");

            colPagos.DefaultCellStyle = estiloMoeda;
            colPagos.HeaderText = "Pagos";
            colPagos.MinimumWidth = 100;
            colPagos.Name = "colPagos";
            colPagos.ReadOnly = true;
            colPagos.SortMode = DataGridViewColumnSortMode.NotSortable;

            colRecebidos.DefaultCellStyle = estiloMoeda;
            colRecebidos.HeaderText = "Recebidos";
            colRecebidos.MinimumWidth = 100;
            colRecebidos.Name = "colRecebidos";
            colRecebidos.ReadOnly = true;
            colRecebidos.SortMode = DataGridViewColumnSortMode.NotSortable;

            colCaixa.DefaultCellStyle = estiloMoeda;
            colCaixa.HeaderText = "Caixa";
            colCaixa.MinimumWidth = 100;
            colCaixa.Name = "colCaixa";
            colCaixa.ReadOnly = true;
            colCaixa.SortMode = DataGridViewColumnSortMode.NotSortable;

            colVendas.DefaultCellStyle = estiloMoeda;
            colVendas.HeaderText = "Vendas líquidas";
            colVendas.MinimumWidth = 100;
            colVendas.Name = "colVendas";
            colVendas.ReadOnly = true;
            colVendas.SortMode = DataGridViewColumnSortMode.NotSortable;

            colCusto.DefaultCellStyle = estiloMoeda;
            colCusto.HeaderText = "Custo";
            colCusto.MinimumWidth = 100;
            colCusto.Name = "colCusto";
            colCusto.ReadOnly = true;
            colCusto.SortMode = DataGridViewColumnSortMode.NotSortable;

            colLucro.DefaultCellStyle = estiloMoeda;
            colLucro.HeaderText = "Lucro";
            colLucro.MinimumWidth = 100;
            colLucro.Name = "colLucro";
            colLucro.ReadOnly = true;
            colLucro.SortMode = DataGridViewColumnSortMode.NotSortable;

            lblSituacao.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            lblSituacao.AutoEllipsis = true;
            lblSituacao.ForeColor = Color.FromArgb(21, 100, 148);
            lblSituacao.Location = new Point(12, 500);
            lblSituacao.Name = "lblSituacao";
            lblSituacao.Size = new Size(896, 20);
            lblSituacao.TabIndex = 2;
            lblSituacao.Text = "Selecione as datas e clique em Buscar.";

            AcceptButton = btnBuscar;
            AutoScaleDimensions = new SizeF(7f, 15f);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = Color.FromArgb(240, 254, 253);
            ClientSize = new Size(920, 532);
            Controls.Add(pnlFiltros);
            Controls.Add(dgvResultado);
            Controls.Add(lblSituacao);
            Controls.Add(pnlTitulo);
            Font = new Font("Segoe UI", 9f);
            Icon = (Icon)recursos.GetObject("$this.Icon");
            MinimumSize = new Size(760, 360);
            Name = "ReceberPagarVendas";
            StartPosition = FormStartPosition.CenterParent;
            Text = "Resultado por período";
            Load += ReceberPagarVendas_Load;
            pnlTitulo.ResumeLayout(false);
            pnlTitulo.PerformLayout();
            pnlFiltros.ResumeLayout(false);
            pnlFiltros.PerformLayout();
            ((ISupportInitialize)dgvResultado).EndInit();
            ResumeLayout(false);
        }
    }
}
