/*
 * Windows Forms screen that takes a store through iFood authorization and keeps the result in the
 * IfoodConfiguracao row with Codigo = 1. The Load handler attaches the shared connection to the
 * reusable comando and fills the text boxes from that row. Generating a user code fills the URL,
 * code and verifier. The user then pastes the returned authorization code, and the token button
 * exchanges it for access and refresh tokens. gravar writes every text box back through comando
 * and reloads the row, so the screen shows what the database holds.
 */
using Ifood.Domain;
using Ifood.Service;
using MarketPlace;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.SqlClient;
using System.Drawing;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;



namespace Principal.Ifood
{
    public class ConfiguracaoIfood : Form
    {
        string _acconSelected { get; set; }
        string _anotaAiSelected { get; set; }
        string _anotaAiToken { get; set; }
        string _deliveryAppToken { get; set; }
        string _deliveryAppReferenceSelected { get; set; }
        string _deliveryDiretoReferenceSelected { get; set; }

        
        /// <summary>
        /// Designer container; Dispose releases it only when disposing and only if it was ever
        /// created.
        /// </summary>
        private IContainer components = null;
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        string _ifoodToken { get; set; }
        List<order> _ifoodOrders { get; set; }
        string _ifoodReferenceSelected { get; set; }
        string _gloriaToken { get; set; }

        string _goomerSelected { get; set; }

        string _meuCardapioAiToken { get; set; }
        string _meuCardapioAiSelected { get; set; }
        string _meuCardapioAiUltimoPedido { get; set; }

        string _superMenuToken { get; set; }
        string _superMenuReferenceSelected { get; set; }
        string _pedzap { get; set; }
        int _pedzapReferenceSelected { get; set; }

        string _rappiToken { get; set; }
        string _rappiSelected { get; set; }
        string _onPedidoToken { get; set; }
        string _onPedidoSelected { get; set; }

        string _cinddiToken { get; set; }
        string _cinddiSelected { get; set; }

        string _pedreiroDigitalReferenceSelected { get; set; }
        string _uberEatsSelected { get; set; }
        string _aiqfomeSelected { get; set; }
        string _epadocaSelected { get; set; }
        string _b2foodSelected { get; set; }
        string _b2FoodToken { get; set; }

        string _bigdimSelected { get; set; }
        string _bigdimToken { get; set; }
        string _americanasSelected { get; set; }
        string _servitSelected { get; set; }
        string _jotajaSelected { get; set; }

        string _queroDeliveryToken { get; set; }
        string _queroDeliveryPlaceId { get; set; }
        string _queroDeliverySelected { get; set; }

        int _woocommerceId { get; set; }
        string _multiPedidoId { get; set; }

        /// <summary>
        /// comando is shared by gravar across saves. Its Connection is assigned only in the Load
        /// handler, so gravar depends on the form having loaded first.
        /// </summary>
        Conexao conn = new Conexao();
        SqlCommand comando = new SqlCommand();
        /// <summary>
        /// The token handler declares its own local IfoodService, which hides this field inside
        /// that method.
        /// </summary>
        IfoodService ifoodService = new IfoodService();

        public ConfiguracaoIfood()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Client ID is checked before secret, and each failure returns before any field is
        /// cleared. Only the client ID is sent to UserCode, but the secret must still be filled in
        /// to get past validation.
        /// </summary>
        private void btnGerarUserCode_Click(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(txbClienteID.Text))
            {
                MessageBox.Show("Campo Client_ID Obrigatório");
                return;
            }
            else if (string.IsNullOrEmpty(txbClienteSecret.Text))
            {
                MessageBox.Show("Campo Client_Secret Obrigatório");
                return;
            }
            else
            {
                // Clearing first means a failed request leaves these four fields empty rather than
                // showing values from an earlier attempt.
                txbURL.Text = "";
                txbCode.Text = "";
                txbVerficadorAutorizacao.Text = "";
                txbAutorizacao.Text = "";

                IfoodService ifood = new IfoodService();
                var userCodeReturn = ifood.UserCode(txbClienteID.Text);

                if (userCodeReturn.Success)
                {
                    txbURL.Text = userCodeReturn.Result.verificationUrlComplete;
                    txbCode.Text = userCodeReturn.Result.userCode;
                    // The verifier lands in a disabled box and is sent later with the
                    // authorization code, so it must come from the same UserCode call as the code
                    // the user approved.
                    txbVerficadorAutorizacao.Text = userCodeReturn.Result.authorizationCodeVerifier;
                }
                else
                {
                    MessageBox.Show(userCodeReturn.Message);
                }
            }
        }

