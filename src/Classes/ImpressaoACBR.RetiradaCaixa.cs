/*
 * Builds and prints two receipts through ACBrPosPrinter: a cash-withdrawal slip made from values
 * the caller passes in, and a till report that mixes caller-supplied totals with detail rows read
 * from SQL Server. Both methods build one tagged text string line by line, add a configurable
 * number of trailing newlines, send the string in a single Imprimir call and then may send a cut
 * tag. They share class state: the INI reader, the line-count and paper-cut fields they overwrite,
 * parametros for the company and user names, and conn, whose conectar result is the connection for
 * each command. Any exception from parsing, SQL or the printer is caught inside the method and
 * shown in a message box, so callers get no error back.
 */
using System;
using System.Data.SqlClient;
using System.Linq;
using ACBrLib.PIXCD;
using ACBrLib.PosPrinter;
using ACBrLib.PosPrinter.Exceptions;
using Principal.Aplicacoes;


namespace Principal.Classes
{
    public partial class ImpressaoACBR
    {
        /// <summary>
        /// Prints a withdrawal (sangria) slip. Every amount and name arrives as a ready string and
        /// is printed as given. Nothing is computed or validated here, so the caller owns the
        /// formatting.
        /// </summary>
        public void impressaoRetirada(string terminal, string valorRetirada, string motivo, ACBrPosPrinter posPrinter, string usuarioAutorizacao, string formaPagamentoRetirada)
        {
            
            try
            {
                listaProdutos.Clear();

                // The settings are read again on each call, so a change to the INI applies to the
                // next slip. cortaPapelImpressora is a class field that is overwritten here and
                // checked after printing.
                cortaPapelImpressora = iniCentralizador.IniReadValue("PDV", "CORTA_PAPEL");
                // An empty LINHASFINALIMPRESSAO leaves quantidadeLinhasFinalImpressao at the value
                // the field already holds. A non-numeric value makes int.Parse throw, so the catch
                // shows the error and nothing prints.
                if (iniCentralizador.IniReadValue("PDV", "LINHASFINALIMPRESSAO") != "")
                    quantidadeLinhasFinalImpressao = int.Parse(iniCentralizador.IniReadValue("PDV", "LINHASFINALIMPRESSAO"));
                string txt;
                txt = "</linha_dupla>\n";
                txt += "</c><n> RETIRADA (SANGRIA)</N>\n";
                txt += "</linha_dupla>\n";
                txt += "</c><n> " + parametros.empresa + "</N>\n";
                txt += "</c><n> PDV : " + terminal + "</N>\n";
                txt += "</c><n> Usuário: " + parametros.usuario + " </N>\n";
                txt += "</c><n> Usuário Auto.: " + usuarioAutorizacao + " </N>\n";
                // The timestamp comes from the local clock when the text is built, in
                // day/month/year 24-hour form, not from any database record.
                txt += "</c><n> Data Retirada: " + DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss") + " </N>\n";
                txt += "</c><n> Valor Retirada: " + valorRetirada + " </N>\n";
                txt += "</c><n> Retirda em: " + formaPagamentoRetirada + " </N>\n";
                txt += "</c><n> Motivo: " + motivo + " </N>\n\n";
                txt += "</c><n> Ass:____________________________________</N>\n";
                // The bound is inclusive, so one more newline than configured is added: a setting
                // of 3 appends 4 newlines, and 0 still appends 1.
                for (int x = 0; x <= quantidadeLinhasFinalImpressao; x++)
                {
                    txt += "\n";
                }

                
                // The whole slip goes to the printer in one call. The string is fully built first,
                // so an exception while building prints nothing.
                posPrinter.Imprimir(txt, false, true, true, 1);
                // The cut tag is sent as its own line only when CORTA_PAPEL is exactly "S". Any
                // other value, including "s" or empty, sends no cut.
                if (cortaPapelImpressora == "S")
                    posPrinter.ImprimirLinha("</corte_total>");


            }
            catch (Exception ex)
            {
                // The error is only shown to the user. The method returns normally, so the caller
                // cannot tell whether the slip printed.
                System.Windows.Forms.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Prints the report for one CaixaC record. The sales, receipts and summary figures arrive
        /// as preformatted strings, while the header and the optional itemised sections are queried
        /// by codigoCaixaC. Each of the five discrimina flags turns its section on only when it is
        /// exactly "S".
        /// </summary>
        public void impressaoCaixa(string codigoCaixaC, ACBrPosPrinter posPrinter,
            string vendaDIN, string vendaCHV, string vendaCHP, string vendaCRC, string vendaCRD, string vendaPIX, string totalVendas,
            string trocoInicial, string valorRetiradas, string valorAcrescimos, string valorDevolucoes, string valorRealCaixa, 
            string discriminaSangria, string discriminaAcrescimo, string discriminaCartao, string discriminaPIX, string discriminaCrediario,
            string recebimentoDIN, string recebimentoCHV, string recebimentoCHP, string recebimentoCRC, string recebimentoPIX, string totalRecebimentos)
        {
            
            try
            {
                listaProdutos.Clear();
                // Same rule as in the withdrawal slip: an empty setting keeps the field's current
                // value, and a non-numeric one ends the report in the catch.
                if (iniCentralizador.IniReadValue("PDV", "LINHASFINALIMPRESSAO") != "")
                    quantidadeLinhasFinalImpressao = int.Parse(iniCentralizador.IniReadValue("PDV", "LINHASFINALIMPRESSAO"));
                cortaPapelImpressora = iniCentralizador.IniReadValue("PDV", "CORTA_PAPEL");
                // VISUALIZA decides whether the finished text is shown in a preview dialog before
                // printing. Only "S" turns the preview on.
                string visualizaTela = iniCentralizador.IniReadValue("PDV", "VISUALIZA");
                string terminal = "";
                string horaAbertura = "";
                string codigoEmpresa = "";
                string dataFechamento = "";
                string txt;
                conn.desconectar();
                // SQL Server style 103 gives dd/mm/yyyy, and style 14 gives hh:mi:ss:mmm, which
                // VARCHAR(8) cuts to hh:mi:ss. A NULL closing time makes the concatenation NULL
                // under default settings, so the reader returns DBNull, ToString gives "" and the
                // closing-date line is skipped below.
                string selectCaixaC = "SELECT CodEmp, Terminal, " +
                    "CONVERT(VARCHAR(10), DataHoraAbertura, 103) + ' '  + convert(VARCHAR(8), DataHoraAbertura, 14) as DataHoraAbertura, " +
                                    "CONVERT(VARCHAR(10), DataHoraFechamento, 103) + ' '  + convert(VARCHAR(8), DataHoraFechamento, 14) as DataHoraFechamento " +
                    "from CaixaC where Codigo = @codigoCaixaC";
                SqlCommand cmd = new SqlCommand(selectCaixaC, conn.conectar());
                // A null code is sent as DBNull. "Codigo = NULL" matches no row, so it takes the
                // empty-result path described below.
                cmd.Parameters.AddWithValue("@codigoCaixaC", (object)codigoCaixaC ?? DBNull.Value);
                conn.conectar();
                SqlDataReader dr = cmd.ExecuteReader();
                // If several rows match, the last one read wins. If none match, codigoEmpresa
                // stays "" and the first int.Parse below throws, so the report ends in the message
                // box without printing.
                if (dr.HasRows)
                {
                    while (dr.Read())
                    {
                        terminal = dr["Terminal"].ToString();
                        horaAbertura = dr["DataHoraAbertura"].ToString();
                        dataFechamento = dr["DataHoraFechamento"].ToString();
                        codigoEmpresa = dr["CodEmp"].ToString();
                    }
                }
                conn.desconectar();
                // Each lookup passes the company code from the header query and a default of "N".
                // The lines below print only when the result is exactly "N", so any other value
                // hides that payment method in both the Vendas and the Recebimentos sections.
                string ocultaDin = pd.buscaParametroDinamico("OCULTAR_FORMA_PAGAMENTO_DINHEIRO", int.Parse(codigoEmpresa), "PDV", "OCULTAR FORMA DE PAGAMENTO DINHEIRO DO PDV, PARA NÃO PODER VENDER NESSA FORMA DE PAGAMENTO. S=SIM N=NÃO, PADRÃO:N", "N");
                string ocultaChv = pd.buscaParametroDinamico("OCULTAR_FORMA_PAGAMENTO_CHEQUE_A_VISTA", int.Parse(codigoEmpresa), "PDV", "OCULTAR FORMA DE PAGAMENTO CHEQUE A VISTA DO PDV, PARA NÃO PODER VENDER NESSA FORMA DE PAGAMENTO. S=SIM N=NÃO, PADRÃO:N", "N");
                string ocultaChp = pd.buscaParametroDinamico("OCULTAR_FORMA_PAGAMENTO_CHEQUE_A_PRAZO", int.Parse(codigoEmpresa), "PDV", "OCULTAR FORMA DE PAGAMENTO CHEQUE A PRAZO DO PDV, PARA NÃO PODER VENDER NESSA FORMA DE PAGAMENTO. S=SIM N=NÃO, PADRÃO:N", "N");
                string ocultaCrc = pd.buscaParametroDinamico("OCULTAR_FORMA_PAGAMENTO_CARTAO", int.Parse(codigoEmpresa), "PDV", "OCULTAR FORMA DE PAGAMENTO EM CARTÃO DO PDV, PARA NÃO PODER VENDER NESSA FORMA DE PAGAMENTO. S=SIM N=NÃO, PADRÃO:N", "N");
                string ocultaCrd = pd.buscaParametroDinamico("OCULTAR_FORMA_PAGAMENTO_CREDIARIO", int.Parse(codigoEmpresa), "PDV", "OCULTAR FORMA DE PAGAMENTO EM CREDIÁRIO DO PDV, PARA NÃO PODER VENDER NESSA FORMA DE PAGAMENTO. S=SIM N=NÃO, PADRÃO:N", "N");
                string ocultaPix = pd.buscaParametroDinamico("OCULTAR_FORMA_PAGAMENTO_PIX", int.Parse(codigoEmpresa), "PDV", "OCULTAR FORMA DE PAGAMENTO EM PIX DO PDV, PARA NÃO PODER VENDER NESSA FORMA DE PAGAMENTO. S=SIM N=NÃO, PADRÃO:N", "N");

                txt = "</linha_dupla>\n";
                txt += "</c><n> IMPRESSÃO DO CAIXA</N>\n";
                txt += "</linha_dupla>\n";
                txt += "</c><n> " + parametros.empresa + "</N>\n";
                txt += "</c><n> Terminal/PDV : " + terminal + "</N>\n";
                txt += "</c><n> Usuário Impressão: " + parametros.usuario + " </N>\n";
                txt += "</c><n> Data Abertura: " + horaAbertura + " </N>\n";
                if (dataFechamento != "")
                {
                    txt += "</c><n> Data Fechamento: " + dataFechamento + " </N>\n";
                }
                txt += "</ae></linha_simples>\n";
                txt += "</c><n> Vendas</N>\n";
                txt += "</ae></linha_simples>\n";
                // Total Vendas is printed even when some methods are hidden, so the visible lines
                // may not add up to it.
                if (ocultaDin == "N")
                    txt += "</c><n> Dinheiro :             " + vendaDIN + "</N>\n";
                if (ocultaChv == "N")
                    txt += "</c><n> Chque a Vista :        " + vendaCHV + "</N>\n";
                if (ocultaChp == "N")
                    txt += "</c><n> Chque a Prazo :        " + vendaCHP + "</N>\n";
                if (ocultaCrc == "N")
                    txt += "</c><n> Cartão :               " + vendaCRC + "</N>\n";
                if (ocultaCrd == "N")
                    txt += "</c><n> Crediário :            " + vendaCRD + "</N>\n";
                if (ocultaPix == "N")
                    txt += "</c><n> PIX :                  " + vendaPIX + "</N>\n";
                txt += "</c><n> Total Vendas :         " + totalVendas + "</N>\n";

                txt += "</ae></linha_simples>\n";
                txt += "</c><n> Recebimentos</N>\n";
                txt += "</ae></linha_simples>\n";
                // Recebimentos has no crediário line, so ocultaCrd affects only the Vendas
                // section.
                if (ocultaDin == "N")
                    txt += "</c><n> Dinheiro :             " + recebimentoDIN + "</N>\n";
                if (ocultaChv == "N")
                    txt += "</c><n> Chque a Vista :        " + recebimentoCHV + "</N>\n";
                if (ocultaChp == "N")
                    txt += "</c><n> Chque a Prazo :        " + recebimentoCHP + "</N>\n";
                if (ocultaCrc == "N")
                    txt += "</c><n> Cartão :               " + recebimentoCRC + "</N>\n";
                if (ocultaPix == "N")
                    txt += "</c><n> PIX :                  " + recebimentoPIX + "</N>\n";
                txt += "</c><n> Total Recebimentos :   " + totalRecebimentos + "</N>\n";
                txt += "</ae></linha_simples>\n";
                txt += "</c><n> Resumo</N>\n";
                txt += "</ae></linha_simples>\n";
                // Resumo and Totais both repeat troco inicial, retiradas and acréscimos from the
                // same arguments. Totais also adds devoluções and the real cash value, and none of
                // these figures is recalculated from the database.
                txt += "</c><n> Troco Inicial :        " + trocoInicial + "</N>\n";
                txt += "</c><n> Retiradas :            " + valorRetiradas + "</N>\n";
                txt += "</c><n> Acréscimos :           " + valorAcrescimos + "</N>\n";
                
                txt += "</ae></linha_simples>\n";
                txt += "</c><n> Totais</N>\n";
                txt += "</ae></linha_simples>\n";
                txt += "</c><n> Troco Inicial :        " + trocoInicial + "</N>\n";
                txt += "</c><n> Retiradas :            " + valorRetiradas + "</N>\n";
                txt += "</c><n> Acréscimos :           " + valorAcrescimos + "</N>\n";
                txt += "</c><n> Devoluções :           " + valorDevolucoes + "</N>\n";
                txt += "</c><n> Valor em Caixa :       " + valorRealCaixa + "</N>\n";
                
                // Each optional section runs its own query on CaixaD for the same till and adds
                // its lines under a heading. The heading prints even when the query returns no
                // rows.
                if (discriminaSangria == "S")
                {
                    txt += "</ae></linha_simples>\n";
                    txt += "</c><n> Discriminação das Retiradas:</N>\n";
                    txt += "</ae></linha_simples>\n";
                    //VERIFICANDO RETIRADAS
                    conn.desconectar();
                    // ISNULL turns a missing DIN, CHV or CHP into 0, so float.Parse below gets a
                    // number instead of the empty string a DBNull would give.
                    string selectCaixaDRetiradas = @"
    SELECT isnull(DIN,0) DIN, isnull(CHV,0) CHV, isnull(CHP,0) CHP, NomeCli
    FROM CaixaD
    WHERE CodCaixaC = @codigoCaixaC
      AND Tipo = 'RETIRADA'";
                    SqlCommand cmdRetiradas = new SqlCommand(selectCaixaDRetiradas, conn.conectar());
                    cmdRetiradas.Parameters.AddWithValue("@codigoCaixaC", (object)codigoCaixaC ?? DBNull.Value);
                    SqlDataReader drRetirada = cmdRetiradas.ExecuteReader();
                    if (drRetirada.HasRows)
                    {
                        while (drRetirada.Read())
                        {
                            string nomeCliente = drRetirada["NomeCli"].ToString();
                            // One row can produce up to three lines, one for each column above
                            // zero. Example: DIN 50, CHV 0 and CHP 20 give a DIN line and a CHP
                            // line. Each amount is printed with two decimals in the current
                            // culture, such as 50,00 under pt-BR.
                            if (float.Parse(drRetirada["DIN"].ToString()) > 0)
                            {
                                
                                float vl = float.Parse(drRetirada["DIN"].ToString());
                                txt += "</c><n> DIN " + vl.ToString("N2") + " - " + nomeCliente + "</N>\n";

                            }
                            if (float.Parse(drRetirada["CHV"].ToString()) > 0)
                            {
                                
                                float vl = float.Parse(drRetirada["CHV"].ToString());
                                txt += "</c><n> CHV " + vl.ToString("N2") + " - " + nomeCliente + "</N>\n";

                            }
                            if (float.Parse(drRetirada["CHP"].ToString()) > 0)
                            {

                                float vl = float.Parse(drRetirada["CHP"].ToString());
                                txt += "</c><n> CHP " + vl.ToString("N2") + " - " + nomeCliente + "</N>\n";
                            }

                        }
                    }
                    conn.desconectar();
                }

                if (discriminaAcrescimo == "S")
                {
                    txt += "</ae></linha_simples>\n";
                    txt += "</c><n> Discriminação dos Acréscimos:</N>\n";
                    txt += "</ae></linha_simples>\n";
                    //VERIFICANDO ACRESCIMOS
                    conn.desconectar();
                    // DIN is read here without ISNULL, so every ACRESCIMO row needs a non-NULL
                    // DIN. Otherwise float.Parse gets "" and the report ends in the catch.
                    string selectCaixaDAcrescimo = "SELECT DIN, NomeCli from CaixaD where CodCaixaC = @codigoCaixaC and Tipo = 'ACRESCIMO'";
                    SqlCommand cmdAcrescimo = new SqlCommand(selectCaixaDAcrescimo, conn.conectar());
                    cmdAcrescimo.Parameters.AddWithValue("@codigoCaixaC", (object)codigoCaixaC ?? DBNull.Value);
                    conn.conectar();
                    SqlDataReader drAcrescimo = cmdAcrescimo.ExecuteReader();
                    if (drAcrescimo.HasRows)
                    {
                        while (drAcrescimo.Read())
                        {

                            float vl = float.Parse(drAcrescimo["DIN"].ToString());
                            string nomeCliente = drAcrescimo["NomeCli"].ToString();
                            txt += "</c><n> " + vl.ToString("N2") + " - " + nomeCliente + "</N>\n";

                        }
                    }
                    conn.desconectar();
                }

                if (discriminaCartao == "S")
                {
                    txt += "</ae></linha_simples>\n";
                    txt += "</c><n> Discriminação dos Cartões:</N>\n";
                    txt += "</ae></linha_simples>\n";
                    //VERIFICANDO CARTOES
                    conn.desconectar();
                    // Card amounts are summed per customer name over all of this till's rows with
                    // CRC above zero, whatever their Tipo. Example: two card rows of 30 and 20 for
                    // the same name print as one line of 50.00.
                    string selectCaixaDCartoes = "select nomeCli, sum(CRC) CRC from CaixaD where CRC > 0 and CodCaixaC = @codigoCaixaC group by nomecli";
                    SqlCommand cmdCartoes = new SqlCommand(selectCaixaDCartoes, conn.conectar());
                    cmdCartoes.Parameters.AddWithValue("@codigoCaixaC", (object)codigoCaixaC ?? DBNull.Value);
                    conn.conectar();
                    SqlDataReader drCartoes = cmdCartoes.ExecuteReader();
                    if (drCartoes.HasRows)
                    {
                        while (drCartoes.Read())
                        {

                            float vl = float.Parse(drCartoes["CRC"].ToString());
                            string nomeCliente = drCartoes["NomeCli"].ToString();
                            txt += "</c><n> " + vl.ToString("N2") + " - " + nomeCliente + "</N>\n";

                        }
                    }
                    conn.desconectar();
                }

                // PIX uses the same grouping as the card section: only rows with PIX above zero
                // count, and each name gets one summed line.
                if (discriminaPIX == "S")
                {
                    txt += "</ae></linha_simples>\n";
                    txt += "</c><n> Discriminação dos PIX:</N>\n";
                    txt += "</ae></linha_simples>\n";
                    //VERIFICANDO PIX
                    conn.desconectar();
                    string selectCaixaDPix = "select nomeCli, sum(PIX) PIX from CaixaD where PIX > 0 and CodCaixaC = @codigoCaixaC group by nomecli";
                    SqlCommand cmdPix = new SqlCommand(selectCaixaDPix, conn.conectar());
                    cmdPix.Parameters.AddWithValue("@codigoCaixaC", (object)codigoCaixaC ?? DBNull.Value);
                    conn.conectar();
                    SqlDataReader drPix = cmdPix.ExecuteReader();
                    if (drPix.HasRows)
                    {
                        while (drPix.Read())
                        {

                            float vl = float.Parse(drPix["PIX"].ToString());
                            string nomeCliente = drPix["NomeCli"].ToString();
                            txt += "</c><n> " + vl.ToString("N2") + " - " + nomeCliente + "</N>\n";

                        }
                    }
                    conn.desconectar();
                }

                if (discriminaCrediario == "S")
                {
                    txt += "</ae></linha_simples>\n";
                    txt += "</c><n> Discriminação do Crediário:</N>\n";
                    txt += "</ae></linha_simples>\n";
                    //VERIFICANDO CREDIARIOS
                    conn.desconectar();
                    // Crediário rows are not grouped, so each sale prints its own line. Rows with
                    // a NULL CRD are excluded in SQL, so float.Parse always gets a value.
                    string selectCaixaDCrediario = "SELECT CRD, NomeCli from CaixaD where CodCaixaC = @codigoCaixaC and Tipo = 'VENDA' and CRD is not null";
                    SqlCommand cmdCrediario = new SqlCommand(selectCaixaDCrediario, conn.conectar());
                    cmdCrediario.Parameters.AddWithValue("@codigoCaixaC", (object)codigoCaixaC ?? DBNull.Value);
                    conn.conectar();
                    SqlDataReader drCrediario = cmdCrediario.ExecuteReader();
                    if (drCrediario.HasRows)
                    {
                        while (drCrediario.Read())
                        {

                            float vl = float.Parse(drCrediario["CRD"].ToString());
                            string nomeCliente = drCrediario["NomeCli"].ToString();
                            // Each line keeps at most 25 characters of the name: a 30-character
                            // name prints only its first 25.
                            if(nomeCliente.Length > 25)
                                nomeCliente = nomeCliente.Substring(0, 25);
                            txt += "</c><n> " + vl.ToString("N2") + " - " + nomeCliente + "</N>\n";

                        }
                    }
                    conn.desconectar();
                }
                
                // The product list has its own parameter, in the CAIXA group, with a default of
                // "N". Only "S" turns it on.
                string parametroExibeprodutoVendidoPorQuantidade = pd.buscaParametroDinamico("IMPRIME_PRODUTO_VENDIDO_CAIXA", int.Parse(codigoEmpresa), "CAIXA", "IMPRIME QUANTIDADE DE PRODUTOS QUE FORAM VENDIDOS NO CAIXA. S = SIM, N = NÃO. PADRÃO = N", "N");
                if (parametroExibeprodutoVendidoPorQuantidade == "S")
                {
                    txt += "</ae></linha_simples>\n";
                    txt += "</c><n> Produtos Vendidos por Quantidade:</N>\n";
                    txt += "</ae></linha_simples>\n";
                    conn.desconectar();
                    // Products are linked to the till through CaixaD.CodVenda =
                    // VendaD.CodigoVendaC, so only items from sales tied to this till count.
                    // ISNULL inside SUM counts a missing quantity as 0. One line is printed per
                    // product, in order of product name.
                    string selectVendaD = "select CodProduto, NomeProduto, sum(isnull(Quantidade,0)) Quantidade from CaixaC cx " +
                        "join CaixaD cxd on cxd.CodCaixaC = cx.Codigo " +
                        "join VendaD d on d.CodigoVendaC = cxd.CodVenda " +
                        "where cx.Codigo = @codigoCaixaC " +
                        "group by CodProduto, NomeProduto order by NomeProduto";
                    SqlCommand cmdd = new SqlCommand(selectVendaD, conn.conectar());
                    cmdd.Parameters.AddWithValue("@codigoCaixaC", (object)codigoCaixaC ?? DBNull.Value);
                    conn.conectar();
                    SqlDataReader drd = cmdd.ExecuteReader();
                    if (drd.HasRows)
                    {
                        while (drd.Read())
                        {


                            // The quantity is printed with two decimals, so 3 units show as 3.00
                            // (3,00 under pt-BR).
                            float quantidade = float.Parse(drd["Quantidade"].ToString());
                            txt += "</c><n> " + quantidade.ToString("N2") + " - " + drd["NomeProduto"].ToString() + "</N>\n";

                        }
                    }
                    conn.desconectar();
                }
                conn.desconectar();

                conn.desconectar();
                // Only sales with a positive Acrescimo linked to this till are read. Their sum is
                // one line of the report, left out when there is none.
                string sqlAcrescimo = "select sum(vc.Acrescimo) Acrescimo from VendaC vc " +
                    "join CaixaD cd on cd.CodVenda = vc.Codigo " +
                    "where CodCaixaC = @codigoCaixaC and vc.Acrescimo > 0 having count(*) > 0";
                SqlCommand cmdAcresimo = new SqlCommand(sqlAcrescimo, conn.conectar());
                cmdAcresimo.Parameters.AddWithValue("@codigoCaixaC", (object)codigoCaixaC ?? DBNull.Value);
                conn.conectar();
                SqlDataReader dra = cmdAcresimo.ExecuteReader();
                // An aggregate without GROUP BY always returns one row, with a NULL sum when
                // nothing matches. The HAVING clause turns that case into zero rows, so HasRows is
                // false and float.Parse never sees the empty string a NULL would give.
                if (dra.HasRows)
                {
                    while (dra.Read())
                    {


                        float acrescimo = float.Parse(dra["Acrescimo"].ToString());
                        
                        txt += "\n\n</c><n> Total Acréscimos: " + acrescimo.ToString("N2") + "</N>\n";


                    }
                }
                conn.desconectar();
                // The footer is a blank line, a signature rule and the user name from parametros.
                // The configured trailing newlines follow, one more than the setting, as in the
                // slip.
                txt += "\n";
                txt += "</c><n>       _____________________________     </N>\n";
                txt += "</c><n>                " + parametros.usuario + "</N>\n";
                for (int x = 0; x <= quantidadeLinhasFinalImpressao; x++)
                {
                    txt += "\n";
                }
                
                // The preview dialog is modal, so printing waits until it closes. The report
                // prints only if the dialog's imprimir is true at that point; otherwise the text
                // is discarded.
                if (visualizaTela == "S")
                {
                    VisualizarImpressao visualizacao = new VisualizarImpressao(txt);
                    visualizacao.ShowDialog();
                    if (visualizacao.imprimir)
                    {
                        posPrinter.Imprimir(txt, false, true, true, 1);
                        if (cortaPapelImpressora == "S")
                            posPrinter.ImprimirLinha("</corte_total>");
                    }
                }
                else
                {
                    // This path prints and cuts in the same way the preview path does after
                    // confirmation.
                    posPrinter.Imprimir(txt, false, true, true, 1);
                    if (cortaPapelImpressora == "S")
                        posPrinter.ImprimirLinha("</corte_total>");
                }
            }
            catch (Exception ex)
            {
                // Any failure in the queries, parsing or printing ends here and the text built so
                // far is dropped. If the failure comes after Imprimir, the paper may be left
                // uncut.
                System.Windows.Forms.MessageBox.Show(ex.Message);
            }
        }
    }
}
