/*
 * Prints point-of-sale slips through an ACBr PosPrinter and prepares the data for a payment
 * receipt form. The blind cash-closing slip sums each tender column of the CaixaD movement rows by
 * Tipo. It then reads the amounts the operator typed from the CaixaC header, subtracts the
 * computed totals from them per tender, and prints the results with withdrawals, additions and the
 * sale count. The receipt path loads one BaixaReceber record, turns its title list into a table
 * through buscaDadosImpessaoRecibo, fetches the client CPF and opens a modal form. Each printing
 * method first reloads the class-level trailing-line count and paper-cut flag from the INI file,
 * and database work is bracketed by conectar and desconectar calls.
 */
using System;
using System.Linq;

namespace Principal.Classes
{
    public partial class ImpressaoACBR
    {
        /// <summary>
        /// Prints the blind closing report for cash session codigoCaixaC. The codigoEmpresa
        /// argument is used only for the ticket-control flag; the three hide-section flags read
        /// later use parametros.CodEmpresa instead. Any exception, from a parse, the database or
        /// the printer, is caught at the end, and the slip is sent only in the final Imprimir call,
        /// so a failure before that call prints nothing.
        /// </summary>
        public void impressaoCaixaCego(string codigoCaixaC, ACBrLib.PosPrinter.ACBrPosPrinter posPrinter, string terminal, int codigoEmpresa)
        {
            try
            {
                // Empties the class-level product list; nothing later in this method adds to it.
                listaProdutos.Clear();

                // When the key is empty, quantidadeLinhasFinalImpressao keeps whatever value it
                // already had from an earlier call. A non-numeric value makes int.Parse throw,
                // which jumps to the catch and aborts the slip.
                if (iniCentralizador.IniReadValue("PDV", "LINHASFINALIMPRESSAO") != "")
                    quantidadeLinhasFinalImpressao = int.Parse(iniCentralizador.IniReadValue("PDV", "LINHASFINALIMPRESSAO"));

                // Kept as read; only the exact value "S" triggers the cut at the end, so "s" or
                // "Sim" leaves the paper uncut.
                cortaPapelImpressora = iniCentralizador.IniReadValue("PDV", "CORTA_PAPEL");

                // comando is the class-level command reused by every sum query below. It keeps
                // this connection and the single @codigoCaixaC parameter, and each query only
                // replaces CommandText.
                comando.Connection = conn.conectar();
                comando.Parameters.Clear();
                // A null session code is sent as an empty string rather than as a database null.
                comando.Parameters.AddWithValue("@codigoCaixaC", codigoCaixaC ?? "");

                // Reads UTILIZA_CONTROLE_VENDA_TICKET for the company passed in, with "N" as the
                // last argument. The Ticket section of the slip appears only when the result
                // equals "S".
                string controleVendaTicked = pd.buscaParametroDinamico("UTILIZA_CONTROLE_VENDA_TICKET", codigoEmpresa, "PDV", "UTILIZA CONTROLE DE VENDA POR TICKET. S=SIM N=NÃO, PADRÃO:N", "N");


                conn.desconectar();

                conn.conectar();
                // With no matching rows, SUM returns null and the CASE yields 0, so decimal.Parse
                // receives a number. Every query also maps an exact zero sum to 0 explicitly.
                comando.CommandText = "select " +
                                      "      case when sum(DIN) is null then 0 " +
                                       "  when sum(DIN) > 0 then sum(DIN) " +
                                        " when sum(DIN) = 0 then 0 end as Valor from CaixaD " +
                                      "where CodCaixaC = @codigoCaixaC and Tipo = 'ABERTURA'";
                System.Data.SqlClient.SqlDataReader rAbertura = comando.ExecuteReader();
                // An aggregate without GROUP BY returns exactly one row even when no movement
                // matches, so this single Read always positions on a row.
                rAbertura.Read();
                // Opening float: the cash (DIN) column summed over the session's ABERTURA rows. It
                // is added to the expected cash total.
                decimal valorAbertura = decimal.Parse(rAbertura["Valor"].ToString());
                conn.desconectar();



                conn.conectar();
                // Cash (DIN) taken in sales; feeds the expected cash total.
                comando.CommandText = "select  case when sum(DIN) is null then 0 " +
                                      "  when sum(DIN) > 0 then sum(DIN) when sum(DIN) = 0 then 0 end as Valor from CaixaD " +
                                      "where CodCaixaC = @codigoCaixaC and Tipo = 'VENDA'";
                System.Data.SqlClient.SqlDataReader r = comando.ExecuteReader();
                r.Read();
                decimal valorVendaDinheiro = decimal.Parse(r["Valor"].ToString());
                conn.desconectar();



                conn.conectar();
                // The CRD column of sales rows, which the slip reports under Crediário.
                comando.CommandText = "select " +
                                      "      case when sum(CRD) is null then 0 " +
                                       "  when sum(CRD) > 0 then sum(CRD) when sum(CRD) = 0 then 0 end as Valor from CaixaD " +
                                      "where CodCaixaC = @codigoCaixaC and Tipo = 'VENDA'";
                System.Data.SqlClient.SqlDataReader r1 = comando.ExecuteReader();
                r1.Read();
                decimal valorVendaCre = decimal.Parse(r1["Valor"].ToString());
                conn.desconectar();



                conn.conectar();
                // The CHV column of sales rows, reported under Cheque a Vista.
                comando.CommandText = "select " +
                                      "      case when sum(CHV) is null then 0 " +
                                       "  when sum(CHV) > 0 then sum(CHV) when sum(CHV) = 0 then 0 end as Valor from CaixaD " +
                                      "where CodCaixaC = @codigoCaixaC and Tipo = 'VENDA'";
                System.Data.SqlClient.SqlDataReader r2 = comando.ExecuteReader();
                r2.Read();
                decimal valorVendaChequeVista = decimal.Parse(r2["Valor"].ToString());
                conn.desconectar();

                conn.conectar();
                // The CHV column of RETIRADA rows, stored as valorRetiradaDinheiro. It is
                // subtracted only in totalVenda, not in any printed total.
                comando.CommandText = "select " +
                                      "      case when sum(CHV) is null then 0 " +
                                       "  when sum(CHV) > 0 then sum(CHV) when sum(CHV) = 0 then 0 end as Valor from CaixaD " +
                                      "where CodCaixaC = @codigoCaixaC and Tipo = 'RETIRADA'";
                System.Data.SqlClient.SqlDataReader r8 = comando.ExecuteReader();
                r8.Read();
                decimal valorRetiradaDinheiro = decimal.Parse(r8["Valor"].ToString());
                conn.desconectar();



                conn.conectar();
                // The CHP column of sales rows, reported under Cheque a Prazo.
                comando.CommandText = "select " +
                                      "      case when sum(CHP) is null then 0 " +
                                       "  when sum(CHP) > 0 then sum(CHP) when sum(CHP) = 0 then 0 end as Valor from CaixaD " +
                                      "where CodCaixaC = @codigoCaixaC and Tipo = 'VENDA'";
                System.Data.SqlClient.SqlDataReader r3 = comando.ExecuteReader();
                r3.Read();
                decimal valorVendaChequePrazo = decimal.Parse(r3["Valor"].ToString());
                conn.desconectar();

                conn.conectar();
                // The CHP column of RETIRADA rows, subtracted in totalVenda alongside the CHV
                // withdrawals.
                comando.CommandText = "select " +
                                      "      case when sum(CHP) is null then 0 " +
                                       "  when sum(CHP) > 0 then sum(CHP) when sum(CHP) = 0 then 0 end as Valor from CaixaD " +
                                      "where CodCaixaC = @codigoCaixaC and Tipo = 'RETIRADA'";
                System.Data.SqlClient.SqlDataReader r9 = comando.ExecuteReader();
                r9.Read();
                decimal valorRetiradaChequePrazo = decimal.Parse(r9["Valor"].ToString());
                conn.desconectar();


                conn.conectar();
                // The CRC column of sales rows, reported under Cartão.
                comando.CommandText = "select " +
                                      "      case when sum(CRC) is null then 0 " +
                                       "  when sum(CRC) > 0 then sum(CRC) when sum(CRC) = 0 then 0 end as Valor from CaixaD " +
                                      "where CodCaixaC = @codigoCaixaC and Tipo = 'VENDA'";
                System.Data.SqlClient.SqlDataReader r4 = comando.ExecuteReader();
                r4.Read();
                decimal valorVendaCartao = decimal.Parse(r4["Valor"].ToString());
                conn.desconectar();




                conn.conectar();
                // PIX taken in sales; combined with PIX receipts for the PIX real total.
                comando.CommandText = "select " +
                                      "      case when sum(PIX) is null then 0 " +
                                      "  when sum(PIX) > 0 then sum(PIX) when sum(PIX) = 0 then 0 end as Valor from CaixaD " +
                                      "where CodCaixaC = @codigoCaixaC and Tipo = 'VENDA'";
                System.Data.SqlClient.SqlDataReader rPix = comando.ExecuteReader();
                rPix.Read();
                decimal valorVendaPix = decimal.Parse(rPix["Valor"].ToString());
                conn.desconectar();




                conn.conectar();
                // The TKT column of sales rows; this alone forms the Ticket real total.
                comando.CommandText = "select " +
                                      "      case when sum(TKT) is null then 0 " +
                                      "  when sum(TKT) > 0 then sum(TKT) when sum(TKT) = 0 then 0 end as Valor from CaixaD " +
                                      "where CodCaixaC = @codigoCaixaC and Tipo = 'VENDA'";
                System.Data.SqlClient.SqlDataReader rTkt = comando.ExecuteReader();
                rTkt.Read();
                decimal valorVendaTkt = decimal.Parse(rTkt["Valor"].ToString());
                conn.desconectar();










                // RECEBIMENTO rows are payments received during the session. Each receipt sum
                // below is added to the matching tender's real total, except the ticket receipt
                // sum, which enters only totalRecebimento.
                conn.conectar();
                comando.CommandText = "select " +
                                      "      case when sum(DIN) is null then 0 " +
                                       "  when sum(DIN) > 0 then sum(DIN) when sum(DIN) = 0 then 0 end as Valor from CaixaD " +
                                      "where CodCaixaC = @codigoCaixaC and Tipo = 'RECEBIMENTO'";
                System.Data.SqlClient.SqlDataReader r5 = comando.ExecuteReader();
                r5.Read();
                decimal valorRecebimntoDinheiro = decimal.Parse(r5["Valor"].ToString());
                conn.desconectar();



                conn.conectar();
                comando.CommandText = "select " +
                                      "      case when sum(CHV) is null then 0 " +
                                       "  when sum(CHV) > 0 then sum(CHV) when sum(CHV) = 0 then 0 end as Valor from CaixaD " +
                                      "where CodCaixaC = @codigoCaixaC and Tipo = 'RECEBIMENTO'";
                System.Data.SqlClient.SqlDataReader r6 = comando.ExecuteReader();
                r6.Read();
                decimal valorRecebimentoChequeVista = decimal.Parse(r6["Valor"].ToString());
                conn.desconectar();



                conn.conectar();
                comando.CommandText = "select " +
                                      "      case when sum(CHP) is null then 0 " +
                                       "  when sum(CHP) > 0 then sum(CHP) when sum(CHP) = 0 then 0 end as Valor from CaixaD " +
                                      "where CodCaixaC = @codigoCaixaC and Tipo = 'RECEBIMENTO'";
                System.Data.SqlClient.SqlDataReader r7 = comando.ExecuteReader();
                r7.Read();
                decimal valorRecebimentoChequePrazo = decimal.Parse(r7["Valor"].ToString());
                conn.desconectar();




                // The CRC column of receipts, added to card sales for the Cartão real total.
                conn.conectar();
                comando.CommandText = "select " +
                                      "      case when sum(CRC) is null then 0 " +
                                       "  when sum(CRC) > 0 then sum(CRC) when sum(CRC) = 0 then 0 end as Valor from CaixaD " +
                                      "where CodCaixaC = @codigoCaixaC and Tipo = 'RECEBIMENTO'";
                System.Data.SqlClient.SqlDataReader r11 = comando.ExecuteReader();
                r11.Read();
                decimal valorRecebimentoC = decimal.Parse(r11["Valor"].ToString());
                conn.desconectar();




                conn.conectar();
                comando.CommandText = "select " +
                                      "      case when sum(PIX) is null then 0 " +
                                      "  when sum(PIX) > 0 then sum(PIX) when sum(PIX) = 0 then 0 end as Valor from CaixaD " +
                                      "where CodCaixaC = @codigoCaixaC and Tipo = 'RECEBIMENTO'";
                System.Data.SqlClient.SqlDataReader rPix1 = comando.ExecuteReader();
                rPix1.Read();
                decimal valorRecebimentoPix = decimal.Parse(rPix1["Valor"].ToString());
                conn.desconectar();

                // Ticket receipts; totalTktReal is built from ticket sales only, so this value
                // does not reach the Ticket line.
                conn.conectar();
                comando.CommandText = "select " +
                                      "      case when sum(TKT) is null then 0 " +
                                      "  when sum(TKT) > 0 then sum(TKT) when sum(TKT) = 0 then 0 end as Valor from CaixaD " +
                                      "where CodCaixaC = @codigoCaixaC and Tipo = 'RECEBIMENTO'";
                System.Data.SqlClient.SqlDataReader rTkt1 = comando.ExecuteReader();
                rTkt1.Read();
                decimal valorRecebimentoTkt = decimal.Parse(rTkt1["Valor"].ToString());
                conn.desconectar();





                decimal totalVenda = valorVendaDinheiro + valorVendaCartao + valorVendaChequeVista + valorVendaChequePrazo + valorVendaCre + valorVendaPix + valorVendaTkt - valorRetiradaDinheiro - valorRetiradaChequePrazo;

                decimal totalRecebimento = valorRecebimntoDinheiro + valorRecebimentoChequeVista +
                                           valorRecebimentoChequePrazo + valorRecebimentoC + valorRecebimentoPix +
                                           valorRecebimentoTkt;


                // Cash withdrawals for the session. This is the figure subtracted from expected
                // cash and printed as the Retiradas heading.
                conn.conectar();
                comando.CommandText = "select " +
                                      "      case when sum(DIN) is null then 0 " +
                                       "  when sum(DIN) > 0 then sum(DIN) when sum(DIN) = 0 then 0 end as Valor from CaixaD " +
                                      "where CodCaixaC = @codigoCaixaC and Tipo = 'RETIRADA'";
                System.Data.SqlClient.SqlDataReader r10 = comando.ExecuteReader();
                r10.Read();
                decimal valorRetidada = decimal.Parse(r10["Valor"].ToString());
                conn.desconectar();


                // The DIN column of ACRESCIMO rows: cash added to the drawer. It raises the
                // expected cash total and is printed as Acréscimos.
                conn.conectar();
                comando.CommandText = "select " +
                                      "      case when sum(DIN) is null then 0 " +
                                       "  when sum(DIN) > 0 then sum(DIN) when sum(DIN) = 0 then 0 end as Valor from CaixaD " +
                     "where CodCaixaC = @codigoCaixaC and Tipo = 'ACRESCIMO'";
                System.Data.SqlClient.SqlDataReader rA = comando.ExecuteReader();
                rA.Read();
                decimal totalAcrescimo = decimal.Parse(rA["Valor"].ToString());
                conn.desconectar();



                conn.conectar();
                // Uses isnull instead of the CASE form. Both give 0 when there are no DEVOLUCAO
                // rows, and isnull also passes a negative sum through unchanged.
                comando.CommandText = "select isnull(sum(DIN), 0) as Valor from CaixaD " +
                     "where CodCaixaC = @codigoCaixaC and Tipo = 'DEVOLUCAO'";
                System.Data.SqlClient.SqlDataReader r15 = comando.ExecuteReader();
                r15.Read();
                decimal valorDevolucao = decimal.Parse(r15["Valor"].ToString());
                conn.desconectar();


                // Expected cash in the drawer. Example: opening 100, cash sales 500, cash receipts
                // 50, additions 20, withdrawals 200, returns 30 gives 100 + 500 + 50 + 20 - 200 -
                // 30 = 440.
                decimal totalCaixaDinheiroReal = valorAbertura + valorVendaDinheiro + valorRecebimntoDinheiro + totalAcrescimo - valorRetidada - valorDevolucao;

                // The other tenders only combine sales and receipts. Opening, additions, returns
                // and withdrawals touch the cash line alone, so the cheque withdrawals itemized
                // later do not lower these totals.
                decimal totalChequeVistaReal = valorRecebimentoChequeVista + valorVendaChequeVista;
                decimal totalChequePrazoReal = valorRecebimentoChequePrazo + valorVendaChequePrazo;
                decimal totalCartaoReal = valorRecebimentoC + valorVendaCartao;
                decimal totalCreReal = valorVendaCre;
                decimal totalPixReal = valorRecebimentoPix + valorVendaPix;
                decimal totalTktReal = valorVendaTkt;





                // Typed amounts start at 0. If CaixaC has no row for the session, each difference
                // below becomes the negated real total.
                decimal valorDigitadoDinheiro = 0;
                decimal valorDigitadoChequeVista = 0;
                decimal valorDigitadoChequePrazo = 0;
                decimal valorDigitadoCartao = 0;
                decimal valorDigitadoCrediario = 0;
                decimal valorDigitadoPix = 0;
                decimal valorDigitadoTkt = 0;


                conn.desconectar();

                // isnull turns a typed field that was never filled into 0, so each decimal.Parse
                // below receives a number.
                string sql = "SELECT isnull(DigitadoDIN,0) DigitadoDIN, isnull(DigitadoCHV,0) DigitadoCHV, " +
                             " isnull(DigitadoCHP,0) DigitadoCHP, isnull(DigitadoCRC,0) DigitadoCRC, isnull(DigitadoCRD,0) DigitadoCRD, " +
                             " isnull(DigitadoPIX,0) DigitadoPIX, isnull(DigitadoTicket,0) DigitadoTicket " +
                             "from CaixaC where Codigo = @codigoCaixaC";

                // A separate command with its own parameter collection, so the shared comando
                // keeps its parameter and text.
                System.Data.SqlClient.SqlCommand comando2 = new System.Data.SqlClient.SqlCommand(sql, conn.conectar());
                comando2.Parameters.AddWithValue("@codigoCaixaC", codigoCaixaC ?? "");
                conn.conectar();

                System.Data.SqlClient.SqlDataReader rd2 = comando2.ExecuteReader();

                if (rd2.HasRows)
                {
                    // Should more than one header row match, the values of the last row read would
                    // be the ones kept.
                    while (rd2.Read())
                    {
                        valorDigitadoDinheiro = decimal.Parse(rd2["DigitadoDIN"].ToString());
                        valorDigitadoChequeVista = decimal.Parse(rd2["DigitadoCHV"].ToString());
                        valorDigitadoChequePrazo = decimal.Parse(rd2["DigitadoCHP"].ToString());
                        valorDigitadoCartao = decimal.Parse(rd2["DigitadoCRC"].ToString());
                        valorDigitadoCrediario = decimal.Parse(rd2["DigitadoCRD"].ToString());
                        valorDigitadoPix = decimal.Parse(rd2["DigitadoPIX"].ToString());
                        valorDigitadoTkt = decimal.Parse(rd2["DigitadoTicket"].ToString());
                    }
                }

                conn.desconectar();

                // Differences are typed minus real, so a positive figure means the operator
                // declared more than the system expects. Example: typed cash 450 against real 440
                // prints 10.00; typed 430 prints -10.00.
                decimal diferencaDinheiro = valorDigitadoDinheiro - totalCaixaDinheiroReal;
                decimal diferencaChequeVista = valorDigitadoChequeVista - totalChequeVistaReal;
                decimal diferencaChequePrazo = valorDigitadoChequePrazo - totalChequePrazoReal;
                decimal diferencaCartao = valorDigitadoCartao - totalCartaoReal;
                decimal diferencaVendaCre = valorDigitadoCrediario - totalCreReal;
                decimal diferencaVendaPix = valorDigitadoPix - totalPixReal;
                decimal diferencaVendaTkt = valorDigitadoTkt - totalTktReal;


                conn.desconectar();

                string dataHoraAbertura = "";
                string dataHoraFechamento = "";


                // Style 103 yields dd/mm/yyyy, and style 14 yields hh:mi:ss:mmm, which VARCHAR(8)
                // cuts to hh:mi:ss. Joined with a space, the text reads as date then time. A null
                // closing time makes the whole concatenation null, and its ToString prints as an
                // empty string.
                string sqlD = "SELECT CONVERT(VARCHAR(10), DataHoraAbertura, 103) + ' '  + convert(VARCHAR(8), DataHoraAbertura, 14) as DataHoraAbertura, " +
                             " CONVERT(VARCHAR(10), DataHoraFechamento, 103) + ' '  + convert(VARCHAR(8), DataHoraFechamento, 14) as DataHoraFechamento " +
                             "from CaixaC where Codigo = @codigoCaixaC";

                System.Data.SqlClient.SqlCommand comandoD = new System.Data.SqlClient.SqlCommand(sqlD, conn.conectar());
                comandoD.Parameters.AddWithValue("@codigoCaixaC", codigoCaixaC ?? "");
                conn.conectar();

                System.Data.SqlClient.SqlDataReader rdD = comandoD.ExecuteReader();

                if (rdD.HasRows)
                {
                    // If no CaixaC row matches, both texts stay empty and the header prints blank
                    // date lines.
                    while (rdD.Read())
                    {
                        dataHoraFechamento = rdD["DataHoraFechamento"].ToString();
                        dataHoraAbertura = rdD["DataHoraAbertura"].ToString();
                    }
                }

                conn.desconectar();









                // The slip is built as a single string of ACBr PosPrinter tags and
                // newline-terminated lines, then sent in one Imprimir call. Each tender section
                // has the same three lines: typed, real and difference.
                string impressao = "</linha_dupla>\n";
                impressao += "</c><n> IMPRESSÃO DO CAIXA</N>\n";
                impressao += "</linha_dupla>\n";
                impressao += "</c><n> " + parametros.empresa + "</N>\n";
                impressao += "</c><n> Terminal/PDV : " + terminal + "</N>\n";
                impressao += "</c><n> Usuário Impressão: " + parametros.usuario + " </N>\n";
                impressao += "</c><n> Data Hora Abertura: " + dataHoraAbertura + " </N>\n";
                impressao += "</c><n> Data Hora Fechamento: " + dataHoraFechamento + " </N>\n";



                impressao += "</ae></linha_simples>\n";
                impressao += "</c><n> Dinheiro</N>\n";
                impressao += "</ae></linha_simples>\n";
                // N2 formats with two decimals and the current culture's separators; 1234.5
                // becomes 1,234.50 under an English culture or 1.234,50 under a Brazilian one.
                impressao += "</c><n> Digitado :             " + valorDigitadoDinheiro.ToString("N2") + "</N>\n";
                impressao += "</c><n> Real :                 " + totalCaixaDinheiroReal.ToString("N2") + "</N>\n";
                impressao += "</c><n> Diferença :            " + diferencaDinheiro.ToString("N2") + "</N>\n";



                // Each hide flag is read for parametros.CodEmpresa in group CAIXA. A section
                // prints only when the value is exactly "N", so any other value, not only "S",
                // hides it.
                string linha = pd.buscaParametroDinamico("OCULTA_CHV_CAIXA_CEGO", parametros.CodEmpresa, "CAIXA", "OCULTAR O CAMPO DE CHEQUE A VISTA PARA NÃO PEDIR NO MOMENTO DO FECHAMENTO DO CAIXA CEGO. S=SIM N=NÃO PADRÃO=N", "N");

                if (linha == "N")
                {
                    impressao += "</ae></linha_simples>\n";
                    impressao += "</c><n> Cheque a Vista</N>\n";
                    impressao += "</ae></linha_simples>\n";
                    impressao += "</c><n> Digitado :             " + valorDigitadoChequeVista.ToString("N2") + "</N>\n";
                    impressao += "</c><n> Real :                 " + totalChequeVistaReal.ToString("N2") + "</N>\n";
                    impressao += "</c><n> Diferença :            " + diferencaChequeVista.ToString("N2") + "</N>\n";
                }

                // The same rule applies to the Cheque a Prazo section; its numbers are still
                // computed when it is hidden.
                linha = pd.buscaParametroDinamico("OCULTA_CHP_CAIXA_CEGO", parametros.CodEmpresa, "CAIXA", "OCULTAR O CAMPO DE CHEQUE A PRAZO PARA NÃO PEDIR NO MOMENTO DO FECHAMENTO DO CAIXA CEGO. S=SIM N=NÃO PADRÃO=N", "N");

                if (linha == "N")
                {

                    impressao += "</ae></linha_simples>\n";
                    impressao += "</c><n> Cheque a Prazo</N>\n";
                    impressao += "</ae></linha_simples>\n";
                    impressao += "</c><n> Digitado :             " + valorDigitadoChequePrazo.ToString("N2") + "</N>\n";
                    impressao += "</c><n> Real :                 " + totalChequePrazoReal.ToString("N2") + "</N>\n";
                    impressao += "</c><n> Diferença :            " + diferencaChequePrazo.ToString("N2") + "</N>\n";
                }
                // The Cartão and PIX sections have no hide flag and always print.
                impressao += "</ae></linha_simples>\n";
                impressao += "</c><n> Cartão</N>\n";
                impressao += "</ae></linha_simples>\n";
                impressao += "</c><n> Digitado :             " + valorDigitadoCartao.ToString("N2") + "</N>\n";
                impressao += "</c><n> Real :                 " + totalCartaoReal.ToString("N2") + "</N>\n";
                impressao += "</c><n> Diferença :            " + diferencaCartao.ToString("N2") + "</N>\n";


                // Hides the Crediário section under the same exact-"N" rule.
                linha = pd.buscaParametroDinamico("OCULTA_CRD_CAIXA_CEGO", parametros.CodEmpresa, "CAIXA", "OCULTAR O CAMPO DE CREDIÁRIO PARA NÃO PEDIR NO MOMENTO DO FECHAMENTO DO CAIXA CEGO. S=SIM N=NÃO PADRÃO=N", "N");

                if (linha == "N")
                {

                    impressao += "</ae></linha_simples>\n";
                    impressao += "</c><n> Crediário</N>\n";
                    impressao += "</ae></linha_simples>\n";
                    impressao += "</c><n> Digitado :             " + valorDigitadoCrediario.ToString("N2") + "</N>\n";
                    impressao += "</c><n> Real :                 " + totalCreReal.ToString("N2") + "</N>\n";
                    impressao += "</c><n> Diferença :            " + diferencaVendaCre.ToString("N2") + "</N>\n";
                }





                impressao += "</ae></linha_simples>\n";
                impressao += "</c><n> PIX</N>\n";
                impressao += "</ae></linha_simples>\n";
                impressao += "</c><n> Digitado :             " + valorDigitadoPix.ToString("N2") + "</N>\n";
                impressao += "</c><n> Real :                 " + totalPixReal.ToString("N2") + "</N>\n";
                impressao += "</c><n> Diferença :            " + diferencaVendaPix.ToString("N2") + "</N>\n";


                // Uses the ticket-control flag read at the start, with the company code passed to
                // this method.
                if (controleVendaTicked == "S")
                {

                    impressao += "</ae></linha_simples>\n";
                    impressao += "</c><n> Ticket</N>\n";
                    impressao += "</ae></linha_simples>\n";
                    impressao += "</c><n> Digitado :             " + valorDigitadoTkt.ToString("N2") + "</N>\n";
                    impressao += "</c><n> Real :                 " + totalTktReal.ToString("N2") + "</N>\n";
                    impressao += "</c><n> Diferença :            " + diferencaVendaTkt.ToString("N2") + "</N>\n";

                }




                impressao += "</ae></linha_simples>\n";
                // The heading total covers cash withdrawals only. The itemized list below also
                // shows cheque withdrawals, so its lines can add up to more than this figure.
                impressao += "</c><n> Retiradas:             " + valorRetidada.ToString("N2") + "</N>\n";
                impressao += "</ae></linha_simples>\n";
                conn.desconectar();

                // isnull on each tender column lets float.Parse receive a number for every row;
                // NomeCli labels each printed line.
                string sqlRetiradas = "\r\n    SELECT isnull(DIN,0) DIN, isnull(CHV,0) CHV, isnull(CHP,0) CHP, NomeCli\r\n    FROM CaixaD\r\n    WHERE CodCaixaC = @codigoCaixaC\r\n      AND Tipo = 'RETIRADA'";

                System.Data.SqlClient.SqlCommand comandoRetiradas = new System.Data.SqlClient.SqlCommand(sqlRetiradas, conn.conectar());
                comandoRetiradas.Parameters.AddWithValue("@codigoCaixaC", codigoCaixaC ?? "");
                System.Data.SqlClient.SqlDataReader retiradas = comandoRetiradas.ExecuteReader();

                if (retiradas.HasRows)
                {
                    while (retiradas.Read())
                    {
                        string nomeRetirada = retiradas["NomeCli"].ToString();

                        // One withdrawal row can yield up to three lines, one for each tender with
                        // a positive amount; zero or negative amounts are skipped. Example: DIN
                        // 50, CHV 0, CHP 20 prints "DIN 50.00 - name" and "CHP 20.00 - name".
                        if (float.Parse(retiradas["DIN"].ToString()) > 0)
                        {
                            float valorRetiradaDin = float.Parse(retiradas["DIN"].ToString());
                            impressao += "</c><n> DIN " + valorRetiradaDin.ToString("N2") + " - " + nomeRetirada + "</N>\n";
                        }

                        if (float.Parse(retiradas["CHV"].ToString()) > 0)
                        {
                            float valorRetiradaDin = float.Parse(retiradas["CHV"].ToString());
                            impressao += "</c><n> CHV " + valorRetiradaDin.ToString("N2") + " - " + nomeRetirada + "</N>\n";
                        }

                        if (float.Parse(retiradas["CHP"].ToString()) > 0)
                        {
                            float valorRetiradaDin = float.Parse(retiradas["CHP"].ToString());
                            impressao += "</c><n> CHP " + valorRetiradaDin.ToString("N2") + " - " + nomeRetirada + "</N>\n";
                        }
                    }
                }

                conn.desconectar();





                impressao += "</ae></linha_simples>\n";
                impressao += "</c><n> Acréscimos:            " + totalAcrescimo.ToString("N2") + "</N>\n";
                impressao += "</ae></linha_simples>\n";


                conn.desconectar();

                // Each ACRESCIMO row prints its cash amount and NomeCli, with no tender prefix
                // because additions carry only DIN.
                string sqlAcrescimos = "SELECT DIN, NomeCli from CaixaD where CodCaixaC = @codigoCaixaC and Tipo = 'ACRESCIMO'";

                System.Data.SqlClient.SqlCommand comandoAcrescimos = new System.Data.SqlClient.SqlCommand(sqlAcrescimos, conn.conectar());
                comandoAcrescimos.Parameters.AddWithValue("@codigoCaixaC", codigoCaixaC ?? "");
                conn.conectar();
                System.Data.SqlClient.SqlDataReader acrescimos = comandoAcrescimos.ExecuteReader();

                if (acrescimos.HasRows)
                {
                    while (acrescimos.Read())
                    {
                        float valorRetiradaDin = float.Parse(acrescimos["DIN"].ToString());
                        string nomeAcrescimo = acrescimos["NomeCli"].ToString();

                        impressao += "</c><n> " + valorRetiradaDin.ToString("N2") + " - " + nomeAcrescimo + "</N>\n";
                    }
                    conn.desconectar();
                }

                conn.desconectar();


                // A count without GROUP BY always returns one row, so Qtd Vendas prints exactly
                // once, showing 0 when the session has no VENDA rows.
                string sqlDecla = "select count(Codigo) Codigo from caixad where Tipo = 'VENDA' and CodCaixaC = @codigoCaixaC";

                System.Data.SqlClient.SqlCommand comandoDeclaracao = new System.Data.SqlClient.SqlCommand(sqlDecla, conn.conectar());
                comandoDeclaracao.Parameters.AddWithValue("@codigoCaixaC", codigoCaixaC ?? "");
                conn.conectar();
                System.Data.SqlClient.SqlDataReader declaracoes = comandoDeclaracao.ExecuteReader();

                if (declaracoes.HasRows)
                {
                    while (declaracoes.Read())
                    {
                        // This counts sale movement rows, so the figure depends on how many CaixaD
                        // VENDA rows each sale writes.
                        int QtdVenda = int.Parse(declaracoes["Codigo"].ToString());

                        impressao += "</ae></linha_simples>\n";

                        impressao += "</c><n> Qtd Vendas:            " + QtdVenda.ToString() + "</N>\n";
                        impressao += "</ae></linha_simples>\n";
                    }
                }

                conn.desconectar();










                // A blank line, the signature rule and the printing user's name close the report.
                impressao += "\n";
                impressao += "</c><n>       _____________________________     </N>\n";
                impressao += "</c><n>                " + parametros.usuario + "</N>\n";


                // The loop runs from 0 through the configured count inclusive, so it adds one more
                // newline than configured: a setting of 3 gives 4 line feeds.
                for (int i = 0; i <= quantidadeLinhasFinalImpressao; i++)
                {
                    impressao += "\n";
                }

                posPrinter.Imprimir(impressao, false, true, true, 1);
                // The cut is sent as a separate line after the body, and only when the INI value
                // is exactly "S".
                if (cortaPapelImpressora == "S")
                    posPrinter.ImprimirLinha("</corte_total>");
            }
            catch (Exception ex)
            {
                // Only the message is shown and nothing is rethrown, so the caller cannot tell a
                // failed slip from a printed one.
                System.Windows.Forms.MessageBox.Show(ex.Message);
            }

        }