        private void salvarToolStripMenuItem_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Writes every authorization field and token from the text boxes into row 1. The server's
        /// getdate() sets the generation time, not the client clock. On any exception it
        /// disconnects, shows the error and returns before the success message.
        /// </summary>
        private void gravar()
        {
            try
            {
                // Resets the shared connection before comando, whose Connection was set in the
                // Load handler, runs.
                conn.desconectar();
                conn.conectar();

                string sql = "update IfoodConfiguracao set URL = @URL, Code = @Code" +
                    ", CodeAutorizacao = @CodeAutorizacao, CodeVerificador = @CodeVerificador" +
                    ", ClienteID = @ClienteID, ClienteSecret = @ClienteSecret, RefreshToken = @RefreshToken, Token = @Token, Validade = @Validade, " +
                    "DataHoraGeracaoToken = getdate() ";

                // ExecuteNonQuery's row count is not checked, so if row 1 does not exist nothing
                // is written and the success message still appears.
                sql = sql + " where Codigo = 1";

                comando.CommandText = sql;
                // comando is reused on every save. Without clearing, a second save would add the
                // same parameter names again and the command would fail.
                comando.Parameters.Clear();
                comando.Parameters.AddWithValue("@URL", txbURL.Text);
                comando.Parameters.AddWithValue("@Code", txbCode.Text);
                comando.Parameters.AddWithValue("@CodeAutorizacao", txbAutorizacao.Text);
                comando.Parameters.AddWithValue("@CodeVerificador", txbVerficadorAutorizacao.Text);
                comando.Parameters.AddWithValue("@ClienteID", txbClienteID.Text);
                comando.Parameters.AddWithValue("@ClienteSecret", txbClienteSecret.Text);
                comando.Parameters.AddWithValue("@RefreshToken", txbRefreshToken.Text);
                comando.Parameters.AddWithValue("@Token", txbToken.Text);
                // Validade is stored as the text box string, which the token handler fills with
                // the expires-in number as text.
                comando.Parameters.AddWithValue("@Validade", txbValidade.Text);
                comando.ExecuteNonQuery();

                conn.desconectar();
                // Shows the generation date the database just set.
                buscarConfiguracoes();
            }
            catch (Exception ex)
            {
                conn.desconectar();
                MessageBox.Show(ex.Message);
                return;
            }

            MessageBox.Show("Alteração Realizado com Sucesso!", "Cadastro", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>
        /// Must run before any save, because this is where comando gets its connection.
        /// </summary>
        private void ConfiguracaoIfood_Load(object sender, EventArgs e)
        {
            comando.Connection = conn.conectar();

            buscarConfiguracoes();
        }

        /// <summary>
        /// Reads row 1 into the text boxes. The generation time is built in SQL: style 103 gives
        /// day/month/year, and style 14 cut to VARCHAR(8) keeps hours:minutes:seconds and drops the
        /// milliseconds. Errors are shown in a message box and are not rethrown.
        /// </summary>
        private void buscarConfiguracoes()
        {
            try
            {
                conn.desconectar();
                string sql = "select URL, Code, CodeAutorizacao, CodeVerificador, RefreshToken, Token, Validade," +
                    " CONVERT(VARCHAR(10), DataHoraGeracaoToken, 103) + ' '  + convert(VARCHAR(8), DataHoraGeracaoToken, 14) as DataHoraGeracaoToken" +
                    " FROM IfoodConfiguracao WHERE Codigo = 1";
                SqlCommand cmd = new SqlCommand(sql, conn.conectar());
                conn.conectar();
                SqlCommand executar = new SqlCommand(sql, conn.conectar());
                conn.conectar();
                SqlDataReader reg = executar.ExecuteReader();

                // With no matching row, the text boxes keep whatever they already held. If several
                // rows matched, the last one read would win.
                if (reg.HasRows == true)
                {
                    while (reg.Read())
                    {
                        txbURL.Text = reg["URL"].ToString();
                        txbCode.Text = reg["Code"].ToString();
                        txbAutorizacao.Text = reg["CodeAutorizacao"].ToString();
                        txbVerficadorAutorizacao.Text = reg["CodeVerificador"].ToString();
                        txbRefreshToken.Text = reg["RefreshToken"].ToString();
                        txbToken.Text = reg["Token"].ToString();
                        txbValidade.Text = reg["Validade"].ToString();
                        txbDataGeracao.Text = reg["DataHoraGeracaoToken"].ToString();
                    }
                }
                reg.Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Exchanges the pasted authorization code for tokens and saves them through gravar. Only
        /// an empty authorization box is checked here; an empty client ID or verifier is passed to
        /// the service as is.
        /// </summary>
        private void btnGerarToken_Click(object sender, EventArgs e)
        {
            if (txbAutorizacao.Text == "")
            {
                MessageBox.Show("Insira a autorização para continuar!");
            }
            else
            {
                IfoodService ifoodService = new IfoodService();
                _ifoodOrders = new List<order>();
                try
                {
                        int i = 0;


                        if (i == 0)
                        {
                            bool refreshToken = false;
                        string refreshTokenLocal = "";
                        string accessToken = "";
                        int expiresIn = 0;

                        // A false refresh flag and an empty refresh token select the
                        // authorization-code exchange. The client ID, secret, authorization code
                        // and verifier come straight from the text boxes.
                        var tokenReturn = ifoodService.OathToken(refreshToken, txbClienteID.Text, txbClienteSecret.Text, txbAutorizacao.Text, txbVerficadorAutorizacao.Text, refreshTokenLocal);

                        if (tokenReturn.Success)
                        {
                            accessToken = tokenReturn.Result.accessToken;
                            refreshTokenLocal = tokenReturn.Result.refreshToken;
                            expiresIn = tokenReturn.Result.expiresIn;
                            
                        }
                        else
                        {
                            MessageBox.Show(tokenReturn.Message);
                            // A failed exchange shows the service message and returns, leaving the
                            // stored tokens untouched.
                            return;
                        }

                        // A successful response that carries an empty access token changes nothing
                        // and shows no message.
                        if (!string.IsNullOrEmpty(accessToken))
                        {
                            txbToken.Text = accessToken;
                            txbRefreshToken.Text = refreshTokenLocal;
                            txbValidade.Text = expiresIn.ToString();
                            gravar();
                        }
                    }

                    i++;

                    if (i >= 119)
                    {
                        i = 0;
                    }
                }
                catch (Exception ex)
                {
                    // The inner exception message, when present, replaces the outer one in the
                    // message box.
                    var error = ex.Message;
                    if (ex.InnerException != null)
                        error = ex.InnerException.Message;

                    MessageBox.Show(error);
                }

                
            }
        }

        /// <summary>
        /// Builds the layout and wires the Click handlers for both buttons and the Salvar item,
        /// plus the Load handler. txbClienteID and txbClienteSecret are disabled and prefilled, so
        /// the user cannot edit them. Of the text boxes, only URL and authorization code are
        /// editable. The menu strip is built but hidden.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(ConfiguracaoIfood));
            this.label13 = new Label();
            this.panel3 = new Panel();
            this.sairToolStripMenuItem = new ToolStripMenuItem();
            this.clienteToolStripMenuItem = new ToolStripMenuItem();
            this.excluirToolStripMenuItem = new ToolStripMenuItem();
            this.salvarToolStripMenuItem = new ToolStripMenuItem();
            this.menuToolStripMenuItem = new ToolStripMenuItem();
            this.label8 = new Label();
            this.menuStrip1 = new MenuStrip();
            this.txbClienteID = new TextBox();
            this.label1 = new Label();
            this.txbClienteSecret = new TextBox();
            this.label2 = new Label();
            this.txbCode = new TextBox();
            this.label3 = new Label();
            this.txbURL = new TextBox();
            this.label4 = new Label();
            this.txbAutorizacao = new TextBox();
            this.label5 = new Label();
            this.txbVerficadorAutorizacao = new TextBox();
            this.label6 = new Label();
            this.label7 = new Label();
            this.label9 = new Label();
            this.label10 = new Label();
            this.label11 = new Label();
            this.label12 = new Label();
            this.btnGerarUserCode = new ServicosWin.RJButton();
            this.label14 = new Label();
            this.txbRefreshToken = new TextBox();
            this.label15 = new Label();
            this.txbToken = new TextBox();
            this.btnGerarToken = new ServicosWin.RJButton();
            this.label16 = new Label();
            this.txbValidade = new TextBox();
            this.label17 = new Label();
            this.txbDataGeracao = new TextBox();
            this.panel3.SuspendLayout();
            this.menuStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // label13
            // 
            this.label13.AutoSize = true;
            this.label13.Font = new Font("Century Gothic", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(204)));
            this.label13.ForeColor = Color.White;
            this.label13.Location = new Point(3, 97);
            this.label13.Name = "label13";
            this.label13.Size = new Size(18, 80);
            this.label13.TabIndex = 1;
            this.label13.Text = "I\r\nF\r\nO\r\nO\r\nD";
            this.label13.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // panel3
            // 
            this.panel3.BackColor = Color.FromArgb(1, 150, 170);
            this.panel3.Controls.Add(this.label13);
            this.panel3.Dock = DockStyle.Right;
            this.panel3.Location = new Point(953, 0);
            this.panel3.Name = "panel3";
            this.panel3.Size = new Size(25, 357);
            this.panel3.TabIndex = 631;
            // 
            // sairToolStripMenuItem
            // 
            this.sairToolStripMenuItem.Name = "sairToolStripMenuItem";
            this.sairToolStripMenuItem.ShortcutKeys = Keys.F1;
            this.sairToolStripMenuItem.Size = new Size(139, 22);
            this.sairToolStripMenuItem.Text = "Sair";
            // 
            // clienteToolStripMenuItem
            // 
            this.clienteToolStripMenuItem.Name = "clienteToolStripMenuItem";
            this.clienteToolStripMenuItem.ShortcutKeys = Keys.F2;
            this.clienteToolStripMenuItem.Size = new Size(139, 22);
            this.clienteToolStripMenuItem.Text = "Localizar";
            // 
            // excluirToolStripMenuItem
            // 
            this.excluirToolStripMenuItem.Name = "excluirToolStripMenuItem";
            this.excluirToolStripMenuItem.ShortcutKeys = Keys.F6;
            this.excluirToolStripMenuItem.Size = new Size(139, 22);
            this.excluirToolStripMenuItem.Text = "Excluir";
            // 
            // salvarToolStripMenuItem
            // 
            this.salvarToolStripMenuItem.Name = "salvarToolStripMenuItem";
            this.salvarToolStripMenuItem.ShortcutKeys = Keys.F3;
            this.salvarToolStripMenuItem.Size = new Size(139, 22);
            this.salvarToolStripMenuItem.Text = "Salvar";
            this.salvarToolStripMenuItem.Click += new EventHandler(this.salvarToolStripMenuItem_Click);
            // 
            // menuToolStripMenuItem
            // 
            this.menuToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] {
            this.salvarToolStripMenuItem,
            this.excluirToolStripMenuItem,
            this.clienteToolStripMenuItem,
            this.sairToolStripMenuItem});
            this.menuToolStripMenuItem.MergeAction = MergeAction.Replace;
            this.menuToolStripMenuItem.Name = "menuToolStripMenuItem";
            this.menuToolStripMenuItem.Size = new Size(56, 20);
            this.menuToolStripMenuItem.Text = "Acesso";
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Font = new Font("Microsoft Sans Serif", 8.25F);
            this.label8.Location = new Point(146, 31);
            this.label8.Name = "label8";
            this.label8.Size = new Size(53, 13);
            this.label8.TabIndex = 628;
            this.label8.Text = "Cliente ID";
            // 
            // menuStrip1
            // 
            this.menuStrip1.BackColor = SystemColors.GradientActiveCaption;
            this.menuStrip1.Items.AddRange(new ToolStripItem[] {
            this.menuToolStripMenuItem});
            this.menuStrip1.Location = new Point(0, 0);
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.Size = new Size(978, 24);
            this.menuStrip1.TabIndex = 627;
            this.menuStrip1.Text = "menuStrip1";
            this.menuStrip1.Visible = false;
            // 
            // txbClienteID
            // 
            this.txbClienteID.Enabled = false;
            this.txbClienteID.Location = new Point(203, 25);
            this.txbClienteID.Name = "txbClienteID";
            this.txbClienteID.Size = new Size(312, 20);
            this.txbClienteID.TabIndex = 629;
            this.txbClienteID.Text = "YOUR_CLIENT_ID";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new Font("Microsoft Sans Serif", 8.25F);
            this.label1.Location = new Point(126, 57);
            this.label1.Name = "label1";
            this.label1.Size = new Size(73, 13);
            this.label1.TabIndex = 633;
            this.label1.Text = "Cliente Secret";
            // 
            // txbClienteSecret
            // 
            this.txbClienteSecret.Enabled = false;
            this.txbClienteSecret.Location = new Point(203, 51);
            this.txbClienteSecret.Name = "txbClienteSecret";
            this.txbClienteSecret.Size = new Size(312, 20);
            this.txbClienteSecret.TabIndex = 634;
            this.txbClienteSecret.Text = "YOUR_CLIENT_SECRET";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Font = new Font("Microsoft Sans Serif", 8.25F);
            this.label2.Location = new Point(167, 169);
            this.label2.Name = "label2";
            this.label2.Size = new Size(32, 13);
            this.label2.TabIndex = 638;
            this.label2.Text = "Code";
            // 
            // txbCode
            // 
            this.txbCode.Enabled = false;
            this.txbCode.Location = new Point(203, 163);
            this.txbCode.Name = "txbCode";
            this.txbCode.Size = new Size(312, 20);
            this.txbCode.TabIndex = 639;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Font = new Font("Microsoft Sans Serif", 8.25F);
            this.label3.Location = new Point(170, 143);
            this.label3.Name = "label3";
            this.label3.Size = new Size(29, 13);
            this.label3.TabIndex = 636;
            this.label3.Text = "URL";
            // 
            // txbURL
            // 
            this.txbURL.Location = new Point(203, 137);
            this.txbURL.Name = "txbURL";
            this.txbURL.Size = new Size(312, 20);
            this.txbURL.TabIndex = 637;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Font = new Font("Microsoft Sans Serif", 8.25F);
            this.label4.Location = new Point(93, 195);
            this.label4.Name = "label4";
            this.label4.Size = new Size(106, 13);
            this.label4.TabIndex = 640;
            this.label4.Text = "Code de Autorização";
            // 
            // txbAutorizacao
            // 
            this.txbAutorizacao.Location = new Point(203, 189);
            this.txbAutorizacao.Name = "txbAutorizacao";
            this.txbAutorizacao.Size = new Size(312, 20);
            this.txbAutorizacao.TabIndex = 641;
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Font = new Font("Microsoft Sans Serif", 8.25F);
            this.label5.Location = new Point(40, 221);
            this.label5.Name = "label5";
            this.label5.Size = new Size(159, 13);
            this.label5.TabIndex = 642;
            this.label5.Text = "Code Verificador de Autorização";
            // 
            // txbVerficadorAutorizacao
            // 
            this.txbVerficadorAutorizacao.Enabled = false;
            this.txbVerficadorAutorizacao.Location = new Point(203, 215);
            this.txbVerficadorAutorizacao.Name = "txbVerficadorAutorizacao";
            this.txbVerficadorAutorizacao.Size = new Size(312, 20);
            this.txbVerficadorAutorizacao.TabIndex = 643;
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Font = new Font("Microsoft Sans Serif", 8.25F);
            this.label6.Location = new Point(521, 28);
            this.label6.Name = "label6";
            this.label6.Size = new Size(150, 13);
            this.label6.TabIndex = 644;
            this.label6.Text = "Cliente ID fornecido pelo Ifood";
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Font = new Font("Microsoft Sans Serif", 8.25F);
            this.label7.Location = new Point(521, 54);
            this.label7.Name = "label7";
            this.label7.Size = new Size(170, 13);
            this.label7.TabIndex = 645;
            this.label7.Text = "Cliente Secret fornecido pelo Ifood";
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Font = new Font("Microsoft Sans Serif", 8.25F);
            this.label9.Location = new Point(521, 140);
            this.label9.Name = "label9";
            this.label9.Size = new Size(366, 13);
            this.label9.TabIndex = 646;
            this.label9.Text = "Url para enviar ao cliente, em seguida ele irá retornar o Code de Autorização";
            // 
            // label10
            // 
            this.label10.AutoSize = true;
            this.label10.Font = new Font("Microsoft Sans Serif", 8.25F);
            this.label10.Location = new Point(521, 166);
            this.label10.Name = "label10";
            this.label10.Size = new Size(403, 13);
            this.label10.TabIndex = 647;
            this.label10.Text = "Código que pode ser enviado para o cliente regirar e retornar o code de Autorização";
            // 
            // label11
            // 
            this.label11.AutoSize = true;
            this.label11.Font = new Font("Microsoft Sans Serif", 8.25F);
            this.label11.Location = new Point(521, 192);
            this.label11.Name = "label11";
            this.label11.Size = new Size(288, 13);
            this.label11.TabIndex = 648;
            this.label11.Text = "Informar o código retornado pelo cliente após dar permissão";
            // 
            // label12
            // 
            this.label12.AutoSize = true;
            this.label12.Font = new Font("Microsoft Sans Serif", 8.25F);
            this.label12.Location = new Point(521, 218);
            this.label12.Name = "label12";
            this.label12.Size = new Size(203, 13);
            this.label12.TabIndex = 649;
            this.label12.Text = "Código gerado automaticamente pela API";
            // 
            // btnGerarUserCode
            // 
            this.btnGerarUserCode.BackColor = Color.Teal;
            this.btnGerarUserCode.BackgroundColor = Color.Teal;
            this.btnGerarUserCode.BorderColor = Color.PaleVioletRed;
            this.btnGerarUserCode.BorderRadius = 0;
            this.btnGerarUserCode.BorderSize = 0;
            this.btnGerarUserCode.FlatAppearance.BorderSize = 0;
            this.btnGerarUserCode.FlatStyle = FlatStyle.Flat;
            this.btnGerarUserCode.ForeColor = Color.White;
            this.btnGerarUserCode.Location = new Point(203, 91);
            this.btnGerarUserCode.Name = "btnGerarUserCode";
            this.btnGerarUserCode.Size = new Size(150, 28);
            this.btnGerarUserCode.TabIndex = 635;
            this.btnGerarUserCode.Text = "Gerar User Code";
            this.btnGerarUserCode.TextColor = Color.White;
            this.btnGerarUserCode.UseVisualStyleBackColor = false;
            this.btnGerarUserCode.Click += new EventHandler(this.btnGerarUserCode_Click);
            // 
            // label14
            // 
            this.label14.AutoSize = true;
            this.label14.Font = new Font("Microsoft Sans Serif", 8.25F);
            this.label14.Location = new Point(120, 283);
            this.label14.Name = "label14";
            this.label14.Size = new Size(78, 13);
            this.label14.TabIndex = 650;
            this.label14.Text = "Refresh Token";
            // 
            // txbRefreshToken
            // 
            this.txbRefreshToken.Enabled = false;
            this.txbRefreshToken.Location = new Point(203, 277);
            this.txbRefreshToken.Name = "txbRefreshToken";
            this.txbRefreshToken.Size = new Size(312, 20);
            this.txbRefreshToken.TabIndex = 651;
            // 
            // label15
            // 
            this.label15.AutoSize = true;
            this.label15.Font = new Font("Microsoft Sans Serif", 8.25F);
            this.label15.Location = new Point(159, 306);
            this.label15.Name = "label15";
            this.label15.Size = new Size(38, 13);
            this.label15.TabIndex = 652;
            this.label15.Text = "Token";
            // 
            // txbToken
            // 
            this.txbToken.Enabled = false;
            this.txbToken.Location = new Point(203, 303);
            this.txbToken.Name = "txbToken";
            this.txbToken.Size = new Size(312, 20);
            this.txbToken.TabIndex = 653;
            // 
            // btnGerarToken
            // 
            this.btnGerarToken.BackColor = Color.Teal;
            this.btnGerarToken.BackgroundColor = Color.Teal;
            this.btnGerarToken.BorderColor = Color.PaleVioletRed;
            this.btnGerarToken.BorderRadius = 0;
            this.btnGerarToken.BorderSize = 0;
            this.btnGerarToken.FlatAppearance.BorderSize = 0;
            this.btnGerarToken.FlatStyle = FlatStyle.Flat;
            this.btnGerarToken.ForeColor = Color.White;
            this.btnGerarToken.Location = new Point(203, 243);
            this.btnGerarToken.Name = "btnGerarToken";
            this.btnGerarToken.Size = new Size(150, 28);
            this.btnGerarToken.TabIndex = 654;
            this.btnGerarToken.Text = "Gerar Token";
            this.btnGerarToken.TextColor = Color.White;
            this.btnGerarToken.UseVisualStyleBackColor = false;
            this.btnGerarToken.Click += new EventHandler(this.btnGerarToken_Click);
            // 
            // label16
            // 
            this.label16.AutoSize = true;
            this.label16.Font = new Font("Microsoft Sans Serif", 8.25F);
            this.label16.Location = new Point(551, 306);
            this.label16.Name = "label16";
            this.label16.Size = new Size(48, 13);
            this.label16.TabIndex = 655;
            this.label16.Text = "Validade";
            // 
            // txbValidade
            // 
            this.txbValidade.Enabled = false;
            this.txbValidade.Location = new Point(602, 303);
            this.txbValidade.Name = "txbValidade";
            this.txbValidade.Size = new Size(144, 20);
            this.txbValidade.TabIndex = 656;
            // 
            // label17
            // 
            this.label17.AutoSize = true;
            this.label17.Font = new Font("Microsoft Sans Serif", 8.25F);
            this.label17.Location = new Point(525, 279);
            this.label17.Name = "label17";
            this.label17.Size = new Size(74, 13);
            this.label17.TabIndex = 657;
            this.label17.Text = "Data Geração";
            // 
            // txbDataGeracao
            // 
            this.txbDataGeracao.Enabled = false;
            this.txbDataGeracao.Location = new Point(602, 276);
            this.txbDataGeracao.Name = "txbDataGeracao";
            this.txbDataGeracao.Size = new Size(144, 20);
            this.txbDataGeracao.TabIndex = 658;
            // 
            // ConfiguracaoIfood
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.FromArgb(240, 254, 253);
            this.ClientSize = new Size(978, 357);
            this.Controls.Add(this.label17);
            this.Controls.Add(this.txbDataGeracao);
            this.Controls.Add(this.label16);
            this.Controls.Add(this.txbValidade);
            this.Controls.Add(this.btnGerarToken);
            this.Controls.Add(this.label15);
            this.Controls.Add(this.txbToken);
            this.Controls.Add(this.label14);
            this.Controls.Add(this.txbRefreshToken);
            this.Controls.Add(this.label12);
            this.Controls.Add(this.label11);
            this.Controls.Add(this.label10);
            this.Controls.Add(this.label9);
            this.Controls.Add(this.label7);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.txbVerficadorAutorizacao);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.txbAutorizacao);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.txbCode);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.txbURL);
            this.Controls.Add(this.btnGerarUserCode);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.txbClienteSecret);
            this.Controls.Add(this.panel3);
            this.Controls.Add(this.label8);
            this.Controls.Add(this.txbClienteID);
            this.Controls.Add(this.menuStrip1);
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
            this.KeyPreview = true;
            this.Name = "ConfiguracaoIfood";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Configuração Ifood";
            this.Load += new EventHandler(this.ConfiguracaoIfood_Load);
            this.panel3.ResumeLayout(false);
            this.panel3.PerformLayout();
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// Control fields filled by InitializeComponent. The handlers read and write the txb
        /// fields, and the buttons trigger the authorization steps.
        /// </summary>
        private Label label13;
        private Panel panel3;
        private ToolStripMenuItem sairToolStripMenuItem;
        private ToolStripMenuItem clienteToolStripMenuItem;
        private ToolStripMenuItem excluirToolStripMenuItem;
        private ToolStripMenuItem salvarToolStripMenuItem;
        private ToolStripMenuItem menuToolStripMenuItem;
        private Label label8;
        private MenuStrip menuStrip1;
        private TextBox txbClienteID;
        private Label label1;
        private TextBox txbClienteSecret;
        private ServicosWin.RJButton btnGerarUserCode;
        private Label label2;
        private TextBox txbCode;
        private Label label3;
        private TextBox txbURL;
        private Label label4;
        private TextBox txbAutorizacao;
        private Label label5;
        private TextBox txbVerficadorAutorizacao;
        private Label label6;
        private Label label7;
        private Label label9;
        private Label label10;
        private Label label11;
        private Label label12;
        private Label label14;
        private TextBox txbRefreshToken;
        private Label label15;
        private TextBox txbToken;
        private ServicosWin.RJButton btnGerarToken;
        private Label label16;
        private TextBox txbValidade;
        private Label label17;
        private TextBox txbDataGeracao;
    }
}
