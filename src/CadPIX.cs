/*
 * Maintains a PIX receiving setup, stored as a Cliente row with TipoCliente 'PIX', together with
 * one PIXCredenciais row keyed by CodPIX that holds the fields for every provider tab. When focus
 * leaves the code box, buscaPIX loads the header fields, fills the related descriptions through
 * BuscaCampoTabela, locks the code box and then calls CarregaCredenciais. Saving validates the
 * header, then inserts or updates Cliente and upserts the credentials inside one transaction,
 * which commits only after both commands succeed. The account, supplier, chart-of-accounts and
 * cost-center boxes each turn a typed code or partial name into a code, and open a search dialog
 * when the name matches several rows. Dialog results come back through the static parametros
 * class. Most handlers share the conn helper and call desconectar before and after each use.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Principal.Classes;

namespace Principal
{
    public class CadPIX : Form
    {
        /// <summary>
        /// Created in the constructor, given a proxy port on Load and disposed in
        /// CadPIX_FormClosing; the form builds it with two empty strings.
        /// </summary>
        private ACBrLib.PIXCD.ACBrPIXCD ACBrPIXCD;
        private ToolStripButton toolLimpar;
        private ToolStripButton toolBuscar;
        private ToolStripButton toolGravar;
        private ToolStrip toolStrip1;
        private ToolStripButton toolExcluir;
        private TextBox txbDescricao;
        private Label label8;
        private MenuStrip menuStrip1;
        private ToolStripMenuItem menuToolStripMenuItem;
        private ToolStripMenuItem salvarToolStripMenuItem;
        private ToolStripMenuItem excluirToolStripMenuItem;
        private ToolStripMenuItem clienteToolStripMenuItem;
        private ToolStripMenuItem sairToolStripMenuItem;
        private TextBox txbCodigo;
        private Label label6;
        private TextBox txbCodConta;
        private TextBox txbNomeConta;
        private Label label3;
        private Button button16;
        private Panel panel3;
        private Label label13;
        private StatusStrip statusStrip1;
        private ToolStripStatusLabel toolStripStatusLabel1;
        private ToolStripStatusLabel toolStripStatusLabel6;
        private ToolStripStatusLabel toolStripStatusLabel2;
        private ToolStripStatusLabel toolStripStatusLabel7;
        private ToolStripStatusLabel toolStripStatusLabel3;
        private ToolStripStatusLabel toolStripStatusLabel8;
        private ToolStripStatusLabel toolStripStatusLabel4;
        private ToolStripStatusLabel toolStripStatusLabel5;
        private ToolStripStatusLabel toolUsuariodata;
        private Label label7;
        /// <summary>
        /// Custom value box for the fee percentage. Its text starts as "0,00", limpaTela and
        /// txbTaxa_Leave reset it to that value, and the save handler parses it with
        /// decimal.TryParse under the current culture.
        /// </summary>
        private txtValor txbTaxa;
        private Button button1;
        private Label label10;
        private TextBox txbCodFornecedor;
        private TextBox txbFornecedor;
        private Button button3;
        private TextBox txbDescricaoCentroCusto;
        private Label label15;
        private TextBox txbCodCentroCusto;
        private Button button2;
        private TextBox txbDescricaoPlanoContas;
        private Label label9;
        private TextBox txbCodPlanoContas;
        private GroupBox groupBox1;
        private GroupBox groupBox10;
        private CheckBox chkInativo;
        /// <summary>
        /// Drop-down list whose selected text is stored as Cliente.TipoPIX and restored on load;
        /// the empty first item lets a record carry no provider.
        /// </summary>
        private ComboBox cmbPSP;
        private Label label4;
        private TabControl tabControl5;
        private TabPage tabPage11;
        private TextBox txtScopesInter;
        private Label label95;
        private Button btnArquivoCertificadoInter;
        private TextBox txtArquivoCertificadoInter;
        private Label label56;
        private Button btnArquivoChavePrivadaInter;
        private TextBox txtArquivoChavePrivadaInter;
        private Label label57;
        private TextBox txtClientSecretInter;
        private Label label58;
        private TextBox txtClientIDInter;
        private Label label59;
        private TextBox txtChavePIXInter;
        private Label label60;
        private TabPage tabPage1;
        private TextBox txtSecretKeyHMACAppLess;
        private Label label146;
        private TextBox txtScopesAppLess;
        private Label label143;
        private TextBox txtClientSecretAppLess;
        private Label label144;
        private TextBox txtClientIDAppLess;
        private Label label145;
        private TabPage tabPage2;
        private TextBox txtScopesC6Bank;
        private Label label72;
        private Button btnArquivoCertificadoC6Bank;
        private TextBox txtArquivoCertificadoC6Bank;
        private Label label73;
        private Button btnArquivoChavePrivadaC6Bank;
        private TextBox txtArquivoChavePrivadaC6Bank;
        private Label label74;
        private TextBox txtClientSecretC6Bank;
        private Label label75;
        private TextBox txtClientIDC6Bank;
        private Label label76;
        private TextBox txtChavePIXC6Bank;
        private Label label77;
        private TabPage tabPagBank;
        private TextBox txbTokenPagBank;
        private Label label2;
        private TabPage tabSicredi;
        private TextBox txtArquivoCertificadoSicredi;
        private Label label24;
        private TextBox txtArquivoChavePrivadaSicredi;
        private Label label23;
        private TextBox txtClientSecretSicredi;
        private Label label19;
        private TextBox txtClientIDSicredi;
        private Label label20;
        private TextBox txtChavePIXSicredi;
        private Label label21;
        private Label label22;
        /// <summary>
        /// Selected text is saved as Cliente.TipoChave and written back on load; because the list
        /// is DropDownList, a stored value missing from its items cannot be shown.
        /// </summary>
        private ComboBox cmbTipoChave;
        private TabPage tabCielo;
        private TextBox txbArquvoCertificadoCielo;
        private Label label1;
        private TextBox txbChavePrivadaCielo;
        private Label label5;
        private TextBox txbClientSecretCielo;
        private Label label11;
        private TextBox txbClientIDCielo;
        private Label label12;
        private TextBox txbChavePIXCielo;
        private Label label14;
        /// <summary>
        /// Shared connection helper; nearly every database step calls desconectar first and again
        /// when it finishes, so no handler relies on a connection left open by another.
        /// </summary>
        Conexao conn = new Conexao();
        /// <summary>
        /// Form-wide command that receives its Connection in CadPIX_Load; only the delete handler
        /// runs SQL through it, after clearing its parameters.
        /// </summary>
        System.Data.SqlClient.SqlCommand comando = new System.Data.SqlClient.SqlCommand();
        /// <summary>
        /// Used by buscaPIX to turn the stored account, supplier, cost-center and chart-of-accounts
        /// codes into their descriptions.
        /// </summary>
        BuscaCampoTabela campo = new BuscaCampoTabela();
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Builds the controls first so that every field exists before the PIX component is
        /// created.
        /// </summary>
        public CadPIX()
        {
            InitializeComponent();
            ACBrPIXCD = new ACBrLib.PIXCD.ACBrPIXCD("", "" );
            
        }
        /// <summary>
        /// Runs once when the form opens. Delete later executes the shared comando on the
        /// connection object assigned here, so this assignment must happen before any delete.
        /// </summary>
        private void CadPIX_Load(object sender, EventArgs e)
        {
            // Zero is written explicitly so the component starts with no proxy port set.
            ACBrPIXCD.Config.ProxyPort = 0;
            txbCodigo.Focus();
            try
            {
                comando.Connection = conn.conectar();
                conn.conectar();
            }
            catch (System.Data.SqlClient.SqlException ex)
            {
                // A failed connection only shows the exception text; the form stays open and the
                // disconnect below still runs.
                MessageBox.Show("Falha ao efetuar a conexão. Erro: " + ex);
            }
            
            conn.desconectar();
        }

        /// <summary>
        /// Validation runs in a fixed order: description, bank account, fee parse, then the three
        /// fee accounts when the fee is not zero. The first failure shows a message and stops. The
        /// duplicate-name check comes next, and only then does anything touch the database.
        /// </summary>
        private void salvarToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Only an exactly empty text is rejected, so a description made of spaces passes this
            // check.
            if(txbDescricao.Text == "")
            {
                MessageBox.Show("Descricao Não Pode Ficar em Branco!", "Cadastro", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
            else if(txbCodConta.Text == "")
            {
                MessageBox.Show("Conta Não Pode Ficar em Branco!", "Cadastro", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
            else
            {
                // A fee that cannot be parsed stops the save before any lookup or write and puts
                // focus back on the fee box.
                if (!decimal.TryParse(txbTaxa.Text, out decimal Taxa))
                {
                    MessageBox.Show("Informe uma taxa válida.", "Cadastro", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    txbTaxa.Focus();
                    return;
                }

                // Any nonzero fee, negative included, makes the plan, cost center and supplier
                // mandatory. For example, a fee of "2,50" with an empty plan code shows the plan
                // message and focuses the plan description box; a fee of "0,00" skips all three
                // checks and saves the empty codes as empty strings.
                if (Taxa != 0)
                {
                    if (txbCodPlanoContas.Text == "")
                    {
                        MessageBox.Show("Quando possúi taxa, o Plano de Contas deve ser informado!", "Cadastro", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                        // Focus goes to the description box because the code box beside it is
                        // disabled and can only be filled by the lookup on leaving that
                        // description.
                        txbDescricaoPlanoContas.Focus();
                        return;
                    }
                    if (txbCodCentroCusto.Text == "")
                    {
                        MessageBox.Show("Quando possúi taxa, o Centro de Custo deve ser informado!", "Cadastro", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                        txbDescricaoCentroCusto.Focus();
                        return;
                    }
                    if (txbCodFornecedor.Text == "")
                    {
                        MessageBox.Show("Quando possúi taxa, Fornecedor deve ser informado!", "Cadastro", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                        txbFornecedor.Focus();
                        return;
                    }
                }

                // Asks VericaRegistro whether a Cliente row with this name exists, passing the
                // current code along with the name; when it reports a match, nothing is written.
                VericaRegistro vr = new VericaRegistro();
                if (vr.buscaRegistro("Nome", "Cliente", txbDescricao.Text, txbCodigo.Text))
                {
                    MessageBox.Show("Cadastro já existe, verifique!", "Aviso", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                }
                else
                {
                    // An empty code means a new record. A code can only be present after buscaPIX
                    // loaded it or after the search dialog placed it in the box.
                    bool IsInclusao = string.IsNullOrWhiteSpace(txbCodigo.Text);

                    try
                    {
                        // Reconnects so the transaction below starts on the connection returned by
                        // conectar and not on one left over from an earlier step.
                        conn.desconectar();
                        var conexao = conn.conectar();

                        // If an exception leaves this block before Commit, disposing the
                        // uncommitted SqlTransaction rolls back both the Cliente write and the
                        // credentials write.
                        using (System.Data.SqlClient.SqlTransaction transacao = conexao.BeginTransaction())
                        { 
                            int CodigoPIX;

                            using (System.Data.SqlClient.SqlCommand gravar = new System.Data.SqlClient.SqlCommand())
                            {
                                gravar.Connection = conexao;
                                gravar.Transaction = transacao;
                                // The insert sends its generated Codigo through OUTPUT INTO a
                                // table variable and reads it back with SELECT, which
                                // ExecuteScalar returns. The update matches only rows with
                                // TipoCliente 'PIX'. Both branches copy the description into
                                // Apelido as well as Nome.
                                gravar.CommandText = IsInclusao
                                    ? @"DECLARE @NovoPIX TABLE (Codigo int);
                                INSERT INTO Cliente
                                (Nome, Apelido, CodConta, NomeConta, TipoCliente,
                                 DataHoraUltimaGravacao, UsuarioUltimaGravacao, TipoPIX,
                                 Inativo, TaxaCartao, CodPlanoContas, CodCentroCusto,
                                 CodFornecedor, TipoChave)
                                OUTPUT INSERTED.Codigo INTO @NovoPIX (Codigo)
                                VALUES (@Nome, @Nome, @CodConta, @NomeConta, 'PIX',
                                        GETDATE(), @Usuario, @TipoPIX, @Inativo, @Taxa,
                                        @CodPlanoContas, @CodCentroCusto, @CodFornecedor, @TipoChave);
                                SELECT Codigo FROM @NovoPIX;"
                                    : @"UPDATE Cliente SET Nome = @Nome, Apelido = @Nome,
                                CodConta = @CodConta, NomeConta = @NomeConta, TipoCliente = 'PIX',
                                DataHoraUltimaGravacao = GETDATE(), UsuarioUltimaGravacao = @Usuario,
                                TipoPIX = @TipoPIX, Inativo = @Inativo, TaxaCartao = @Taxa,
                                CodPlanoContas = @CodPlanoContas, CodCentroCusto = @CodCentroCusto,
                                CodFornecedor = @CodFornecedor, TipoChave = @TipoChave
                                WHERE Codigo = @Codigo AND TipoCliente = 'PIX'";
                                // All values except the update key go in as strings through
                                // AddWithValue; the plan, cost-center and supplier codes are sent
                                // as empty strings when left blank.
                                gravar.Parameters.AddWithValue("@Nome", txbDescricao.Text);
                                gravar.Parameters.AddWithValue("@CodConta", txbCodConta.Text);
                                gravar.Parameters.AddWithValue("@NomeConta", txbNomeConta.Text);
                                // The user recorded as last writer comes from the static
                                // parametros class, next to the GETDATE() timestamp set in the
                                // SQL.
                                gravar.Parameters.AddWithValue("@Usuario", parametros.usuario);
                                gravar.Parameters.AddWithValue("@TipoPIX", cmbPSP.Text);
                                // The inactive flag is stored as the letter "S" or "N"; buscaPIX
                                // checks the stored value against "S".
                                gravar.Parameters.AddWithValue("@Inativo", chkInativo.Checked ? "S" : "N");
                                gravar.Parameters.AddWithValue("@Taxa", Taxa);
                                gravar.Parameters.AddWithValue("@CodPlanoContas", txbCodPlanoContas.Text);
                                gravar.Parameters.AddWithValue("@CodCentroCusto", txbCodCentroCusto.Text);
                                gravar.Parameters.AddWithValue("@CodFornecedor", txbCodFornecedor.Text);
                                gravar.Parameters.AddWithValue("@TipoChave", cmbTipoChave.Text);

                                if (IsInclusao)
                                {
                                    // ExecuteScalar returns the Codigo produced by the insert, and
                                    // that number becomes the CodPIX key for the credentials row.
                                    CodigoPIX = Convert.ToInt32(gravar.ExecuteScalar());
                                }
                                else
                                {
                                    // Convert.ToInt32 throws on non-numeric text; the catch below
                                    // turns that into the generic save-error message.
                                    CodigoPIX = Convert.ToInt32(txbCodigo.Text);
                                    gravar.Parameters.Add("@Codigo", System.Data.SqlDbType.Int).Value = CodigoPIX;

                                    // Zero affected rows means no PIX row has that code, for
                                    // example when the code belongs to a Cliente of another type.
                                    // The exception abandons the transaction, so no credentials
                                    // are written.
                                    if (gravar.ExecuteNonQuery() != 1)
                                    {
                                        throw new InvalidOperationException("Cadastro PIX não encontrado para atualização.");
                                    }
                                }
                            }

                            // The credentials are written on the same connection and transaction,
                            // so a failure there also undoes the Cliente insert or update.
                            GravaCredenciais(CodigoPIX, conexao, transacao);
                            transacao.Commit();
                        }
                    }
                    catch (Exception)
                    {
                        // Every failure type gets the same message, and the early return skips
                        // limpaTela so the user's entries stay on screen for another attempt.
                        MessageBox.Show("Não foi possível salvar o cadastro PIX e suas credenciais. Verifique a conexão e se a atualização da tabela PIXCredenciais foi executada.", "Erro ao salvar", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        return;
                    }
                    finally
                    {
                        // Runs on success, on failure and on the early return alike.
                        conn.desconectar();
                    }

                    // The screen is cleared only after a successful commit, so the message reports
                    // a saved state.
                    limpaTela();
                    MessageBox.Show(IsInclusao ? "Cadastro Realizado com Sucesso!" : "Atualização Realizada com Sucesso!", "Cadastro", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                }
            }
        }

        /// <summary>
        /// Upserts the single credentials row for codigoPIX from every provider box, whichever
        /// provider cmbPSP names. It must run on the caller's connection and transaction: SqlClient
        /// refuses a command without the active transaction on a connection that has one pending.
        /// </summary>
        private void GravaCredenciais(int codigoPIX, System.Data.SqlClient.SqlConnection conexao, System.Data.SqlClient.SqlTransaction transacao)
        {
            // UPDLOCK with HOLDLOCK keeps the existence check locked until the transaction ends,
            // so two saves for the same CodPIX run one after the other. Column and box names
            // differ in places: ArquivoChavePrimariaInter holds the Inter private-key path and
            // SecretKeyAppLess holds the HMAC box. CarregaCredenciais reads the same columns back,
            // so a new field has to be added to this SQL, to the parameters below, to
            // CarregaCredenciais and to limpaTela.
            const string sql = @"
                IF EXISTS (SELECT 1 FROM PIXCredenciais WITH (UPDLOCK, HOLDLOCK) WHERE CodPIX = @CodPIX)
                BEGIN
                    UPDATE PIXCredenciais SET
                    ChavePIXInter = @ChavePIXInter,
                    ClienteIDInter = @ClienteIDInter,
                    ClienteSecretInter = @ClienteSecretInter,
                    ArquivoChavePrimariaInter = @ArquivoChavePrimariaInter,
                    ArquivoCertificadoInter = @ArquivoCertificadoInter,
                    ScopesInter = @ScopesInter,
                    ClientIDAppLess = @ClientIDAppLess,
                    ClientSecretAppLess = @ClientSecretAppLess,
                    SecretKeyAppLess = @SecretKeyAppLess,
                    ScopesAppLess = @ScopesAppLess,
                    ChavePIXC6Bank = @ChavePIXC6Bank,
                    ClientIDC6Bank = @ClientIDC6Bank,
                    ClientSecretC6Bank = @ClientSecretC6Bank,
                    ArquivoChavePrivadaC6Bank = @ArquivoChavePrivadaC6Bank,
                    ArquivoCertificadoC6Bank = @ArquivoCertificadoC6Bank,
                    ScopesC6Bank = @ScopesC6Bank,
                    TokenPagBank = @TokenPagBank,
                    ChavePIXSicredi = @ChavePIXSicredi,
                    ClientIDSicredi = @ClientIDSicredi,
                    ClientSecretSicredi = @ClientSecretSicredi,
                    ArquivoChavePrivadaSicredi = @ArquivoChavePrivadaSicredi,
                    ArquivoCertificadoSicredi = @ArquivoCertificadoSicredi,
                    ChavePIXCielo = @ChavePIXCielo,
                    ClientIDCielo = @ClientIDCielo,
                    ClientSecretCielo = @ClientSecretCielo,
                    ArquivoCertificadoCielo = @ArquivoCertificadoCielo,
                    ArquivoChavePrivadaCielo = @ArquivoChavePrivadaCielo
                    WHERE CodPIX = @CodPIX;
                END
                ELSE
                BEGIN
                    INSERT INTO PIXCredenciais (CodPIX, ChavePIXInter, ClienteIDInter, ClienteSecretInter, ArquivoChavePrimariaInter, ArquivoCertificadoInter, ScopesInter, ClientIDAppLess, ClientSecretAppLess, SecretKeyAppLess, ScopesAppLess, ChavePIXC6Bank, ClientIDC6Bank, ClientSecretC6Bank, ArquivoChavePrivadaC6Bank, ArquivoCertificadoC6Bank, ScopesC6Bank, TokenPagBank, ChavePIXSicredi, ClientIDSicredi, ClientSecretSicredi, ArquivoChavePrivadaSicredi, ArquivoCertificadoSicredi, ChavePIXCielo, ClientIDCielo, ClientSecretCielo, ArquivoCertificadoCielo, ArquivoChavePrivadaCielo)
                    VALUES (@CodPIX, @ChavePIXInter, @ClienteIDInter, @ClienteSecretInter, @ArquivoChavePrimariaInter, @ArquivoCertificadoInter, @ScopesInter, @ClientIDAppLess, @ClientSecretAppLess, @SecretKeyAppLess, @ScopesAppLess, @ChavePIXC6Bank, @ClientIDC6Bank, @ClientSecretC6Bank, @ArquivoChavePrivadaC6Bank, @ArquivoCertificadoC6Bank, @ScopesC6Bank, @TokenPagBank, @ChavePIXSicredi, @ClientIDSicredi, @ClientSecretSicredi, @ArquivoChavePrivadaSicredi, @ArquivoCertificadoSicredi, @ChavePIXCielo, @ClientIDCielo, @ClientSecretCielo, @ArquivoCertificadoCielo, @ArquivoChavePrivadaCielo);
                END";

            using (System.Data.SqlClient.SqlCommand gravarCredencial = new System.Data.SqlClient.SqlCommand(sql, conexao, transacao))
            {
                // The key is typed as Int to match the integer code. The remaining values are box
                // texts, so an empty box is stored as an empty string, not as NULL.
                gravarCredencial.Parameters.Add("@CodPIX", System.Data.SqlDbType.Int).Value = codigoPIX;
                gravarCredencial.Parameters.AddWithValue("@ChavePIXInter", txtChavePIXInter.Text);
                gravarCredencial.Parameters.AddWithValue("@ClienteIDInter", txtClientIDInter.Text);
                gravarCredencial.Parameters.AddWithValue("@ClienteSecretInter", txtClientSecretInter.Text);
                gravarCredencial.Parameters.AddWithValue("@ArquivoChavePrimariaInter", txtArquivoChavePrivadaInter.Text);
                gravarCredencial.Parameters.AddWithValue("@ArquivoCertificadoInter", txtArquivoCertificadoInter.Text);
                gravarCredencial.Parameters.AddWithValue("@ScopesInter", txtScopesInter.Text);
                gravarCredencial.Parameters.AddWithValue("@ClientIDAppLess", txtClientIDAppLess.Text);
                gravarCredencial.Parameters.AddWithValue("@ClientSecretAppLess", txtClientSecretAppLess.Text);
                gravarCredencial.Parameters.AddWithValue("@SecretKeyAppLess", txtSecretKeyHMACAppLess.Text);
                gravarCredencial.Parameters.AddWithValue("@ScopesAppLess", txtScopesAppLess.Text);
                gravarCredencial.Parameters.AddWithValue("@ChavePIXC6Bank", txtChavePIXC6Bank.Text);
                gravarCredencial.Parameters.AddWithValue("@ClientIDC6Bank", txtClientIDC6Bank.Text);
                gravarCredencial.Parameters.AddWithValue("@ClientSecretC6Bank", txtClientSecretC6Bank.Text);
                gravarCredencial.Parameters.AddWithValue("@ArquivoChavePrivadaC6Bank", txtArquivoChavePrivadaC6Bank.Text);
                gravarCredencial.Parameters.AddWithValue("@ArquivoCertificadoC6Bank", txtArquivoCertificadoC6Bank.Text);
                gravarCredencial.Parameters.AddWithValue("@ScopesC6Bank", txtScopesC6Bank.Text);
                gravarCredencial.Parameters.AddWithValue("@TokenPagBank", txbTokenPagBank.Text);
                gravarCredencial.Parameters.AddWithValue("@ChavePIXSicredi", txtChavePIXSicredi.Text);
                gravarCredencial.Parameters.AddWithValue("@ClientIDSicredi", txtClientIDSicredi.Text);
                gravarCredencial.Parameters.AddWithValue("@ClientSecretSicredi", txtClientSecretSicredi.Text);
                gravarCredencial.Parameters.AddWithValue("@ArquivoChavePrivadaSicredi", txtArquivoChavePrivadaSicredi.Text);
                gravarCredencial.Parameters.AddWithValue("@ArquivoCertificadoSicredi", txtArquivoCertificadoSicredi.Text);
                gravarCredencial.Parameters.AddWithValue("@ChavePIXCielo", txbChavePIXCielo.Text);
                gravarCredencial.Parameters.AddWithValue("@ClientIDCielo", txbClientIDCielo.Text);
                gravarCredencial.Parameters.AddWithValue("@ClientSecretCielo", txbClientSecretCielo.Text);
                gravarCredencial.Parameters.AddWithValue("@ArquivoCertificadoCielo", txbArquvoCertificadoCielo.Text);
                gravarCredencial.Parameters.AddWithValue("@ArquivoChavePrivadaCielo", txbChavePrivadaCielo.Text);

                gravarCredencial.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// With KeyPreview set in InitializeComponent, this handler sees keys before the focused
        /// control does. Escape (key value 27) closes the form when no code is loaded and otherwise
        /// clears the screen.
        /// </summary>
        private void CadPIX_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyValue.Equals(27))
            {
                if (txbCodigo.Text == "")
                    Close();
                else
                    limpaTela();
                // Handled here, so the code box's own Escape does not see it cleared and close.
                e.Handled = true;
            }
            // Enter becomes Tab, or Shift+Tab when Shift is held, so Enter moves between fields in
            // tab order; CadPIX_KeyPress then drops the Enter character itself.
            if (e.KeyCode == Keys.Return)
            {
                SendKeys.Send((e.Shift ? "+" : "") + "{TAB}");
                return;
            }

        }

        /// <summary>
        /// Deletion is refused when ContaReceber has any row with this code as CodCliente. The log
        /// entry is written before the delete runs, which, like load and update, only touches a
        /// TipoCliente 'PIX' row.
        /// </summary>
        private void excluirToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The DialogResult name, upper-cased, is compared with "YES". Answering No deletes
            // nothing and only shows the warning in the else branch.
            if (MessageBox.Show("Deseja realmente excluir?", "Excluir", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1).ToString().ToUpper() == "YES")
            {
                VericaRegistro vr = new VericaRegistro();
                // The loaded code is checked as CodCliente in ContaReceber.
                if (vr.buscaRegistro("CodCliente", "ContaReceber", txbCodigo.Text, ""))
                {
                    MessageBox.Show("Cadastro não pode ser excluido, pois já existe registro!", "Aviso", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    return;
                }

                // The description is passed both as the record name and as the detail text of the
                // DELETE log entry.
                Principal.Variaveis.InsereLog log = new Principal.Variaveis.InsereLog();
                log.insereLog(txbDescricao.Text, "PIX", "DELETE", txbDescricao.Text);

                // The delete runs through the form-wide comando, whose Connection was set in
                // CadPIX_Load. Its parameters are cleared because the same command object is
                // reused on every delete.
                conn.desconectar();
                conn.conectar();
                comando.CommandText = "delete from Cliente where Codigo = @Codigo and TipoCliente = 'PIX'";
                comando.Parameters.Clear();
                comando.Parameters.AddWithValue("@Codigo", txbCodigo.Text);
                comando.ExecuteNonQuery();
                conn.desconectar();

                // Clearing resets the code box, so a second delete cannot reuse the removed code.
                limpaTela();
                MessageBox.Show("Cadastro Excluido com Sucesso!", "Cadastro", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
            else
            {
                MessageBox.Show("Cuidado, você pode perder informações", "Aviso", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
        }

        /// <summary>
        /// parametros.codigo is reset to 0 before the dialog, so a cancelled search leaves 0 and
        /// the current screen stays as it is. When a code is chosen, the screen is cleared and the
        /// code is placed in the box; the record loads through txbCodigo_Leave once focus leaves
        /// the box that limpaTela just focused.
        /// </summary>
        private void clienteToolStripMenuItem_Click(object sender, EventArgs e)
        {
            parametros.codigo = 0;
            BuscaPIX buscapix = new BuscaPIX();
            buscapix.ShowDialog();
            if (parametros.codigo != 0)
            {
                limpaTela();
                txbCodigo.Text = parametros.codigo.ToString();
            }
        }

        /// <summary>
        /// Swallows the Enter character that follows the Tab sent by CadPIX_KeyDown, so text boxes
        /// neither receive it nor beep.
        /// </summary>
        private void CadPIX_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar == (char)Keys.Enter)
            {
                e.Handled = true;
                return;
            }
        }

        /// <summary>
        /// Applies the same Escape rule as the form-level handler: close when the code is empty,
        /// clear the screen otherwise.
        /// </summary>
        private void txbCodigo_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyValue.Equals(27))
            {
                if (txbCodigo.Text == "")
                {
                    Close();
                }
                else
                {
                    limpaTela();
                }
            }
            if (e.KeyCode == Keys.Return)
            {
            }
        }

        /// <summary>
        /// Runs only when the code box has text. The stored timestamp is formatted in SQL with
        /// style 103 for the date and style 14 cut to 8 characters for hh:mi:ss, and the last
        /// writer is shown in the status strip. TaxaCartao comes back as 0 when NULL. Only a row
        /// with TipoCliente 'PIX' loads.
        /// </summary>
        void buscaPIX()
        {
            if (txbCodigo.Text != "")
            {
                try
                {
                    conn.desconectar();
                    string sql = "select Nome, CodConta, NomeConta, CONVERT(VARCHAR(10), DataHoraUltimaGravacao, 103) + ' '  + convert(VARCHAR(8), DataHoraUltimaGravacao, 14) as DataHoraUltimaGravacao, UsuarioUltimaGravacao, TipoPIX, EmailMercadoPago, CPFMercadoPago, TokenMercadoPago, Inativo, isnull(TaxaCartao, 0) TaxaCartao, CodPlanoContas, CodCentroCusto, CodFornecedor, TipoChave, Ambiente FROM Cliente WHERE codigo = @Codigo and TipoCliente = 'PIX'";

                    System.Data.SqlClient.SqlCommand comando = new System.Data.SqlClient.SqlCommand(sql, conn.conectar());
                    comando.Parameters.AddWithValue("@Codigo", txbCodigo.Text);
                    conn.conectar();
                    System.Data.SqlClient.SqlDataReader dr = comando.ExecuteReader();
                    // An unknown code clears the screen, disables nothing and tells the user, so
                    // the code box stays editable.
                    if (!dr.HasRows)
                    {
                        limpaTela();
                        MessageBox.Show("Nenhum dado foi encontrado!", "Aviso", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                        conn.desconectar();
                        return;
                    }
                    if (dr.HasRows)
                    {
                        while (dr.Read())
                        {
                            txbDescricao.Text = dr["Nome"].ToString();
                            txbCodConta.Text = dr["CodConta"].ToString();
                            // Descriptions are not read from the Cliente row; each is looked up
                            // again by code through BuscaCampoTabela, so they show the current
                            // text of the related table.
                            txbNomeConta.Text = campo.buscaCampoTabela("Descricao", "ContaBancaria", txbCodConta.Text);
                            toolUsuariodata.Text = dr["UsuarioUltimaGravacao"].ToString() + " " + dr["DataHoraUltimaGravacao"].ToString();
                            cmbPSP.Text = dr["TipoPIX"].ToString();
                            txbCodFornecedor.Text = dr["CodFornecedor"].ToString();
                            txbFornecedor.Text = campo.buscaCampoTabela("Nome", "Fornecedor", txbCodFornecedor.Text);
                            txbCodCentroCusto.Text = dr["CodCentroCusto"].ToString();
                            txbDescricaoCentroCusto.Text = campo.buscaCampoTabela("Descricao", "CentroCusto", txbCodCentroCusto.Text);
                            txbCodPlanoContas.Text = dr["CodPlanoContas"].ToString();
                            txbDescricaoPlanoContas.Text = campo.buscaCampoTabela("Descricao", "PlanoContas", txbCodPlanoContas.Text);
                            cmbTipoChave.Text = dr["TipoChave"].ToString();

                            // The fee is parsed and formatted with the current culture; for
                            // example, a stored 2.5 shows as "2,50" under a comma-decimal culture
                            // and as "2.50" otherwise.
                            float taxa = float.Parse(dr["TaxaCartao"].ToString());
                            txbTaxa.Text = taxa.ToString("N2");

                            if (dr["Inativo"].ToString() == "S")
                                chkInativo.Checked = true;
                            else
                                chkInativo.Checked = false;

                        }
                    }
                    // Locking the code box marks the screen as an existing record: save then takes
                    // the update branch, and only limpaTela enables the box again.
                    txbCodigo.Enabled = false;
                    dr.Close();
                    conn.desconectar();
                    // Runs after the reader is closed and the helper disconnected, because
                    // CarregaCredenciais opens its own reader through conn.conectar.
                    CarregaCredenciais(Convert.ToInt32(txbCodigo.Text));
                }
                catch (Exception ex)
                {
                    // Any exception, including one thrown from CarregaCredenciais, clears the
                    // whole screen, shows the message and returns focus to the code box.
                    limpaTela();
                    MessageBox.Show(ex.Message);
                    txbCodigo.Focus();
                }
            }
            conn.desconectar();
        }

        /// <summary>
        /// Blanks every credential box first, so a record without a PIXCredenciais row shows empty
        /// fields instead of values left from the previous record. Only the first row for codigoPIX
        /// is read. There is no catch here; errors reach the caller's catch, and the finally still
        /// disconnects.
        /// </summary>
        void CarregaCredenciais(int codigoPIX)
        {
            txtChavePIXInter.Text = "";
            txtClientIDInter.Text = "";
            txtClientSecretInter.Text = "";
            txtArquivoChavePrivadaInter.Text = "";
            txtArquivoCertificadoInter.Text = "";
            txtScopesInter.Text = "";
            txtClientIDAppLess.Text = "";
            txtClientSecretAppLess.Text = "";
            txtSecretKeyHMACAppLess.Text = "";
            txtScopesAppLess.Text = "";
            txtChavePIXC6Bank.Text = "";
            txtClientIDC6Bank.Text = "";
            txtClientSecretC6Bank.Text = "";
            txtArquivoChavePrivadaC6Bank.Text = "";
            txtArquivoCertificadoC6Bank.Text = "";
            txtScopesC6Bank.Text = "";
            txbTokenPagBank.Text = "";
            txtChavePIXSicredi.Text = "";
            txtClientIDSicredi.Text = "";
            txtClientSecretSicredi.Text = "";
            txtArquivoChavePrivadaSicredi.Text = "";
            txtArquivoCertificadoSicredi.Text = "";
            txbChavePIXCielo.Text = "";
            txbClientIDCielo.Text = "";
            txbClientSecretCielo.Text = "";
            txbArquvoCertificadoCielo.Text = "";
            txbChavePrivadaCielo.Text = "";

            try
            {
                const string sql = @"SELECT ChavePIXInter, ClienteIDInter, ClienteSecretInter, ArquivoChavePrimariaInter, ArquivoCertificadoInter, ScopesInter, ClientIDAppLess, ClientSecretAppLess, SecretKeyAppLess, ScopesAppLess, ChavePIXC6Bank, ClientIDC6Bank, ClientSecretC6Bank, ArquivoChavePrivadaC6Bank, ArquivoCertificadoC6Bank, ScopesC6Bank, TokenPagBank, ChavePIXSicredi, ClientIDSicredi, ClientSecretSicredi, ArquivoChavePrivadaSicredi, ArquivoCertificadoSicredi, ChavePIXCielo, ClientIDCielo, ClientSecretCielo, ArquivoCertificadoCielo, ArquivoChavePrivadaCielo FROM PIXCredenciais WHERE CodPIX = @CodPIX";

                // The command uses whatever connection conectar returns.
                using (System.Data.SqlClient.SqlCommand buscarCredencial = new System.Data.SqlClient.SqlCommand(sql, conn.conectar()))
                {
                    buscarCredencial.Parameters.Add("@CodPIX", System.Data.SqlDbType.Int).Value = codigoPIX;

                    using (System.Data.SqlClient.SqlDataReader dr = buscarCredencial.ExecuteReader())
                    {
                        // With no credentials row the method returns, leaving the boxes blank; the
                        // finally block still disconnects.
                        if (!dr.Read())
                            return;

                        txtChavePIXInter.Text = dr["ChavePIXInter"].ToString();
                        txtClientIDInter.Text = dr["ClienteIDInter"].ToString();
                        txtClientSecretInter.Text = dr["ClienteSecretInter"].ToString();
                        // The private-key path comes from the column named
                        // ArquivoChavePrimariaInter, the same column GravaCredenciais fills from
                        // this box.
                        txtArquivoChavePrivadaInter.Text = dr["ArquivoChavePrimariaInter"].ToString();
                        txtArquivoCertificadoInter.Text = dr["ArquivoCertificadoInter"].ToString();
                        txtScopesInter.Text = dr["ScopesInter"].ToString();
                        txtClientIDAppLess.Text = dr["ClientIDAppLess"].ToString();
                        txtClientSecretAppLess.Text = dr["ClientSecretAppLess"].ToString();
                        txtSecretKeyHMACAppLess.Text = dr["SecretKeyAppLess"].ToString();
                        txtScopesAppLess.Text = dr["ScopesAppLess"].ToString();
                        txtChavePIXC6Bank.Text = dr["ChavePIXC6Bank"].ToString();
                        txtClientIDC6Bank.Text = dr["ClientIDC6Bank"].ToString();
                        txtClientSecretC6Bank.Text = dr["ClientSecretC6Bank"].ToString();
                        txtArquivoChavePrivadaC6Bank.Text = dr["ArquivoChavePrivadaC6Bank"].ToString();
                        txtArquivoCertificadoC6Bank.Text = dr["ArquivoCertificadoC6Bank"].ToString();
                        txtScopesC6Bank.Text = dr["ScopesC6Bank"].ToString();
                        txbTokenPagBank.Text = dr["TokenPagBank"].ToString();
                        txtChavePIXSicredi.Text = dr["ChavePIXSicredi"].ToString();
                        txtClientIDSicredi.Text = dr["ClientIDSicredi"].ToString();
                        txtClientSecretSicredi.Text = dr["ClientSecretSicredi"].ToString();
                        txtArquivoChavePrivadaSicredi.Text = dr["ArquivoChavePrivadaSicredi"].ToString();
                        txtArquivoCertificadoSicredi.Text = dr["ArquivoCertificadoSicredi"].ToString();
                        txbChavePIXCielo.Text = dr["ChavePIXCielo"].ToString();
                        txbClientIDCielo.Text = dr["ClientIDCielo"].ToString();
                        txbClientSecretCielo.Text = dr["ClientSecretCielo"].ToString();
                        txbArquvoCertificadoCielo.Text = dr["ArquivoCertificadoCielo"].ToString();
                        txbChavePrivadaCielo.Text = dr["ArquivoChavePrivadaCielo"].ToString();
                    }
                }
            }
            finally
            {
                conn.desconectar();
            }
        }

        void limpaTela()
        {
            // Resets the fee to the same "0,00" text the designer gives it, so a save straight
            // after clearing parses a zero fee.
            txbTaxa.Text = "0,00";
            chkInativo.Checked = false;
            cmbPSP.Text = "";
            cmbTipoChave.Text = "";
            // The code box is enabled before its text is cleared, which returns the screen to
            // new-record mode for the save handler.
            txbCodigo.Enabled = true;
            txbCodigo.Text = "";
            txbDescricao.Text = "";
            txbCodConta.Text = "";
            txbNomeConta.Text = "";
            toolUsuariodata.Text = "";
            txbCodFornecedor.Text = "";
            txbFornecedor.Text = "";
            txbCodPlanoContas.Text = "";
            txbDescricaoPlanoContas.Text = "";
            txbCodCentroCusto.Text = "";
            txbDescricaoCentroCusto.Text = "";
            txtChavePIXInter.Text = "";
            txtClientIDInter.Text = "";
            txtClientSecretInter.Text = "";
            txtArquivoChavePrivadaInter.Text = "";
            txtArquivoCertificadoInter.Text = "";
            txtScopesInter.Text = "";
            txtScopesAppLess.Text = "";
            txtClientIDAppLess.Text = "";
            txtClientSecretAppLess.Text = "";
            txtSecretKeyHMACAppLess.Text = "";
            txtChavePIXC6Bank.Text = "";
            txtClientIDC6Bank.Text = "";
            txtClientSecretC6Bank.Text = "";
            txtArquivoChavePrivadaC6Bank.Text = "";
            txtArquivoCertificadoC6Bank.Text = "";
            txtScopesC6Bank.Text = "";
            txbTokenPagBank.Text = "";
            txtChavePIXSicredi.Text = "";
            txtClientIDSicredi.Text = "";
            txtClientSecretSicredi.Text = "";
            txtArquivoChavePrivadaSicredi.Text = "";
            txtArquivoCertificadoSicredi.Text = "";
            txbChavePIXCielo.Text = "";
            txbClientIDCielo.Text = "";
            txbClientSecretCielo.Text = "";
            txbArquvoCertificadoCielo.Text = "";
            txbChavePrivadaCielo.Text = "";
            // Focus moves last, so a lookup box that loses it leaves with its text already cleared.
            txbCodigo.Focus();
        }

        private void txbNomeConta_KeyDown(object sender, KeyEventArgs e)
        {
        }




        /// <summary>
        /// Same as clearing with Escape when a code is loaded, but never closes the form.
        /// </summary>
        private void toolLimpar_Click(object sender, EventArgs e)
        {
            limpaTela();
        }

        /// <summary>
        /// Opens the bank-account registration modally; the account boxes here are not refreshed
        /// afterwards, so a new account is picked through txbNomeConta_Leave.
        /// </summary>
        private void button16_Click(object sender, EventArgs e)
        {
            CadastroContaBancos contaBancos = new CadastroContaBancos();
            contaBancos.ShowDialog();
        }

        /// <summary>
        /// Resolves what was typed into an active bank account, counting a NULL Inativo as active.
        /// Empty text clears the code. Text starting with a digit is treated as a whole code, so
        /// "12" looks up code 12. Anything else is matched with LIKE "%text%", so "CAIXA" finds
        /// every description containing it.
        /// </summary>
        private void txbNomeConta_Leave(object sender, EventArgs e)
        {
            try
            {
                if (txbNomeConta.Text == "")
                {
                    txbCodConta.Text = "";
                    return;
                }
                else if (Char.IsDigit(txbNomeConta.Text[0]))
                {

                    try
                    {
                        conn.desconectar();

                        string stringsql = "SELECT Codigo, Descricao FROM ContaBancaria WHERE codigo = @Codigo and isnull(Inativo,'N') = 'N'";
                        System.Data.SqlClient.SqlCommand comand = new System.Data.SqlClient.SqlCommand(stringsql, conn.conectar());
                        comand.Parameters.AddWithValue("@Codigo", txbNomeConta.Text);
                        conn.conectar();
                        using (System.Data.IDataReader reader = comand.ExecuteReader())
                        {
                            // Read is not checked. When no row comes back, the reader[0] access
                            // throws, and the catch below clears both boxes and reports the record
                            // as not found.
                            reader.Read();
                            txbCodConta.Text = reader[0].ToString();
                            txbNomeConta.Text = reader[1].ToString();
                        }
                    }
                    catch (Exception)
                    {
                        txbNomeConta.Focus();
                        txbCodConta.Text = "";
                        txbNomeConta.Text = "";
                        MessageBox.Show("Registro Não Encontrado !!!", "Aviso", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                        txbNomeConta.Focus();
                    }
                }
                else
                {
                    conn.desconectar();
                    string stringsql = "SELECT Codigo, Descricao FROM ContaBancaria WHERE Descricao like @Descricao and isnull(Inativo,'N') = 'N'";
                    System.Data.SqlClient.SqlCommand comand = new System.Data.SqlClient.SqlCommand(stringsql, conn.conectar());
                    comand.Parameters.AddWithValue("@Descricao", "%" + txbNomeConta.Text + "%");
                    conn.conectar();
                    System.Data.SqlClient.SqlDataReader dr = comand.ExecuteReader();
                    if (!dr.HasRows)
                    {
                        MessageBox.Show("Registro não encontrado!", "Aviso", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                        txbCodConta.Text = "";
                        txbNomeConta.Text = "";
                        conn.desconectar();
                        txbNomeConta.Focus();
                        return;
                    }
                    else
                    {
                        // HasRows is true here, so cont is at least 1. The loop keeps the last row
                        // seen, and that row is used only when exactly one matched.
                        int cont = 0, cod = 0;
                        string nome = "";
                        while (dr.Read())
                        {
                            cod = Convert.ToInt32(dr[0].ToString());
                            nome = dr[1].ToString();
                            cont = cont + 1;
                        }
                        // With several matches, the search dialog opens pre-filled with the typed
                        // text. It answers through parametros.codigo and parametros.pesquisa; 0
                        // means nothing was picked and focus returns to the box.
                        if (cont != 1)
                        {
                            conn.desconectar();
                            parametros.codigo = 0;
                            parametros.pesquisa = txbNomeConta.Text;
                            PesquisaContaBancaria pesquisa = new PesquisaContaBancaria();
                            pesquisa.ShowDialog();
                            if (parametros.codigo != 0)
                            {
                                txbNomeConta.Text = parametros.pesquisa;
                                txbCodConta.Text = parametros.codigo.ToString();
                            }
                            else txbNomeConta.Focus();
                        }
                        else
                        {
                            txbNomeConta.Text = nome;
                            txbCodConta.Text = cod.ToString();
                        }

                    }
                }
                conn.desconectar();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Erro", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return;
            }
        }



        /// <summary>
        /// Leaving the code box loads the record. After a successful load buscaPIX disables the
        /// box, so the load is not repeated until limpaTela enables it again.
        /// </summary>
        private void txbCodigo_Leave(object sender, EventArgs e)
        {
            buscaPIX();
        }

        private void cmbTipoPIX_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (cmbPSP.Text == "MercadoPago")
            {
            }
        }

        private void button3_Click(object sender, EventArgs e)
        {
        }

        private void button2_Click(object sender, EventArgs e)
        {
        }

        private void button1_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// An emptied fee box becomes "0,00", so the save's TryParse sees a zero fee and does not
        /// require the fee accounts.
        /// </summary>
        private void txbTaxa_Leave(object sender, EventArgs e)
        {
            if (txbTaxa.Text == "")
                txbTaxa.Text = "0,00";
        }

        /// <summary>
        /// Same three-way lookup as the bank account box, applied to Fornecedor. Here Inativo must
        /// equal 'N' exactly, so suppliers with a NULL flag are not found, unlike accounts. With
        /// several matches, PesquisaFornecedor answers through parametros.codigo and
        /// parametros.pesquisa.
        /// </summary>
        private void txbFornecedor_Leave(object sender, EventArgs e)
        {
            try
            {
                if (txbFornecedor.Text == "")
                {
                    txbCodFornecedor.Text = "";
                    return;
                }
                else if (Char.IsDigit(txbFornecedor.Text[0]))
                {

                    try
                    {
                        conn.desconectar();

                        string stringsql = "SELECT Codigo, Nome FROM Fornecedor WHERE Inativo = 'N' and codigo = @Codigo";
                        System.Data.SqlClient.SqlCommand comand = new System.Data.SqlClient.SqlCommand(stringsql, conn.conectar());
                        comand.Parameters.AddWithValue("@Codigo", txbFornecedor.Text);
                        conn.conectar();
                        using (System.Data.IDataReader reader = comand.ExecuteReader())
                        {
                            // An empty result makes the reader access throw, and the catch below
                            // treats that as not found.
                            reader.Read();
                            txbCodFornecedor.Text = reader[0].ToString();
                            txbFornecedor.Text = reader[1].ToString();
                        }
                    }
                    catch (Exception)
                    {
                        txbFornecedor.Focus();
                        txbCodFornecedor.Text = "";
                        txbFornecedor.Text = "";
                        MessageBox.Show("Registro Não Encontrado !!!", "Aviso", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                        txbFornecedor.Focus();
                    }
                }
                else
                {
                    conn.desconectar();
                    string stringsql = "SELECT Codigo, Nome FROM Fornecedor WHERE Inativo = 'N' and nome like @Nome";
                    System.Data.SqlClient.SqlCommand comand = new System.Data.SqlClient.SqlCommand(stringsql, conn.conectar());
                    comand.Parameters.AddWithValue("@Nome", "%" + txbFornecedor.Text + "%");
                    conn.conectar();
                    System.Data.SqlClient.SqlDataReader dr = comand.ExecuteReader();
                    if (!dr.HasRows)
                    {
                        MessageBox.Show("Registro não encontrado!", "Aviso", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                        txbFornecedor.Text = "";
                        txbCodFornecedor.Text = "";
                        conn.desconectar();
                        txbFornecedor.Focus();
                        return;
                    }
                    else
                    {
                        // Codes are converted to int here, so the single-match case stores the
                        // supplier code as its integer text.
                        int cont = 0, cod = 0;
                        string nome = "";
                        while (dr.Read())
                        {
                            cod = Convert.ToInt32(dr[0].ToString());
                            nome = dr[1].ToString();
                            cont = cont + 1;
                        }
                        if (cont != 1)
                        {
                            conn.desconectar();
                            parametros.codigo = 0;
                            parametros.pesquisa = txbFornecedor.Text;
                            PesquisaFornecedor pesquisa = new PesquisaFornecedor();
                            pesquisa.ShowDialog();
                            if (parametros.codigo != 0)
                            {
                                txbFornecedor.Text = parametros.pesquisa;
                                txbCodFornecedor.Text = parametros.codigo.ToString();
                            }
                            else txbFornecedor.Focus();
                        }
                        else
                        {
                            txbFornecedor.Text = nome;
                            txbCodFornecedor.Text = cod.ToString();
                        }

                    }
                }
                conn.desconectar();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Erro", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return;
            }
        }

        /// <summary>
        /// Same lookup pattern for PlanoContas, limited to codes whose three characters from
        /// position 9 do not compare equal to 0. Codes stay strings, so the dialog answers through
        /// parametros.codigoplanocontas, which is reset to "" beforehand; an empty result means
        /// nothing was picked.
        /// </summary>
        private void txbDescricaoPlanoContas_Leave(object sender, EventArgs e)
        {
            try
            {
                if (txbDescricaoPlanoContas.Text == "")
                {
                    txbCodPlanoContas.Text = "";
                    return;
                }
                else if (Char.IsDigit(txbDescricaoPlanoContas.Text[0]))
                {

                    try
                    {
                        conn.desconectar();

                        string stringsql = "SELECT Codigo, Descricao FROM PlanoContas WHERE SUBSTRING(Codigo, 9, 3) <> 0 and codigo = @Codigo";
                        System.Data.SqlClient.SqlCommand comand = new System.Data.SqlClient.SqlCommand(stringsql, conn.conectar());
                        comand.Parameters.AddWithValue("@Codigo", txbDescricaoPlanoContas.Text);
                        conn.conectar();
                        using (System.Data.IDataReader reader = comand.ExecuteReader())
                        {
                            // No row makes the following column read throw, which the catch
                            // reports as not found.
                            reader.Read();
                            txbCodPlanoContas.Text = reader[0].ToString();
                            txbDescricaoPlanoContas.Text = reader[1].ToString();
                        }
                    }
                    catch (Exception)
                    {
                        txbCodPlanoContas.Focus();
                        txbCodPlanoContas.Text = "";
                        txbDescricaoPlanoContas.Text = "";
                        MessageBox.Show("Registro Não Encontrado !!!", "Aviso", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                        txbDescricaoPlanoContas.Focus();
                    }
                }
                else
                {
                    conn.desconectar();
                    string stringsql = "SELECT Codigo, Descricao FROM PlanoContas WHERE SUBSTRING(Codigo, 9, 3) <> 0 and Descricao like @Descricao";
                    System.Data.SqlClient.SqlCommand comand = new System.Data.SqlClient.SqlCommand(stringsql, conn.conectar());
                    comand.Parameters.AddWithValue("@Descricao", "%" + txbDescricaoPlanoContas.Text + "%");
                    conn.conectar();
                    System.Data.SqlClient.SqlDataReader dr = comand.ExecuteReader();
                    if (!dr.HasRows)
                    {
                        MessageBox.Show("Registro não encontrado!", "Aviso", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                        txbDescricaoPlanoContas.Text = "";
                        txbCodPlanoContas.Text = "";
                        conn.desconectar();
                        txbDescricaoPlanoContas.Focus();
                        return;
                    }
                    else
                    {
                        // Unlike the other lookups, the code is kept as text and never converted
                        // to a number, since chart-of-accounts codes are compared as strings.
                        int cont = 0;
                        string cod = "";
                        string nome = "";
                        while (dr.Read())
                        {
                            cod = dr[0].ToString();
                            nome = dr[1].ToString();
                            cont = cont + 1;
                        }
                        if (cont != 1)
                        {
                            conn.desconectar();
                            parametros.codigoplanocontas = "";
                            parametros.pesquisa = txbDescricaoPlanoContas.Text;
                            PesquisaPlanoContas pesquisa = new PesquisaPlanoContas();
                            pesquisa.ShowDialog();
                            if (parametros.codigoplanocontas != "")
                            {
                                txbDescricaoPlanoContas.Text = parametros.pesquisa;
                                txbCodPlanoContas.Text = parametros.codigoplanocontas;
                            }
                            else txbDescricaoPlanoContas.Focus();
                        }
                        else
                        {
                            txbDescricaoPlanoContas.Text = nome;
                            txbCodPlanoContas.Text = cod;
                        }

                    }
                }
                conn.desconectar();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Erro", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return;
            }
        }

        /// <summary>
        /// Same lookup pattern for CentroCusto, with no inactive filter, so every cost center can
        /// be chosen. With several matches, PesquisaCentroCusto answers through parametros.codigo,
        /// and 0 means cancelled.
        /// </summary>
        private void txbDescricaoCentroCusto_Leave(object sender, EventArgs e)
        {
            try
            {
                if (txbDescricaoCentroCusto.Text == "")
                {
                    txbCodCentroCusto.Text = "";
                    return;
                }
                else if (Char.IsDigit(txbDescricaoCentroCusto.Text[0]))
                {

                    try
                    {
                        conn.desconectar();

                        string stringsql = "SELECT Codigo, Descricao FROM CentroCusto WHERE codigo = @Codigo";
                        System.Data.SqlClient.SqlCommand comand = new System.Data.SqlClient.SqlCommand(stringsql, conn.conectar());
                        comand.Parameters.AddWithValue("@Codigo", txbDescricaoCentroCusto.Text);
                        conn.conectar();
                        using (System.Data.IDataReader reader = comand.ExecuteReader())
                        {
                            // An empty result throws on the column read, and the catch clears both
                            // boxes.
                            reader.Read();
                            txbCodCentroCusto.Text = reader[0].ToString();
                            txbDescricaoCentroCusto.Text = reader[1].ToString();
                        }
                    }
                    catch (Exception)
                    {
                        txbCodCentroCusto.Focus();
                        txbCodCentroCusto.Text = "";
                        txbDescricaoCentroCusto.Text = "";
                        MessageBox.Show("Registro Não Encontrado !!!", "Aviso", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                        txbDescricaoCentroCusto.Focus();
                    }
                }
                else
                {
                    conn.desconectar();
                    string stringsql = "SELECT Codigo, Descricao FROM CentroCusto WHERE Descricao like @Descricao";
                    System.Data.SqlClient.SqlCommand comand = new System.Data.SqlClient.SqlCommand(stringsql, conn.conectar());
                    comand.Parameters.AddWithValue("@Descricao", "%" + txbDescricaoCentroCusto.Text + "%");
                    conn.conectar();
                    System.Data.SqlClient.SqlDataReader dr = comand.ExecuteReader();
                    if (!dr.HasRows)
                    {
                        MessageBox.Show("Registro não encontrado!", "Aviso", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                        txbDescricaoCentroCusto.Text = "";
                        txbCodCentroCusto.Text = "";
                        conn.desconectar();
                        txbDescricaoCentroCusto.Focus();
                        return;
                    }
                    else
                    {
                        // Cost-center codes are parsed as integers while counting matches; a
                        // non-numeric code would throw and reach the outer catch's error message.
                        int cont = 0, cod = 0;
                        string nome = "";
                        while (dr.Read())
                        {
                            cod = Convert.ToInt32(dr[0].ToString());
                            nome = dr[1].ToString();
                            cont = cont + 1;
                        }
                        if (cont != 1)
                        {
                            conn.desconectar();
                            parametros.codigo = 0;
                            parametros.pesquisa = txbDescricaoCentroCusto.Text;
                            PesquisaCentroCusto pesquisa = new PesquisaCentroCusto();
                            pesquisa.ShowDialog();
                            if (parametros.codigo != 0)
                            {
                                txbDescricaoCentroCusto.Text = parametros.pesquisa;
                                txbCodCentroCusto.Text = parametros.codigo.ToString();
                            }
                            else txbDescricaoCentroCusto.Focus();
                        }
                        else
                        {
                            txbDescricaoCentroCusto.Text = nome;
                            txbCodCentroCusto.Text = cod.ToString();
                        }

                    }
                }
                conn.desconectar();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Erro", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return;
            }
        }

        private void btnArqCertificadoBradesco_Click(object sender, EventArgs e)
        {
        }

        private void btnChavePrivadaBradesco_Click(object sender, EventArgs e)
        {

        }

        private void btnCertificadoBradesco_Click(object sender, EventArgs e)
        {

        }

        private void btnArquivoCertificadoSicredi_Click(object sender, EventArgs e)
        {

        }

        private void btnArquivoChavePrivadaSicredi_Click(object sender, EventArgs e)
        {

        }

        private void btnArquivoCertificadoSicoob_Click(object sender, EventArgs e)
        {

        }

        private void btnArquivoChavePrivadaSicoob_Click(object sender, EventArgs e)
        {

        }

        private void btnArquivoCertificadoPFXSantander_Click(object sender, EventArgs e)
        {

        }

        private void btnArquivoCertificadoPagSeguro_Click(object sender, EventArgs e)
        {

        }

        private void btnArquivoChavePrivadaPagSeguro_Click(object sender, EventArgs e)
        {

        }

        private void btnArquivoCertificadoItau_Click(object sender, EventArgs e)
        {

        }

        private void btnArquivoChavePrivadaItau_Click(object sender, EventArgs e)
        {

        }

        private void btnArquivoCertificadoInter_Click(object sender, EventArgs e)
        {

        }

        private void btnArquivoChavePrivadaInter_Click(object sender, EventArgs e)
        {

        }

        private void btnArquivoCertificadoGerenciaNet_Click(object sender, EventArgs e)
        {

        }

        private void btnArquivoPXFBancoBrasil_Click(object sender, EventArgs e)
        {

        }

        private void btnArquivoCertificadoBancoBrasil_Click(object sender, EventArgs e)
        {

        }

        private void btnArquivoChavePrivadaBancoBrasil_Click(object sender, EventArgs e)
        {

        }

        private void btnArquivoCeriticadoRootAilos_Click(object sender, EventArgs e)
        {

        }

        private void btnArquivoCertificadoAilos_Click(object sender, EventArgs e)
        {

        }

        private void btnArquivoChavePrivadaAilos_Click(object sender, EventArgs e)
        {

        }

        private void btnArquivoCertificadoMatera_Click(object sender, EventArgs e)
        {

        }

        private void btnArquivoChavePrivadaMatera_Click(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// An empty result from OpenFile means the dialog was cancelled, so the path already in the
        /// box is kept.
        /// </summary>
        private void btnArquivoCertificadoCielo_Click(object sender, EventArgs e)
        {
            var selecionado = OpenFile("Certificados (*.cer;*.crt;*.pem;*.pfx;*.p12)|*.cer;*.crt;*.pem;*.pfx;*.p12|Todos os Arquivos (*.*)|*.*");

            if (!string.IsNullOrEmpty(selecionado))
                txbArquvoCertificadoCielo.Text = selecionado;
        }

        /// <summary>
        /// Filters on key and PEM files, with an all-files fallback; cancelling keeps the current
        /// path.
        /// </summary>
        private void btnArquivoChavePrivadaCielo_Click(object sender, EventArgs e)
        {
            var selecionado = OpenFile("Chaves privadas (*.key;*.pem)|*.key;*.pem|Todos os Arquivos (*.*)|*.*");

            if (!string.IsNullOrEmpty(selecionado))
                txbChavePrivadaCielo.Text = selecionado;
        }

        /// <summary>
        /// Releases the PIX component created in the constructor when the form closes.
        /// </summary>
        private void CadPIX_FormClosing(object sender, FormClosingEventArgs e)
        {
            ACBrPIXCD.Dispose();
        }

        /// <summary>
        /// Bound to the Inter private-key "..." button in InitializeComponent; cancelling leaves
        /// the box unchanged.
        /// </summary>
        private void btnArquivoChavePrivadaInter_Click_1(object sender, EventArgs e)
        {
            var selecionado = OpenFile("Arquivos KEY (*.key)|*.key|Todos os Arquivos (*.*)|*.*");

            if (!string.IsNullOrEmpty(selecionado))
                txtArquivoChavePrivadaInter.Text = selecionado;
        }

        /// <summary>
        /// Bound to the Inter certificate "..." button; only a confirmed selection replaces the
        /// stored path.
        /// </summary>
        private void btnArquivoCertificadoInter_Click_1(object sender, EventArgs e)
        {
            var selecionado = OpenFile("Arquivos CER (*.cer)|*.cer|Todos os Arquivos (*.*)|*.*");

            if (!string.IsNullOrEmpty(selecionado))
                txtArquivoCertificadoInter.Text = selecionado;
        }

        /// <summary>
        /// Shows a single-file open dialog with the given filter, starting in the user's Personal
        /// folder, and returns the chosen full path, or string.Empty when the user does not
        /// confirm. The using block disposes the dialog on both paths.
        /// </summary>
        string OpenFile(string filtro)
        {
            /*Get path and file names*/
            using (var openFileDialog = new OpenFileDialog())
            {
                openFileDialog.Filter = filtro;
                openFileDialog.Title = "Selecionar arquivo";
                openFileDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                openFileDialog.Multiselect = false;

                if (openFileDialog.ShowDialog() == DialogResult.OK)
                {
                    return openFileDialog.FileName;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Bound to the C6 Bank private-key "..." button; a cancelled dialog returns an empty
        /// string and changes nothing.
        /// </summary>
        private void btnArquivoChavePrivadaC6Bank_Click(object sender, System.EventArgs e)
        {
            var selecionado = OpenFile("Arquivos KEY (*.key)|*.key|Todos os Arquivos (*.*)|*.*");

            if (!string.IsNullOrEmpty(selecionado))
                txtArquivoChavePrivadaC6Bank.Text = selecionado;
        }

        /// <summary>
        /// Bound to the C6 Bank certificate "..." button, with the same cancel rule.
        /// </summary>
        private void btnArquivoCertificadoC6Bank_Click(object sender, System.EventArgs e)
        {
            var selecionado = OpenFile("Arquivos CER (*.cer)|*.cer|Todos os Arquivos (*.*)|*.*");

            if (!string.IsNullOrEmpty(selecionado))
                txtArquivoCertificadoC6Bank.Text = selecionado;
        }

        /// <summary>
        /// Disposes the designer container when called from Dispose(); the PIX component is not
        /// disposed here but in CadPIX_FormClosing.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates and lays out the controls and wires the events. The toolbar buttons share
        /// handlers with the menu items: Gravar with Salvar, Buscar with Localizar, Excluir with
        /// Excluir. The menu strip is hidden; its items carry the F3, F2 and F6 shortcut keys shown
        /// in the status strip. KeyPreview lets CadPIX_KeyDown see keys before the focused control.
        /// The fee, plan, cost-center and supplier code boxes are disabled, so they are filled only
        /// by the lookups. The provider tabs are not linked to the cmbPSP selection.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CadPIX));
            toolLimpar = new ToolStripButton();
            toolBuscar = new ToolStripButton();
            toolGravar = new ToolStripButton();
            toolStrip1 = new ToolStrip();
            toolExcluir = new ToolStripButton();
            txbDescricao = new TextBox();
            label8 = new Label();
            menuStrip1 = new MenuStrip();
            menuToolStripMenuItem = new ToolStripMenuItem();
            salvarToolStripMenuItem = new ToolStripMenuItem();
            excluirToolStripMenuItem = new ToolStripMenuItem();
            clienteToolStripMenuItem = new ToolStripMenuItem();
            sairToolStripMenuItem = new ToolStripMenuItem();
            txbCodigo = new TextBox();
            label6 = new Label();
            txbCodConta = new TextBox();
            txbNomeConta = new TextBox();
            label3 = new Label();
            button16 = new Button();
            panel3 = new Panel();
            label13 = new Label();
            statusStrip1 = new StatusStrip();
            toolStripStatusLabel1 = new ToolStripStatusLabel();
            toolStripStatusLabel6 = new ToolStripStatusLabel();
            toolStripStatusLabel2 = new ToolStripStatusLabel();
            toolStripStatusLabel7 = new ToolStripStatusLabel();
            toolStripStatusLabel3 = new ToolStripStatusLabel();
            toolStripStatusLabel8 = new ToolStripStatusLabel();
            toolStripStatusLabel4 = new ToolStripStatusLabel();
            toolStripStatusLabel5 = new ToolStripStatusLabel();
            toolUsuariodata = new ToolStripStatusLabel();
            label7 = new Label();
            button1 = new Button();
            label10 = new Label();
            txbCodFornecedor = new TextBox();
            txbFornecedor = new TextBox();
            button3 = new Button();
            txbDescricaoCentroCusto = new TextBox();
            label15 = new Label();
            txbCodCentroCusto = new TextBox();
            button2 = new Button();
            txbDescricaoPlanoContas = new TextBox();
            label9 = new Label();
            txbCodPlanoContas = new TextBox();
            groupBox1 = new GroupBox();
            txbTaxa = new txtValor();
            groupBox10 = new GroupBox();
            chkInativo = new CheckBox();
            cmbPSP = new ComboBox();
            label4 = new Label();
            tabControl5 = new TabControl();
            tabPage11 = new TabPage();
            txtScopesInter = new TextBox();
            label95 = new Label();
            btnArquivoCertificadoInter = new Button();
            txtArquivoCertificadoInter = new TextBox();
            label56 = new Label();
            btnArquivoChavePrivadaInter = new Button();
            txtArquivoChavePrivadaInter = new TextBox();
            label57 = new Label();
            txtClientSecretInter = new TextBox();
            label58 = new Label();
            txtClientIDInter = new TextBox();
            label59 = new Label();
            txtChavePIXInter = new TextBox();
            label60 = new Label();
            tabPage1 = new TabPage();
            txtSecretKeyHMACAppLess = new TextBox();
            label146 = new Label();
            txtScopesAppLess = new TextBox();
            label143 = new Label();
            txtClientSecretAppLess = new TextBox();
            label144 = new Label();
            txtClientIDAppLess = new TextBox();
            label145 = new Label();
            tabPage2 = new TabPage();
            txtScopesC6Bank = new TextBox();
            label72 = new Label();
            btnArquivoCertificadoC6Bank = new Button();
            txtArquivoCertificadoC6Bank = new TextBox();
            label73 = new Label();
            btnArquivoChavePrivadaC6Bank = new Button();
            txtArquivoChavePrivadaC6Bank = new TextBox();
            label74 = new Label();
            txtClientSecretC6Bank = new TextBox();
            label75 = new Label();
            txtClientIDC6Bank = new TextBox();
            label76 = new Label();
            txtChavePIXC6Bank = new TextBox();
            label77 = new Label();
            tabPagBank = new TabPage();
            txbTokenPagBank = new TextBox();
            label2 = new Label();
            tabSicredi = new TabPage();
            txtArquivoCertificadoSicredi = new TextBox();
            label24 = new Label();
            txtArquivoChavePrivadaSicredi = new TextBox();
            label23 = new Label();
            txtClientSecretSicredi = new TextBox();
            label19 = new Label();
            txtClientIDSicredi = new TextBox();
            label20 = new Label();
            txtChavePIXSicredi = new TextBox();
            label21 = new Label();
            label22 = new Label();
            cmbTipoChave = new ComboBox();
            tabCielo = new TabPage();
            txbArquvoCertificadoCielo = new TextBox();
            label1 = new Label();
            txbChavePrivadaCielo = new TextBox();
            label5 = new Label();
            txbClientSecretCielo = new TextBox();
            label11 = new Label();
            txbClientIDCielo = new TextBox();
            label12 = new Label();
            txbChavePIXCielo = new TextBox();
            label14 = new Label();
            toolStrip1.SuspendLayout();
            menuStrip1.SuspendLayout();
            panel3.SuspendLayout();
            statusStrip1.SuspendLayout();
            groupBox1.SuspendLayout();
            groupBox10.SuspendLayout();
            tabControl5.SuspendLayout();
            tabPage11.SuspendLayout();
            tabPage1.SuspendLayout();
            tabPage2.SuspendLayout();
            tabPagBank.SuspendLayout();
            tabSicredi.SuspendLayout();
            tabCielo.SuspendLayout();
            SuspendLayout();
            // 
            // toolLimpar
            // 
            toolLimpar.BackgroundImage = (Image)resources.GetObject("toolLimpar.BackgroundImage");
            toolLimpar.BackgroundImageLayout = ImageLayout.Zoom;
            toolLimpar.DisplayStyle = ToolStripItemDisplayStyle.None;
            toolLimpar.Image = (Image)resources.GetObject("toolLimpar.Image");
            toolLimpar.ImageTransparentColor = Color.Magenta;
            toolLimpar.Margin = new Padding(10, 1, 1, 1);
            toolLimpar.Name = "toolLimpar";
            toolLimpar.Size = new Size(23, 23);
            toolLimpar.Text = "toolStripButton4";
            toolLimpar.ToolTipText = "Limpar Tela";
            toolLimpar.Click += new EventHandler(toolLimpar_Click);
            // 
            // toolBuscar
            // 
            toolBuscar.BackgroundImage = (Image)resources.GetObject("toolBuscar.BackgroundImage");
            toolBuscar.BackgroundImageLayout = ImageLayout.Zoom;
            toolBuscar.DisplayStyle = ToolStripItemDisplayStyle.None;
            toolBuscar.Image = (Image)resources.GetObject("toolBuscar.Image");
            toolBuscar.ImageTransparentColor = Color.Magenta;
            toolBuscar.Margin = new Padding(10, 1, 1, 1);
            toolBuscar.Name = "toolBuscar";
            toolBuscar.Size = new Size(23, 23);
            toolBuscar.Text = "toolStripButton2";
            toolBuscar.ToolTipText = "Buscar";
            toolBuscar.Click += new EventHandler(clienteToolStripMenuItem_Click);
            // 
            // toolGravar
            // 
            toolGravar.BackgroundImage = (Image)resources.GetObject("toolGravar.BackgroundImage");
            toolGravar.BackgroundImageLayout = ImageLayout.Zoom;
            toolGravar.DisplayStyle = ToolStripItemDisplayStyle.None;
            toolGravar.Image = (Image)resources.GetObject("toolGravar.Image");
            toolGravar.ImageTransparentColor = Color.Magenta;
            toolGravar.Margin = new Padding(5, 1, 1, 1);
            toolGravar.Name = "toolGravar";
            toolGravar.Size = new Size(23, 23);
            toolGravar.Text = "toolStripButton1";
            toolGravar.ToolTipText = "Gravar";
            toolGravar.Click += new EventHandler(salvarToolStripMenuItem_Click);
            // 
            // toolStrip1
            // 
            toolStrip1.BackColor = Color.Transparent;
            toolStrip1.Dock = DockStyle.None;
            toolStrip1.ImageScalingSize = new Size(16, 17);
            toolStrip1.Items.AddRange(new ToolStripItem[] { toolGravar, toolBuscar, toolExcluir, toolLimpar });
            toolStrip1.Location = new Point(0, 0);
            toolStrip1.Name = "toolStrip1";
            toolStrip1.RenderMode = ToolStripRenderMode.Professional;
            toolStrip1.Size = new Size(143, 25);
            toolStrip1.TabIndex = 205;
            toolStrip1.Text = "toolStrip1";
            // 
            // toolExcluir
            // 
            toolExcluir.BackgroundImage = (Image)resources.GetObject("toolExcluir.BackgroundImage");
            toolExcluir.BackgroundImageLayout = ImageLayout.Zoom;
            toolExcluir.DisplayStyle = ToolStripItemDisplayStyle.None;
            toolExcluir.Image = (Image)resources.GetObject("toolExcluir.Image");
            toolExcluir.ImageTransparentColor = Color.Magenta;
            toolExcluir.Margin = new Padding(10, 1, 1, 1);
            toolExcluir.Name = "toolExcluir";
            toolExcluir.Size = new Size(23, 23);
            toolExcluir.Text = "toolStripButton3";
            toolExcluir.ToolTipText = "Excluir";
            toolExcluir.Click += new EventHandler(excluirToolStripMenuItem_Click);
            // 
            // txbDescricao
            // 
            txbDescricao.CharacterCasing = CharacterCasing.Upper;
            txbDescricao.Location = new Point(100, 62);
            txbDescricao.Name = "txbDescricao";
            txbDescricao.Size = new Size(228, 20);
            txbDescricao.TabIndex = 1;
            // 
            // label8
            // 
            label8.AutoSize = true;
            label8.Font = new Font("Microsoft Sans Serif", 8.25F);
            label8.Location = new Point(40, 65);
            label8.Name = "label8";
            label8.Size = new Size(55, 13);
            label8.TabIndex = 197;
            label8.Text = "Descrição";
            // 
            // menuStrip1
            // 
            menuStrip1.BackColor = SystemColors.GradientActiveCaption;
            menuStrip1.Items.AddRange(new ToolStripItem[] { menuToolStripMenuItem });
            menuStrip1.Location = new Point(0, 0);
            menuStrip1.Name = "menuStrip1";
            menuStrip1.Size = new Size(697, 24);
            menuStrip1.TabIndex = 196;
            menuStrip1.Text = "menuStrip1";
            menuStrip1.Visible = false;
            // 
            // menuToolStripMenuItem
            // 
            menuToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] { salvarToolStripMenuItem, excluirToolStripMenuItem, clienteToolStripMenuItem, sairToolStripMenuItem });
            menuToolStripMenuItem.MergeAction = MergeAction.Replace;
            menuToolStripMenuItem.Name = "menuToolStripMenuItem";
            menuToolStripMenuItem.Size = new Size(56, 20);
            menuToolStripMenuItem.Text = "Acesso";
            // 
            // salvarToolStripMenuItem
            // 
            salvarToolStripMenuItem.Name = "salvarToolStripMenuItem";
            salvarToolStripMenuItem.ShortcutKeys = Keys.F3;
            salvarToolStripMenuItem.Size = new Size(139, 22);
            salvarToolStripMenuItem.Text = "Salvar";
            salvarToolStripMenuItem.Click += new EventHandler(salvarToolStripMenuItem_Click);
            // 
            // excluirToolStripMenuItem
            // 
            excluirToolStripMenuItem.Name = "excluirToolStripMenuItem";
            excluirToolStripMenuItem.ShortcutKeys = Keys.F6;
            excluirToolStripMenuItem.Size = new Size(139, 22);
            excluirToolStripMenuItem.Text = "Excluir";
            excluirToolStripMenuItem.Click += new EventHandler(excluirToolStripMenuItem_Click);
            // 
            // clienteToolStripMenuItem
            // 
            clienteToolStripMenuItem.Name = "clienteToolStripMenuItem";
            clienteToolStripMenuItem.ShortcutKeys = Keys.F2;
            clienteToolStripMenuItem.Size = new Size(139, 22);
            clienteToolStripMenuItem.Text = "Localizar";
            clienteToolStripMenuItem.Click += new EventHandler(clienteToolStripMenuItem_Click);
            // 
            // sairToolStripMenuItem
            // 
            sairToolStripMenuItem.Name = "sairToolStripMenuItem";
            sairToolStripMenuItem.ShortcutKeys = Keys.F1;
            sairToolStripMenuItem.Size = new Size(139, 22);
            sairToolStripMenuItem.Text = "Sair";
            // 
            // txbCodigo
            // 
            txbCodigo.CharacterCasing = CharacterCasing.Upper;
            txbCodigo.Location = new Point(100, 36);
            txbCodigo.Name = "txbCodigo";
            txbCodigo.Size = new Size(75, 20);
            txbCodigo.TabIndex = 0;
            txbCodigo.KeyDown += new KeyEventHandler(txbCodigo_KeyDown);
            txbCodigo.Leave += new EventHandler(txbCodigo_Leave);
            // 
            // label6
            // 
            label6.AutoSize = true;
            label6.Font = new Font("Microsoft Sans Serif", 8.25F);
            label6.Location = new Point(55, 39);
            label6.Name = "label6";
            label6.Size = new Size(40, 13);
            label6.TabIndex = 194;
            label6.Text = "Código";
            // 
            // txbCodConta
            // 
            txbCodConta.BackColor = SystemColors.GradientActiveCaption;
            txbCodConta.CharacterCasing = CharacterCasing.Upper;
            txbCodConta.Enabled = false;
            txbCodConta.Location = new Point(100, 88);
            txbCodConta.Name = "txbCodConta";
            txbCodConta.Size = new Size(53, 20);
            txbCodConta.TabIndex = 207;
            // 
            // txbNomeConta
            // 
            txbNomeConta.BackColor = SystemColors.Window;
            txbNomeConta.CharacterCasing = CharacterCasing.Upper;
            txbNomeConta.Font = new Font("Microsoft Sans Serif", 8.25F);
            txbNomeConta.Location = new Point(153, 88);
            txbNomeConta.Name = "txbNomeConta";
            txbNomeConta.Size = new Size(175, 20);
            txbNomeConta.TabIndex = 2;
            txbNomeConta.KeyDown += new KeyEventHandler(txbNomeConta_KeyDown);
            txbNomeConta.Leave += new EventHandler(txbNomeConta_Leave);
            // 
            // label3
            // 
            label3.AutoSize = true;
            label3.BackColor = Color.Transparent;
            label3.ForeColor = Color.Black;
            label3.Location = new Point(60, 91);
            label3.Name = "label3";
            label3.Size = new Size(35, 13);
            label3.TabIndex = 208;
            label3.Text = "Conta";
            // 
            // button16
            // 
            button16.BackColor = Color.FromArgb(1, 150, 170);
            button16.ForeColor = SystemColors.ButtonHighlight;
            button16.Location = new Point(288, 88);
            button16.Name = "button16";
            button16.Size = new Size(40, 20);
            button16.TabIndex = 209;
            button16.Text = "CAD";
            button16.UseVisualStyleBackColor = false;
            button16.Click += new EventHandler(button16_Click);
            // 
            // panel3
            // 
            panel3.BackColor = Color.FromArgb(1, 150, 170);
            panel3.Controls.Add(label13);
            panel3.Dock = DockStyle.Right;
            panel3.Location = new Point(672, 0);
            panel3.Name = "panel3";
            panel3.Size = new Size(25, 548);
            panel3.TabIndex = 623;
            // 
            // label13
            // 
            label13.AutoSize = true;
            label13.Font = new Font("Century Gothic", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 204);
            label13.ForeColor = Color.White;
            label13.Location = new Point(5, 274);
            label13.Name = "label13";
            label13.Size = new Size(14, 48);
            label13.TabIndex = 1;
            label13.Text = "P\r\nI\r\nX";
            label13.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // statusStrip1
            // 
            statusStrip1.BackColor = Color.White;
            statusStrip1.Dock = DockStyle.None;
            statusStrip1.Items.AddRange(new ToolStripItem[] { toolStripStatusLabel1, toolStripStatusLabel6, toolStripStatusLabel2, toolStripStatusLabel7, toolStripStatusLabel3, toolStripStatusLabel8, toolStripStatusLabel4, toolStripStatusLabel5, toolUsuariodata });
            statusStrip1.Location = new Point(0, 522);
            statusStrip1.Name = "statusStrip1";
            statusStrip1.Size = new Size(276, 22);
            statusStrip1.TabIndex = 624;
            statusStrip1.Text = "statusStrip1";
            // 
            // toolStripStatusLabel1
            // 
            toolStripStatusLabel1.ForeColor = Color.Black;
            toolStripStatusLabel1.Name = "toolStripStatusLabel1";
            toolStripStatusLabel1.Size = new Size(53, 17);
            toolStripStatusLabel1.Text = "F3 Salvar";
            // 
            // toolStripStatusLabel6
            // 
            toolStripStatusLabel6.Name = "toolStripStatusLabel6";
            toolStripStatusLabel6.Size = new Size(10, 17);
            toolStripStatusLabel6.Text = "I";
            // 
            // toolStripStatusLabel2
            // 
            toolStripStatusLabel2.ForeColor = Color.Black;
            toolStripStatusLabel2.Name = "toolStripStatusLabel2";
            toolStripStatusLabel2.Size = new Size(57, 17);
            toolStripStatusLabel2.Text = "F2 Buscar";
            // 
            // toolStripStatusLabel7
            // 
            toolStripStatusLabel7.Name = "toolStripStatusLabel7";
            toolStripStatusLabel7.Size = new Size(10, 17);
            toolStripStatusLabel7.Text = "I";
            // 
            // toolStripStatusLabel3
            // 
            toolStripStatusLabel3.ForeColor = Color.Black;
            toolStripStatusLabel3.Name = "toolStripStatusLabel3";
            toolStripStatusLabel3.Size = new Size(50, 17);
            toolStripStatusLabel3.Text = "F6 Exluir";
            // 
            // toolStripStatusLabel8
            // 
            toolStripStatusLabel8.Name = "toolStripStatusLabel8";
            toolStripStatusLabel8.Size = new Size(10, 17);
            toolStripStatusLabel8.Text = "I";
            // 
            // toolStripStatusLabel4
            // 
            toolStripStatusLabel4.ForeColor = Color.Black;
            toolStripStatusLabel4.Name = "toolStripStatusLabel4";
            toolStripStatusLabel4.Size = new Size(49, 17);
            toolStripStatusLabel4.Text = "ESC Sair";
            // 
            // toolStripStatusLabel5
            // 
            toolStripStatusLabel5.Name = "toolStripStatusLabel5";
            toolStripStatusLabel5.Size = new Size(10, 17);
            toolStripStatusLabel5.Text = "I";
            // 
            // toolUsuariodata
            // 
            toolUsuariodata.Name = "toolUsuariodata";
            toolUsuariodata.Size = new Size(10, 17);
            toolUsuariodata.Text = ".";
            // 
            // label7
            // 
            label7.AutoSize = true;
            label7.Font = new Font("Microsoft Sans Serif", 8.25F);
            label7.Location = new Point(198, 10);
            label7.Name = "label7";
            label7.Size = new Size(42, 13);
            label7.TabIndex = 630;
            label7.Text = "Taxa %";
            // 
            // button1
            // 
            button1.BackColor = Color.FromArgb(1, 150, 170);
            button1.ForeColor = SystemColors.ButtonHighlight;
            button1.Location = new Point(285, 33);
            button1.Name = "button1";
            button1.Size = new Size(40, 20);
            button1.TabIndex = 641;
            button1.Text = "CAD";
            button1.UseVisualStyleBackColor = false;
            button1.Click += new EventHandler(button1_Click);
            // 
            // label10
            // 
            label10.AutoSize = true;
            label10.Font = new Font("Microsoft Sans Serif", 8.25F);
            label10.Location = new Point(5, 18);
            label10.Name = "label10";
            label10.Size = new Size(88, 13);
            label10.TabIndex = 642;
            label10.Text = "Fornecedor Taxa";
            // 
            // txbCodFornecedor
            // 
            txbCodFornecedor.BackColor = SystemColors.GradientActiveCaption;
            txbCodFornecedor.CharacterCasing = CharacterCasing.Upper;
            txbCodFornecedor.Enabled = false;
            txbCodFornecedor.Location = new Point(6, 34);
            txbCodFornecedor.Name = "txbCodFornecedor";
            txbCodFornecedor.Size = new Size(53, 20);
            txbCodFornecedor.TabIndex = 640;
            // 
            // txbFornecedor
            // 
            txbFornecedor.BackColor = SystemColors.Window;
            txbFornecedor.CharacterCasing = CharacterCasing.Upper;
            txbFornecedor.Font = new Font("Microsoft Sans Serif", 8.25F);
            txbFornecedor.Location = new Point(59, 34);
            txbFornecedor.Name = "txbFornecedor";
            txbFornecedor.Size = new Size(258, 20);
            txbFornecedor.TabIndex = 631;
            txbFornecedor.Leave += new EventHandler(txbFornecedor_Leave);
            // 
            // button3
            // 
            button3.BackColor = Color.FromArgb(1, 150, 170);
            button3.ForeColor = SystemColors.ButtonHighlight;
            button3.Location = new Point(285, 121);
            button3.Name = "button3";
            button3.Size = new Size(40, 20);
            button3.TabIndex = 637;
            button3.Text = "CAD";
            button3.UseVisualStyleBackColor = false;
            button3.Click += new EventHandler(button3_Click);
            // 
            // txbDescricaoCentroCusto
            // 
            txbDescricaoCentroCusto.BackColor = SystemColors.Window;
            txbDescricaoCentroCusto.CharacterCasing = CharacterCasing.Upper;
            txbDescricaoCentroCusto.Font = new Font("Microsoft Sans Serif", 8.25F);
            txbDescricaoCentroCusto.Location = new Point(58, 122);
            txbDescricaoCentroCusto.Name = "txbDescricaoCentroCusto";
            txbDescricaoCentroCusto.Size = new Size(259, 20);
            txbDescricaoCentroCusto.TabIndex = 633;
            txbDescricaoCentroCusto.Leave += new EventHandler(txbDescricaoCentroCusto_Leave);
            // 
            // label15
            // 
            label15.AutoSize = true;
            label15.Font = new Font("Microsoft Sans Serif", 8.25F);
            label15.Location = new Point(4, 106);
            label15.Name = "label15";
            label15.Size = new Size(95, 13);
            label15.TabIndex = 639;
            label15.Text = "Centro Custo Taxa";
            // 
            // txbCodCentroCusto
            // 
            txbCodCentroCusto.BackColor = SystemColors.GradientActiveCaption;
            txbCodCentroCusto.CharacterCasing = CharacterCasing.Upper;
            txbCodCentroCusto.Enabled = false;
            txbCodCentroCusto.Location = new Point(6, 122);
            txbCodCentroCusto.Name = "txbCodCentroCusto";
            txbCodCentroCusto.Size = new Size(56, 20);
            txbCodCentroCusto.TabIndex = 638;
            // 
            // button2
            // 
            button2.BackColor = Color.FromArgb(1, 150, 170);
            button2.ForeColor = SystemColors.ButtonHighlight;
            button2.Location = new Point(285, 78);
            button2.Name = "button2";
            button2.Size = new Size(40, 20);
            button2.TabIndex = 634;
            button2.Text = "CAD";
            button2.UseVisualStyleBackColor = false;
            button2.Click += new EventHandler(button2_Click);
            // 
            // txbDescricaoPlanoContas
            // 
            txbDescricaoPlanoContas.BackColor = SystemColors.Window;
            txbDescricaoPlanoContas.CharacterCasing = CharacterCasing.Upper;
            txbDescricaoPlanoContas.Font = new Font("Microsoft Sans Serif", 8.25F);
            txbDescricaoPlanoContas.Location = new Point(87, 79);
            txbDescricaoPlanoContas.Name = "txbDescricaoPlanoContas";
            txbDescricaoPlanoContas.Size = new Size(230, 20);
            txbDescricaoPlanoContas.TabIndex = 632;
            txbDescricaoPlanoContas.Leave += new EventHandler(txbDescricaoPlanoContas_Leave);
            // 
            // label9
            // 
            label9.AutoSize = true;
            label9.Font = new Font("Microsoft Sans Serif", 8.25F);
            label9.Location = new Point(4, 62);
            label9.Name = "label9";
            label9.Size = new Size(112, 13);
            label9.TabIndex = 636;
            label9.Text = "Plano Contas da Taxa";
            // 
            // txbCodPlanoContas
            // 
            txbCodPlanoContas.BackColor = SystemColors.GradientActiveCaption;
            txbCodPlanoContas.CharacterCasing = CharacterCasing.Upper;
            txbCodPlanoContas.Enabled = false;
            txbCodPlanoContas.Location = new Point(6, 79);
            txbCodPlanoContas.Name = "txbCodPlanoContas";
            txbCodPlanoContas.Size = new Size(84, 20);
            txbCodPlanoContas.TabIndex = 635;
            // 
            // groupBox1
            // 
            groupBox1.Controls.Add(label7);
            groupBox1.Controls.Add(txbTaxa);
            groupBox1.Controls.Add(button3);
            groupBox1.Controls.Add(label10);
            groupBox1.Controls.Add(button1);
            groupBox1.Controls.Add(txbCodFornecedor);
            groupBox1.Controls.Add(txbFornecedor);
            groupBox1.Controls.Add(button2);
            groupBox1.Controls.Add(txbDescricaoCentroCusto);
            groupBox1.Controls.Add(label15);
            groupBox1.Controls.Add(txbCodPlanoContas);
            groupBox1.Controls.Add(txbCodCentroCusto);
            groupBox1.Controls.Add(label9);
            groupBox1.Controls.Add(txbDescricaoPlanoContas);
            groupBox1.Location = new Point(334, 12);
            groupBox1.Name = "groupBox1";
            groupBox1.Size = new Size(332, 148);
            groupBox1.TabIndex = 643;
            groupBox1.TabStop = false;
            groupBox1.Text = "Informações de Taxa";
            // 
            // txbTaxa
            // 
            txbTaxa.Location = new Point(246, 7);
            txbTaxa.Name = "txbTaxa";
            txbTaxa.Size = new Size(79, 20);
            txbTaxa.TabIndex = 629;
            txbTaxa.Text = "0,00";
            txbTaxa.Leave += new EventHandler(txbTaxa_Leave);
            // 
            // groupBox10
            // 
            groupBox10.Controls.Add(chkInativo);
            groupBox10.Location = new Point(221, 25);
            groupBox10.Name = "groupBox10";
            groupBox10.Size = new Size(107, 31);
            groupBox10.TabIndex = 628;
            groupBox10.TabStop = false;
            groupBox10.Text = "PIX Inativo";
            // 
            // chkInativo
            // 
            chkInativo.AutoSize = true;
            chkInativo.Location = new Point(14, 12);
            chkInativo.Name = "chkInativo";
            chkInativo.Size = new Size(43, 17);
            chkInativo.TabIndex = 0;
            chkInativo.Text = "Sim";
            chkInativo.UseVisualStyleBackColor = true;
            // 
            // cmbPSP
            // 
            cmbPSP.DropDownStyle = ComboBoxStyle.DropDownList;
            cmbPSP.FormattingEnabled = true;
            cmbPSP.Items.AddRange(new object[] { "", "Inter", "AppLess", "C6Bank", "MercadoPago", "PagBank", "Sicredi", "Cielo" });
            cmbPSP.Location = new Point(12, 168);
            cmbPSP.Name = "cmbPSP";
            cmbPSP.Size = new Size(192, 21);
            cmbPSP.TabIndex = 645;
            // 
            // label4
            // 
            label4.AutoSize = true;
            label4.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, 0);
            label4.Location = new Point(9, 152);
            label4.Name = "label4";
            label4.Size = new Size(31, 13);
            label4.TabIndex = 644;
            label4.Text = "PSP";
            // 
            // tabControl5
            // 
            tabControl5.Controls.Add(tabPage11);
            tabControl5.Controls.Add(tabPage1);
            tabControl5.Controls.Add(tabPage2);
            tabControl5.Controls.Add(tabPagBank);
            tabControl5.Controls.Add(tabSicredi);
            tabControl5.Controls.Add(tabCielo);
            tabControl5.Location = new Point(12, 195);
            tabControl5.Name = "tabControl5";
            tabControl5.SelectedIndex = 0;
            tabControl5.Size = new Size(654, 324);
            tabControl5.TabIndex = 652;
            // 
            // tabPage11
            // 
            tabPage11.Controls.Add(txtScopesInter);
            tabPage11.Controls.Add(label95);
            tabPage11.Controls.Add(btnArquivoCertificadoInter);
            tabPage11.Controls.Add(txtArquivoCertificadoInter);
            tabPage11.Controls.Add(label56);
            tabPage11.Controls.Add(btnArquivoChavePrivadaInter);
            tabPage11.Controls.Add(txtArquivoChavePrivadaInter);
            tabPage11.Controls.Add(label57);
            tabPage11.Controls.Add(txtClientSecretInter);
            tabPage11.Controls.Add(label58);
            tabPage11.Controls.Add(txtClientIDInter);
            tabPage11.Controls.Add(label59);
            tabPage11.Controls.Add(txtChavePIXInter);
            tabPage11.Controls.Add(label60);
            tabPage11.Location = new Point(4, 22);
            tabPage11.Name = "tabPage11";
            tabPage11.Padding = new Padding(3);
            tabPage11.Size = new Size(646, 298);
            tabPage11.TabIndex = 8;
            tabPage11.Text = "Inter";
            tabPage11.UseVisualStyleBackColor = true;
            // 
            // txtScopesInter
            // 
            txtScopesInter.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            txtScopesInter.Location = new Point(6, 269);
            txtScopesInter.Name = "txtScopesInter";
            txtScopesInter.Size = new Size(389, 20);
            txtScopesInter.TabIndex = 131;
            // 
            // label95
            // 
            label95.AutoSize = true;
            label95.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, 0);
            label95.Location = new Point(4, 252);
            label95.Name = "label95";
            label95.Size = new Size(49, 13);
            label95.TabIndex = 130;
            label95.Text = "Scopes";
            // 
            // btnArquivoCertificadoInter
            // 
            btnArquivoCertificadoInter.Location = new Point(369, 213);
            btnArquivoCertificadoInter.Name = "btnArquivoCertificadoInter";
            btnArquivoCertificadoInter.Size = new Size(26, 23);
            btnArquivoCertificadoInter.TabIndex = 99;
            btnArquivoCertificadoInter.Text = "...";
            btnArquivoCertificadoInter.UseVisualStyleBackColor = true;
            btnArquivoCertificadoInter.Click += new EventHandler(btnArquivoCertificadoInter_Click_1);
            // 
            // txtArquivoCertificadoInter
            // 
            txtArquivoCertificadoInter.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            txtArquivoCertificadoInter.Location = new Point(6, 216);
            txtArquivoCertificadoInter.Name = "txtArquivoCertificadoInter";
            txtArquivoCertificadoInter.Size = new Size(357, 20);
            txtArquivoCertificadoInter.TabIndex = 98;
            // 
            // label56
            // 
            label56.AutoSize = true;
            label56.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, 0);
            label56.Location = new Point(3, 200);
            label56.Name = "label56";
            label56.Size = new Size(115, 13);
            label56.TabIndex = 97;
            label56.Text = "Arquivo Certificado";
            // 
            // btnArquivoChavePrivadaInter
            // 
            btnArquivoChavePrivadaInter.Location = new Point(369, 163);
            btnArquivoChavePrivadaInter.Name = "btnArquivoChavePrivadaInter";
            btnArquivoChavePrivadaInter.Size = new Size(26, 23);
            btnArquivoChavePrivadaInter.TabIndex = 96;
            btnArquivoChavePrivadaInter.Text = "...";
            btnArquivoChavePrivadaInter.UseVisualStyleBackColor = true;
            btnArquivoChavePrivadaInter.Click += new EventHandler(btnArquivoChavePrivadaInter_Click_1);
            // 
            // txtArquivoChavePrivadaInter
            // 
            txtArquivoChavePrivadaInter.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            txtArquivoChavePrivadaInter.Location = new Point(6, 166);
            txtArquivoChavePrivadaInter.Name = "txtArquivoChavePrivadaInter";
            txtArquivoChavePrivadaInter.Size = new Size(357, 20);
            txtArquivoChavePrivadaInter.TabIndex = 95;
            // 
            // label57
            // 
            label57.AutoSize = true;
            label57.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, 0);
            label57.Location = new Point(3, 150);
            label57.Name = "label57";
            label57.Size = new Size(137, 13);
            label57.TabIndex = 94;
            label57.Text = "Arquivo Chave Privada";
            // 
            // txtClientSecretInter
            // 
            txtClientSecretInter.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            txtClientSecretInter.Location = new Point(6, 119);
            txtClientSecretInter.Name = "txtClientSecretInter";
            txtClientSecretInter.Size = new Size(389, 20);
            txtClientSecretInter.TabIndex = 93;
            // 
            // label58
            // 
            label58.AutoSize = true;
            label58.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, 0);
            label58.Location = new Point(3, 103);
            label58.Name = "label58";
            label58.Size = new Size(80, 13);
            label58.TabIndex = 92;
            label58.Text = "Client Secret";
            // 
            // txtClientIDInter
            // 
            txtClientIDInter.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            txtClientIDInter.Location = new Point(6, 71);
            txtClientIDInter.Name = "txtClientIDInter";
            txtClientIDInter.Size = new Size(389, 20);
            txtClientIDInter.TabIndex = 91;
            // 
            // label59
            // 
            label59.AutoSize = true;
            label59.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, 0);
            label59.Location = new Point(3, 55);
            label59.Name = "label59";
            label59.Size = new Size(56, 13);
            label59.TabIndex = 90;
            label59.Text = "Client ID";
            // 
            // txtChavePIXInter
            // 
            txtChavePIXInter.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            txtChavePIXInter.Location = new Point(6, 26);
            txtChavePIXInter.MaxLength = 150;
            txtChavePIXInter.Name = "txtChavePIXInter";
            txtChavePIXInter.Size = new Size(389, 20);
            txtChavePIXInter.TabIndex = 89;
            // 
            // label60
            // 
            label60.AutoSize = true;
            label60.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, 0);
            label60.Location = new Point(3, 10);
            label60.Name = "label60";
            label60.Size = new Size(67, 13);
            label60.TabIndex = 88;
            label60.Text = "Chave PIX";
            // 
            // tabPage1
            // 
            tabPage1.Controls.Add(txtSecretKeyHMACAppLess);
            tabPage1.Controls.Add(label146);
            tabPage1.Controls.Add(txtScopesAppLess);
            tabPage1.Controls.Add(label143);
            tabPage1.Controls.Add(txtClientSecretAppLess);
            tabPage1.Controls.Add(label144);
            tabPage1.Controls.Add(txtClientIDAppLess);
            tabPage1.Controls.Add(label145);
            tabPage1.Location = new Point(4, 22);
            tabPage1.Name = "tabPage1";
            tabPage1.Padding = new Padding(3);
            tabPage1.Size = new Size(646, 298);
            tabPage1.TabIndex = 9;
            tabPage1.Text = "AppLess";
            tabPage1.UseVisualStyleBackColor = true;
            // 
            // txtSecretKeyHMACAppLess
            // 
            txtSecretKeyHMACAppLess.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            txtSecretKeyHMACAppLess.Location = new Point(19, 132);
            txtSecretKeyHMACAppLess.Name = "txtSecretKeyHMACAppLess";
            txtSecretKeyHMACAppLess.Size = new Size(389, 20);
            txtSecretKeyHMACAppLess.TabIndex = 147;
            // 
            // label146
            // 
            label146.AutoSize = true;
            label146.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, 0);
            label146.Location = new Point(16, 115);
            label146.Name = "label146";
            label146.Size = new Size(108, 13);
            label146.TabIndex = 146;
            label146.Text = "Secret Key HMAC";
            // 
            // txtScopesAppLess
            // 
            txtScopesAppLess.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            txtScopesAppLess.Location = new Point(19, 177);
            txtScopesAppLess.Name = "txtScopesAppLess";
            txtScopesAppLess.Size = new Size(389, 20);
            txtScopesAppLess.TabIndex = 145;
            // 
            // label143
            // 
            label143.AutoSize = true;
            label143.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, 0);
            label143.Location = new Point(17, 160);
            label143.Name = "label143";
            label143.Size = new Size(49, 13);
            label143.TabIndex = 144;
            label143.Text = "Scopes";
            // 
            // txtClientSecretAppLess
            // 
            txtClientSecretAppLess.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            txtClientSecretAppLess.Location = new Point(19, 84);
            txtClientSecretAppLess.Name = "txtClientSecretAppLess";
            txtClientSecretAppLess.Size = new Size(389, 20);
            txtClientSecretAppLess.TabIndex = 143;
            // 
            // label144
            // 
            label144.AutoSize = true;
            label144.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, 0);
            label144.Location = new Point(16, 67);
            label144.Name = "label144";
            label144.Size = new Size(80, 13);
            label144.TabIndex = 142;
            label144.Text = "Client Secret";
            // 
            // txtClientIDAppLess
            // 
            txtClientIDAppLess.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            txtClientIDAppLess.Location = new Point(19, 36);
            txtClientIDAppLess.Name = "txtClientIDAppLess";
            txtClientIDAppLess.Size = new Size(389, 20);
            txtClientIDAppLess.TabIndex = 141;
            // 
            // label145
            // 
            label145.AutoSize = true;
            label145.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, 0);
            label145.Location = new Point(16, 19);
            label145.Name = "label145";
            label145.Size = new Size(56, 13);
            label145.TabIndex = 140;
            label145.Text = "Client ID";
            // 
            // tabPage2
            // 
            tabPage2.Controls.Add(txtScopesC6Bank);
            tabPage2.Controls.Add(label72);
            tabPage2.Controls.Add(btnArquivoCertificadoC6Bank);
            tabPage2.Controls.Add(txtArquivoCertificadoC6Bank);
            tabPage2.Controls.Add(label73);
            tabPage2.Controls.Add(btnArquivoChavePrivadaC6Bank);
            tabPage2.Controls.Add(txtArquivoChavePrivadaC6Bank);
            tabPage2.Controls.Add(label74);
            tabPage2.Controls.Add(txtClientSecretC6Bank);
            tabPage2.Controls.Add(label75);
            tabPage2.Controls.Add(txtClientIDC6Bank);
            tabPage2.Controls.Add(label76);
            tabPage2.Controls.Add(txtChavePIXC6Bank);
            tabPage2.Controls.Add(label77);
            tabPage2.Location = new Point(4, 22);
            tabPage2.Name = "tabPage2";
            tabPage2.Padding = new Padding(3);
            tabPage2.Size = new Size(646, 298);
            tabPage2.TabIndex = 10;
            tabPage2.Text = "C6 Bank";
            tabPage2.UseVisualStyleBackColor = true;
            // 
            // txtScopesC6Bank
            // 
            txtScopesC6Bank.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            txtScopesC6Bank.Location = new Point(9, 266);
            txtScopesC6Bank.Name = "txtScopesC6Bank";
            txtScopesC6Bank.Size = new Size(389, 20);
            txtScopesC6Bank.TabIndex = 145;
            // 
            // label72
            // 
            label72.AutoSize = true;
            label72.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, 0);
            label72.Location = new Point(7, 248);
            label72.Name = "label72";
            label72.Size = new Size(49, 13);
            label72.TabIndex = 144;
            label72.Text = "Scopes";
            // 
            // btnArquivoCertificadoC6Bank
            // 
            btnArquivoCertificadoC6Bank.Location = new Point(372, 217);
            btnArquivoCertificadoC6Bank.Name = "btnArquivoCertificadoC6Bank";
            btnArquivoCertificadoC6Bank.Size = new Size(26, 23);
            btnArquivoCertificadoC6Bank.TabIndex = 143;
            btnArquivoCertificadoC6Bank.Text = "...";
            btnArquivoCertificadoC6Bank.UseVisualStyleBackColor = true;
            btnArquivoCertificadoC6Bank.Click += new EventHandler(btnArquivoCertificadoC6Bank_Click);
            // 
            // txtArquivoCertificadoC6Bank
            // 
            txtArquivoCertificadoC6Bank.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            txtArquivoCertificadoC6Bank.Location = new Point(9, 220);
            txtArquivoCertificadoC6Bank.Name = "txtArquivoCertificadoC6Bank";
            txtArquivoCertificadoC6Bank.Size = new Size(357, 20);
            txtArquivoCertificadoC6Bank.TabIndex = 142;
            // 
            // label73
            // 
            label73.AutoSize = true;
            label73.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, 0);
            label73.Location = new Point(6, 204);
            label73.Name = "label73";
            label73.Size = new Size(115, 13);
            label73.TabIndex = 141;
            label73.Text = "Arquivo Certificado";
            // 
            // btnArquivoChavePrivadaC6Bank
            // 
            btnArquivoChavePrivadaC6Bank.Location = new Point(372, 167);
            btnArquivoChavePrivadaC6Bank.Name = "btnArquivoChavePrivadaC6Bank";
            btnArquivoChavePrivadaC6Bank.Size = new Size(26, 23);
            btnArquivoChavePrivadaC6Bank.TabIndex = 140;
            btnArquivoChavePrivadaC6Bank.Text = "...";
            btnArquivoChavePrivadaC6Bank.UseVisualStyleBackColor = true;
            btnArquivoChavePrivadaC6Bank.Click += new EventHandler(btnArquivoChavePrivadaC6Bank_Click);
            // 
            // txtArquivoChavePrivadaC6Bank
            // 
            txtArquivoChavePrivadaC6Bank.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            txtArquivoChavePrivadaC6Bank.Location = new Point(9, 170);
            txtArquivoChavePrivadaC6Bank.Name = "txtArquivoChavePrivadaC6Bank";
            txtArquivoChavePrivadaC6Bank.Size = new Size(357, 20);
            txtArquivoChavePrivadaC6Bank.TabIndex = 139;
            // 
            // label74
            // 
            label74.AutoSize = true;
            label74.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, 0);
            label74.Location = new Point(6, 154);
            label74.Name = "label74";
            label74.Size = new Size(137, 13);
            label74.TabIndex = 138;
            label74.Text = "Arquivo Chave Privada";
            // 
            // txtClientSecretC6Bank
            // 
            txtClientSecretC6Bank.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            txtClientSecretC6Bank.Location = new Point(9, 123);
            txtClientSecretC6Bank.Name = "txtClientSecretC6Bank";
            txtClientSecretC6Bank.Size = new Size(389, 20);
            txtClientSecretC6Bank.TabIndex = 137;
            // 
            // label75
            // 
            label75.AutoSize = true;
            label75.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, 0);
            label75.Location = new Point(6, 107);
            label75.Name = "label75";
            label75.Size = new Size(80, 13);
            label75.TabIndex = 136;
            label75.Text = "Client Secret";
            // 
            // txtClientIDC6Bank
            // 
            txtClientIDC6Bank.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            txtClientIDC6Bank.Location = new Point(9, 75);
            txtClientIDC6Bank.Name = "txtClientIDC6Bank";
            txtClientIDC6Bank.Size = new Size(389, 20);
            txtClientIDC6Bank.TabIndex = 135;
            // 
            // label76
            // 
            label76.AutoSize = true;
            label76.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, 0);
            label76.Location = new Point(6, 59);
            label76.Name = "label76";
            label76.Size = new Size(56, 13);
            label76.TabIndex = 134;
            label76.Text = "Client ID";
            // 
            // txtChavePIXC6Bank
            // 
            txtChavePIXC6Bank.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            txtChavePIXC6Bank.Location = new Point(9, 30);
            txtChavePIXC6Bank.Name = "txtChavePIXC6Bank";
            txtChavePIXC6Bank.Size = new Size(389, 20);
            txtChavePIXC6Bank.TabIndex = 133;
            // 
            // label77
            // 
            label77.AutoSize = true;
            label77.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, 0);
            label77.Location = new Point(6, 14);
            label77.Name = "label77";
            label77.Size = new Size(67, 13);
            label77.TabIndex = 132;
            label77.Text = "Chave PIX";
            // 
            // tabPagBank
            // 
            tabPagBank.Controls.Add(txbTokenPagBank);
            tabPagBank.Controls.Add(label2);
            tabPagBank.Location = new Point(4, 22);
            tabPagBank.Name = "tabPagBank";
            tabPagBank.Padding = new Padding(3);
            tabPagBank.Size = new Size(646, 298);
            tabPagBank.TabIndex = 11;
            tabPagBank.Text = "PagBank";
            tabPagBank.UseVisualStyleBackColor = true;
            // 
            // txbTokenPagBank
            // 
            txbTokenPagBank.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            txbTokenPagBank.Location = new Point(19, 31);
            txbTokenPagBank.Name = "txbTokenPagBank";
            txbTokenPagBank.Size = new Size(389, 20);
            txbTokenPagBank.TabIndex = 139;
            // 
            // label2
            // 
            label2.AutoSize = true;
            label2.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, 0);
            label2.Location = new Point(16, 15);
            label2.Name = "label2";
            label2.Size = new Size(43, 13);
            label2.TabIndex = 138;
            label2.Text = "Token";
            // 
            // tabSicredi
            // 
            tabSicredi.Controls.Add(txtArquivoCertificadoSicredi);
            tabSicredi.Controls.Add(label24);
            tabSicredi.Controls.Add(txtArquivoChavePrivadaSicredi);
            tabSicredi.Controls.Add(label23);
            tabSicredi.Controls.Add(txtClientSecretSicredi);
            tabSicredi.Controls.Add(label19);
            tabSicredi.Controls.Add(txtClientIDSicredi);
            tabSicredi.Controls.Add(label20);
            tabSicredi.Controls.Add(txtChavePIXSicredi);
            tabSicredi.Controls.Add(label21);
            tabSicredi.Location = new Point(4, 22);
            tabSicredi.Name = "tabSicredi";
            tabSicredi.Padding = new Padding(3);
            tabSicredi.Size = new Size(646, 298);
            tabSicredi.TabIndex = 12;
            tabSicredi.Text = "Sicredi";
            tabSicredi.UseVisualStyleBackColor = true;
            // 
            // txtArquivoCertificadoSicredi
            // 
            txtArquivoCertificadoSicredi.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            txtArquivoCertificadoSicredi.Location = new Point(19, 215);
            txtArquivoCertificadoSicredi.Name = "txtArquivoCertificadoSicredi";
            txtArquivoCertificadoSicredi.Size = new Size(357, 20);
            txtArquivoCertificadoSicredi.TabIndex = 66;
            // 
            // label24
            // 
            label24.AutoSize = true;
            label24.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, 0);
            label24.Location = new Point(16, 199);
            label24.Name = "label24";
            label24.Size = new Size(115, 13);
            label24.TabIndex = 65;
            label24.Text = "Arquivo Certificado";
            // 
            // txtArquivoChavePrivadaSicredi
            // 
            txtArquivoChavePrivadaSicredi.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            txtArquivoChavePrivadaSicredi.Location = new Point(19, 165);
            txtArquivoChavePrivadaSicredi.Name = "txtArquivoChavePrivadaSicredi";
            txtArquivoChavePrivadaSicredi.Size = new Size(357, 20);
            txtArquivoChavePrivadaSicredi.TabIndex = 64;
            // 
            // label23
            // 
            label23.AutoSize = true;
            label23.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, 0);
            label23.Location = new Point(16, 149);
            label23.Name = "label23";
            label23.Size = new Size(137, 13);
            label23.TabIndex = 63;
            label23.Text = "Arquivo Chave Privada";
            // 
            // txtClientSecretSicredi
            // 
            txtClientSecretSicredi.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            txtClientSecretSicredi.Location = new Point(19, 118);
            txtClientSecretSicredi.Name = "txtClientSecretSicredi";
            txtClientSecretSicredi.Size = new Size(389, 20);
            txtClientSecretSicredi.TabIndex = 62;
            // 
            // label19
            // 
            label19.AutoSize = true;
            label19.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, 0);
            label19.Location = new Point(16, 102);
            label19.Name = "label19";
            label19.Size = new Size(80, 13);
            label19.TabIndex = 61;
            label19.Text = "Client Secret";
            // 
            // txtClientIDSicredi
            // 
            txtClientIDSicredi.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            txtClientIDSicredi.Location = new Point(19, 70);
            txtClientIDSicredi.Name = "txtClientIDSicredi";
            txtClientIDSicredi.Size = new Size(389, 20);
            txtClientIDSicredi.TabIndex = 60;
            // 
            // label20
            // 
            label20.AutoSize = true;
            label20.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, 0);
            label20.Location = new Point(16, 54);
            label20.Name = "label20";
            label20.Size = new Size(56, 13);
            label20.TabIndex = 59;
            label20.Text = "Client ID";
            // 
            // txtChavePIXSicredi
            // 
            txtChavePIXSicredi.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            txtChavePIXSicredi.Location = new Point(19, 25);
            txtChavePIXSicredi.Name = "txtChavePIXSicredi";
            txtChavePIXSicredi.Size = new Size(389, 20);
            txtChavePIXSicredi.TabIndex = 58;
            // 
            // label21
            // 
            label21.AutoSize = true;
            label21.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, 0);
            label21.Location = new Point(16, 9);
            label21.Name = "label21";
            label21.Size = new Size(67, 13);
            label21.TabIndex = 57;
            label21.Text = "Chave PIX";
            // 
            // label22
            // 
            label22.AutoSize = true;
            label22.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, 0);
            label22.Location = new Point(207, 150);
            label22.Name = "label22";
            label22.Size = new Size(72, 13);
            label22.TabIndex = 650;
            label22.Text = "Tipo Chave";
            // 
            // cmbTipoChave
            // 
            cmbTipoChave.DropDownStyle = ComboBoxStyle.DropDownList;
            cmbTipoChave.FormattingEnabled = true;
            cmbTipoChave.Items.AddRange(new object[] { "", "CPF", "CNPJ", "E-mail", "Telefone", "Aleatória" });
            cmbTipoChave.Location = new Point(210, 168);
            cmbTipoChave.Name = "cmbTipoChave";
            cmbTipoChave.Size = new Size(180, 21);
            cmbTipoChave.TabIndex = 651;
            // 
            // tabCielo
            // 
            tabCielo.Controls.Add(txbArquvoCertificadoCielo);
            tabCielo.Controls.Add(label1);
            tabCielo.Controls.Add(txbChavePrivadaCielo);
            tabCielo.Controls.Add(label5);
            tabCielo.Controls.Add(txbClientSecretCielo);
            tabCielo.Controls.Add(label11);
            tabCielo.Controls.Add(txbClientIDCielo);
            tabCielo.Controls.Add(label12);
            tabCielo.Controls.Add(txbChavePIXCielo);
            tabCielo.Controls.Add(label14);
            tabCielo.Location = new Point(4, 22);
            tabCielo.Name = "tabCielo";
            tabCielo.Padding = new Padding(3);
            tabCielo.Size = new Size(646, 298);
            tabCielo.TabIndex = 13;
            tabCielo.Text = "Cielo";
            tabCielo.UseVisualStyleBackColor = true;
            // 
            // txbArquvoCertificadoCielo
            // 
            txbArquvoCertificadoCielo.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            txbArquvoCertificadoCielo.Location = new Point(19, 220);
            txbArquvoCertificadoCielo.Name = "txbArquvoCertificadoCielo";
            txbArquvoCertificadoCielo.Size = new Size(357, 20);
            txbArquvoCertificadoCielo.TabIndex = 76;
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, 0);
            label1.Location = new Point(16, 204);
            label1.Name = "label1";
            label1.Size = new Size(115, 13);
            label1.TabIndex = 75;
            label1.Text = "Arquivo Certificado";
            // 
            // txbChavePrivadaCielo
            // 
            txbChavePrivadaCielo.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            txbChavePrivadaCielo.Location = new Point(19, 170);
            txbChavePrivadaCielo.Name = "txbChavePrivadaCielo";
            txbChavePrivadaCielo.Size = new Size(357, 20);
            txbChavePrivadaCielo.TabIndex = 74;
            // 
            // label5
            // 
            label5.AutoSize = true;
            label5.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, 0);
            label5.Location = new Point(16, 154);
            label5.Name = "label5";
            label5.Size = new Size(137, 13);
            label5.TabIndex = 73;
            label5.Text = "Arquivo Chave Privada";
            // 
            // txbClientSecretCielo
            // 
            txbClientSecretCielo.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            txbClientSecretCielo.Location = new Point(19, 123);
            txbClientSecretCielo.Name = "txbClientSecretCielo";
            txbClientSecretCielo.Size = new Size(389, 20);
            txbClientSecretCielo.TabIndex = 72;
            // 
            // label11
            // 
            label11.AutoSize = true;
            label11.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, 0);
            label11.Location = new Point(16, 107);
            label11.Name = "label11";
            label11.Size = new Size(80, 13);
            label11.TabIndex = 71;
            label11.Text = "Client Secret";
            // 
            // txbClientIDCielo
            // 
            txbClientIDCielo.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            txbClientIDCielo.Location = new Point(19, 75);
            txbClientIDCielo.Name = "txbClientIDCielo";
            txbClientIDCielo.Size = new Size(389, 20);
            txbClientIDCielo.TabIndex = 70;
            // 
            // label12
            // 
            label12.AutoSize = true;
            label12.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, 0);
            label12.Location = new Point(16, 59);
            label12.Name = "label12";
            label12.Size = new Size(56, 13);
            label12.TabIndex = 69;
            label12.Text = "Client ID";
            // 
            // txbChavePIXCielo
            // 
            txbChavePIXCielo.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            txbChavePIXCielo.Location = new Point(19, 30);
            txbChavePIXCielo.Name = "txbChavePIXCielo";
            txbChavePIXCielo.Size = new Size(389, 20);
            txbChavePIXCielo.TabIndex = 68;
            // 
            // label14
            // 
            label14.AutoSize = true;
            label14.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, 0);
            label14.Location = new Point(16, 14);
            label14.Name = "label14";
            label14.Size = new Size(67, 13);
            label14.TabIndex = 67;
            label14.Text = "Chave PIX";
            // 
            // CadPIX
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = Color.FromArgb(240, 254, 253);
            ClientSize = new Size(697, 548);
            Controls.Add(tabControl5);
            Controls.Add(cmbTipoChave);
            Controls.Add(label22);
            Controls.Add(cmbPSP);
            Controls.Add(label4);
            Controls.Add(statusStrip1);
            Controls.Add(panel3);
            Controls.Add(button16);
            Controls.Add(txbCodConta);
            Controls.Add(txbNomeConta);
            Controls.Add(label3);
            Controls.Add(toolStrip1);
            Controls.Add(groupBox10);
            Controls.Add(txbDescricao);
            Controls.Add(label8);
            Controls.Add(txbCodigo);
            Controls.Add(label6);
            Controls.Add(groupBox1);
            Controls.Add(menuStrip1);
            FormBorderStyle = FormBorderStyle.FixedSingle;
            Icon = (Icon)resources.GetObject("$this.Icon");
            KeyPreview = true;
            MaximizeBox = false;
            Name = "CadPIX";
            StartPosition = FormStartPosition.CenterScreen;
            Text = "Cadastro PIX";
            FormClosing += new FormClosingEventHandler(CadPIX_FormClosing);
            Load += new EventHandler(CadPIX_Load);
            KeyDown += new KeyEventHandler(CadPIX_KeyDown);
            KeyPress += new KeyPressEventHandler(CadPIX_KeyPress);
            toolStrip1.ResumeLayout(false);
            toolStrip1.PerformLayout();
            menuStrip1.ResumeLayout(false);
            menuStrip1.PerformLayout();
            panel3.ResumeLayout(false);
            panel3.PerformLayout();
            statusStrip1.ResumeLayout(false);
            statusStrip1.PerformLayout();
            groupBox1.ResumeLayout(false);
            groupBox1.PerformLayout();
            groupBox10.ResumeLayout(false);
            groupBox10.PerformLayout();
            tabControl5.ResumeLayout(false);
            tabPage11.ResumeLayout(false);
            tabPage11.PerformLayout();
            tabPage1.ResumeLayout(false);
            tabPage1.PerformLayout();
            tabPage2.ResumeLayout(false);
            tabPage2.PerformLayout();
            tabPagBank.ResumeLayout(false);
            tabPagBank.PerformLayout();
            tabSicredi.ResumeLayout(false);
            tabSicredi.PerformLayout();
            tabCielo.ResumeLayout(false);
            tabCielo.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