        /// <summary>
        /// Loads one receivable settlement by code and rebuilds its gross amount. It then gathers
        /// the settled titles and the client CPF and shows them in frmComprovanteBaixa as a modal
        /// dialog. There is no try/catch, so database or parse errors reach the caller.
        /// </summary>
        public void impressaoBaixaGrafico(string codigoBaixa)
        {
            conn.desconectar();
            decimal valorBaixa = 0;
            decimal valorTotal = 0;
            decimal Acrescimo = 0;
            decimal Desconto = 0;
            string CodCliente = "";
            string NomeCliente = "";
            string titulos = "";
            int CodEmp = 0;
            string sDataBaixa = "";
            // isnull on the amounts lets decimal.Parse receive numbers. DataBaixa comes back as
            // dd/mm/yyyy text through style 103.
            string sSql = "select isnull(ValorBaixa,0) ValorBaixa, FormaPagamento, convert(varchar, DataBaixa, 103) as DataBaixa, " +
                            " isnull(Acrescimo,0) Acrescimo, isnull(Desconto,0) Desconto, CodCliente, NomeCliente, CodCliente, " +
                            " Titulos, CodEmp from BaixaReceber where Codigo = @codigoBaixa";


            System.Data.SqlClient.SqlCommand comando1 = new System.Data.SqlClient.SqlCommand(sSql, conn.conectar());
            comando1.Parameters.AddWithValue("@codigoBaixa", codigoBaixa ?? "");
            conn.conectar();

            using (System.Data.IDataReader data = comando1.ExecuteReader())
            {
                // Only the first returned row is used.
                data.Read();

                valorBaixa = decimal.Parse(data["ValorBaixa"].ToString());
                Acrescimo = decimal.Parse(data["Acrescimo"].ToString());
                Desconto = decimal.Parse(data["Desconto"].ToString());
                CodCliente = data["CodCliente"].ToString();
                NomeCliente = data["NomeCliente"].ToString();
                titulos = data["Titulos"].ToString();
                CodEmp = int.Parse(data["CodEmp"].ToString());

                sDataBaixa = data["DataBaixa"].ToString();

                // Gross amount before adjustments: paid value minus the addition plus the
                // discount. Example: ValorBaixa 105, Acrescimo 10, Desconto 5 gives 105 - 10 + 5 =
                // 100.
                valorTotal = valorBaixa - Acrescimo + Desconto;
            }


            conn.desconectar();

            // Titulos holds the comma-separated list of receivable codes; the method below turns
            // it into the table rows of the form.
            System.Data.DataTable t = buscaDadosImpessaoRecibo(titulos);
            conn.desconectar();
            string cpfCliente = "";
            // The CPF is looked up by the client code from the settlement, and only the first row
            // is read.
            string sSql1 = "SELECT Cpf FROM Cliente WHERE codigo = @codCliente";


            System.Data.SqlClient.SqlCommand comando2 = new System.Data.SqlClient.SqlCommand(sSql1, conn.conectar());
            comando2.Parameters.AddWithValue("@codCliente", CodCliente ?? "");
            conn.conectar();

            using (System.Data.IDataReader data = comando2.ExecuteReader())
            {
                data.Read();
                cpfCliente = data["Cpf"].ToString();




            }
            conn.desconectar();




            // The amounts are passed already formatted with N2, and the client appears as
            // "code-name". The using block disposes the form once ShowDialog returns.
            using (Relatorios.frmComprovanteBaixa f = new Relatorios.frmComprovanteBaixa(CodCliente + "-" + NomeCliente, t, parametros.empresa, sDataBaixa, CodEmp.ToString(), valorTotal.ToString("N2"), Acrescimo.ToString("N2"), Desconto.ToString("N2"), valorBaixa.ToString("N2"), cpfCliente))
            {
                f.ShowDialog();
            }



        }

