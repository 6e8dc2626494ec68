/*
 * Saves the product form to the database when its save menu item is clicked. An empty txbCodigo
 * inserts a new product; otherwise the product with that code is updated. Checks run first, in a
 * fixed order, and the first one that fails shows a message, usually moves focus to the control
 * involved, and stops. Writes then go through the shared conn object and the reused comando
 * command, with desconectar and conectar called around each statement. After the main Produto row,
 * the handler writes price and stock rows per company, EAN codes, the image and supplier links,
 * runs the label and discount steps, and clears the form through limpatela.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Drawing;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Security;
using System.Net.Sockets;
using System.Windows.Forms;
using System.Xml.Linq;
using System.Xml.Schema;
using System.Xml.Serialization;
using Microsoft.Win32;
using Principal.Classes;
using System.Net.Http;
using static Principal.Classes.DocumentosEletronicos;
using Principal.Aplicacoes;

namespace Principal
{
    public partial class Produto : Form
    {
        /// <summary>
        /// Both branches share the checks above the split on txbCodigo. A save that reaches the end
        /// of either branch also closes the form when entradaMercadoria is true. A return after the
        /// first SQL write does not undo the statements that already ran, because each one executes
        /// on its own.
        /// </summary>
        private void salvarToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Blank minimum stock, maximum stock and package quantity become "0,00". The later
            // comma-to-dot conversion then turns them into "0.00", so an empty string never
            // reaches the Produto or ProdutoEstoque statements. These three fields are rewritten
            // even when a later check stops the save, so the user sees the zeros afterwards.
            if (txbEstoqueMinimo.Text == "")
                txbEstoqueMinimo.Text = "0,00";
            if (txbEstoqueMaximo.Text == "")
                txbEstoqueMaximo.Text = "0,00";
            if (txbQuantidadeEmbalagem.Text == "")
                txbQuantidadeEmbalagem.Text = "0,00";


            // A filled NCM has its description filled in by campo.buscaDescricaoNCM before any
            // check runs. The fiscal checks below test whatever text that call leaves in
            // txbDescricaoNCM, so an NCM without a description can stop the save there.
            if (txbNCM.Text != "")
            {
                txbDescricaoNCM.Text = campo.buscaDescricaoNCM(txbNCM.Text);
            }
            // CEST is checked only by its length. Any non-empty text that is not exactly 7
            // characters stops the save, so 6 or 8 characters fail and 7 characters pass whatever
            // they contain. A blank CEST passes this check.
            if (txbCEST.Text != "")
            {
                if (txbCEST.Text.Length != 7)
                {
                    MessageBox.Show("CEST inválido ou faltando numeração, verifique!!!");
                    txbCEST.Focus();
                    return;
                }
            }
            // The required fields are checked in this order: description, section code and name,
            // cost price, sale price. Only the first blank one is reported; the general tab is
            // selected and focus moves to that field. These branches don't return, but the whole
            // save sits in the final else, so nothing is written and the form stays open.
            if (txbDescricao.Text == "")
            {
                MessageBox.Show("Descrição não pode ficar em branco!", "Cadastro", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                tabProduto.SelectedTab = tabGerais;
                txbDescricao.Focus();
            }
            else if (txbCodSecao.Text == "" || txbSecao.Text == "")
            {
                MessageBox.Show("Seção não pode ficar em branco!", "Cadastro", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                tabProduto.SelectedTab = tabGerais;
                txbSecao.Focus();
            }
            else if (txbPrecoCusto.Text == "")
            {
                MessageBox.Show("Preço não pode ficar em branco!", "Cadastro", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                tabProduto.SelectedTab = tabGerais;
                txbPrecoCusto.Focus();
            }
            else if (txbPrecoVenda.Text == "")
            {
                MessageBox.Show("Preço não pode ficar em branco!", "Cadastro", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                tabProduto.SelectedTab = tabGerais;
                txbPrecoVenda.Focus();
            }
            else
            {
                // The fiscal checks apply only when both obrigaDadosFiscais and emiteFiscal are
                // "S". In that case the NCM and its description must be filled, then the tax code
                // must be neither blank nor "0", then the unit must be filled. Unlike the
                // required-field chain above, each of these returns directly.
                if (obrigaDadosFiscais == "S")
                {
                    if ((emiteFiscal == "S" && txbNCM.Text == "") || ((emiteFiscal == "S" && txbDescricaoNCM.Text == "")))
                    {
                        MessageBox.Show("Quando emite fiscal, o NCM não pode ficar em branco!", "Cadastro", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                        tabProduto.SelectedTab = tabGerais;
                        txbNCM.Focus();
                        return;
                    }
                    if ((emiteFiscal == "S" && txbCodTributacao.Text == "") || ((emiteFiscal == "S" && txbDescricaoNCM.Text == "") || (emiteFiscal == "S" && txbCodTributacao.Text == "0")))
                    {
                        MessageBox.Show("Quando emite fiscal, a tributação não pode ficar em branco!", "Cadastro", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                        tabProduto.SelectedTab = tabGerais;
                        txbNomeTributacao.Focus();
                        return;
                    }
                    if (emiteFiscal == "S" && txbUnidade.Text == "")
                    {
                        MessageBox.Show("Quando emite fiscal, a unidade não pode ficar em branco!", "Cadastro", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                        tabProduto.SelectedTab = tabGerais;
                        txbUnidade.Focus();
                        return;
                    }
                }
                // An NCM other than "0" must exist in the NCM table. The stored description
                // overwrites txbDescricaoNCM, so a description typed by hand is replaced. If no
                // row is found, the save stops with an error. An NCM of "0" skips this lookup, and
                // a blank NCM never reaches it.
                if (txbNCM.Text != "")
                {
                    if (txbNCM.Text != "0")
                    {
                        conn.desconectar();
                        string ncm = "SELECT Descricao from NCM where NCM = @NCM";
                        SqlCommand cmd = new SqlCommand(ncm, conn.conectar());
                        cmd.Parameters.AddWithValue("@NCM", txbNCM.Text);
                        conn.conectar();
                        SqlDataReader dr = cmd.ExecuteReader();
                        if (dr.HasRows)
                        {
                            dr.Read();
                            txbDescricaoNCM.Text = dr["Descricao"].ToString();
                        }
                        else
                        {
                            MessageBox.Show("NCM não encontrado, verifique se o cadastro existe!!!", "Cadastro", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            conn.desconectar();
                            return;
                        }
                        conn.desconectar();
                    }
                }
                // Both prices are parsed as float using the current culture. Text that isn't a
                // number throws here, before any row is written, and nothing in this method
                // catches that exception.
                float precoCusto, precoVenda;
                precoCusto = float.Parse(txbPrecoCusto.Text);
                precoVenda = float.Parse(txbPrecoVenda.Text);
                // When the Consumer button check box is ticked, a Consumer description is
                // required. On failure the Consumer tab is selected so the user sees the empty
                // field.
                if (chkBotaoConsumer.Checked == true)
                {
                    if (txbDescricaoConsumer.Text == "")
                    {
                        MessageBox.Show("Descrição Consumer não pode ficar em branco quando escolhido botão Consumer!");
                        tabProduto.SelectedTab = tabConsumer;
                        txbDescricaoConsumer.Focus();
                        return;
                    }
                }
                // verRegistro serves only the duplicate-description checks in both branches. They
                // call buscaRegistro with the column, the table, the value and the code to
                // exclude.
                VericaRegistro verRegistro = new VericaRegistro();

                //Insere 
                if (txbCodigo.Text == "")
                {
                    // This is the insert branch, because txbCodigo is empty. verificaEANExiste
                    // gets the EAN and an empty code; a nonzero result is shown as the code of the
                    // product that already holds that EAN, and the save stops. The update branch
                    // passes its own code instead.
                    int buscaCodigoProduto = buscaProd.verificaEANExiste(txbEAN.Text, "");
                    if (buscaCodigoProduto != 0)
                    {
                        MessageBox.Show("EAN já existente para o produto " + buscaCodigoProduto);
                        return;
                    }
                    // Duplicate descriptions are refused only when pdPermiteDuplicarDescricao is
                    // "N". A true result from buscaRegistro stops the save before any write.
                    if (pdPermiteDuplicarDescricao == "N")
                    {
                        if (verRegistro.buscaRegistro("Descricao", "Produto", txbDescricao.Text, ""))
                        {
                            MessageBox.Show("Essa descrição de produto já existe no sistema!\n Será necessário verificar esse produto, ou\n alterar a descrição para gravar, verifique!", "Aviso", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            return;
                        }
                    }
                    // The promotion dates are parsed with the current culture and rewritten as
                    // year-month-day text for the price step. A blank date stays blank. This
                    // branch does not compare start and end; only the update branch does.
                    string dataIniPromocao = txbDataInicialPromocao.Text;
                    if (txbDataInicialPromocao.Text != "")
                    {
                        dataIniPromocao = DateTime.Parse(txbDataInicialPromocao.Text).ToString("yyyy-MM-dd");
                    }
                    string dataFimPromocao = txbDataFinalPromocao.Text;
                    if (txbDataFinalPromocao.Text != "")
                    {
                        dataFimPromocao = DateTime.Parse(txbDataFinalPromocao.Text).ToString("yyyy-MM-dd");
                    }

                    // Each numeric field is turned from display format into dot-decimal text. Dots
                    // are removed as thousands separators, then the comma becomes a dot:
                    // "1.234,56" becomes "1234,56" and then "1234.56". A dot is always read as a
                    // separator, so "12.5" becomes "125". Blank fields stay blank. The results are
                    // passed on as text.
                    string precoPromo = txbPrecoPromocao.Text;
                    precoPromo = precoPromo.Replace(".", "");
                    precoPromo = precoPromo.Replace(',', '.');
                    string precco = txbPrecoCusto.Text;
                    precco = precco.Replace(".", "");
                    precco = precco.Replace(',', '.');
                    string precvista = txbPrecoVenda.Text;
                    precvista = precvista.Replace(".", "");
                    precvista = precvista.Replace(',', '.');
                    string precvenda = txbPrecoPrazo.Text;
                    precvenda = precvenda.Replace(".", "");
                    precvenda = precvenda.Replace(',', '.');
                    string diferencaGelado = txbPrecoDiferenciaGelado.Text;
                    diferencaGelado = diferencaGelado.Replace(".", "");
                    diferencaGelado = diferencaGelado.Replace(',', '.');
                    string estoqueMin = txbEstoqueMinimo.Text;
                    estoqueMin = estoqueMin.Replace(".", "");
                    estoqueMin = estoqueMin.Replace(',', '.');
                    string estoqueMax = txbEstoqueMaximo.Text;
                    estoqueMax = estoqueMax.Replace(".", "");
                    estoqueMax = estoqueMax.Replace(',', '.');
                    string quantEmbalagem = txbQuantidadeEmbalagem.Text;
                    quantEmbalagem = quantEmbalagem.Replace(".", "");
                    quantEmbalagem = quantEmbalagem.Replace(',', '.');
                    // balanca, balP, balancacodigo and ativo are the flag values written to the
                    // Produto row. balancacodigo stays 0 for products that are not scale items.
                    string balanca = "";
                    string balP = "";
                    int balancacodigo = 0;
                    string ativo = "";

                    // A scale product needs a scale description before a scale code is chosen. If
                    // the description is blank, the save stops with focus on that field.
                    if (chkProdutoBalanca.Checked == true)
                    {
                        if (txbDescricaoBalanca.Text == "")
                        {
                            MessageBox.Show("Descricao da balança não pode ficar em branco!");
                            txbDescricaoBalanca.Focus();
                            return;
                        }
                        balanca = "S";
                        // With automatic codes (pdAlteraCodigoBalancaManual set to "N"), the next
                        // code is the highest CodigoBalanca in Produto plus one. A highest code of
                        // 41 gives 42, and a table with no codes gives 0 + 1 = 1 through isnull.
                        // Anything typed in txbCodigoBal is ignored on this path.
                        if (pdAlteraCodigoBalancaManual == "N")
                        {
                            conn.desconectar();
                            string buscabal = "select isnull(max(CodigoBalanca),0) as Codigo from Produto";
                            SqlCommand selbal = new SqlCommand(buscabal, conn.conectar());
                            conn.conectar();
                            SqlDataReader drbal = selbal.ExecuteReader();
                            if (drbal.HasRows == true)
                            {
                                while (drbal.Read())
                                {
                                    balancacodigo = Convert.ToInt32(drbal["Codigo"]) + 1;
                                }
                            }
                            conn.desconectar();
                        }
                        else
                        {
                            // In manual mode a blank code field falls back to the same
                            // highest-plus-one rule used by the automatic mode.
                            if (txbCodigoBal.Text == "")
                            {
                                conn.desconectar();
                                string buscabal = "select isnull(max(CodigoBalanca),0) as Codigo from Produto";
                                SqlCommand selbal = new SqlCommand(buscabal, conn.conectar());
                                conn.conectar();
                                SqlDataReader drbal = selbal.ExecuteReader();
                                if (drbal.HasRows == true)
                                {
                                    while (drbal.Read())
                                    {
                                        balancacodigo = Convert.ToInt32(drbal["Codigo"]) + 1;
                                    }
                                }
                                conn.desconectar();
                            }
                            else
                            {
                                // A typed code must not already belong to a product. If any
                                // Produto row has it, the code of the last row read is shown and
                                // the save stops. Otherwise the text is parsed as int, so text
                                // that is not a whole number throws here.
                                string buscabalcodigo = "";
                                conn.desconectar();
                                string selprodutobalanca = "select Codigo from Produto where CodigoBalanca = @CodigoBalanca";
                                SqlCommand buscaprodutocbal = new SqlCommand(selprodutobalanca, conn.conectar());
                                buscaprodutocbal.Parameters.AddWithValue("@CodigoBalanca", txbCodigoBal.Text);
                                conn.conectar();
                                SqlDataReader sqlprdcodbal = buscaprodutocbal.ExecuteReader();
                                if (sqlprdcodbal.HasRows == true)
                                {
                                    while (sqlprdcodbal.Read())
                                    {
                                        buscabalcodigo = sqlprdcodbal["Codigo"].ToString();
                                    }
                                }
                                conn.desconectar();
                                if (buscabalcodigo != "")
                                {
                                    MessageBox.Show("Código de balança já informado no produto: " + buscabalcodigo);
                                    txbCodigoBal.Focus();
                                    return;
                                }
                                balancacodigo = int.Parse(txbCodigoBal.Text);
                            }
                        }
                    }
                    else
                    {
                        // A product that is not a scale item is written with ProdutoBal "N" and
                        // CodigoBalanca 0.
                        balanca = "N";
                    }
                    // balP is "P" when weight is selected and "U" when unit is selected. It stays
                    // empty when neither radio button is checked.
                    if (radioPeso.Checked)
                    {
                        balP = "P";
                    }
                    else if (radioUnidade.Checked)
                    {
                        balP = "U";
                    }
                    // The inactive check box is inverted into Ativo: checked gives "N" and
                    // unchecked gives "S".
                    if (chkInativo.Checked)
                    {
                        ativo = "N";
                    }
                    else
                    {
                        ativo = "S";
                    }
                    string usaUsoConinuo = "";
                    if (chkUsoContinuo.Checked)
                        usaUsoConinuo = "S";
                    else usaUsoConinuo = "N";


                    // The NCM description is cut to its first 150 characters. A 180-character text
                    // keeps characters 0 to 149, and a text of exactly 150 characters is
                    // unchanged.
                    string NCMDes = txbDescricaoNCM.Text;
                    if (NCMDes != "")
                        if (NCMDes.Length >= 150)
                            NCMDes = NCMDes.Substring(0, 150);
                    // Only the first character of the product type text is kept, so "2 abc"
                    // becomes "2". A one-character text is left unchanged by Remove(1, 0). An
                    // empty text makes Remove(1, -1) throw, which nothing in this method catches.
                    string tiproduto = cmbTipoProduto.Text.Remove(1, (cmbTipoProduto.Text.Length - 1));

                    // A failure of the INSERT shows the exception message and returns before any
                    // price, stock or EAN row is written. The finally block still calls
                    // desconectar.
                    try
                    {
                        conn.desconectar();
                        conn.conectar();
                        comando.Parameters.Clear();
                        // The column list and the VALUES list match by position. A new column
                        // therefore needs an entry at the same place in both lists and its own
                        // parameter below. GETDATE() stamps the server time, and Margem and
                        // MargemPrazo always start at 0 on insert.
                        comando.CommandText = @"
        INSERT INTO Produto
        (
            Descricao,
            CodSecao,
            NomeSecao,
            Unidade,
            NCM,
            DescricaoNCM,
            ProdutoBal,
            TipoBalanca,
            CodigoBalanca,
            Ativo,
            Margem,
            DataHoraUltimaGravacao,
            UsuarioUltimaGravacao,
            CodTributacao,
            NomeTributacao,
            DescricaoBalanca,
            PermiteDecimal,
            MargemPrazo,
            DescricaoResumida,
            BotaoConsumer,
            DescricaoConsumer,
            CodFabricante,
            UtilizaUsoContinuo,
            DiasUsoContinuo,
            CodFamilia,
            DescricaoCompleta,
            CSTPisCofins,
            CodPontoImpressao,
            CodVasilhame,
            QuantidadeEmbalagem,
            EnviaForcaVendas,
            CodProdutoANP,
            DescricaoProdutoANP,
            TipoProduto,
            ValidadeBalanca,
            Corredor,
            Prateleira,
            CodCSTIBSCBC,
            CodClassificacaoTributaria,
            ImprimirFicha,
            CEST,
            Marca,
            Modelo,
            Ano,
            Chassi,
            Motor,
            Frota,
            Versao,
            Cor
        )
        VALUES
        (
            @Descricao,
            @CodSecao,
            @NomeSecao,
            @Unidade,
            @NCM,
            @DescricaoNCM,
            @ProdutoBal,
            @TipoBalanca,
            @CodigoBalanca,
            @Ativo,
            @Margem,
            GETDATE(),
            @UsuarioUltimaGravacao,
            @CodTributacao,
            @NomeTributacao,
            @DescricaoBalanca,
            @PermiteDecimal,
            @MargemPrazo,
            @DescricaoResumida,
            @BotaoConsumer,
            @DescricaoConsumer,
            @CodFabricante,
            @UtilizaUsoContinuo,
            @DiasUsoContinuo,
            @CodFamilia,
            @DescricaoCompleta,
            @CSTPisCofins,
            @CodPontoImpressao,
            @CodVasilhame,
            @QuantidadeEmbalagem,
            @EnviaForcaVendas,
            @CodProdutoANP,
            @DescricaoProdutoANP,
            @TipoProduto,
            @ValidadeBalanca,
            @Corredor,
            @Prateleira,
            @CodCSTIBSCBC,
            @CodClassificacaoTributaria,
            @ImprimirFicha,
            @CEST,
            @Marca,
            @Modelo,
            @Ano,
            @Chassi,
            @Motor,
            @Frota,
            @Versao,
            @Cor
        );";
                        // Values are bound by name, so the order of these calls doesn't matter.
                        // Text fields go as strings, including the numbers converted above. Check
                        // boxes become "S" or "N".
                        comando.Parameters.AddWithValue("@Descricao", txbDescricao.Text);
                        comando.Parameters.AddWithValue("@CodSecao", txbCodSecao.Text);
                        comando.Parameters.AddWithValue("@NomeSecao", txbSecao.Text);
                        comando.Parameters.AddWithValue("@Unidade", txbUnidade.Text);
                        comando.Parameters.AddWithValue("@NCM", txbNCM.Text);
                        comando.Parameters.AddWithValue("@DescricaoNCM", NCMDes);
                        comando.Parameters.AddWithValue("@ProdutoBal", balanca);
                        comando.Parameters.AddWithValue("@TipoBalanca", balP);
                        comando.Parameters.AddWithValue("@CodigoBalanca", balancacodigo);
                        comando.Parameters.AddWithValue("@Ativo", ativo);
                        comando.Parameters.AddWithValue("@Margem", 0);
                        comando.Parameters.AddWithValue("@UsuarioUltimaGravacao", parametros.usuario);
                        comando.Parameters.AddWithValue("@CodTributacao", txbCodTributacao.Text);
                        comando.Parameters.AddWithValue("@NomeTributacao", txbNomeTributacao.Text);
                        comando.Parameters.AddWithValue("@DescricaoBalanca", txbDescricaoBalanca.Text);
                        comando.Parameters.AddWithValue("@PermiteDecimal", chkPermiteDecimal.Checked ? "S" : "N");
                        comando.Parameters.AddWithValue("@MargemPrazo", 0);
                        comando.Parameters.AddWithValue("@DescricaoResumida", txbDescricaoResumida.Text);
                        comando.Parameters.AddWithValue("@BotaoConsumer", chkBotaoConsumer.Checked ? "S" : "N");
                        comando.Parameters.AddWithValue("@DescricaoConsumer", txbDescricaoConsumer.Text);
                        comando.Parameters.AddWithValue("@CodFabricante", txbCodFabricante.Text);
                        comando.Parameters.AddWithValue("@UtilizaUsoContinuo", usaUsoConinuo);
                        comando.Parameters.AddWithValue("@DiasUsoContinuo", txbDiasUsoContinuo.Text);
                        comando.Parameters.AddWithValue("@CodFamilia", txbCodFamilia.Text);
                        comando.Parameters.AddWithValue("@DescricaoCompleta", txbDescricaoCompleta.Text);
                        comando.Parameters.AddWithValue("@CSTPisCofins", cmbCSTPISCOFINS.Text);
                        comando.Parameters.AddWithValue("@CodPontoImpressao", txbCodPontoImpressao.Text);
                        comando.Parameters.AddWithValue("@CodVasilhame", txbCodVasilhame.Text);
                        comando.Parameters.AddWithValue("@QuantidadeEmbalagem", quantEmbalagem);
                        comando.Parameters.AddWithValue("@EnviaForcaVendas", chkEnviaForcaVendas.Checked ? "S" : "N");
                        comando.Parameters.AddWithValue("@CodProdutoANP", txbCodProdutoANP.Text);
                        comando.Parameters.AddWithValue("@DescricaoProdutoANP", txbDescricaoProdutoANP.Text);
                        comando.Parameters.AddWithValue("@TipoProduto", tiproduto);
                        comando.Parameters.AddWithValue("@ValidadeBalanca", txbDiasValidade.Text);
                        comando.Parameters.AddWithValue("@Corredor", txbCorredor.Text);
                        comando.Parameters.AddWithValue("@Prateleira", txbPrateleira.Text);
                        comando.Parameters.AddWithValue("@CodCSTIBSCBC", txbCodCSTIBSCBS.Text);
                        comando.Parameters.AddWithValue("@CodClassificacaoTributaria", txbCodClassTrib.Text);
                        comando.Parameters.AddWithValue("@ImprimirFicha", chkImprimirFicha.Checked ? "S" : "N");
                        comando.Parameters.AddWithValue("@CEST", txbCEST.Text);
                        // The last eight fields are bound with explicit VarChar sizes instead of
                        // AddWithValue: Marca 50, Modelo 100, Ano 9, Chassi 17, Motor 50, Frota
                        // 30, Versao 100 and Cor 30. The UPDATE uses the same sizes.
                        comando.Parameters.Add("@Marca", SqlDbType.VarChar, 50).Value = txbMarca.Text;
                        comando.Parameters.Add("@Modelo", SqlDbType.VarChar, 100).Value = txbModelo.Text;
                        comando.Parameters.Add("@Ano", SqlDbType.VarChar, 9).Value = txbAno.Text;
                        comando.Parameters.Add("@Chassi", SqlDbType.VarChar, 17).Value = txbChassi.Text;
                        comando.Parameters.Add("@Motor", SqlDbType.VarChar, 50).Value = txbMotor.Text;
                        comando.Parameters.Add("@Frota", SqlDbType.VarChar, 30).Value = txbFrota.Text;
                        comando.Parameters.Add("@Versao", SqlDbType.VarChar, 100).Value = txbVersao.Text;
                        comando.Parameters.Add("@Cor", SqlDbType.VarChar, 30).Value = txbCor.Text;

                        comando.ExecuteNonQuery();
                    }
                    catch (Exception er)
                    {
                        MessageBox.Show(er.Message);
                        return;
                    }
                    finally { conn.desconectar(); }
                    // This flag is raised only after the Produto row exists, because the catch
                    // above returns before reaching this line.
                    parametros.cadastrouproduto = true;

                    // Every later step keys its rows on codigoproduto, so this call sits between
                    // the INSERT and those steps.
                    buscaCodProduto();

                    // bq is the company count. The loops below treat companies as numbered 1 to
                    // bq.
                    int bq = buscaQuantidadeEmpresa();

                    // The promotion code is kept only if the price and both dates still equal
                    // precopromocao, datainiciopromocao and datafimpromocao. Any difference sends
                    // "0" to atualizaPreco.
                    string codPromo = txbCodPromocao.Text;
                    if (precopromocao != txbPrecoPromocao.Text || datainiciopromocao != txbDataInicialPromocao.Text || datafimpromocao != txbDataFinalPromocao.Text)
                    {
                        codPromo = "0";
                    }

                    // Every company gets a ProdutoPreco row with zero prices, the same fixed
                    // promotion dates and promotion code 0. With bq = 3, rows for CodEmp 1, 2 and
                    // 3 exist before atualizaPreco runs.
                    for (int i = 1; i <= bq; i++)
                    {
                        conn.desconectar();
                        conn.conectar();
                        comando.CommandText = "INSERT INTO ProdutoPreco(CodProduto, CodEmp, PrecoCusto, PrecoVenda, PrecoVendaPrazo, PrecoPromocao, DataInicioPromocao, DataFimPromocao, DiferencaGelado, CodPromocaoC) VALUES ('" + codigoproduto + "','" + i + "', 0, 0, 0, 0, '1900-01-01', '1900-01-01', 0 , 0)";
                        comando.ExecuteNonQuery();
                        conn.desconectar();
                    }

                    // When atualizaprecosoutrasempresas is "S", the form's prices go to every
                    // company from 1 to bq. Otherwise only codigoempresa receives them, and the
                    // other companies keep their zero rows.
                    if (atualizaprecosoutrasempresas == "S")
                    {
                        for (int j = 1; j <= bq; j++)
                        {
                            atualizaPreco(precco, precvista, precvenda,
                            precoPromo, dataIniPromocao, dataFimPromocao, diferencaGelado, codPromo, codigoproduto, j);
                        }
                    }
                    else
                        atualizaPreco(precco, precvista, precvenda,
                            precoPromo, dataIniPromocao, dataFimPromocao, diferencaGelado, codPromo, codigoproduto, codigoempresa);

                    // Every company gets a ProdutoEstoque row with current stock 0,
                    // EstoqueCongelado "N" and the same converted minimum and maximum.
                    for (int i = 1; i <= bq; i++)
                    {
                        conn.desconectar();
                        conn.conectar();
                        comando.Parameters.Clear();
                        comando.CommandText = "INSERT INTO ProdutoEstoque(CodProduto, CodEmp, EstoqueAtual, EstoqueMinimo, EstoqueMaximo, EstoqueCongelado) VALUES ('" + codigoproduto + "','" + i + "', 0, @EstoqueMinimo, @EstoqueMaximo, 'N')";
                        comando.Parameters.AddWithValue("@EstoqueMinimo", estoqueMin);
                        comando.Parameters.AddWithValue("@EstoqueMaximo", estoqueMax);
                        comando.ExecuteNonQuery();
                        conn.desconectar();
                    }

                    // An opening stock typed on the form becomes one "E" movement for the current
                    // company only, after the same dot and comma conversion. A blank field writes
                    // no movement.
                    if (txbEstoque.Text != "")
                    {
                        string entradaestoque = txbEstoque.Text;
                        entradaestoque = entradaestoque.Replace(".", "");
                        entradaestoque = entradaestoque.Replace(',', '.');
                        conn.desconectar();
                        conn.conectar();
                        comando.Parameters.Clear();
                        comando.CommandText = "INSERT INTO Estoque(CodProduto, TipoMovimento, Quantidade, Entrada, Venda, CodEmp, Data, Observacao, DataHora) VALUES ('" + codigoproduto + "','E', @Quantidade, 0, 0, '" + codigoempresa + "', getdate(), 'ENTRADA ESTOQUE PELO CADASTRO', getdate())";
                        comando.Parameters.AddWithValue("@Quantidade", entradaestoque);
                        comando.ExecuteNonQuery();
                        conn.desconectar();
                    }

                    // All EAN rows for the product's code are deleted before the grid is written.
                    // The EAN table then ends with exactly the grid's codes for this product.
                    conn.desconectar();
                    conn.conectar();
                    comando.CommandText = "DELETE FROM EAN where CodProduto = '" + codigoproduto + "'";
                    comando.ExecuteNonQuery();
                    conn.desconectar();

                    // The EAN text box is added to the grid unless an equal value is already
                    // there. With grid rows A and B, a box holding C gives three inserted rows; a
                    // box holding A leaves two.
                    if (txbEAN.Text != "")
                    {
                        bool resultadoEAN = false;
                        for (int x = 0; x < dgvEAN.RowCount; x++)
                        {
                            if (dgvEAN.Rows[x].Cells[0].Value.ToString() == txbEAN.Text)
                                resultadoEAN = true;
                        }

                        if (resultadoEAN == false)
                            dgvEAN.Rows.Add(txbEAN.Text);
                    }

                    for (int i = 0; i < dgvEAN.RowCount; i++)
                    {
                        conn.desconectar();
                        conn.conectar();
                        comando.Parameters.Clear();
                        comando.CommandText = "insert into EAN (EAN, CodProduto) values (@EAN, '" + codigoproduto + "')";
                        comando.Parameters.AddWithValue("@EAN", dgvEAN.Rows[i].Cells[0].Value.ToString());
                        comando.ExecuteNonQuery();
                        conn.desconectar();
                    }

                    // The picture is turned into bytes by edit.ImagemParaByte and stored in a
                    // separate UPDATE after the row exists. A failure here only shows a message
                    // and the save continues.
                    if (picImagemProduto.Image != null)
                    {
                        byte[] bytesImagem;
                        bytesImagem = edit.ImagemParaByte(picImagemProduto.Image);
                        conn.desconectar();
                        string caminho = "update Produto set Imagem = @arte where Codigo = '" + codigoproduto + "' ";
                        try
                        {
                            conn.conectar();
                            SqlCommand cmd = new SqlCommand(caminho, conn.conectar());
                            cmd.Parameters.Add("@Arte", SqlDbType.Image, bytesImagem.Length).Value = bytesImagem;
                            cmd.CommandText = caminho;
                            cmd.ExecuteNonQuery();
                        }
                        catch (Exception erro)
                        {
                            MessageBox.Show(erro.Message, "Erro");
                        }
                    }

                    // When pdAgendamentoEtiqueta is "S", the label dialog gets the new code,
                    // descriptions, prices, user, unit and manufacturer code. ShowDialog blocks
                    // until the user closes it.
                    if (pdAgendamentoEtiqueta == "S")
                    {
                        AgendamentoEtiquetas imp = new AgendamentoEtiquetas(codigoproduto.ToString(), txbDescricao.Text, txbDescricaoResumida.Text, txbPrecoVenda.Text, parametros.usuario, txbUnidade.Text, txbCodFabricante.Text, txbPrecoPrazo.Text);
                        imp.ShowDialog();
                    }
                    // Discounts and supplier links use the new code. Then limpatela resets the
                    // form for the next product, unless the form is closed further down.
                    gravaAcrescimoDesconto(codigoproduto.ToString(), codigoempresa);
                    if (pdMostrarCodigoProdutoCadastro == "S")
                    {
                        MessageBox.Show("Código do produto: " + codigoproduto);
                    }
                    insereProdutoFornecedor(codigoproduto.ToString());
                    limpatela();
                }

                //Atualiza
                else
                {
                    // This is the update branch. Passing txbCodigo to verificaEANExiste and
                    // buscaRegistro lets the product keep its own EAN and description without
                    // matching itself.
                    int buscaCodigoProduto = buscaProd.verificaEANExiste(txbEAN.Text, txbCodigo.Text);
                    if (buscaCodigoProduto != 0)
                    {
                        MessageBox.Show("EAN já existente para o produto " + buscaCodigoProduto);
                        return;
                    }
                    if (pdPermiteDuplicarDescricao == "N")
                    {
                        if (verRegistro.buscaRegistro("Descricao", "Produto", txbDescricao.Text, txbCodigo.Text))
                        {
                            MessageBox.Show("Cadastro já existe, verifique!", "Aviso", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            return;
                        }
                    }
                    string dataIniPromocao = txbDataInicialPromocao.Text;
                    string dataFimPromocao = txbDataFinalPromocao.Text;
                    // The start and end dates are compared only when a start date exists. An empty
                    // end date leaves the promotion open, so it is never before the start.
                    if (txbDataInicialPromocao.Text != "")
                    {
                        dataIniPromocao = DateTime.Parse(txbDataInicialPromocao.Text).ToString("yyyy-MM-dd");
                        if (txbDataFinalPromocao.Text != "")
                        {
                            dataFimPromocao = DateTime.Parse(txbDataFinalPromocao.Text).ToString("yyyy-MM-dd");
                        }

                        // A blank end date compares as DateTime.MaxValue, so every start date
                        // passes. A start one day after the end gives a positive Compare result
                        // and stops the save with focus on the end date.
                        DateTime dtini = Convert.ToDateTime(txbDataInicialPromocao.Text);
                        DateTime dtfim = txbDataFinalPromocao.Text == "" ? DateTime.MaxValue : Convert.ToDateTime(txbDataFinalPromocao.Text);
                        int result = DateTime.Compare(dtini, dtfim);
                        if (result > 0)
                        {
                            MessageBox.Show("Data fim da promoção menor que a data inicio da promoção", "Aviso", MessageBoxButtons.OK, MessageBoxIcon.Information);
                            txbDataFinalPromocao.Focus();
                            return;
                        }
                    }
                    // The same dot and comma conversion as in the insert branch: "1.234,56"
                    // becomes "1234.56", and blank stays blank.
                    string precoPromo = txbPrecoPromocao.Text;
                    precoPromo = precoPromo.Replace(".", "");
                    precoPromo = precoPromo.Replace(',', '.');
                    string precou = txbPrecoCusto.Text;
                    precou = precou.Replace(".", "");
                    precou = precou.Replace(',', '.');
                    string precodv = txbPrecoVenda.Text;
                    precodv = precodv.Replace(".", "");
                    precodv = precodv.Replace(',', '.');
                    string precov = txbPrecoPrazo.Text;
                    precov = precov.Replace(".", "");
                    precov = precov.Replace(',', '.');
                    string diferencaGelado = txbPrecoDiferenciaGelado.Text;
                    diferencaGelado = diferencaGelado.Replace(".", "");
                    diferencaGelado = diferencaGelado.Replace(',', '.');
                    string estoqueMin = txbEstoqueMinimo.Text;
                    estoqueMin = estoqueMin.Replace(".", "");
                    estoqueMin = estoqueMin.Replace(',', '.');
                    string estoqueMax = txbEstoqueMaximo.Text;
                    estoqueMax = estoqueMax.Replace(".", "");
                    estoqueMax = estoqueMax.Replace(',', '.');
                    string quantEmbalagem = txbQuantidadeEmbalagem.Text;
                    quantEmbalagem = quantEmbalagem.Replace(".", "");
                    quantEmbalagem = quantEmbalagem.Replace(',', '.');
                    string balanca = "";
                    string balP = "";
                    string ativo = "";
                    int balancacodigo = 0;
                    // bal is a SQL fragment placed at the start of the SET list. It stays empty
                    // unless a new scale code is assigned, and an empty bal leaves CodigoBalanca
                    // unchanged.
                    string bal = "";
                    string usaUsoConinuo = "";

                    if (chkProdutoBalanca.Checked == true)
                    {
                        if (txbDescricaoBalanca.Text == "")
                        {
                            MessageBox.Show("Descricao da balança não pode ficar em branco!");
                            txbDescricaoBalanca.Focus();
                            return;
                        }
                        balanca = "S";
                        // In automatic mode a new code is assigned only when the field is blank or
                        // "0". Any other value leaves bal empty, so the stored CodigoBalanca is
                        // kept whatever the field shows.
                        if (pdAlteraCodigoBalancaManual == "N")
                        {
                            if (txbCodigoBal.Text == "" || txbCodigoBal.Text == "0")
                            {
                                conn.desconectar();
                                string buscabal = "select isnull(max(CodigoBalanca),0) as Codigo from Produto";
                                SqlCommand selbal = new SqlCommand(buscabal, conn.conectar());
                                conn.conectar();
                                SqlDataReader drbal = selbal.ExecuteReader();
                                if (drbal.HasRows == true)
                                {
                                    while (drbal.Read())
                                    {
                                        balancacodigo = Convert.ToInt32(drbal["Codigo"]) + 1;
                                        bal = "CodigoBalanca = '" + balancacodigo + "',";
                                    }
                                }
                                conn.desconectar();
                            }
                        }
                        else
                        {
                            // In manual mode a blank field gets the highest code plus one, for
                            // example 41 gives 42. bal then carries it as CodigoBalanca = '42',
                            // with its trailing comma.
                            if (txbCodigoBal.Text == "")
                            {
                                conn.desconectar();
                                string buscabal = "select isnull(max(CodigoBalanca),0) as Codigo from Produto";
                                SqlCommand selbal = new SqlCommand(buscabal, conn.conectar());
                                conn.conectar();
                                SqlDataReader drbal = selbal.ExecuteReader();
                                if (drbal.HasRows == true)
                                {
                                    while (drbal.Read())
                                    {
                                        balancacodigo = Convert.ToInt32(drbal["Codigo"]) + 1;
                                        bal = "CodigoBalanca = '" + balancacodigo + "',";
                                    }
                                }
                                conn.desconectar();
                            }
                            else
                            {
                                // Here the duplicate check excludes the product's own Codigo.
                                // Re-saving a product with its current scale code passes, while a
                                // code held by another product stops the save.
                                string buscabalcodigo = "";
                                conn.desconectar();
                                string selprodutobalanca = "select Codigo from Produto where CodigoBalanca = @CodigoBalanca and Codigo != @Codigo";
                                SqlCommand buscaprodutocbal = new SqlCommand(selprodutobalanca, conn.conectar());
                                buscaprodutocbal.Parameters.AddWithValue("@CodigoBalanca", txbCodigoBal.Text);
                                buscaprodutocbal.Parameters.AddWithValue("@Codigo", txbCodigo.Text);
                                conn.conectar();
                                SqlDataReader sqlprdcodbal = buscaprodutocbal.ExecuteReader();
                                if (sqlprdcodbal.HasRows == true)
                                {
                                    while (sqlprdcodbal.Read())
                                    {
                                        buscabalcodigo = sqlprdcodbal["Codigo"].ToString();
                                    }
                                }
                                conn.desconectar();
                                if (buscabalcodigo != "")
                                {
                                    MessageBox.Show("Código de balança já informado no produto: " + buscabalcodigo);
                                    txbCodigoBal.Focus();
                                    return;
                                }
                                balancacodigo = int.Parse(txbCodigoBal.Text);
                                bal = "CodigoBalanca = '" + balancacodigo + "',";
                            }
                        }
                    }
                    else
                    {
                        // When the scale check box is cleared, bal is empty, so the UPDATE leaves
                        // the stored CodigoBalanca as it is while ProdutoBal becomes "N".
                        balanca = "N";
                        bal = "";
                    }
                    if (chkProdutoBalanca.Checked) balanca = "S";
                    else balanca = "N";

                    if (radioPeso.Checked)
                    {
                        balP = "P";
                    }
                    else if (radioUnidade.Checked)
                    {
                        balP = "U";
                    }
                    if (chkInativo.Checked)
                    {
                        ativo = "N";
                    }
                    else
                    {
                        ativo = "S";
                    }
                    if (chkUsoContinuo.Checked)
                        usaUsoConinuo = "S";
                    else usaUsoConinuo = "N";
                    string NCMDes = txbDescricaoNCM.Text;
                    if (NCMDes != "")
                        if (NCMDes.Length >= 150)
                            NCMDes = NCMDes.Substring(0, 150);
                    string tiproduto = cmbTipoProduto.Text.Remove(1, (cmbTipoProduto.Text.Length - 1));


                    // The outer try catches failures from the steps after the UPDATE. Its catch
                    // rebuilds the supplier links when they were already deleted, then returns,
                    // which skips the label and discount steps and leaves the form filled in.
                    bool fornecedoresExcluidos = false;
                    try
                    {
                        // A failure of the UPDATE itself returns from the inner catch before the
                        // supplier rows are touched. The outer catch never handles it, and no
                        // later step runs.
                        try
                        {
                            conn.desconectar();
                            conn.conectar();
                            comando.Parameters.Clear();
                            // bal comes first in SET and brings its own trailing comma, so it must
                            // stay in front of Descricao. Margem, MargemPrazo and Imagem are not
                            // part of this statement; the image is handled in its own statement
                            // further down.
                            comando.CommandText = @"
        UPDATE Produto SET
            " + bal + @"
            Descricao = @Descricao,
            CodSecao = @CodSecao,
            NomeSecao = @NomeSecao,
            Unidade = @Unidade,
            NCM = @NCM,
            DescricaoNCM = @DescricaoNCM,
            ProdutoBal = @ProdutoBal,
            TipoBalanca = @TipoBalanca,
            Ativo = @Ativo,
            DataHoraUltimaGravacao = GETDATE(),
            UsuarioUltimaGravacao = @UsuarioUltimaGravacao,
            CodTributacao = @CodTributacao,
            NomeTributacao = @NomeTributacao,
            DescricaoBalanca = @DescricaoBalanca,
            PermiteDecimal = @PermiteDecimal,
            DescricaoResumida = @DescricaoResumida,
            BotaoConsumer = @BotaoConsumer,
            DescricaoConsumer = @DescricaoConsumer,
            CodFabricante = @CodFabricante,
            UtilizaUsoContinuo = @UtilizaUsoContinuo,
            DiasUsoContinuo = @DiasUsoContinuo,
            CodFamilia = @CodFamilia,
            DescricaoCompleta = @DescricaoCompleta,
            CSTPisCofins = @CSTPisCofins,
            CodPontoImpressao = @CodPontoImpressao,
            CodVasilhame = @CodVasilhame,
            QuantidadeEmbalagem = @QuantidadeEmbalagem,
            EnviaForcaVendas = @EnviaForcaVendas,
            CodProdutoANP = @CodProdutoANP,
            DescricaoProdutoANP = @DescricaoProdutoANP,
            TipoProduto = @TipoProduto,
            ValidadeBalanca = @ValidadeBalanca,
            Corredor = @Corredor,
            Prateleira = @Prateleira,
            CodCSTIBSCBC = @CodCSTIBSCBC,
            CodClassificacaoTributaria = @CodClassificacaoTributaria,
            ImprimirFicha = @ImprimirFicha,
            CEST = @CEST,
            Marca = @Marca,
            Modelo = @Modelo,
            Ano = @Ano,
            Chassi = @Chassi,
            Motor = @Motor,
            Frota = @Frota,
            Versao = @Versao,
            Cor = @Cor
        WHERE codigo = @Codigo;";
                            comando.Parameters.AddWithValue("@Descricao", txbDescricao.Text);
                            comando.Parameters.AddWithValue("@CodSecao", txbCodSecao.Text);
                            comando.Parameters.AddWithValue("@NomeSecao", txbSecao.Text);
                            comando.Parameters.AddWithValue("@Unidade", txbUnidade.Text);
                            comando.Parameters.AddWithValue("@NCM", txbNCM.Text);
                            comando.Parameters.AddWithValue("@DescricaoNCM", NCMDes);
                            comando.Parameters.AddWithValue("@ProdutoBal", balanca);
                            comando.Parameters.AddWithValue("@TipoBalanca", balP);
                            comando.Parameters.AddWithValue("@Ativo", ativo);
                            comando.Parameters.AddWithValue("@UsuarioUltimaGravacao", parametros.usuario);
                            comando.Parameters.AddWithValue("@CodTributacao", txbCodTributacao.Text);
                            comando.Parameters.AddWithValue("@NomeTributacao", txbNomeTributacao.Text);
                            comando.Parameters.AddWithValue("@DescricaoBalanca", txbDescricaoBalanca.Text);
                            comando.Parameters.AddWithValue("@PermiteDecimal", chkPermiteDecimal.Checked ? "S" : "N");
                            comando.Parameters.AddWithValue("@DescricaoResumida", txbDescricaoResumida.Text);
                            comando.Parameters.AddWithValue("@BotaoConsumer", chkBotaoConsumer.Checked ? "S" : "N");
                            comando.Parameters.AddWithValue("@DescricaoConsumer", txbDescricaoConsumer.Text);
                            comando.Parameters.AddWithValue("@CodFabricante", txbCodFabricante.Text);
                            comando.Parameters.AddWithValue("@UtilizaUsoContinuo", usaUsoConinuo);
                            comando.Parameters.AddWithValue("@DiasUsoContinuo", txbDiasUsoContinuo.Text);
                            comando.Parameters.AddWithValue("@CodFamilia", txbCodFamilia.Text);
                            comando.Parameters.AddWithValue("@DescricaoCompleta", txbDescricaoCompleta.Text);
                            comando.Parameters.AddWithValue("@CSTPisCofins", cmbCSTPISCOFINS.Text);
                            comando.Parameters.AddWithValue("@CodPontoImpressao", txbCodPontoImpressao.Text);
                            comando.Parameters.AddWithValue("@CodVasilhame", txbCodVasilhame.Text);
                            comando.Parameters.AddWithValue("@QuantidadeEmbalagem", quantEmbalagem);
                            comando.Parameters.AddWithValue("@EnviaForcaVendas", chkEnviaForcaVendas.Checked ? "S" : "N");
                            comando.Parameters.AddWithValue("@CodProdutoANP", txbCodProdutoANP.Text);
                            comando.Parameters.AddWithValue("@DescricaoProdutoANP", txbDescricaoProdutoANP.Text);
                            comando.Parameters.AddWithValue("@TipoProduto", tiproduto);
                            comando.Parameters.AddWithValue("@ValidadeBalanca", txbDiasValidade.Text);
                            comando.Parameters.AddWithValue("@Corredor", txbCorredor.Text);
                            comando.Parameters.AddWithValue("@Prateleira", txbPrateleira.Text);
                            comando.Parameters.AddWithValue("@CodCSTIBSCBC", txbCodCSTIBSCBS.Text);
                            comando.Parameters.AddWithValue("@CodClassificacaoTributaria", txbCodClassTrib.Text);
                            comando.Parameters.AddWithValue("@ImprimirFicha", chkImprimirFicha.Checked ? "S" : "N");
                            comando.Parameters.AddWithValue("@CEST", txbCEST.Text);
                            comando.Parameters.Add("@Marca", SqlDbType.VarChar, 50).Value = txbMarca.Text;
                            comando.Parameters.Add("@Modelo", SqlDbType.VarChar, 100).Value = txbModelo.Text;
                            comando.Parameters.Add("@Ano", SqlDbType.VarChar, 9).Value = txbAno.Text;
                            comando.Parameters.Add("@Chassi", SqlDbType.VarChar, 17).Value = txbChassi.Text;
                            comando.Parameters.Add("@Motor", SqlDbType.VarChar, 50).Value = txbMotor.Text;
                            comando.Parameters.Add("@Frota", SqlDbType.VarChar, 30).Value = txbFrota.Text;
                            comando.Parameters.Add("@Versao", SqlDbType.VarChar, 100).Value = txbVersao.Text;
                            comando.Parameters.Add("@Cor", SqlDbType.VarChar, 30).Value = txbCor.Text;
                            // @Codigo, the text of txbCodigo, is the only key in the WHERE clause.
                            comando.Parameters.AddWithValue("@Codigo", txbCodigo.Text);

                            comando.ExecuteNonQuery();
                        }
                        catch (Exception er)
                        {
                            MessageBox.Show(er.Message);
                            return;
                        }
                        finally { conn.desconectar(); }

                        // The promotion code is reset to "0" when the price or a date differs from
                        // the stored precopromocao, datainiciopromocao or datafimpromocao, the
                        // same rule as in the insert.
                        string codPromo = txbCodPromocao.Text;
                        if (precopromocao != txbPrecoPromocao.Text || datainiciopromocao != txbDataInicialPromocao.Text || datafimpromocao != txbDataFinalPromocao.Text)
                        {
                            codPromo = "0";
                        }
                        // Prices follow the same per-company rule as the insert. The product code
                        // is parsed from txbCodigo as int.
                        int bq = buscaQuantidadeEmpresa();
                        if (atualizaprecosoutrasempresas == "S")
                        {
                            for (int j = 1; j <= bq; j++)
                            {
                                atualizaPreco(precou, precodv, precov,
                                precoPromo, dataIniPromocao, dataFimPromocao, diferencaGelado, codPromo, int.Parse(txbCodigo.Text), j);
                            }
                        }
                        else
                            atualizaPreco(precou, precodv, precov,
                                precoPromo, dataIniPromocao, dataFimPromocao, diferencaGelado, codPromo, int.Parse(txbCodigo.Text), codigoempresa);

                        conn.desconectar();
                        conn.conectar();
                        comando.Parameters.Clear();
                        // The supplier links are deleted here and rebuilt by
                        // insereProdutoFornecedor near the end, or in the catch below if a later
                        // step fails.
                        comando.CommandText = "delete from ProdutoFornecedor where CodProduto = @Codigo";
                        comando.Parameters.AddWithValue("@Codigo", txbCodigo.Text);
                        comando.ExecuteNonQuery();
                        fornecedoresExcluidos = true;
                        conn.desconectar();

                        // Minimum and maximum stock are updated only for codigoempresa. The other
                        // companies keep their own values.
                        conn.desconectar();
                        conn.conectar();
                        comando.Parameters.Clear();
                        comando.CommandText = "update ProdutoEstoque set EstoqueMinimo = @EstoqueMinimo, EstoqueMaximo = @EstoqueMaximo where  CodProduto = @Codigo and CodEmp = '" + codigoempresa + "'";
                        comando.Parameters.AddWithValue("@EstoqueMinimo", estoqueMin);
                        comando.Parameters.AddWithValue("@EstoqueMaximo", estoqueMax);
                        comando.Parameters.AddWithValue("@Codigo", txbCodigo.Text);
                        comando.ExecuteNonQuery();
                        conn.desconectar();

                        conn.desconectar();
                        conn.conectar();
                        comando.Parameters.Clear();
                        // The EAN rows are replaced as in the insert: delete everything for the
                        // code, add the text box value to the grid if absent, then insert each
                        // grid row.
                        comando.CommandText = "DELETE FROM EAN where CodProduto = @Codigo";
                        comando.Parameters.AddWithValue("@Codigo", txbCodigo.Text);
                        comando.ExecuteNonQuery();
                        conn.desconectar();

                        if (txbEAN.Text != "")
                        {
                            bool resultadoEAN = false;
                            for (int x = 0; x < dgvEAN.RowCount; x++)
                            {
                                if (dgvEAN.Rows[x].Cells[0].Value.ToString() == txbEAN.Text)
                                    resultadoEAN = true;
                            }

                            if (resultadoEAN == false)
                                dgvEAN.Rows.Add(txbEAN.Text);
                        }
                        for (int i = 0; i < dgvEAN.RowCount; i++)
                        {
                            conn.desconectar();
                            conn.conectar();
                            comando.Parameters.Clear();
                            comando.CommandText = "insert into EAN (EAN, CodProduto) values (@EAN, @Codigo)";
                            comando.Parameters.AddWithValue("@EAN", dgvEAN.Rows[i].Cells[0].Value.ToString());
                            comando.Parameters.AddWithValue("@Codigo", txbCodigo.Text);
                            comando.ExecuteNonQuery();
                            conn.desconectar();
                        }

                        // Each entry returned by verificaProdutoComponente is passed, through its
                        // codigoProdutoBase, to atualizaCustoProdutoComponentes together with the
                        // raw cost text parsed as decimal in the current culture, not the
                        // dot-converted string. An empty list skips the loop.
                        Componentes cmp = new Componentes();
                        List<Componentes.produtosComponente> resultadoComponentes = cmp.verificaProdutoComponente(txbCodigo.Text);
                        if (resultadoComponentes.Count > 0)
                        {
                            for (int i = 0; i < resultadoComponentes.Count; i++)
                            {
                                cmp.atualizaCustoProdutoComponentes(resultadoComponentes[i].codigoProdutoBase, decimal.Parse(txbPrecoCusto.Text));
                            }
                        }
                        // Pending invoices are looked up only when the NCM, the tax code or the
                        // PIS/COFINS CST differs from ncmAtual, codTributacaoAtual or
                        // cstPisCofinsAtual. Each changed field then drives its own invoice update
                        // below.
                        List<listagemNota> resultadoNotaFiscal = new List<listagemNota>();
                        if (ncmAtual != txbNCM.Text || codTributacaoAtual != txbCodTributacao.Text || cstPisCofinsAtual != cmbCSTPISCOFINS.Text)
                        {
                            resultadoNotaFiscal = documento.verificaProdutoPendenteNFE(txbCodigo.Text, codigoempresa);
                            if (resultadoNotaFiscal.Count > 0)
                            {
                                // DialogResult.Yes becomes "YES" through ToString().ToUpper(). Any
                                // other answer leaves the invoices untouched and the save
                                // continues.
                                if (MessageBox.Show("Existem notas fiscais pendentes com este produto, deseja atualizar os dados fiscais das notas?",
                                    "Nota Fiscal Eletrônica", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1).ToString().ToUpper() == "YES")
                                {
                                    string notasAtualizadas = "";
                                    bool falhouAtualizacaoNotas = false;
                                    if (ncmAtual != txbNCM.Text)
                                    {
                                        // A false return from any of these updates replaces the
                                        // success message with a failure message.
                                        if (!documento.atualizaNCMProdutosNotas(resultadoNotaFiscal, txbCodigo.Text, codigoempresa))
                                        {
                                            falhouAtualizacaoNotas = true;
                                        }
                                    }
                                    if (cstPisCofinsAtual != cmbCSTPISCOFINS.Text)
                                    {
                                        if (!documento.atualizaCSTPisCofinsProdutosNotas(resultadoNotaFiscal, txbCodigo.Text, codigoempresa))
                                        {
                                            falhouAtualizacaoNotas = true;
                                        }
                                    }
                                    if (codTributacaoAtual != txbCodTributacao.Text)
                                    {
                                        if (!documento.atualizaDadosFiscaisProdutoNota(resultadoNotaFiscal, txbCodigo.Text, codigoempresa))
                                        {
                                            falhouAtualizacaoNotas = true;
                                        }
                                    }
                                    // The note numbers are joined with a leading separator, so
                                    // notes 101 and 102 give " / 101 / 102". The same list appears
                                    // in both the failure message and the success message.
                                    for (int i = 0; i < resultadoNotaFiscal.Count; i++)
                                    {
                                        notasAtualizadas = notasAtualizadas + " / " + resultadoNotaFiscal[i].numeroNota;
                                    }
                                    if (falhouAtualizacaoNotas)
                                        MessageBox.Show("Falha ao atualizar os dados fiscais das notas: \n\n" + notasAtualizadas, "Atualização", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                    else
                                        MessageBox.Show("Atualização dos produtos realizadas com sucesso! \n" +
                                            "Lista de Notas Afetadas: \n\n" + notasAtualizadas + "\n\nBUSQUE A NOTA NOVAMENTE NO EMISSOR PARA ATUALIZAR AS INFORMAÇÕES", "Atualização");
                                }
                            }
                        }
                        // A picture is stored through the same byte conversion used in the insert.
                        // An empty picture box sets Imagem to null, so clearing the picture on the
                        // form removes it from the product.
                        if (picImagemProduto.Image != null)
                        {
                            byte[] bytesImagem;
                            bytesImagem = edit.ImagemParaByte(picImagemProduto.Image);
                            conn.desconectar();
                            string caminho = "update Produto set Imagem = @arte where Codigo = @Codigo ";
                            try
                            {
                                conn.conectar();
                                SqlCommand cmd = new SqlCommand(caminho, conn.conectar());
                                cmd.Parameters.Add("@Arte", SqlDbType.Image, bytesImagem.Length).Value = bytesImagem;
                                cmd.Parameters.AddWithValue("@Codigo", txbCodigo.Text);
                                cmd.CommandText = caminho;
                                cmd.ExecuteNonQuery();
                            }
                            catch (Exception erro)
                            {
                                MessageBox.Show(erro.Message, "Erro");
                            }
                        }
                        else
                        {
                            conn.desconectar();
                            conn.conectar();
                            comando.Parameters.Clear();
                            comando.CommandText = "update Produto set Imagem = null where Codigo = @Codigo";
                            comando.Parameters.AddWithValue("@Codigo", txbCodigo.Text);
                            comando.ExecuteNonQuery();
                            conn.desconectar();
                        }
                    }
                    catch (Exception er)
                    {
                        MessageBox.Show(er.Message);
                        if (fornecedoresExcluidos)
                            insereProdutoFornecedor(txbCodigo.Text);
                        return;
                    }

                    // The supplier links deleted inside the try are rebuilt here after a run with
                    // no failure. The outer catch rebuilds them on failure instead.
                    insereProdutoFornecedor(txbCodigo.Text);
                    if (pdAgendamentoEtiqueta == "S")
                    {
                        AgendamentoEtiquetas imp = new AgendamentoEtiquetas(txbCodigo.Text, txbDescricao.Text, txbDescricaoResumida.Text, txbPrecoVenda.Text, parametros.usuario, txbUnidade.Text, txbCodFabricante.Text, txbPrecoPrazo.Text);
                        imp.ShowDialog();
                    }
                    // The discount step runs with the product code and codigoempresa before the
                    // form is cleared.
                    gravaAcrescimoDesconto(txbCodigo.Text, codigoempresa);
                    limpatela();
                }
                // After a save that reaches this point, in either branch, the form closes when
                // entradaMercadoria is true. Otherwise the form stays open, already cleared by
                // limpatela.
                if (entradaMercadoria == true) Close();
            }
        }
    }
}
