/*
 * Builds and prints customer slips on an ACBrPosPrinter: per-unit fichas for flagged sale items, a
 * sale receipt framed by CANCELADO banners, a crediário balance statement, a condicional slip and
 * a vasilhame slip. Every method reads CORTA_PAPEL, and all but the ficha method also read
 * LINHASFINALIMPRESSAO, into shared fields of the partial class. Each method then runs
 * parameterized SQL queries for company, sale and client data, concatenates tagged text, calls
 * Imprimir and sends "</corte_total>" when the cut flag is "S". The cancellation and condicional
 * methods clear the shared product list, and the cancellation method also clears the payment list,
 * before the busca helpers refill them.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Windows.Forms;
using ACBrLib.PosPrinter;
using System.Drawing.Imaging;
using QRCoder;
using Principal.Aplicacoes;
using Principal.Classes.PDV;
using Principal.Classes.FoxLearn;
using Principal.Classes.Classes;

namespace Principal.Classes
{
    public partial class ImpressaoACBR
    {
        /// <summary>
        /// Returns "OK", or the exception message on failure. Payment type and company header are
        /// read first, then the flagged items are collected, and only after that are the fichas
        /// printed. The sequence counter is shared across all items. A sale with item A (quantity
        /// 2) and item B (quantity 1) prints codes venda-1, venda-2 and venda-3. When no item is
        /// flagged, nothing is printed and "OK" is still returned.
        /// </summary>
        public string impressaoFichaACBR(string codigoVenda, ACBrPosPrinter posPrinter)
        {

            try
            {

                // Stored in the shared field cortaPapelImpressora, which the printing loop below
                // checks after every single ficha.
                cortaPapelImpressora = iniCentralizador.IniReadValue("PDV", "CORTA_PAPEL");  //Busca se deve cortar o papel ou não após impressão!

                string tipoPag = "";

                conn.desconectar();

                // If the sale has several ContaReceber rows, the read loop keeps the TipoPagamento
                // of the last row read, so a split payment shows only one type on the ficha.
                string selectTipoPag = "select TipoPagamento from ContaReceber where CodVendaC = @codigoVenda";

                SqlCommand cmdTipoPag = new SqlCommand(selectTipoPag, conn.conectar());
                cmdTipoPag.Parameters.AddWithValue("@codigoVenda", codigoVenda);

                conn.conectar();

                SqlDataReader dataTipoPag = cmdTipoPag.ExecuteReader();

                if (dataTipoPag.HasRows)
                {

                    while (dataTipoPag.Read())
                    {
                        tipoPag = dataTipoPag["TipoPagamento"].ToString();
                    }

                }

                conn.desconectar();

                string fantasia = "";
                string cnpj = "";
                string telefone = "";

                conn.desconectar();

                // The company header comes from the Empresa row of parametros.CodEmpresa. When no
                // row matches, the fields stay empty and the ficha prints a blank name and CNPJ.
                string selectEmpresa = "select Fantasia, Telefone, CNPJ from Empresa where Codigo = @codEmpresa";

                SqlCommand cmdEmpresa = new SqlCommand(selectEmpresa, conn.conectar());
                cmdEmpresa.Parameters.AddWithValue("@codEmpresa", parametros.CodEmpresa.ToString());

                conn.conectar();

                SqlDataReader dataEmpresa = cmdEmpresa.ExecuteReader();

                if (dataEmpresa.HasRows)
                {
                    while (dataEmpresa.Read())
                    {
                        fantasia = dataEmpresa["Fantasia"].ToString();
                        cnpj = dataEmpresa["CNPJ"].ToString();
                        telefone = dataEmpresa["Telefone"].ToString();
                    }
                }

                conn.desconectar();

                // Turns the stored code into the label printed on the ficha. A code not listed
                // here, or an empty one when the sale has no ContaReceber row, is printed as it
                // stands.
                if (tipoPag == "DIN")
                    tipoPag = "Dinheiro";
                else if (tipoPag == "CHV")
                    tipoPag = "Cheque a Vista";
                else if (tipoPag == "CHP")
                    tipoPag = "Cheque a Prazo";
                else if (tipoPag == "CRC")
                    tipoPag = "Cartão de Crédito / Débito";
                else if (tipoPag == "CRD")
                    tipoPag = "Crediário";
                else if (tipoPag == "PIX")
                    tipoPag = "PIX";


                // Collecting the rows into a list first means every query is finished before the
                // first ficha is sent to the printer.
                List<produtoFicha> listaProdutosFichaImpressao = new List<produtoFicha>();

                // Starts at 1 and is never reset between items, so the codes stay unique within
                // the sale.
                int sequencia = 1;

                conn.desconectar();

                // The join to Produto with ImprimirFicha = 'S' filters out items that should not
                // produce a ficha. Unflagged items never reach the list.
                string selectProduto = "select NomeProduto, PrecoVenda, Quantidade from VendaD d join Produto prd on prd.Codigo = d.CodProduto where d.CodigoVendaC = @codigoVenda and prd.ImprimirFicha = 'S'";

                SqlCommand cmdProduto = new SqlCommand(selectProduto, conn.conectar());
                cmdProduto.Parameters.AddWithValue("@codigoVenda", codigoVenda);

                conn.conectar();

                SqlDataReader dataProduto = cmdProduto.ExecuteReader();

                if (dataProduto.HasRows)
                {
                    while (dataProduto.Read())
                    {
                        produtoFicha f = new produtoFicha();

                        f.NomeProduto = dataProduto["NomeProduto"].ToString();
                        // The column is turned into text and parsed back under the same current
                        // culture, so the decimal separator round-trips. A NULL price or quantity
                        // becomes "", makes Parse throw, and sends control to the catch.
                        f.PrecoVenda = decimal.Parse(dataProduto["PrecoVenda"].ToString());
                        f.Quantidade = decimal.Parse(dataProduto["Quantidade"].ToString());

                        listaProdutosFichaImpressao.Add(f);
                    }
                }

                conn.desconectar();

                // An empty list skips printing entirely. No header-only slip is produced.
                if (listaProdutosFichaImpressao.Count > 0)
                {
                    for (int linha = 0; linha < listaProdutosFichaImpressao.Count; linha++)
                    {
                        // An int counter is compared against a decimal quantity, so a fractional
                        // quantity rounds up. For 2.5, i takes 0, 1 and 2, giving three fichas; a
                        // quantity of 0 gives none.
                        for (int i = 0; i < listaProdutosFichaImpressao[linha].Quantidade; i++)
                        {
                            // Each ficha is built from an empty string so it can be printed and
                            // cut as a slip of its own.
                            string impressaoFicha = "";

                            impressaoFicha += "----------------------------------------------\n";
                            impressaoFicha += "</ce></n>" + fantasia + "</N>\n";
                            impressaoFicha += "</ce>CNPJ: " + cnpj + "</N>\n";                        
                            impressaoFicha += "----------------------------------------------\n";
                            impressaoFicha += "</ce><a><n><e><c>FICHA</N></e></c></a>\n" + "\n";
                            // The product name is uppercased and the price is formatted with "N2"
                            // in the current culture, for example 12.5 becomes "12,50" under a
                            // Brazilian culture.
                            impressaoFicha += "</ce><a><n><e><c>" + listaProdutosFichaImpressao[linha].NomeProduto.ToUpper() + "</N></e></c></a>\n";
                            impressaoFicha += "</ce><n>R$ " + listaProdutosFichaImpressao[linha].PrecoVenda.ToString("N2") + "</N>\n" + "\n";
                            impressaoFicha += "</ce>" + tipoPag + "</N>\n";
                            // Shows the moment of printing, not the sale's own date, so reprinting
                            // the same sale later shows a later time.
                            impressaoFicha += "</ce>" + DateTime.Now.ToString("dd/MM/yyyy - HH:mm") + "</N>\n";
                            impressaoFicha += "----------------------------------------------\n";
                            impressaoFicha += "</ce>CUPOM VÁLIDO SOMENTE</N>\n";
                            impressaoFicha += "</ce>PARA ESSE EVENTO</N>\n";
                            // The sale code joined with the running sequence gives each ficha of
                            // the sale a distinct printed code.
                            impressaoFicha += "</ce><n> CÓDIGO: " + codigoVenda + "-" + sequencia.ToString() + "</N>\n";
                            impressaoFicha += "</linha_simples>\n";
                            impressaoFicha += "Proibido venda de bebidas alcoólicas\n";
                            impressaoFicha += "para menores de 18 anos\n";

                            // One Imprimir call per ficha. The counter is advanced only after the
                            // call returns, so a printer exception leaves earlier fichas printed
                            // and ends the method through the catch.
                            posPrinter.Imprimir(impressaoFicha, false, true, true, 1);
                            sequencia++;

                            // Cutting after each ficha, rather than once at the end, separates the
                            // fichas into individual slips when CORTA_PAPEL is "S".
                            if (cortaPapelImpressora == "S")
                                posPrinter.ImprimirLinha("</corte_total>");
                        }
                    }
                }



                return "OK";
            }
            catch (Exception e)
            {
                // Errors are not rethrown. The caller receives the message text instead of "OK"
                // and must compare the result with "OK" to detect a failure.
                string erro = e.Message;
                return erro;

            }
        }

        /// <summary>
        /// Reprints a sale between CANCELADO banners and returns "OK" or the exception message. It
        /// uses the shared lists filled by buscaPagamentoVenda and buscaProdutos, and reads the
        /// company, the VendaC header, a dynamic surcharge parameter and crediário client data. The
        /// text is built in this order: header, client, items, totals, payment rows, signature
        /// blocks, then trailing blank lines. As side effects it sets the shared fields
        /// clienteImpressao and pagamentoImpressao.
        /// </summary>
        public string impressaoCancelamentoVendaACBR(string codigoVenda, ACBrPosPrinter posPrinter)
        {
            try
            {
                // Clearing both shared lists first keeps products and payments left over from an
                // earlier print off this receipt.
                listaPagamento.Clear();
                listaProdutos.Clear();


                // An empty setting leaves quantidadeLinhasFinalImpressao at whatever the shared
                // field already held. A non-numeric setting makes int.Parse throw, and the method
                // then returns that message.
                if (iniCentralizador.IniReadValue("PDV", "LINHASFINALIMPRESSAO") != "")
                    quantidadeLinhasFinalImpressao = int.Parse(iniCentralizador.IniReadValue("PDV", "LINHASFINALIMPRESSAO"));  //Busca a quantidade de linhas que o usuário deseja que pule após a impressão!

                cortaPapelImpressora = iniCentralizador.IniReadValue("PDV", "CORTA_PAPEL");  //Busca se deve cortar o papel ou não após impressão!

                // These calls must run before listaPagamento[0] and listaProdutos are read further
                // down.
                buscaPagamentoVenda(codigoVenda);

                buscaProdutos(codigoVenda);

                string fantasia = "";
                string cnpj = "";
                string telefone = "";

                conn.desconectar();

                string selectEmpresa = "select Fantasia, Telefone, CNPJ from Empresa where Codigo = @codEmpresa";

                SqlCommand cmdEmpresa = new SqlCommand(selectEmpresa, conn.conectar());
                cmdEmpresa.Parameters.AddWithValue("@codEmpresa", parametros.CodEmpresa.ToString());

                conn.conectar();

                SqlDataReader dataEmpresa = cmdEmpresa.ExecuteReader();

                if (dataEmpresa.HasRows)
                {
                    while (dataEmpresa.Read())
                    {
                        fantasia = dataEmpresa["Fantasia"].ToString();
                        cnpj = dataEmpresa["CNPJ"].ToString();
                        telefone = dataEmpresa["Telefone"].ToString();
                    }
                }

                conn.desconectar();

                string terminal = "";
                string dataHora = "";
                float subTotal = 0;
                float total = 0;
                float acrescimo = 0;
                float desconto = 0;
                string observacao = "";
                string operador = "";
                float troco = 0;
                string codEmpresa = "";

                conn.desconectar();

                // SQL Server formats DataHora as dd/mm/yyyy (style 103) plus style 14 cut to 8
                // characters, giving hh:mi:ss. The isnull calls turn missing amounts into 0 so
                // float.Parse gets a number.
                string seleciona = "select Codigo, Terminal, Usuario, isnull(Troco,0) Troco, CONVERT(VARCHAR(10), DataHora, 103) + ' '  + convert(VARCHAR(8), DataHora, 14) as DataHora, isnull(SubTotal,0) SubTotal, isnull(Desconto,0) Desconto, isnull(TotalVenda,0) TotalVenda, isnull(Acrescimo,0) Acrescimo, Observacao, CodEmp from VendaC where Codigo = @codigoVenda";

                SqlCommand cmd = new SqlCommand(seleciona, conn.conectar());
                cmd.Parameters.AddWithValue("@codigoVenda", codigoVenda);

                conn.conectar();

                SqlDataReader data = cmd.ExecuteReader();

                // When the code has no VendaC row, codEmpresa stays "" and the int.Parse in the
                // next statement throws. The method then returns that error instead of printing.
                if (data.HasRows)
                {
                    while (data.Read())
                    {
                        subTotal = float.Parse(data["SubTotal"].ToString());
                        total = float.Parse(data["TotalVenda"].ToString());
                        acrescimo = float.Parse(data["Acrescimo"].ToString());
                        desconto = float.Parse(data["Desconto"].ToString());
                        troco = float.Parse(data["Troco"].ToString());
                        dataHora = data["DataHora"].ToString();
                        terminal = data["Terminal"].ToString();
                        observacao = data["Observacao"].ToString();
                        operador = data["Usuario"].ToString();
                        codEmpresa = data["CodEmp"].ToString();
                    }
                }

                conn.desconectar();

                // The percentage is only tested for being above zero when deciding, further down,
                // whether the payment sum replaces the printed totals. Its value is not applied to
                // any amount. "0" is the default passed to the lookup.
                float percAcresVenda = float.Parse(pd.buscaParametroDinamico("PECENTUAL_ACRESCIMO_VENDA_CREDIARIO", int.Parse(codEmpresa), "PDV", "PERCENTUAL DE ACRÉSCIMO FINANCEIRO QUANDO A VENDA FOR REALIZADA EM CREDIÁRIO. PADRÃO: 0", "0"));

                string tipoPag = "";

                // The type and clienteImpressao are taken only when the sale has exactly one
                // payment. With several payments, tipoPag stays empty and clienteImpressao keeps
                // its previous value.
                if (listaPagamento.Count == 1)
                {
                    tipoPag = listaPagamento[0].tipoPagamento;
                    clienteImpressao = listaPagamento[0].nomeCliente;
                }

                if (tipoPag == "DIN")
                    tipoPag = "Dinheiro";
                else if (tipoPag == "CHV")
                    tipoPag = "Cheque a Vista";
                else if (tipoPag == "CHP")
                    tipoPag = "Cheque a Prazo";
                else if (tipoPag == "CRC")
                    tipoPag = "Cartão";
                else if (tipoPag == "CRD")
                    tipoPag = "Crediário";
                else if (tipoPag == "PIX")
                    tipoPag = "PIX";

                // Defaults to the first payment's client. With an empty listaPagamento this index
                // throws and the catch returns the message, so a sale without payments is not
                // reprinted by this method.
                string codCliente = listaPagamento[0].codCliente;
                string nomeCliente = listaPagamento[0].nomeCliente;

                bool temCredario = false;

                // When several crediário payments exist, the last one's client wins. temCredario
                // later adds the address lines and the crediário signature block.
                for (int i = 0; i < listaPagamento.Count; i++)
                {
                    //Caso tenha crediario na venda ele busca os dados do crediario lançado!
                    if (listaPagamento[i].tipoPagamento == "CRD")
                    {
                        codCliente = listaPagamento[i].codCliente;
                        nomeCliente = listaPagamento[i].nomeCliente;

                        temCredario = true;
                    }
                }

                string codClienteTicket = listaPagamento[0].codCliente;
                string nomeClienteTicket = listaPagamento[0].nomeCliente;

                bool temTicket = false;

                // For a TKT payment the ticket's client is looked up through TicketC and TicketD
                // by sale code, and the last row read wins. The printed Cliente name is replaced
                // with that client's name, so a ticket overrides a crediário name on that line.
                // codCliente, used by the address query below, is left unchanged.
                for (int i = 0; i < listaPagamento.Count; i++)
                {
                    if (listaPagamento[i].tipoPagamento == "TKT")
                    {

                        conn.desconectar();

                        string selectCliente = "select CodCliente from TicketC c inner join TicketD d on d.CodTicketC = c.Codigo where d.CodVendaC = @codigoVenda";

                        SqlCommand cmdCliente = new SqlCommand(selectCliente, conn.conectar());
                        cmdCliente.Parameters.AddWithValue("@codigoVenda", codigoVenda);

                        conn.conectar();

                        SqlDataReader dataCliente = cmdCliente.ExecuteReader();

                        if (dataCliente.HasRows)
                        {
                            while (dataCliente.Read())
                            {
                                codClienteTicket = dataCliente["CodCliente"].ToString();
                            }
                        }

                        conn.desconectar();

                        // Both names receive the same lookup. nomeClienteTicket feeds the ticket
                        // signature block and nomeCliente feeds the Cliente header line.
                        nomeClienteTicket = campo.buscaCampoTabela("Nome", "Cliente", codClienteTicket);

                        nomeCliente = campo.buscaCampoTabela("Nome", "Cliente", codClienteTicket);

                        temTicket = true;

                    }
                }

                conn.desconectar();

                string codClienteCrediarioImpressao = "";
                string cpfClienteCrediarioImpressao = "";
                string enderecoClienteCrediarioImpressao = "";
                string BairroClienteCrediarioImpressao = "";
                string CidadeClienteCrediarioImpressao = "";

                string selectClienteCrediario = "select Codigo, Nome, Cpf, Endereco, NumeroEndereco, Bairro, Cidade from Cliente where Codigo = @codCliente";

                SqlCommand cmdClienteCrediario = new SqlCommand(selectClienteCrediario, conn.conectar());
                // A null codCliente is passed as "" so the query still runs. The address fields
                // then stay empty unless a Cliente row has that code.
                cmdClienteCrediario.Parameters.AddWithValue("@codCliente", codCliente ?? "");

                conn.conectar();

                SqlDataReader dataClienteCrediario = cmdClienteCrediario.ExecuteReader();

                if (dataClienteCrediario.HasRows)
                {

                    while (dataClienteCrediario.Read())
                    {
                        // The client line combines code and name as "code - name", and it is
                        // reused for the crediário signature block.
                        codClienteCrediarioImpressao = dataClienteCrediario["Codigo"].ToString() + " - " + dataClienteCrediario["Nome"].ToString();
                        cpfClienteCrediarioImpressao = dataClienteCrediario["Cpf"].ToString();
                        // "N. " is appended directly after the street text, with no space in front
                        // of it.
                        enderecoClienteCrediarioImpressao = dataClienteCrediario["Endereco"].ToString() + "N. " + dataClienteCrediario["NumeroEndereco"].ToString();
                        BairroClienteCrediarioImpressao = dataClienteCrediario["Bairro"].ToString();
                        CidadeClienteCrediarioImpressao = dataClienteCrediario["Cidade"].ToString();
                    }

                }

                conn.desconectar();


                // Reset here and set to "CRD" in the payment loop when a crediário row is printed.
                // A caller reading the field afterwards therefore sees only this sale's state.
                pagamentoImpressao = "";


                string itensParaImpressao = "</linha_dupla>\n";
                itensParaImpressao += "</c><n> CANCELADO CANCELADO CANCELADO CANCELADO</N>\n";
                itensParaImpressao += "</linha_dupla>\n";
                itensParaImpressao += "</c><n> " + fantasia + "</N>\n";
                itensParaImpressao += "</c><n> CNPJ: " + cnpj + "</N>\n";
                itensParaImpressao += "</c><n> Telefone: " + telefone + "</N>\n";
                itensParaImpressao += "</c><n> PDV: " + terminal + "</N>\n";
                itensParaImpressao += "</c><n> Usuário: " + operador + "</N>\n";
                itensParaImpressao += "</c><n> Venda: " + codigoVenda + "</N>\n";
                itensParaImpressao += "</c><n> Data Hora: " + dataHora + "</N>\n";
                // Shows the first payment's client unless a crediário or ticket payment replaced
                // the name above.
                itensParaImpressao += "</c><n> Cliente: " + nomeCliente + "</N>\n";

                // Address and neighbourhood are printed only for crediário sales. For other sales
                // the Cliente query still runs, but its results are not shown here.
                if (temCredario)
                {
                    itensParaImpressao += "</c><n> Endereço: " + enderecoClienteCrediarioImpressao + "</N>\n";
                    itensParaImpressao += "</c><n> Bairro: " + BairroClienteCrediarioImpressao + "</N>\n";
                }

                itensParaImpressao += "</linha_simples>\n";
                itensParaImpressao += "</c><n> Descrição   Quant     VLUnit     VLTotal</N>\n";
                itensParaImpressao += "</linha_simples>\n";

                // Item values are concatenated as the strings stored in listaProdutos, without
                // reformatting, so how they line up under the column header depends on how those
                // strings were filled.
                for (int i = 0; i < listaProdutos.Count; i++)
                {
                    itensParaImpressao += "</fn> " + listaProdutos[i].codigoProduto + "-" + listaProdutos[i].nomeProduto + "\n";
                    itensParaImpressao += "</fn>           " + listaProdutos[i].quantidade;
                    itensParaImpressao += "</fn>     R$ " + listaProdutos[i].precoUnitario;
                    itensParaImpressao += "</fn>     R$ " + listaProdutos[i].precoTotal + "\n";
                }

                float valorPagamento = 0;
                float trocoPagamento = 0;

                // Adds up valorPago and troco from every payment. Each is a string parsed with
                // float.Parse, so a non-numeric entry throws and ends the method through the
                // catch.
                if (listaPagamento.Count > 0)
                {
                    for (int i = 0; i < listaPagamento.Count; i++)
                    {
                        valorPagamento = valorPagamento + float.Parse(listaPagamento[i].valorPago);
                        trocoPagamento = trocoPagamento + float.Parse(listaPagamento[i].troco);
                    }

                    // For example, with a stored TotalVenda of 100.00, payments summing 103.00 and
                    // a surcharge parameter of 2, both SubTotal and Total print 103.00. With the
                    // parameter at 0, the stored values are printed even when the payments exceed
                    // them.
                    if (valorPagamento > total && percAcresVenda > 0)
                    {
                        subTotal = valorPagamento;
                        total = valorPagamento; //Caso tenha acréscimo ele atualiza o total da venda para aparecer com o acréscimo na impressão do cupom!                               
                    }

                }

                itensParaImpressao += "</linha_simples>\n";
                itensParaImpressao += "</c><n> Pagamentos\n";
                itensParaImpressao += "</linha_simples>\n";
                itensParaImpressao += "</c><n> SubTotal: R$ " + subTotal.ToString("N2") + "\n";

                // Only one adjustment line prints: Acréscimo when it is positive, otherwise
                // Desconto, which appears even when it is 0,00.
                if (acrescimo > 0)
                {
                    itensParaImpressao += "</c><n> Acréscimo: R$ " + acrescimo.ToString("N2") + "\n";
                }
                else
                {
                    itensParaImpressao += "</c><n> Desconto: R$ " + desconto.ToString("N2") + "\n";
                }

                itensParaImpressao += "</c><n> Total:    R$ " + total.ToString("N2") + "\n";
                
                itensParaImpressao += "</linha_simples>\n";
                itensParaImpressao += "<n> Vencimento     Valor     Troco     Pgto</N>\n";
                itensParaImpressao += "</linha_simples>\n";

                // Each payment of a known type gets one row. DIN rows show the sale-level troco
                // from VendaC, and every other listed type prints a fixed 0,00. A code other than
                // DIN, CHV, CHP, CRC, CRD, PIX or TKT prints no row.
                if (listaPagamento.Count > 0)
                {
                    for (int i = 0; i < listaPagamento.Count; i++)
                    {
                        if (listaPagamento[i].tipoPagamento == "DIN")
                        {
                            itensParaImpressao += "</fn> " + listaPagamento[i].dataVencimento;
                            itensParaImpressao += "</fn>    " + listaPagamento[i].valorPago;
                            itensParaImpressao += "</fn>      " + troco.ToString("N2");
                            itensParaImpressao += "</fn>      DIN\n";
                        }

                        if (listaPagamento[i].tipoPagamento == "CHV")
                        {
                            itensParaImpressao += "</fn> " + listaPagamento[i].dataVencimento;
                            itensParaImpressao += "</fn>    " + listaPagamento[i].valorPago;
                            itensParaImpressao += "</fn>      0,00";
                            itensParaImpressao += "</fn>      CHV\n";
                        }

                        if (listaPagamento[i].tipoPagamento == "CHP")
                        {
                            itensParaImpressao += "</fn> " + listaPagamento[i].dataVencimento;
                            itensParaImpressao += "</fn>    " + listaPagamento[i].valorPago;
                            itensParaImpressao += "</fn>      0,00";
                            itensParaImpressao += "</fn>      CHP\n";
                        }

                        if (listaPagamento[i].tipoPagamento == "CRC")
                        {
                            itensParaImpressao += "</fn> " + listaPagamento[i].dataVencimento;
                            itensParaImpressao += "</fn>    " + listaPagamento[i].valorPago;
                            itensParaImpressao += "</fn>      0,00";
                            itensParaImpressao += "</fn>      CRC\n";
                        }

                        if (listaPagamento[i].tipoPagamento == "CRD")
                        {
                            itensParaImpressao += "</fn> " + listaPagamento[i].dataVencimento;
                            itensParaImpressao += "</fn>    " + listaPagamento[i].valorPago;
                            itensParaImpressao += "</fn>      0,00";
                            itensParaImpressao += "</fn>      CRD\n";

                            pagamentoImpressao = "CRD";
                        }

                        if (listaPagamento[i].tipoPagamento == "PIX")
                        {
                            itensParaImpressao += "</fn> " + listaPagamento[i].dataVencimento;
                            itensParaImpressao += "</fn>    " + listaPagamento[i].valorPago;
                            itensParaImpressao += "</fn>      0,00";
                            itensParaImpressao += "</fn>      PIX\n";
                        }

                        if (listaPagamento[i].tipoPagamento == "TKT")
                        {
                            itensParaImpressao += "</fn> " + listaPagamento[i].dataVencimento;
                            itensParaImpressao += "</fn>    " + listaPagamento[i].valorPago;
                            itensParaImpressao += "</fn>      0,00";
                            itensParaImpressao += "</fn>      TKT\n";
                        }
                    }
                }

                // The summed per-payment troco gets a separate line. It is independent of the
                // VendaC troco shown on DIN rows, so both figures can appear.
                if (trocoPagamento > 0)
                {
                    itensParaImpressao += "</c><n> Troco Pagamento R$: " + trocoPagamento.ToString("N2") + "\n";
                }

                itensParaImpressao += "</linha_simples>\n";

                // The crediário signature block uses the client loaded by the Cliente query, and
                // the ticket block uses the ticket client's code and name. A sale with both
                // payment kinds prints both blocks.
                if (temCredario)
                {
                    itensParaImpressao += "\n</c><n> Assinatura:_______________________________\n";
                    itensParaImpressao += "</c><n> " + codClienteCrediarioImpressao + "\n";
                    itensParaImpressao += "</c><n> CPF/CNPJ: " + cpfClienteCrediarioImpressao + "\n";
                }

                if (temTicket)
                {
                    itensParaImpressao += "\n</c><n> Assinatura:_______________________________\n";
                    itensParaImpressao += "</c><n> " + codClienteTicket + "-" + nomeClienteTicket + "\n";
                }

                itensParaImpressao += "</linha_dupla>\n";
                itensParaImpressao += "</c><n> CANCELADO CANCELADO CANCELADO CANCELADO</N>\n";
                itensParaImpressao += "</linha_dupla>\n";
                // i runs from 0 to quantidadeLinhasFinalImpressao inclusive, so a setting of 3
                // adds four newlines and a setting of 0 still adds one.
                for (int i = 0; i <= quantidadeLinhasFinalImpressao; i++)
                {
                    itensParaImpressao += "\n";
                }

                // The whole receipt goes out in a single Imprimir call. The cut is sent afterwards
                // as its own line, and only when CORTA_PAPEL is "S".
                posPrinter.Imprimir(itensParaImpressao, false, true, true, 1);

                if (cortaPapelImpressora == "S")
                    posPrinter.ImprimirLinha("</corte_total>");

                return "OK";
            }
            catch (Exception e)
            {
                string erro = e.Message;
                return erro;

            }
        }

        /// <summary>
        /// Prints a crediário statement for the client of a sale: company and sale header, client
        /// data, previous balance, this purchase, current balance and a signature line. It returns
        /// "OK" or the exception message. The client is taken from VendaC.CodCliente, not from the
        /// payments, and neither shared list is touched.
        /// </summary>
        public string impressaoExtratoClienteACBR(string codigoVenda, ACBrPosPrinter posPrinter)
        {
            try
            {
                if (iniCentralizador.IniReadValue("PDV", "LINHASFINALIMPRESSAO") != "")
                    quantidadeLinhasFinalImpressao = int.Parse(iniCentralizador.IniReadValue("PDV", "LINHASFINALIMPRESSAO"));  //Busca a quantidade de linhas que o usuário deseja que pule após a impressão!

                cortaPapelImpressora = iniCentralizador.IniReadValue("PDV", "CORTA_PAPEL");  //Busca se deve cortar o papel ou não após impressão!

                string fantasia = "";
                string cnpj = "";
                string telefone = "";

                conn.desconectar();

                string selectEmpresa = "select Fantasia, Telefone, CNPJ from Empresa where Codigo = @codEmpresa";

                SqlCommand cmdEmpresa = new SqlCommand(selectEmpresa, conn.conectar());
                cmdEmpresa.Parameters.AddWithValue("@codEmpresa", parametros.CodEmpresa.ToString());

                conn.conectar();

                SqlDataReader dataEmpresa = cmdEmpresa.ExecuteReader();

                if (dataEmpresa.HasRows)
                {
                    while (dataEmpresa.Read())
                    {
                        fantasia = dataEmpresa["Fantasia"].ToString();
                        cnpj = dataEmpresa["CNPJ"].ToString();
                        telefone = dataEmpresa["Telefone"].ToString();
                    }
                }

                conn.desconectar();

                string terminal = "";
                string dataHora = "";
                float subTotal = 0;
                float total = 0;
                float acrescimo = 0;
                float desconto = 0;
                string observacao = "";
                string operador = "";
                float troco = 0;
                string codEmpresa = "";
                string codCliente = "";

                conn.desconectar();

                // Same VendaC query as the cancellation receipt, plus CodCliente. For a sale
                // without a client, codCliente stays "" and the client and balance queries run
                // with that empty code.
                string seleciona = "select Codigo, Terminal, Usuario, isnull(Troco,0) Troco, CONVERT(VARCHAR(10), DataHora, 103) + ' '  + convert(VARCHAR(8), DataHora, 14) as DataHora, isnull(SubTotal,0) SubTotal, isnull(Desconto,0) Desconto, isnull(TotalVenda,0) TotalVenda, isnull(Acrescimo,0) Acrescimo, Observacao, CodEmp, CodCliente from VendaC where Codigo = @codigoVenda";

                SqlCommand cmd = new SqlCommand(seleciona, conn.conectar());
                cmd.Parameters.AddWithValue("@codigoVenda", codigoVenda);

                conn.conectar();

                SqlDataReader data = cmd.ExecuteReader();

                if (data.HasRows)
                {
                    while (data.Read())
                    {
                        subTotal = float.Parse(data["SubTotal"].ToString());
                        total = float.Parse(data["TotalVenda"].ToString());
                        acrescimo = float.Parse(data["Acrescimo"].ToString());
                        desconto = float.Parse(data["Desconto"].ToString());
                        troco = float.Parse(data["Troco"].ToString());
                        dataHora = data["DataHora"].ToString();
                        terminal = data["Terminal"].ToString();
                        observacao = data["Observacao"].ToString();
                        operador = data["Usuario"].ToString();
                        codEmpresa = data["CodEmp"].ToString();
                        codCliente = data["CodCliente"].ToString();
                    }
                }

                conn.desconectar();

                conn.desconectar();

                string codClienteCrediarioImpressao = "";
                string cpfClienteCrediarioImpressao = "";
                string enderecoClienteCrediarioImpressao = "";
                string BairroClienteCrediarioImpressao = "";
                string CidadeClienteCrediarioImpressao = "";

                string selectClienteCrediario = "select Codigo, Nome, Cpf, Endereco, NumeroEndereco, Bairro, Cidade from Cliente where Codigo = @codCliente";

                SqlCommand cmdClienteCrediario = new SqlCommand(selectClienteCrediario, conn.conectar());
                cmdClienteCrediario.Parameters.AddWithValue("@codCliente", codCliente);

                conn.conectar();

                SqlDataReader dataClienteCrediario = cmdClienteCrediario.ExecuteReader();

                // No matching client leaves every printed client field empty, so the statement
                // still prints with blank name, CPF and address.
                if (dataClienteCrediario.HasRows)
                {

                    while (dataClienteCrediario.Read())
                    {
                        codClienteCrediarioImpressao = dataClienteCrediario["Codigo"].ToString() + " - " + dataClienteCrediario["Nome"].ToString();
                        cpfClienteCrediarioImpressao = dataClienteCrediario["Cpf"].ToString();
                        enderecoClienteCrediarioImpressao = dataClienteCrediario["Endereco"].ToString() + "N. " + dataClienteCrediario["NumeroEndereco"].ToString();
                        BairroClienteCrediarioImpressao = dataClienteCrediario["Bairro"].ToString();
                        CidadeClienteCrediarioImpressao = dataClienteCrediario["Cidade"].ToString();
                    }

                }

                conn.desconectar();

                float debitoAnterior = 0;
                float valorCompra = 0;
                float saldoAtual = 0;

                conn.desconectar();

                // Adds up every crediário title of the client in ContaReceber that has neither
                // DataPagamento nor ValorPago set. An aggregate without GROUP BY always returns
                // one row, and isnull makes it 0 when there are no titles.
                string bCredAnterior = "select isnull(sum(Valor),0) Valor from ContaReceber where DataPagamento is null and ValorPago is null and CodCliente = @codCliente and TipoPagamento = 'CRD'";

                SqlCommand cmdCredAnterior = new SqlCommand(bCredAnterior, conn.conectar());
                cmdCredAnterior.Parameters.AddWithValue("@codCliente", codCliente);

                conn.conectar();

                SqlDataReader dataCredAnterior = cmdCredAnterior.ExecuteReader();

                if (dataCredAnterior.HasRows)
                {
                    while (dataCredAnterior.Read())
                    {
                        debitoAnterior = float.Parse(dataCredAnterior["Valor"].ToString());
                    }
                }

                conn.desconectar();

                conn.desconectar();

                // This sums this sale's crediário titles of the client that are still open, the
                // same titles the balance above counts. That figure is printed as Valor da Compra.
                string bCredVenda = "select isnull(sum(Valor),0) Valor from ContaReceber where DataPagamento is null and ValorPago is null and CodCliente = @codCliente and TipoPagamento = 'CRD' and CodVendaC = @codigoVenda";

                SqlCommand cmdCredVenda = new SqlCommand(bCredVenda, conn.conectar());
                cmdCredVenda.Parameters.AddWithValue("@codCliente", codCliente);
                cmdCredVenda.Parameters.AddWithValue("@codigoVenda", codigoVenda);

                conn.conectar();

                SqlDataReader dataCredVenda = cmdCredVenda.ExecuteReader();

                if (dataCredVenda.HasRows)
                {
                    while (dataCredVenda.Read())
                    {
                        valorCompra = float.Parse(dataCredVenda["Valor"].ToString());
                    }
                }

                conn.desconectar();

                // Worked through: open titles of 500.00, of which 120.00 belong to this sale,
                // print Saldo Anterior 380.00, Valor da Compra 120.00 and Saldo Atual 500.00.
                // Saldo Atual therefore always equals the client's current open total.
                debitoAnterior = debitoAnterior - valorCompra;
                saldoAtual = debitoAnterior + valorCompra;

                string itensParaImpressao = "</linha_dupla>\n";
                itensParaImpressao += "</c><n> " + fantasia + "</N>\n";
                itensParaImpressao += "</c><n> CNPJ:" + cnpj + "</N>\n";
                itensParaImpressao += "</c><n> PDV: " + terminal + "</N>\n";
                itensParaImpressao += "</c><n> Usuário: " + operador + "</N>\n";
                itensParaImpressao += "</c><n> Venda: " + codigoVenda + "</N>\n";
                itensParaImpressao += "</c><n> Data Hora: " + dataHora + "</N>\n";
                itensParaImpressao += "</c><n> Telefone:" + telefone + "</N>\n";
                itensParaImpressao += "</linha_dupla>\n";
                // The same code and name string is printed again under the signature line further
                // down.
                itensParaImpressao += "</c><n> Cliente: " + codClienteCrediarioImpressao + "</N>\n";
                itensParaImpressao += "</c><n> CPF/CNPJ: " + cpfClienteCrediarioImpressao + "</N>\n";
                itensParaImpressao += "</c><n> Endereço: " + enderecoClienteCrediarioImpressao + "</N>\n";
                itensParaImpressao += "</c><n> Bairro: " + BairroClienteCrediarioImpressao + "</N>\n";
                itensParaImpressao += "</linha_simples>\n";
                itensParaImpressao += "</c><n> Saldo Anterior: R$ " + debitoAnterior.ToString("N2") + "</N>\n";
                itensParaImpressao += "</c><n> Valor da Compra: R$ " + valorCompra.ToString("N2") + "</N>\n";
                itensParaImpressao += "</c><n> Saldo Atual: R$ " + saldoAtual.ToString("N2") + "</N>\n";
                // The blank lines before the underscore line leave room for the client to sign.
                itensParaImpressao += "</c><n>\n\n</N>";
                itensParaImpressao += "</c><n>    _______________________       </N>\n";
                itensParaImpressao += "</c><n>    " + codClienteCrediarioImpressao + "   </N>\n";
                // i runs from 0 to the setting inclusive, so one more newline is added than the
                // configured count.
                for (int i = 0; i <= quantidadeLinhasFinalImpressao; i++)
                {
                    itensParaImpressao += "\n";
                }

                posPrinter.Imprimir(itensParaImpressao, false, true, true, 1);

                if (cortaPapelImpressora == "S")
                    posPrinter.ImprimirLinha("</corte_total>");

                return "OK";
            }
            catch (Exception e)
            {
                string erro = e.Message;
                return erro;
            }
        }

        /// <summary>
        /// Prints a condicional slip with header, client contact data, items, total, item count and
        /// signature, optionally after an on-screen preview. Errors are shown in a MessageBox, not
        /// returned. quantidadeItens is printed exactly as the caller passes it and is not counted
        /// from listaProdutos.
        /// </summary>
        public void impressaoCondicional(string codigoCondicional, ACBrPosPrinter posPrinter, string quantidadeItens)
        {
            try
            {
                // Only the product list is cleared, since buscaProdutosCondicional below fills it
                // and this slip prints no payments.
                listaProdutos.Clear();


                if (iniCentralizador.IniReadValue("PDV", "LINHASFINALIMPRESSAO") != "")
                    quantidadeLinhasFinalImpressao = int.Parse(iniCentralizador.IniReadValue("PDV", "LINHASFINALIMPRESSAO"));  //Busca a quantidade de linhas que o usuário deseja que pule após a impressão!

                // A value of "S" sends the finished text through the preview dialog before
                // anything reaches the printer.
                string visualiza = iniCentralizador.IniReadValue("PDV", "VISUALIZA");

                buscaProdutosCondicional(codigoCondicional);

                cortaPapelImpressora = iniCentralizador.IniReadValue("PDV", "CORTA_PAPEL");  //Busca se deve cortar o papel ou não após impressão!

                string codCliente = "";
                float total = 0;
                string dataMovimento = "";
                string observacao = "";
                string operador = "";
                string status = "";

                conn.desconectar();

                // DataMovimento is formatted with style 103 only, so the "Data Hora" line shows
                // the date without a time. isnull turns a missing total into 0 before float.Parse
                // runs.
                string seleciona = "select Codigo, Status, Usuario, CONVERT(VARCHAR(10), DataMovimento, 103) DataMovimento, isnull(TotalCondicional,0) TotalCondicional, CodCliente, Observacao from CondicionalC where Codigo = @codigoCondicional";

                SqlCommand cmd = new SqlCommand(seleciona, conn.conectar());
                cmd.Parameters.AddWithValue("@codigoCondicional", codigoCondicional);

                conn.conectar();

                SqlDataReader data = cmd.ExecuteReader();

                if (data.HasRows)
                {
                    while (data.Read())
                    {
                        total = float.Parse(data["TotalCondicional"].ToString());
                        dataMovimento = data["DataMovimento"].ToString();
                        codCliente = data["CodCliente"].ToString();
                        observacao = data["Observacao"].ToString();
                        operador = data["Usuario"].ToString();
                        // The SqlDataReader indexer falls back to a case-insensitive name match,
                        // so "status" finds the Status column.
                        status = data["status"].ToString();
                    }
                }

                conn.desconectar();

                conn.desconectar();


                string codigoClienteDevedor = "";
                string cpfDevedor = "";
                string enderecoDevedor = "";
                string bairroDevedor = "";
                string cidadeDevedor = "";
                string telefoneDevedor = "";
                string celularDevedor = "";

                // Phone and mobile are also read here because the condicional slip prints them. No
                // match leaves all the fields empty.
                string selectClienteDevedor = "select Codigo, Nome, Cpf, Endereco, NumeroEndereco, Bairro, Cidade, Telefone, Celular from Cliente where Codigo = @codCliente";

                SqlCommand cmdClienteDevedor = new SqlCommand(selectClienteDevedor, conn.conectar());
                cmdClienteDevedor.Parameters.AddWithValue("@codCliente", codCliente);

                conn.conectar();

                SqlDataReader dataClienteDevedor = cmdClienteDevedor.ExecuteReader();

                if (dataClienteDevedor.HasRows)
                {

                    while (dataClienteDevedor.Read())
                    {
                        codigoClienteDevedor = dataClienteDevedor["Codigo"].ToString() + " - " + dataClienteDevedor["Nome"].ToString();
                        cpfDevedor = dataClienteDevedor["Cpf"].ToString();
                        enderecoDevedor = dataClienteDevedor["Endereco"].ToString() + "N. " + dataClienteDevedor["NumeroEndereco"].ToString();
                        bairroDevedor = dataClienteDevedor["Bairro"].ToString();
                        cidadeDevedor = dataClienteDevedor["Cidade"].ToString();
                        telefoneDevedor = dataClienteDevedor["Telefone"].ToString();
                        celularDevedor = dataClienteDevedor["Celular"].ToString();
                    }

                }

                conn.desconectar();


                // Reset so that a caller reading the shared field after a condicional print does
                // not see a value left by an earlier sale receipt.
                pagamentoImpressao = "";

                string itensParaImpressao = "</linha_dupla>\n";
                itensParaImpressao += "</c><n>               CONDICIONAL</N>\n";
                itensParaImpressao += "</c><n> Código: " + codigoCondicional + "</N>\n";
                itensParaImpressao += "</c><n> Status: " + status + "</N>\n";
                itensParaImpressao += "</linha_dupla>\n";
                // The company line comes from parametros.empresa here, rather than from the
                // Empresa table used by the other receipts, and no CNPJ is printed.
                itensParaImpressao += "</c><n> " + parametros.empresa + "</N>\n";
                itensParaImpressao += "</c><n> Usuário: " + operador + "</N>\n";
                itensParaImpressao += "</c><n> Data Hora: " + dataMovimento + "</N>\n";
                itensParaImpressao += "</c><n> Cliente: " + codigoClienteDevedor + "</N>\n";
                itensParaImpressao += "</c><n> Endereço: " + enderecoDevedor + "</N>\n";
                itensParaImpressao += "</c><n> Bairro: " + bairroDevedor + "</N>\n";
                itensParaImpressao += "</c><n> Telefone: " + telefoneDevedor + "</N>\n";
                itensParaImpressao += "</c><n> Celular: " + celularDevedor + "</N>\n";
                itensParaImpressao += "</ae></linha_simples>\n";
                itensParaImpressao += "</c><n> Descrição     Quant     VLUnit     VLTotal</N>\n";
                itensParaImpressao += "</linha_simples>\n";

                // Item values are concatenated as they are stored in listaProdutos, with different
                // padding from the cancellation receipt's item rows.
                for (int i = 0; i < listaProdutos.Count; i++)
                {
                    itensParaImpressao += "</fn> " + listaProdutos[i].codigoProduto + "-" + listaProdutos[i].nomeProduto + "\n";
                    itensParaImpressao += "</fn> " + listaProdutos[i].quantidade;
                    itensParaImpressao += "</fn>      R$ " + listaProdutos[i].precoUnitario;
                    itensParaImpressao += "</fn>     R$ " + listaProdutos[i].precoTotal + "\n";
                }

                itensParaImpressao += "</linha_simples>\n";
                itensParaImpressao += "</c><n> Total Condicional: R$ " + total.ToString("N2") + "\n";
                itensParaImpressao += "</linha_simples>\n";
                itensParaImpressao += "</c><n> Quantidade de Itens: " + quantidadeItens + "\n";
                itensParaImpressao += "</linha_simples>\n";
                itensParaImpressao += "\n</c><n> Assinatura:_______________________________\n";
                itensParaImpressao += "</c><n> " + codigoClienteDevedor + "\n" + "\n";


                // An observation read from a NULL column becomes "" through ToString and takes the
                // first branch. A non-empty observation is printed above the thank-you line.
                if (observacao == "")
                {
                    itensParaImpressao += "\n</c><n> **OBRIGADO PELA PREFERÊNCIA***\n";
                }
                else
                {
                    if (!String.IsNullOrEmpty(observacao))
                    {
                        itensParaImpressao += "</c><n> " + observacao + "\n";
                    }
                    itensParaImpressao += "\n</c><n> **OBRIGADO PELA PREFERÊNCIA***\n";
                }

                // Adds quantidadeLinhasFinalImpressao + 1 blank lines, the same inclusive loop as
                // the other slips.
                for (int i = 0; i <= quantidadeLinhasFinalImpressao; i++)
                {
                    itensParaImpressao += "\n";
                }

                // ShowDialog blocks until the preview closes. Printing happens only if the
                // dialog's imprimir flag is true, and closing without it prints nothing and raises
                // no error.
                if (visualiza == "S")
                {
                    VisualizarImpressao view = new VisualizarImpressao(itensParaImpressao);
                    view.ShowDialog();

                    if (view.imprimir)
                    {
                        posPrinter.Imprimir(itensParaImpressao, false, true, true, 1);

                        if (cortaPapelImpressora == "S")
                            posPrinter.ImprimirLinha("</corte_total>");
                    }
                }
                else
                {
                    posPrinter.Imprimir(itensParaImpressao, false, true, true, 1);

                    if (cortaPapelImpressora == "S")
                        posPrinter.ImprimirLinha("</corte_total>");
                }
                

            }
            catch (Exception e)
            {
                // The message is shown and the method returns normally, so the caller cannot tell
                // a failed print from a successful one.
                MessageBox.Show(e.Message);
            }
        }

        /// <summary>
        /// Prints a vasilhame slip with company, terminal, user and code, then one line per
        /// VasilhameControled row of that code, the current date and a Code 39 barcode of the code.
        /// Errors are shown in a MessageBox. Unlike the other slips, the header is written before
        /// any query runs.
        /// </summary>
        public void impressaoVasilhame(string terminal, ACBrPosPrinter posPrinter, string codigoVasilhame)
        {
            try
            {
                cortaPapelImpressora = iniCentralizador.IniReadValue("PDV", "CORTA_PAPEL");  //Busca se deve cortar o papel ou não após impressão!

                if (iniCentralizador.IniReadValue("PDV", "LINHASFINALIMPRESSAO") != "")
                    quantidadeLinhasFinalImpressao = int.Parse(iniCentralizador.IniReadValue("PDV", "LINHASFINALIMPRESSAO"));  //Busca a quantidade de linhas que o usuário deseja que pule após a impressão!


                string itensParaImpressao = "</linha_dupla>\n";
                itensParaImpressao += "</c><n> VASILHAME </N>\n";
                itensParaImpressao += "</linha_dupla>\n";
                itensParaImpressao += "</c><n> " + parametros.empresa + " </N>\n";
                itensParaImpressao += "</c><n> PDV : " + terminal + " </N>\n";
                itensParaImpressao += "</c><n> Usuario: " + parametros.usuario + " </N>\n";
                itensParaImpressao += "</c><n> Codigo : " + codigoVasilhame + " </N>\n";

                conn.desconectar();

                decimal quantidadeVasilhame = 0;

                // Each row prints its quantity with two decimals and the Vasilhame description
                // looked up by CodVasilhame through campo.buscaCampoTabela. With no rows, the slip
                // carries no Vasilhame lines.
                string selectVasilhame = "SELECT CodVasilhame, Quantidade from VasilhameControled where CodVasilhameControleC = @codigoVasilhame";

                SqlCommand cmdVasilhame = new SqlCommand(selectVasilhame, conn.conectar());
                cmdVasilhame.Parameters.AddWithValue("@codigoVasilhame", codigoVasilhame);

                conn.conectar();

                SqlDataReader dataVasilhame = cmdVasilhame.ExecuteReader();

                if (dataVasilhame.HasRows)
                {

                    while (dataVasilhame.Read())
                    {
                        quantidadeVasilhame = decimal.Parse(dataVasilhame["Quantidade"].ToString());
                        itensParaImpressao += @"</c><n> Vasilhame :  (" + quantidadeVasilhame.ToString("N2") + ") " + campo.buscaCampoTabela("Descricao", "Vasilhame", dataVasilhame["CodVasilhame"].ToString()) + " </N>" + "\n";
                    }

                }

                conn.desconectar();

                // Barcode options are emitted ahead of the code39 tag they are meant to shape.
                itensParaImpressao += "<barra_mostrar>1</barra_mostrar>";
                itensParaImpressao += "<barra_largura>2</barra_largura>";
                itensParaImpressao += "<barra_altura>80</barra_altura>";

                itensParaImpressao += "</ce>";
                // The date is the moment of printing, not a value stored with the vasilhame
                // record.
                itensParaImpressao += "<n>Data: " + DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss") + "</n>\n";
                // Code 39 encodes uppercase letters, digits and a few symbols, so the code is
                // trimmed and uppercased before it is turned into a barcode.
                itensParaImpressao += "<code39>" + codigoVasilhame.Trim().ToUpperInvariant() + "</code39>\n";
                itensParaImpressao += "</linha_dupla>\n";

                for (int i = 0; i <= quantidadeLinhasFinalImpressao; i++)
                {
                    itensParaImpressao += "\n";
                }

                // The slip goes out in a single Imprimir call, followed by a cut only when
                // CORTA_PAPEL is "S".
                posPrinter.Imprimir(itensParaImpressao, false, true, true, 1);

                if (cortaPapelImpressora == "S")
                    posPrinter.ImprimirLinha("</corte_total>");
            }
            catch (Exception e)
            {
                // As with the condicional slip, the error is shown to the user and not passed back
                // to the caller.
                MessageBox.Show(e.Message);
            }
        }

    }
}