        /// <summary>
        /// Builds the text-only, four-column table used by the receipt form: Codigo, DataMovimento,
        /// DataVencimento and Valor. An empty or null title list yields an empty table.
        /// </summary>
        private System.Data.DataTable buscaDadosImpessaoRecibo(string titulos)
        {
            System.Data.DataTable dt = new System.Data.DataTable();
            dt.Columns.Add("Codigo");
            dt.Columns.Add("DataMovimento");
            dt.Columns.Add("DataVencimento");
            dt.Columns.Add("Valor");

            conn.desconectar();

            // Parsing example: "'12', '15',,'20' " yields 12, 15 and 20. Spaces and single quotes
            // around each code are stripped and empty entries dropped, so quoted and unquoted
            // lists both work.
            string[] codigosTitulos = (titulos ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(c => c.Trim().Trim('\'').Trim())
                .Where(c => c != "")
                .ToArray();

            // With no codes, the method returns before any query is built.
            if (codigosTitulos.Length == 0)
                return dt;

            // One named parameter per code (@titulo0, @titulo1, and so on), so the IN list matches
            // the number of codes and the values never enter the SQL text.
            string[] nomesParametros = codigosTitulos.Select((c, i) => "@titulo" + i).ToArray();

            // There is no ORDER BY, so rows appear in whatever order the server returns them, not
            // in the order of the Titulos list.
            string sql = "SELECT Codigo, Valor, ValorPago, convert(varchar, DataMovimento, 103) as DataMovimento, " +
                         "convert(varchar, DataVencimento, 103) as DataVencimento from ContaReceber where Codigo in (" + string.Join(", ", nomesParametros) + ")";
            System.Data.SqlClient.SqlCommand comando1 = new System.Data.SqlClient.SqlCommand(sql, conn.conectar());
            for (int i = 0; i < codigosTitulos.Length; i++)
            {
                comando1.Parameters.AddWithValue(nomesParametros[i], codigosTitulos[i]);
            }
            conn.conectar();
            System.Data.SqlClient.SqlDataReader result = comando1.ExecuteReader();

            if (result.HasRows)
            {
                while (result.Read())
                {
                    float valor = float.Parse(result["Valor"].ToString());
                    float valorPago = float.Parse(result["ValorPago"].ToString());

                    // The Valor column of the table is filled from ValorPago, formatted with two
                    // decimals, and the dates arrive as dd/mm/yyyy text.
                    dt.Rows.Add(result["Codigo"].ToString(), result["DataMovimento"].ToString(), result["DataVencimento"].ToString(), valorPago.ToString("N2"));
                }


            }
            conn.desconectar();
            return dt;

        }




        /// <summary>
        /// Prints the cash-opening slip. valorRetirada is printed verbatim as the opening value,
        /// with no formatting, and the timestamp comes from the local clock at print time, not from
        /// the database. Errors are caught and shown in a message box.
        /// </summary>
        public void impressaoAberturaCaixa(string terminal, string valorRetirada, ACBrLib.PosPrinter.ACBrPosPrinter posPrinter)
        {
            try
            {
                listaProdutos.Clear();

                // An empty key leaves the previous trailing-line count in place; a non-numeric one
                // is caught below and nothing prints.
                if (iniCentralizador.IniReadValue("PDV", "LINHASFINALIMPRESSAO") != "")
                    quantidadeLinhasFinalImpressao = int.Parse(iniCentralizador.IniReadValue("PDV", "LINHASFINALIMPRESSAO"));

                cortaPapelImpressora = iniCentralizador.IniReadValue("PDV", "CORTA_PAPEL");

                string impressao = "</linha_dupla>\n";
                impressao += "</c><n> ABERTURA DE CAIXA</N>\n";
                impressao += "</linha_dupla>\n";
                impressao += "</c><n> " + parametros.empresa + "</N>\n";
                impressao += "</c><n> PDV : " + terminal + "</N>\n";
                impressao += "</c><n> Usuário: " + parametros.usuario + " </N>\n";
                impressao += "</c><n> Data Abertura: " + DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss") + " </N>\n";
                impressao += "</c><n> Valor Abertura: " + valorRetirada + " </N>\n";


                impressao += "\n";
                impressao += "</c><n> Ass:____________________________________</N>\n";


                // Inclusive bound: the configured count plus one line feed before the cut.
                for (int i = 0; i <= quantidadeLinhasFinalImpressao; i++)
                {
                    impressao += "\n";
                }

                posPrinter.Imprimir(impressao, false, true, true, 1);

                // Cuts only when CORTA_PAPEL is exactly "S".
                if (cortaPapelImpressora == "S")
                    posPrinter.ImprimirLinha("</corte_total>");
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message);
            }

        }


