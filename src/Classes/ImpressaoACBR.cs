/*
 * Builds the text of a sale receipt or a customer invoice from SQL Server data and sends it to an
 * ACBr POS printer, to a WhatsApp link in the default browser, or to an A4 PDF file. The receipt
 * method reads the company, the sale header, the payments and the products, picks which customer
 * to show, and appends tagged lines to one string. That string goes to the printer as is, or has
 * its tags stripped for WhatsApp and PDF. Both methods share class fields such as the payment and
 * product lists, the connection object and the paper-cut setting. Each method reports failure by
 * returning the exception message instead of "OK".
 */
using ACBrLib.Core;
using ACBrLib.PosPrinter;
using iTextSharp.text;
using iTextSharp.text.pdf;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using static Principal.Balanca.Balanca;
using System.Security.Cryptography;
using Microsoft.SqlServer.Server;


namespace Principal.Classes
{
    public partial class ImpressaoACBR
    {

        ACBrLib.PosPrinter.ACBrPosPrinter posPrinter;

        /// <summary>
        /// Renders one sale. Output precedence is: the preview setting "S" first, then whats, then
        /// pdf, then direct printing; only one path runs per call. With reimpressao set, card (TEF)
        /// slips stored on the payments are printed afterwards whichever path was taken.
        /// </summary>
        public string impressaoACBR(string codigoVenda, ACBrLib.PosPrinter.ACBrPosPrinter posPrinter, bool whats, bool pdf, bool reimpressao = false)
        {
            try
            {
                // Both lists are shared fields and are filled by appending, so clearing them here
                // keeps rows from a previously printed sale off this receipt.
                listaPagamento.Clear();
                listaProdutos.Clear();

                // Both flags compare against the literal "N" further down. Any value other than
                // "N" selects the compact layout or hides the per-item discount.
                string imprimirResumido = pd.buscaParametroDinamico("IMPRIMIR_VENDA_RESUMIDO", parametros.CodEmpresa, "PDV", "IMPRIMIR A VENDA DE FORMA RESUMIDA, OS PRODUTOS FICAM COM OS PREÇOS E QUATIDADE NA MESMA LINHA, REDUZINDO A IMPRESSÃO. S=SIM N=NÃO, PADRÃO:N", "N");
                string ocultarDesconto = pd.buscaParametroDinamico("OCULTAR_DESCONTO_IMPRESSAO_ITEM", parametros.CodEmpresa, "PDV", "OCULTAR O DESCONTO NO ITEM NA IMPRESSAO DA VENDA, MESMO QUE O ITEM TENHA DESCONTO, NAO SERA IMPRESSO NO ITEM SOMENTE NO FINAL DA VENDA. S=SIM N=NÃO, PADRÃO:N", "N");

                // Stored in a field and read again after printing; only the exact value "S" sends
                // the full-cut command.
                cortaPapelImpressora = iniCentralizador.IniReadValue("PDV", "CORTA_PAPEL");
                string visualizacaoImpressao = iniCentralizador.IniReadValue("PDV", "VISUALIZA");

                buscaPagamentoVenda(codigoVenda);
                buscaProdutos(codigoVenda);

                string nomeCaixa = "";
                string cnpjEmpresa = "";
                string telefoneEmpresa = "";

                // Every query in this file follows the same sequence: disconnect, build the
                // command on conectar(), call conectar() again, read, then disconnect. The two
                // connection calls before each reader are kept in that order throughout.
                conn.desconectar();

                string consultaCaixa = "select Fantasia, Telefone, CNPJ from Empresa where Codigo = @codigo";
                SqlCommand cmdCaixa = new SqlCommand(consultaCaixa, conn.conectar());
                cmdCaixa.Parameters.AddWithValue("@codigo", parametros.CodEmpresa.ToString());
                conn.conectar();
                SqlDataReader drCaixa = cmdCaixa.ExecuteReader();
                // Company data comes from the row matching parametros.CodEmpresa. If several rows
                // matched, the last one read would win. If none match, the three values stay empty
                // and the header prints blank labels.
                if (drCaixa.HasRows) while (drCaixa.Read())
                {
                    nomeCaixa = drCaixa["Fantasia"].ToString();
                    cnpjEmpresa = drCaixa["CNPJ"].ToString();
                    telefoneEmpresa = drCaixa["Telefone"].ToString();
                }
                conn.desconectar();

                string caixa = "";
                string datahora = "";
                float subtotal = 0;
                float totalVenda = 0;
                float acrescimo = 0;
                float desconto = 0;
                float troco = 0;
                string obs = "";
                string usuario = "";

                string codEmp = "";
                string codVendedor = "";
                string codCliente = "";
                string nomeCliente = "";

                conn.desconectar();

                // The DataHora expression joins style 103 (day/month/year) with style 14 cut to
                // VARCHAR(8), giving hours:minutes:seconds without milliseconds. The isnull
                // wrappers return 0 for missing money columns so the float.Parse calls below never
                // see an empty string from them.
                string consultaVenda = "select Codigo, Terminal, Usuario, isnull(Troco,0) Troco, CONVERT(VARCHAR(10), DataHora, 103) + ' '  + convert(VARCHAR(8), DataHora, 14) as DataHora, isnull(SubTotal,0) SubTotal, isnull(Desconto,0) Desconto, isnull(TotalVenda,0) TotalVenda, isnull(Acrescimo,0) Acrescimo, Observacao, CodEmp, isnull(CodVendedor,0) CodVendedor, CodCliente, NomeCliente from VendaC where Codigo = @codigo";
                SqlCommand cmdVenda = new SqlCommand(consultaVenda, conn.conectar());
                // A null sale code is sent as an empty string so the parameter always has a value.
                // With no matching row, every total stays 0 and codEmp stays empty.
                cmdVenda.Parameters.AddWithValue("@codigo", codigoVenda ?? "");
                conn.conectar();
                SqlDataReader drVenda = cmdVenda.ExecuteReader();
                if (drVenda.HasRows) while (drVenda.Read())
                {
                    subtotal = float.Parse(drVenda["SubTotal"].ToString());
                    totalVenda = float.Parse(drVenda["TotalVenda"].ToString());
                    acrescimo = float.Parse(drVenda["Acrescimo"].ToString());
                    desconto = float.Parse(drVenda["Desconto"].ToString());
                    troco = float.Parse(drVenda["Troco"].ToString());
                    datahora = drVenda["DataHora"].ToString();
                    caixa = drVenda["Terminal"].ToString();
                    obs = drVenda["Observacao"].ToString();
                    usuario = drVenda["Usuario"].ToString();
                    codEmp = drVenda["CodEmp"].ToString();
                    codVendedor = drVenda["CodVendedor"].ToString();
                    codCliente = drVenda["CodCliente"].ToString();
                    nomeCliente = drVenda["NomeCliente"].ToString();
                }
                conn.desconectar();

                // The company code comes from the sale row, not from parametros. When no sale was
                // found, codEmp is empty, so Int32.Parse throws and the catch returns that
                // message.
                float percentual_acrescimo = float.Parse(pd.buscaParametroDinamico("PECENTUAL_ACRESCIMO_VENDA_CREDIARIO", Int32.Parse(codEmp), "PDV", "PERCENTUAL DE ACRÉSCIMO FINANCEIRO QUANDO A VENDA FOR REALIZADA EM CREDIÁRIO. PADRÃO: 0", "0"));

                string tipoPagamentoNoPDV = "";

                // The customer name is copied into the shared field only when the sale has exactly
                // one payment; with split payments the field keeps its earlier value.
                if (listaPagamento.Count == 1)
                {
                    tipoPagamentoNoPDV = listaPagamento[0].tipoPagamento;
                    clienteImpressao = listaPagamento[0].nomeCliente;
                }

                if (tipoPagamentoNoPDV == "DIN")
                    tipoPagamentoNoPDV = "Dinheiro";
                else if (tipoPagamentoNoPDV == "CHV")
                    tipoPagamentoNoPDV = "Cheque a Vista";
                else if (tipoPagamentoNoPDV == "CHP")
                    tipoPagamentoNoPDV = "Cheque a Prazo";
                else if (tipoPagamentoNoPDV == "CRC")
                    tipoPagamentoNoPDV = "Cartão";
                else if (tipoPagamentoNoPDV == "CRD")
                    tipoPagamentoNoPDV = "Crediário";
                else if (tipoPagamentoNoPDV == "PIX")
                    tipoPagamentoNoPDV = "PIX";

                string codClienteImpressao = "";
                string nomeClienteImpressao = "";
                bool crediario = false;

                // The header customer defaults to the sale's own customer. Each crediário (CRD)
                // payment overrides it with its own customer, and the last CRD row wins. The flag
                // then adds a signature block near the end.
                if (listaPagamento.Count > 0)
                {
                    codClienteImpressao = codCliente;
                    nomeClienteImpressao = nomeCliente;

                    for (int i = 0; i < listaPagamento.Count; i++)
                    {
                        if (listaPagamento[i].tipoPagamento == "CRD")
                        {
                            codClienteImpressao = listaPagamento[i].codCliente;
                            nomeClienteImpressao = listaPagamento[i].nomeCliente;
                            crediario = true;
                        }
                    }
                }

                string codClienteImpresso = "";
                string nomeClienteImpresso = "";
                bool impressaoTicket = false;

                if (listaPagamento.Count > 0)
                {
                    // The ticket signature block starts from the first payment's customer. A TKT
                    // payment replaces that customer with the one found on the ticket linked to
                    // this sale.
                    codClienteImpresso = listaPagamento[0].codCliente;
                    nomeClienteImpresso = listaPagamento[0].nomeCliente;

                    // For a ticket (TKT) payment, the customer is taken from the ticket linked to
                    // this sale instead of the payment row. The header name is read again for the
                    // header's own code, so code and name stay of the same customer.
                    for (int i = 0; i < listaPagamento.Count; i++)
                    {
                        if (listaPagamento[i].tipoPagamento == "TKT")
                        {
                            conn.desconectar();

                            string consulta = "select CodCliente from TicketC c inner join TicketD d on d.CodTicketC = c.Codigo where d.CodVendaC = @codigoVenda";
                            SqlCommand cmd = new SqlCommand(consulta, conn.conectar());
                            cmd.Parameters.AddWithValue("@codigoVenda", codigoVenda ?? "");
                            conn.conectar();
                            SqlDataReader dr = cmd.ExecuteReader();
                            // If the sale is linked to several ticket rows, the customer of the
                            // last row read is used.
                            if (dr.HasRows) while (dr.Read())
                                {
                                    codClienteImpresso = dr["CodCliente"].ToString();

                                }
                            conn.desconectar();

                            nomeClienteImpresso = campo.buscaCampoTabela("Nome", "Cliente", codClienteImpresso);
                            nomeClienteImpressao = campo.buscaCampoTabela("Nome", "Cliente", codClienteImpressao);
                            impressaoTicket = true;
                        }
                    }
                }
                conn.desconectar();
                string codClienteCrediario = "";
                string cpfClienteCrediario = "";
                string enderecoClienteCrediario = "";
                string bairroClienteCrediario = "";
                string cidadeClienteCrediario = "";

                // The address block is loaded for the header customer chosen above, not for the
                // ticket customer. The "code - name" string built here is what the crediário
                // signature block prints.
                string consulta2 = "select Codigo, Nome, Cpf, Endereco, NumeroEndereco, Bairro, Cidade from Cliente where Codigo = @codigo";
                SqlCommand cmd2 = new SqlCommand(consulta2, conn.conectar());
                cmd2.Parameters.AddWithValue("@codigo", codClienteImpressao ?? "");
                conn.conectar();
                SqlDataReader dr2 = cmd2.ExecuteReader();
                if (dr2.HasRows) while (dr2.Read())
                    {
                        codClienteCrediario = dr2["Codigo"].ToString() + " - " + dr2["Nome"].ToString();
                        cpfClienteCrediario = dr2["Cpf"].ToString();
                        enderecoClienteCrediario = dr2["Endereco"].ToString() + "N. " + dr2["NumeroEndereco"].ToString();
                        bairroClienteCrediario = dr2["Bairro"].ToString();
                        cidadeClienteCrediario = dr2["Cidade"].ToString();
                    }
                conn.desconectar();
                // Reset on each call so a "CRD" marker from an earlier sale does not survive when
                // this sale has no crediário payment.
                pagamentoImpressao = "";
                // The whole receipt accumulates in this string with ACBr PosPrinter tags inline.
                // The printer interprets the tags, while the WhatsApp and PDF paths remove them
                // from a copy.
                string itens = "</ae></linha_dupla>\n";
                itens += "</c><n> " + nomeCaixa + "</N>\n";
                itens += "</c> CNPJ: " + cnpjEmpresa + "</N> ";
                itens += "</c> Tel: " + telefoneEmpresa + "</N>\n";
                itens += "</c> PDV: " + caixa + "</N> ";
                itens += "</c> Usuário: " + usuario + "</N>\n";
                itens += "</c> Data Hora: " + datahora + "</N>\n";
                itens += "</c> Cliente: " + codClienteImpressao + " - " + nomeClienteImpressao + "</N>\n";

                // The query turns a null salesperson into 0, so a sale without one skips this
                // line. For any other code, the name is looked up by code.
                if(codVendedor != "0")
                {
                    itens += "</c> Vendedor: " + codVendedor + " - " + campo.buscaCampoTabela("Nome", "Vendedor", codVendedor) + "</N>\n";
                }

                itens += "</c><n> Venda: " + codigoVenda + "</N>\n";

                // Every header customer code except the literal "1" gets the address and
                // neighbourhood lines. The address text is built from Endereco and NumeroEndereco
                // joined with "N. ".
                if (codClienteImpressao != "1")
                {
                    itens += "</c><n> Endereço: " + enderecoClienteCrediario + "</N>\n";
                    itens += "</c><n> Bairro: " + bairroClienteCrediario + "</N>\n";
                }
                itens += "</linha_simples>\n";
                itens += "</c><n> Descrição         Quant     VLUnit     VLTotal</N>\n";
                itens += "</linha_simples>\n";

                // Only "N" gives the detailed layout: code and name on one line, then quantity,
                // unit price and total on the next.
                if(imprimirResumido == "N")
                {
                    for (int i = 0; i < listaProdutos.Count; i++)
                    {
                        // The discount string must parse as a decimal, or the whole receipt fails
                        // through the catch.
                        decimal descontoProduto = decimal.Parse(listaProdutos[i].desconto);

                        itens += "</fn> " + listaProdutos[i].codigoProduto + "-" + listaProdutos[i].nomeProduto + "\n";

                        // The else binds to the inner if. A discounted item prints its discount
                        // when ocultarDesconto is "N", or ten spaces in its place otherwise. An
                        // item without a discount gets neither.
                        if (descontoProduto > 0)
                            if (ocultarDesconto == "N")
                                itens += "</fn> DESC R$ " + descontoProduto.ToString("N2");
                            else
                                itens += "          ";

                        itens += "</fn>   " + listaProdutos[i].quantidade;
                        itens += "</fn>    R$ " + listaProdutos[i].precoUnitario;
                        itens += "</fn>    R$ " + listaProdutos[i].precoTotal + "\n";
                    }
                } else
                {
                    // Compact layout fits each product into one 48-character line. Example: code
                    // "123" and right part "2un 5,00 10,00" (14 chars) leave 48 − (3+1+14+1) = 29
                    // chars for the name. A 16-char name then gets 48 − (3+1+16+14) = 14 padding
                    // spaces, and the line totals exactly 48.
                    int linhasPorPagina = 48;

                    foreach (var produto in listaProdutos)
                    {
                        string cod = produto.codigoProduto;
                        string qtd = produto.quantidade + "un";
                        string preco = produto.precoUnitario;
                        string total = produto.precoTotal;
                        string descontoItem = produto.desconto;
                        // Monta parte direita: QTD + preço + total
                        string infoDireita = $"{qtd} {preco} {total}";

                        // Calcula o espaço disponível para o nome do produto
                        int espacoDisponivelNome = linhasPorPagina - (cod.Length + 1 + infoDireita.Length + 1);
                        // When the right part is very long, the name still keeps 10 chars. In that
                        // case the line can run past 48 characters: a 6-char code with a 35-char
                        // right part gives 6+1+10+1+35 = 53.
                        if (espacoDisponivelNome < 10)
                            espacoDisponivelNome = 10; // garante mínimo de 10 caracteres no nome

                        // Corta o nome do produto se for maior que o espaço disponível
                        string nomeProduto = produto.nomeProduto.Length > espacoDisponivelNome
                            ? produto.nomeProduto.Substring(0, espacoDisponivelNome)
                            : produto.nomeProduto;

                        // Calcula o espaço em branco para o alinhamento à direita
                        int espacoIntermediario = linhasPorPagina - (cod.Length + 1 + nomeProduto.Length + infoDireita.Length);
                        if (espacoIntermediario < 1)
                            espacoIntermediario = 1; // garante ao menos 1 espaço entre nome e info da direita

                        // Montagem da linha final
                        itens += cod + " " + nomeProduto + new string(' ', espacoIntermediario) + infoDireita + "\n";
                    }
                }


                // Paid values and change are stored as strings on each payment and summed as
                // floats here.
                float TotalPagamento = 0;
                float TotalTroco = 0;
                if (listaPagamento.Count > 0)
                {
                    for (int i = 0; i < listaPagamento.Count; i++)
                    {
                        TotalPagamento += float.Parse(listaPagamento[i].valorPago);
                        TotalTroco += float.Parse(listaPagamento[i].troco);
                    }

                    // When the payments exceed the stored total and a crediário surcharge
                    // percentage is configured, the printed subtotal and total become the amount
                    // paid. Example: total 100.00, paid 105.00 and a percentage above 0 print
                    // 105.00 for both. The condition does not check which payment type caused the
                    // excess.
                    if (TotalPagamento > totalVenda)
                    {
                        if (percentual_acrescimo > 0)
                        {
                            subtotal = TotalPagamento;
                            totalVenda = TotalPagamento;
                        }
                    }
                }

                itens += "</linha_simples>\n";
                itens += "</c><n> SubTotal: R$ " + subtotal.ToString("N2") + "\n";
                // Only one of the two lines is printed. A sale with a surcharge never shows its
                // discount, and a sale without one always shows the discount line, even at 0,00.
                if (acrescimo > 0)
                {
                    itens += "</c><n> Acréscimo: R$ " + acrescimo.ToString("N2") + "\n";
                }
                else
                {
                    itens += "</c><n> Desconto: R$ " + desconto.ToString("N2") + "\n";
                }

                itens += "</c><n> Total:    R$ " + totalVenda.ToString("N2") + "\n";

                if (listaPagamento.Count > 0)
                {

                    // Each payment gets its own block keyed by its type code, and types not listed
                    // here print nothing. Only cash shows change, and it uses the sale-level Troco
                    // column rather than the payment's own value. Post-dated cheque and crediário
                    // blocks add the due date.
                    for (int i = 0; i < listaPagamento.Count; i++)
                    {
                        if (listaPagamento[i].tipoPagamento == "DIN")
                        {
                            itens += "</linha_simples>\n";
                            itens += "<n> Valor     Troco     Pgto</N>\n";
                            itens += "</fn> " + listaPagamento[i].valorPago;
                            itens += "</fn>      " + troco.ToString("N2");
                            itens += "</fn>      DIN\n";
                        }

                        if (listaPagamento[i].tipoPagamento == "CHV")
                        {
                            itens += "</linha_simples>\n";
                            itens += "<n> Valor     Troco     Pgto</N>\n";
                            itens += "</fn> " + listaPagamento[i].valorPago;
                            itens += "</fn>      0,00";
                            itens += "</fn>      CHV\n";
                        }

                        if (listaPagamento[i].tipoPagamento == "CHP")
                        {
                            itens += "</linha_simples>\n";
                            itens += "<n> Vencimento     Valor     Troco     Pgto</N>\n";
                            itens += "</fn> " + listaPagamento[i].dataVencimento;
                            itens += "</fn>    " + listaPagamento[i].valorPago;
                            itens += "</fn>      0,00";
                            itens += "</fn>      CHP\n";
                        }

                        if (listaPagamento[i].tipoPagamento == "CRC")
                        {
                            itens += "</linha_simples>\n";
                            itens += "<n> Valor     Troco     Pgto</N>\n";
                            itens += "</fn> " + listaPagamento[i].valorPago;
                            itens += "</fn>      0,00";
                            itens += "</fn>      CRC\n";
                        }

                        if (listaPagamento[i].tipoPagamento == "CRD")
                        {
                            itens += "</linha_simples>\n";
                            itens += "<n> Vencimento     Valor     Troco     Pgto</N>\n";
                            itens += "</fn> " + listaPagamento[i].dataVencimento;
                            itens += "</fn>    " + listaPagamento[i].valorPago;
                            itens += "</fn>      0,00";
                            itens += "</fn>      CRD\n";

                            pagamentoImpressao = "CRD";

                        }

                        if (listaPagamento[i].tipoPagamento == "PIX")
                        {
                            itens += "</linha_simples>\n";
                            itens += "<n> Valor     Troco     Pgto</N>\n";
                            itens += "</fn> " + listaPagamento[i].valorPago;
                            itens += "</fn>      0,00";
                            itens += "</fn>      PIX\n";

                        }

                        // Besides the payment line, a ticket payment prints the balance of the
                        // paying customer's active ('A') ticket in the current company. With
                        // several active tickets the last row read is shown; with none the balance
                        // prints as 0,00.
                        if (listaPagamento[i].tipoPagamento == "TKT")
                        {
                            itens += "</linha_simples>\n";
                            itens += "<n> Valor     Troco     Pgto</N>\n";
                            itens += "</fn> " + listaPagamento[i].valorPago;
                            itens += "</fn>      0,00";
                            itens += "</fn>      TKT\n";

                            float saldoRestante = 0;

                            conn.desconectar();

                            string consultaTicket = "select Codigo, Saldo from TicketC where CodCliente = @codCliente and CodEmp = @codEmp and Status = 'A'";
                            SqlCommand cmdTicket = new SqlCommand(consultaTicket, conn.conectar());
                            cmdTicket.Parameters.AddWithValue("@codCliente", listaPagamento[i].codCliente ?? "");
                            cmdTicket.Parameters.AddWithValue("@codEmp", parametros.CodEmpresa.ToString());
                            conn.conectar();
                            SqlDataReader drTicket = cmdTicket.ExecuteReader();
                            if (drTicket.HasRows) while (drTicket.Read())
                                {
                                    saldoRestante = float.Parse(drTicket["Saldo"].ToString());
                                }
                            conn.desconectar();

                            itens += "</fn> Saldo Restante:  R$ " + saldoRestante.ToString("N2") + "\n";

                        }

                    }
                }

                // Unlike the cash block above, this total comes from the change stored on the
                // payments themselves.
                if (TotalTroco > 0)
                {
                    itens += "</c><n> Troco Pagamento R$: " + TotalTroco.ToString("N2") + "\n";
                }


                itens += "</linha_simples>";



                // Crediário and ticket sales each get their own signature line. The crediário one
                // shows the header customer with CPF/CNPJ; the ticket one shows the ticket
                // customer and no document.
                if (crediario)
                {
                    itens += "\n</c><n> Assinatura:_______________________________\n";
                    itens += "</c><n> " + codClienteCrediario + "\n";
                    itens += "</c><n> CPF/CNPJ: " + cpfClienteCrediario + "\n";
                }

                if (impressaoTicket)
                {
                    itens += "\n</c><n> Assinatura:_______________________________\n";
                    itens += "</c><n> " + codClienteImpresso + "-" + nomeClienteImpresso + "\n";
                }

                // A null Observacao column becomes an empty string through ToString. The thank-you
                // line is printed in both branches, with the observation placed before it when one
                // is present.
                if (obs == "")
                {
                    itens += "</c><n> **OBRIGADO PELA PREFERÊNCIA***\n";
                }
                else
                {
                    if (!string.IsNullOrEmpty(obs))
                    {
                        itens += "</c><n> " + obs + "\n";
                    }
                    itens += "</c><n> **OBRIGADO PELA PREFERÊNCIA***\n";
                }

                // In preview mode the whats and pdf flags are ignored. Nothing is printed unless
                // the preview window's imprimir flag is true after it closes.
                if (visualizacaoImpressao == "S")
                {
                    Aplicacoes.VisualizarImpressao telaVisualizacao = new Aplicacoes.VisualizarImpressao(itens);
                    telaVisualizacao.ShowDialog();

                    if (telaVisualizacao.imprimir == true)
                    {
                        posPrinter.Imprimir(itens, false, true, true, 1);

                        if (cortaPapelImpressora == "S")
                            posPrinter.ImprimirLinha("</corte_total>");
                    }
                }
                else
                {
                    // An empty phone number from the dialog, for example when it is closed without
                    // input, skips the message entirely.
                    if (whats)
                    {
                        Aplicacoes.TelefoneWhats telaWhats = new Aplicacoes.TelefoneWhats();
                        telaWhats.ShowDialog();

                        if (telaWhats.numeroTelefone != "")
                        {
                            string numero = telaWhats.numeroTelefone;

                            // Remove qualquer caractere que não seja número
                            string numeroFormatado = new string(numero.Where(char.IsDigit).ToArray());

                            // Verifica se já começa com o DDI, senão adiciona
                            if (!numeroFormatado.StartsWith("55"))
                            {
                                numeroFormatado = "55" + numeroFormatado;
                            }

                            // Monta o link
                            string telefoneFinal = numeroFormatado;
                            string textoOriginal = itens;

                            // Only these exact tag strings are removed; the line breaks and
                            // spacing padded for the printer stay in the message text.
                            string textoSemTags = textoOriginal.Replace("</ae>", "")
                                                               .Replace("<c>", "")
                                                               .Replace("<n>", "")
                                                               .Replace("<fn>", "")
                                                               .Replace("</c>", "")
                                                               .Replace("</n>", "")
                                                               .Replace("</fn>", "")
                                                               .Replace("</N>", "")
                                                               .Replace("</linha_simples>", "")
                                                               .Replace("</linha_dupla>", "")
                                                               .Replace("<linha_simples>", "")
                                                               .Replace("<linha_dupla>", "");

                            string mensagemLimpa = textoSemTags;


                            // EscapeDataString encodes the newlines, accents and symbols so the
                            // whole receipt survives as the text query parameter of the wa.me
                            // link.
                            string link = "https://wa.me/" + telefoneFinal + "?text=" + Uri.EscapeDataString(mensagemLimpa);

                            // Abre no navegador padrão
                            Process.Start(new ProcessStartInfo
                            {
                                FileName = link,
                                UseShellExecute = true
                            });
                        }


                    }
                    else
                    {
                        if (pdf)
                        {
                            // The tags are stripped before the dialog opens, so the work is done
                            // even if the user cancels. On cancel, no file is written.
                            using (SaveFileDialog dialog = new SaveFileDialog())
                            {
                                dialog.Filter = "Arquivos PDF|*.pdf";
                                dialog.Title = "Salvar PDF";
                                dialog.FileName = "Venda_" + codigoVenda + ".pdf";

                                string textoOriginal = itens;

                                string textoSemTags = textoOriginal.Replace("</ae>", "")
                                                                   .Replace("<c>", "")
                                                                   .Replace("<n>", "")
                                                                   .Replace("<fn>", "")
                                                                   .Replace("</c>", "")
                                                                   .Replace("</n>", "")
                                                                   .Replace("</fn>", "")
                                                                   .Replace("</N>", "")
                                                                   .Replace("</linha_simples>", "")
                                                                   .Replace("</linha_dupla>", "")
                                                                   .Replace("<linha_simples>", "")
                                                                   .Replace("<linha_dupla>", "");

                                string mensagemLimpa = textoSemTags;

                                
                                if (dialog.ShowDialog() == DialogResult.OK)
                                {
                                    Document doc = new Document(PageSize.A4);
                                    try
                                    {
                                        // FileMode.Create overwrites an existing file of the same
                                        // name. The whole receipt is added as a single Helvetica
                                        // 12 paragraph on A4 pages.
                                        PdfWriter.GetInstance(doc, new FileStream(dialog.FileName, FileMode.Create));
                                        doc.Open();

                                        iTextSharp.text.Font font = FontFactory.GetFont(FontFactory.HELVETICA, 12, BaseColor.Black);

                                        doc.Add(new Paragraph(mensagemLimpa, font)); // Linha com fonte
                                    }
                                    finally
                                    {
                                        // Closing in finally finishes the document even when
                                        // adding the paragraph throws. That exception still
                                        // reaches the outer catch and is returned.
                                        doc.Close();
                                    }
                                }
                            }


                        }
                        else
                        {
                            posPrinter.Imprimir(itens, false, true, true, 1);

                            if (cortaPapelImpressora == "S")
                                posPrinter.ImprimirLinha("</corte_total>");
                        }
                    }
                }
                // This runs after whichever output path was taken, so a reprint sent to WhatsApp
                // or PDF still prints the stored client and merchant card slips on the POS
                // printer. Empty slips are skipped.
                if (reimpressao)
                {
                    for (int i = 0; i < listaPagamento.Count; i++)
                    {
                        if (!string.IsNullOrEmpty(listaPagamento[i].comprovanteCartaoCliente))
                            impressaoTEF(listaPagamento[i].comprovanteCartaoCliente, posPrinter);

                        if (!string.IsNullOrEmpty(listaPagamento[i].comprovanteCartaoEstabelecimento))
                            impressaoTEF(listaPagamento[i].comprovanteCartaoEstabelecimento, posPrinter);
                    }

                }

                // Callers tell success from failure by this string. Any exception returns its
                // message instead, possibly after part of the output has already been printed or
                // sent.
                return "OK";
            }
            catch (Exception ex)
            {
                string mensagemErro = ex.Message;
                return mensagemErro;
                
            }
        }
        /// <summary>
        /// Builds an invoice listing receivable titles with their sum. When imprimirProdutos is
        /// true, each title is followed by the products of the sale linked to it, using the same
        /// 48-column compact layout as the receipt. Output precedence is whats, then pdf, then the
        /// printer; there is no preview step.
        /// </summary>
        public string impressaoFaturaACBR(
            string caixa,
            string usuario,
            string cliente,
            List<TituloFatura> titulos,
            ACBrLib.PosPrinter.ACBrPosPrinter posPrinter,
            bool whats,
            bool pdf,
            bool imprimirProdutos)
        {
            try
            {
                // Read on every call so a changed cut setting applies to the next invoice without
                // restarting.
                cortaPapelImpressora = iniCentralizador.IniReadValue("PDV", "CORTA_PAPEL");

            
                string itens = "";
                itens += "</linha_dupla>\n";
                itens += "</c><n>FATURA DO CLIENTE</N>\n";
                itens += "</linha_dupla>\n";
                itens += "</c><n>" + parametros.empresa + "</N>\n";
                itens += "</c><n>CAIXA: " + caixa + "</N>\n";
                itens += "</c><n>USUÁRIO: " + usuario + "</N>\n";
                itens += "</c><n>CLIENTE: " + cliente + "</N>\n";
                itens += "</linha_dupla>\n";
                itens += "</c><n>TÍTULOS</N>\n";
                itens += "</linha_dupla>\n";
                itens += "</c><n>V.Origi   Movimento     Vencimento     V.Pagar</N>\n";
                itens += "</linha_simples>\n";

                float totalPagar = 0;

                // Each title's string fields are padded to fixed widths under the column header.
                // PadRight and PadLeft never shorten a value, so longer values push the following
                // columns right.
                foreach (var t in titulos)
                {
                    if (imprimirProdutos == true)
                    {
                        itens += "</fn> " + t.ValorOriginal.PadRight(8);
                        itens += " " + t.DataMovimento.PadRight(12);
                        itens += " " + t.DataVencimento.PadRight(12);
                        itens += " " + t.ValorPagar.PadLeft(8) + "\n";
                        // ValorPagar must parse as a float or the whole invoice fails through the
                        // catch; the total is the plain sum over all titles.
                        totalPagar += float.Parse(t.ValorPagar);

                        conn.desconectar();

                        // Products are reached from the title through ContaReceber.CodVendaC to
                        // the sale and its items. A title with no linked sale prints only its
                        // separator line.
                        string consulta = "select vd.Codigo,  vd.NomeProduto, vd.Quantidade, vd.PrecoVenda, vd.PrecoTotal from VendaC vc join VendaD vd on vd.CodigoVendaC = vc.Codigo join ContaReceber rec on rec.CodVendaC = vc.Codigo where rec.Codigo = @codigoTitulo";
                        SqlCommand cmd = new SqlCommand(consulta, conn.conectar());
                        cmd.Parameters.AddWithValue("@codigoTitulo", (object)t.codigoTitulo ?? "");
                        conn.conectar();
                        SqlDataReader dr = cmd.ExecuteReader();
                        if (dr.HasRows) while (dr.Read())
                            {
                                int linhasPorPagina = 48;

                                string cod = dr["Codigo"].ToString();
                                decimal qtd = decimal.Parse(dr["Quantidade"].ToString());
                                decimal preco = decimal.Parse(dr["PrecoVenda"].ToString());
                                decimal total = decimal.Parse( dr["PrecoTotal"].ToString());

                                // Monta parte direita: QTD + preço + total
                                string infoDireita = qtd.ToString("N2") + "un " + preco.ToString("N2") + " " + total.ToString("N2");

                                // Calcula o espaço disponível para o nome do produto
                                int espacoDisponivelNome = linhasPorPagina - (cod.Length + 1 + infoDireita.Length + 1);
                                if (espacoDisponivelNome < 10)
                                    espacoDisponivelNome = 10; // garante mínimo de 10 caracteres no nome

                                // Corta o nome do produto se for maior que o espaço disponível
                                string nomeProduto = dr["NomeProduto"].ToString().Length > espacoDisponivelNome
                                    ? dr["NomeProduto"].ToString().Substring(0, espacoDisponivelNome)
                                    : dr["NomeProduto"].ToString();

                                // Calcula o espaço em branco para o alinhamento à direita
                                int espacoIntermediario = linhasPorPagina - (cod.Length + 1 + nomeProduto.Length + infoDireita.Length);
                                if (espacoIntermediario < 1)
                                    espacoIntermediario = 1; // garante ao menos 1 espaço entre nome e info da direita

                                // Montagem da linha final
                                itens += cod + " " + nomeProduto + new string(' ', espacoIntermediario) + infoDireita + "\n";
                            }
                        conn.desconectar();
                        itens += "</linha_simples>\n";
                    }
                    else
                    {
                        itens += "</fn> " + t.ValorOriginal.PadRight(8);
                        itens += " " + t.DataMovimento.PadRight(12);
                        itens += " " + t.DataVencimento.PadRight(12);
                        itens += " " + t.ValorPagar.PadLeft(8) + "\n";
                        totalPagar += float.Parse(t.ValorPagar);
                    }
                }

                

                itens += "</linha_dupla>\n";
                itens += "</c><n>VALOR TOTAL</N>\n";
                itens += "</linha_dupla>\n";
                itens += "</c><n>TOTAL A PAGAR: R$ " + totalPagar.ToString("N2") + "</N>\n";
                itens += "</linha_simples>\n";


                // The same tag stripping, country-code prefixing and browser launch as the receipt
                // path are used here.
                if (whats)
                {
                    Aplicacoes.TelefoneWhats telaWhats = new Aplicacoes.TelefoneWhats();
                    telaWhats.ShowDialog();

                    if (telaWhats.numeroTelefone != "")
                    {
                        string numero = telaWhats.numeroTelefone;

                        // Remove qualquer caractere que não seja número
                        string numeroFormatado = new string(numero.Where(char.IsDigit).ToArray());

                        // Verifica se já começa com o DDI, senão adiciona
                        if (!numeroFormatado.StartsWith("55"))
                        {
                            numeroFormatado = "55" + numeroFormatado;
                        }

                        // Monta o link
                        string telefoneFinal = numeroFormatado;
                        string textoOriginal = itens;

                        string textoSemTags = textoOriginal.Replace("</ae>", "")
                                                           .Replace("<c>", "")
                                                           .Replace("<n>", "")
                                                           .Replace("<fn>", "")
                                                           .Replace("</c>", "")
                                                           .Replace("</n>", "")
                                                           .Replace("</fn>", "")
                                                           .Replace("</N>", "")
                                                           .Replace("</linha_simples>", "")
                                                           .Replace("</linha_dupla>", "")
                                                           .Replace("<linha_simples>", "")
                                                           .Replace("<linha_dupla>", "");

                        string mensagemLimpa = textoSemTags;


                        string link = "https://wa.me/" + telefoneFinal + "?text=" + Uri.EscapeDataString(mensagemLimpa);

                        // Abre no navegador padrão
                        Process.Start(new ProcessStartInfo
                        {
                            FileName = link,
                            UseShellExecute = true
                        });
                    }
                }
                else if (pdf)
                {
                    using (SaveFileDialog dialog = new SaveFileDialog())
                    {
                        dialog.Filter = "Arquivos PDF|*.pdf";
                        dialog.Title = "Salvar PDF";
                        // The suggested file name embeds the customer string as given.
                        dialog.FileName = "Fatura_Cliente_" + cliente + ".pdf";

                        string textoOriginal = itens;

                        string textoSemTags = textoOriginal.Replace("</ae>", "")
                                                           .Replace("<c>", "")
                                                           .Replace("<n>", "")
                                                           .Replace("<fn>", "")
                                                           .Replace("</c>", "")
                                                           .Replace("</n>", "")
                                                           .Replace("</fn>", "")
                                                           .Replace("</N>", "")
                                                           .Replace("</linha_simples>", "")
                                                           .Replace("</linha_dupla>", "")
                                                           .Replace("<linha_simples>", "")
                                                           .Replace("<linha_dupla>", "");

                        string mensagemLimpa = textoSemTags;


                        if (dialog.ShowDialog() == DialogResult.OK)
                        {
                            Document doc = new Document(PageSize.A4);
                            try
                            {
                                PdfWriter.GetInstance(doc, new FileStream(dialog.FileName, FileMode.Create));
                                doc.Open();

                                iTextSharp.text.Font font = FontFactory.GetFont(FontFactory.HELVETICA, 12, BaseColor.Black);

                                doc.Add(new Paragraph(mensagemLimpa, font)); // Linha com fonte
                            }
                            finally
                            {
                                doc.Close();
                            }
                        }
                    }
                }
                else
                {
                    // Direct printing is the fallback when neither WhatsApp nor PDF was requested.
                    posPrinter.Imprimir(itens, false, true, true, 1);

                    if (cortaPapelImpressora == "S")
                        posPrinter.ImprimirLinha("</corte_total>");
                }

                return "OK";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// Appends the items of a return to the shared product list without clearing it, so a
        /// caller reusing the list must clear it first. Values are formatted with N2 to match the
        /// strings the receipt layout concatenates. The item's discount field is not set.
        /// </summary>
        private void buscaProdutosDevolucao(string codigoDevolucao)
        {
            conn.desconectar();

            // The isnull wrappers turn missing quantity or price columns into 0, which float.Parse
            // then accepts.
            string consulta = "select CodProduto, NomeProduto, isnull(Quantidade,0) Quantidade, isnull(PrecoVenda,0) PrecoVenda, isnull(PrecoTotal,0) PrecoTotal from DevolucaoD where CodigoDevolucaoC = @codigoDevolucao";
            SqlCommand cmd = new SqlCommand(consulta, conn.conectar());
            cmd.Parameters.AddWithValue("@codigoDevolucao", codigoDevolucao ?? "");
            conn.conectar();
            SqlDataReader dr = cmd.ExecuteReader();
            if (dr.HasRows) while (dr.Read())
                {
                    produtosVenda produto = new produtosVenda();

                    float quantidade = float.Parse(dr["Quantidade"].ToString());
                    float preco = float.Parse(dr["PrecoVenda"].ToString());
                    float total = float.Parse(dr["PrecoTotal"].ToString());

                    produto.quantidade = quantidade.ToString("N2");
                    produto.precoUnitario = preco.ToString("N2");
                    produto.precoTotal = total.ToString("N2");
                    produto.nomeProduto = dr["NomeProduto"].ToString();
                    produto.codigoProduto = dr["CodProduto"].ToString();

                    listaProdutos.Add(produto);
                }
            conn.desconectar();
        }



    }
}