        /// <summary>
        /// Prints an addition slip with the same layout as the opening slip. valorAcrescimo and
        /// motivo are printed exactly as passed, and the date is the local time at print time.
        /// Errors are shown in a message box, not rethrown.
        /// </summary>
        public void impressaoAcrescimo(string terminal, string valorAcrescimo, string motivo, ACBrLib.PosPrinter.ACBrPosPrinter posPrinter)
        {
            try
            {
                listaProdutos.Clear();

                if (iniCentralizador.IniReadValue("PDV", "LINHASFINALIMPRESSAO") != "")
                    quantidadeLinhasFinalImpressao = int.Parse(iniCentralizador.IniReadValue("PDV", "LINHASFINALIMPRESSAO"));

                cortaPapelImpressora = iniCentralizador.IniReadValue("PDV", "CORTA_PAPEL");

                string impressao = "</linha_dupla>\n";
                impressao += "</c><n> ACRÉSCIMO</N>\n";
                impressao += "</linha_dupla>\n";
                impressao += "</c><n> " + parametros.empresa + "</N>\n";
                impressao += "</c><n> PDV : " + terminal + "</N>\n";
                impressao += "</c><n> Usuário: " + parametros.usuario + " </N>\n";
                impressao += "</c><n> Data Acréscimo: " + DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss") + " </N>\n";
                impressao += "</c><n> Valor Acréscimo: " + valorAcrescimo + " </N>\n";
                impressao += "</c><n> Motivo: " + motivo + " </N>\n";


                impressao += "\n";
                impressao += "</c><n> Ass:____________________________________</N>\n";


                // Same inclusive feed loop: a setting of 2 gives 3 line feeds.
                for (int i = 0; i <= quantidadeLinhasFinalImpressao; i++)
                {
                    impressao += "\n";
                }

                posPrinter.Imprimir(impressao, false, true, true, 1);

                if (cortaPapelImpressora == "S")
                    posPrinter.ImprimirLinha("</corte_total>");
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message);
            }

        }


        /// <summary>
        /// Prints text built by the caller, adding extra feed and then a cut. Errors are caught and
        /// shown in a message box.
        /// </summary>
        public void impressaoTEF(string impressao, ACBrLib.PosPrinter.ACBrPosPrinter posPrinter)
        {
            try
            {
                if (iniCentralizador.IniReadValue("PDV", "LINHASFINALIMPRESSAO") != "")
                    quantidadeLinhasFinalImpressao = int.Parse(iniCentralizador.IniReadValue("PDV", "LINHASFINALIMPRESSAO"));

                // Stored in the shared field, but this method calls CortarPapel whatever the value
                // is.
                cortaPapelImpressora = iniCentralizador.IniReadValue("PDV", "CORTA_PAPEL");

                // The eight extra feed lines are added to this slip's count only, so the shared
                // field keeps the configured value for later calls and slips.



                for (int i = 0; i <= quantidadeLinhasFinalImpressao + 8; i++)
                {
                    // Bound of count + 8 inclusive: a setting of 3 gives 12 line breaks.
                    // Environment.NewLine is used here, whereas the other slips append "\n".
                    impressao += Environment.NewLine;
                }

                posPrinter.Imprimir(impressao, true, true, true, 1);
                // The cut runs unconditionally after the print, unlike the other slips, which
                // check CORTA_PAPEL.
                posPrinter.CortarPapel(false);

            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message);
            }
        }
    }
}
