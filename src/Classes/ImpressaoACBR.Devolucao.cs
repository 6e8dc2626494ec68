/*
 * Builds two customer-facing documents from database rows and shared lists that other members of
 * the class fill. impressaoDevolucaoACBR reads the product list for a return through
 * buscaProdutosDevolucao, then queries the company, the return header and the customer. It
 * composes a tagged text receipt and sends it to an ACBr PosPrinter, with an optional preview
 * dialog first. GerarPDFImpressaoVenda fills listaPagamento and listaProdutos, then queries the
 * sale, company, customer, seller and logo, lays out an A4 PDF with iTextSharp and opens it. Both
 * methods clear the shared lists before refilling them and bracket every query with
 * conn.desconectar() calls, so each reader starts from a fresh connection call.
 */
using ACBrLib.PosPrinter;
using System;
using System.Data.SqlClient;
using System.Drawing;
using System.IO;
using System.Management;
using System.Security.Cryptography.X509Certificates;
using static System.Windows.Forms.VisualStyles.VisualStyleElement.TrackBar;

namespace Principal.Classes
{
    public partial class ImpressaoACBR
    {
        /// <summary>
        /// Returns "OK" once the text has been handed to the printer, or once the preview dialog
        /// closes, even when the user declines to print. Any exception is caught and its message is
        /// returned in place of "OK", so callers must compare the result with "OK" rather than
        /// expect an exception.
        /// </summary>
        public string impressaoDevolucaoACBR(string codigoDevolucao, ACBrPosPrinter posPrinter, string terminal)
        {
            try
            {
                // listaProdutos is instance state that the product table below reads by index.
                // Clearing it first means the receipt lists only items added during this call, not
                // items left over from an earlier receipt.
                listaProdutos.Clear();

                // le os parametros do arquivo ini
                if (iniCentralizador.IniReadValue("PDV", "LINHASFINALIMPRESSAO") != "") quantidadeLinhasFinalImpressao = int.Parse(iniCentralizador.IniReadValue("PDV", "LINHASFINALIMPRESSAO"));
                // When LINHASFINALIMPRESSAO is empty, quantidadeLinhasFinalImpressao keeps
                // whatever value the field already had; a non-numeric value makes int.Parse throw,
                // and the method returns that message. CORTA_PAPEL and VISUALIZA are later
                // compared with "S" exactly, so an empty value or a lowercase "s" means no cut and
                // no preview.
                cortaPapelImpressora = iniCentralizador.IniReadValue("PDV", "CORTA_PAPEL");
                string visualizarImpressao = iniCentralizador.IniReadValue("PDV", "VISUALIZA");

                // Fills listaProdutos for this return code; each entry is later read through
                // codigoProduto, nomeProduto, quantidade, precoUnitario and precoTotal.
                buscaProdutosDevolucao(codigoDevolucao);

                string nomeEmpresa = "";
                string cnpjEmpresa = "";
                string telefoneEmpresa = "";

                conn.desconectar();
                // The company comes from parametros.CodEmpresa, the configured company, not from
                // the return row (the PDF method below uses the sale's CodEmp instead). If no row
                // matches, the three header fields stay empty and print as blank labels.
                string sql = "select Fantasia, Telefone, CNPJ from Empresa where Codigo = @codigo";
                SqlCommand consulta;
                consulta = new SqlCommand(sql, conn.conectar());
                consulta.Parameters.AddWithValue("@codigo", parametros.CodEmpresa.ToString());
                conn.conectar();
                SqlDataReader leitura;
                leitura = consulta.ExecuteReader();
                if (leitura.HasRows == true)
                {
                    // If several rows match, each Read overwrites the fields, so the last row
                    // wins; with no rows, the empty defaults remain.
                    while (leitura.Read())
                    {
                        nomeEmpresa = leitura["Fantasia"].ToString();
                        cnpjEmpresa = leitura["CNPJ"].ToString();
                        telefoneEmpresa = leitura["Telefone"].ToString();
                    }
                }
                conn.desconectar();


                string dataHora = "", usuario = "";
                float valorDevolucao = 0;
                string codigoCliente = "", nomeCliente = "";

                conn.desconectar();
                // Style 103 renders the date as day/month/year, and style 14 renders hh:mi:ss:mmm,
                // which VARCHAR(8) cuts to hh:mi:ss, giving "dd/mm/yyyy hh:mi:ss". isnull turns a
                // missing TotalDevolucao into 0, so float.Parse below never receives an empty
                // string.
                string sqlDevolucao = "select Usuario, CONVERT(VARCHAR(10), DataHora, 103) + ' ' + convert(VARCHAR(8), DataHora, 14) as DataHora, isnull(TotalDevolucao,0) TotalDevolucao, CodCliente, NomeCliente from DevolucaoC where Codigo = @codigo";
                SqlCommand consulta3;
                consulta3 = new SqlCommand(sqlDevolucao, conn.conectar());
                // A null code becomes an empty string so AddWithValue always has a value; an empty
                // code matches no return, leaving usuario, dataHora and the customer fields empty
                // and the total at zero.
                consulta3.Parameters.AddWithValue("@codigo", codigoDevolucao ?? "");
                conn.conectar();
                SqlDataReader leitura3;
                leitura3 = consulta3.ExecuteReader();
                if (leitura3.HasRows == true)
                {
                    while (leitura3.Read())
                    {
                        usuario = leitura3["Usuario"].ToString();
                        dataHora = leitura3["DataHora"].ToString();
                        // The decimal from SQL is turned into text and parsed back with the
                        // current culture on both sides, so the separator in the text always
                        // matches what float.Parse expects.
                        valorDevolucao = float.Parse(leitura3["TotalDevolucao"].ToString());
                        codigoCliente = leitura3["CodCliente"].ToString();
                        nomeCliente = leitura3["NomeCliente"].ToString();
                    }
                }
                conn.desconectar();

                // Buscar CPF do cliente para a assinatura
                string cpfCliente = "";
                string enderecoCliente = "", bairroCliente = "";
                conn.desconectar();
                // The customer key is CodCliente from the return header; when the return has no
                // customer, the key is empty, no row is found, and the address, bairro and CPF
                // lines are left out of the receipt.
                string sqlCliente = "select Cpf, Endereco, NumeroEndereco, Bairro from Cliente where Codigo = @codigo";
                SqlCommand consultaCliente;
                consultaCliente = new SqlCommand(sqlCliente, conn.conectar());
                consultaCliente.Parameters.AddWithValue("@codigo", codigoCliente);
                conn.conectar();
                SqlDataReader leituraCliente;
                leituraCliente = consultaCliente.ExecuteReader();
                if (leituraCliente.HasRows == true)
                {
                    while (leituraCliente.Read())
                    {
                        cpfCliente = leituraCliente["Cpf"].ToString();
                        // The " N. " separator is always added, so enderecoCliente is non-empty
                        // whenever a customer row exists, even when Endereco and NumeroEndereco
                        // are both empty.
                        enderecoCliente = leituraCliente["Endereco"].ToString() + " N. " + leituraCliente["NumeroEndereco"].ToString();
                        bairroCliente = leituraCliente["Bairro"].ToString();
                    }
                }
                conn.desconectar();

                // Cabeçalho do Cupom Não Fiscal (Baseado na Venda)
                string imprimir = "</linha_dupla>\n";
                // The receipt is one string of ACBr PosPrinter markup such as </linha_dupla> and
                // </linha_simples>, which the printer component interprets. Each field ends in \n
                // so it prints on its own line.
                imprimir = imprimir + "</c><n> DEVOLUÇÃO DE PRODUTOS</N>\n";
                imprimir = imprimir + "</linha_dupla>\n";
                imprimir = imprimir + "</c><n> " + nomeEmpresa + "</N>\n";
                imprimir = imprimir + "</c><n> CNPJ: " + cnpjEmpresa + "</N>\n";
                imprimir = imprimir + "</c><n> Tel: " + telefoneEmpresa + "</N>\n";
                // terminal is the caller's argument; it is not read from the return row.
                imprimir = imprimir + "</c><n> Terminal/PDV: " + terminal + "</N>\n";
                imprimir = imprimir + "</c><n> Usuário: " + usuario + "</N>\n";
                imprimir = imprimir + "</c><n> Devolução: " + codigoDevolucao + "</N>\n";
                imprimir = imprimir + "</c><n> Data Hora: " + dataHora + "</N>\n";
                imprimir = imprimir + "</c><n> Cliente: " + codigoCliente + " - " + nomeCliente + "</N>\n";
                // Because of the " N. " separator, this test only fails when no customer row was
                // found; a customer with a blank address still prints "Endereço:  N. ".
                if (!string.IsNullOrEmpty(enderecoCliente))
                {
                    imprimir = imprimir + "</c><n> Endereço: " + enderecoCliente + "</N>\n";
                    imprimir = imprimir + "</c><n> Bairro: " + bairroCliente + "</N>\n";
                }

                // linha
                imprimir = imprimir + "</linha_dupla>\n";

                // Tabela de Produtos
                imprimir = imprimir + "</c><n> PRODUTOS DEVOLVIDOS</N>\n";
                imprimir = imprimir + "</linha_dupla>\n";
                imprimir = imprimir + "</c><n> Descrição         Quant     VLUnit     VLTotal</N>\n";
                imprimir = imprimir + "</linha_simples>\n";


                // Each item takes two printed lines: "code-name" first, then quantity, unit price
                // and total, printed as the list stores them with no number formatting applied
                // here.
                for (int i = 0; i < listaProdutos.Count; i++)
                {
                    imprimir = imprimir + "</fn> " + listaProdutos[i].codigoProduto + "-" + listaProdutos[i].nomeProduto + "\n";
                    imprimir = imprimir + "</fn>           " + listaProdutos[i].quantidade;
                    imprimir = imprimir + "</fn>     R$ " + listaProdutos[i].precoUnitario;
                    imprimir = imprimir + "</fn>     R$ " + listaProdutos[i].precoTotal + "\n";
                }

                // The total printed next is TotalDevolucao from the return header (0 when null),
                // not the sum of listaProdutos. N2 gives two decimals with the current culture's
                // separators.
                imprimir = imprimir + "</linha_simples>\n";

                // Totais
                imprimir = imprimir + "</c><n> TOTAL DEVOLUÇÃO: R$ " + valorDevolucao.ToString("N2") + "</N>\n";



                // Espaço para assinatura
                imprimir = imprimir + "</linha_simples>\n";
                imprimir = imprimir + "\n</c><n> Assinatura:_______________________________\n";

                // The customer code and name are repeated under the signature line; when no
                // customer is set, this prints just " - ".
                imprimir = imprimir + "</c><n> " + codigoCliente + " - " + nomeCliente + "\n"; 

                // The CPF/CNPJ line appears only when the customer row had a non-empty Cpf.
                if (!string.IsNullOrEmpty(cpfCliente))
                    imprimir = imprimir + "</c><n> CPF/CNPJ: " + cpfCliente + "\n";

                imprimir = imprimir + "\n</c><n> **Este não é documento fiscal**\n";

                imprimir = imprimir + "</c><n> **OBRIGADO PELA PREFERÊNCIA***\n";



                // fim
                for (int i = 0; i < quantidadeLinhasFinalImpressao; i++)
                {
                    // Appends one \n per configured line; for example, a value of 4 adds four
                    // blank lines after the thank-you text, and zero or a negative value adds
                    // none.
                    imprimir = imprimir + "\n";
                }
               

               

                // With preview on, VisualizarImpressao receives the full text and is shown
                // modally. Printing happens only if its imprimir flag is true after the dialog
                // closes.
                if (visualizarImpressao == "S")
                {
                    Aplicacoes.VisualizarImpressao app = new Aplicacoes.VisualizarImpressao(imprimir);
                    app.ShowDialog();

                    if (app.imprimir == true)
                    {
                        // This call and the optional cut also appear in the else branch, so a
                        // change to the print arguments or to the cut rule must be made in both
                        // places.
                        posPrinter.Imprimir(imprimir, false, true, true, 1);
                        // The cut is sent as a separate tagged line after the receipt text, and
                        // only when CORTA_PAPEL is exactly "S".
                        if (cortaPapelImpressora == "S") posPrinter.ImprimirLinha("</corte_total>");

                    }
                }
                else
                {
                    posPrinter.Imprimir(imprimir, false, true, true, 1);
                    if (cortaPapelImpressora == "S") posPrinter.ImprimirLinha("</corte_total>");
                }
                return "OK";
            }
            catch (Exception e)
            {
                // Failures from the ini values, the queries, parsing or the printer all end here,
                // and the message text becomes the return value.
                string razao = e.Message;
                return razao;
            }
        }



        /// <summary>
        /// Writes the sale to a fixed path, replacing any earlier file, then opens it. A failure to
        /// write the PDF, such as the file being locked by a viewer that still has the previous PDF
        /// open, is shown; a failure to open the viewer is ignored.
        /// </summary>
        public void GerarPDFImpressaoVenda(string codigoVenda)
        {
            // Any failure in loading or layout reaches the outer catch, which shows the message in
            // a message box; the method returns nothing either way.
            try
            {
                // Limpar listas antes de carregar novos dados
                listaPagamento.Clear();
                // Both shared lists are emptied before buscaPagamentoVenda and buscaProdutos
                // refill them, so the PDF holds only this sale's payments and items.
                listaProdutos.Clear();

                // Carrega pagamentos e produtos
                buscaPagamentoVenda(codigoVenda);
                // listaPagamento must be filled before the crediário check below, which reads it
                // to pick the invoice customer and decide whether to add a signature block.
                buscaProdutos(codigoVenda);

                // Caminho do arquivo
                string arquivoDestino = @"C:\ObvaNo\VendaA4.pdf";

                // Configurar Documento
                iTextSharp.text.Document document = new iTextSharp.text.Document(iTextSharp.text.PageSize.A4, 25, 25, 20, 20);

                // Usar FileStream para abrir o arquivo para escrita
                using (FileStream fs = new FileStream(arquivoDestino, FileMode.Create))
                {
                    // GetInstance ties the document to the FileStream; it must run before
                    // document.Open, and nothing reaches the file until content is added.
                    iTextSharp.text.pdf.PdfWriter writer = iTextSharp.text.pdf.PdfWriter.GetInstance(document, fs);

                    // Elements can only be added after Open; document.Close near the end must run
                    // inside this using block, before the stream is disposed.
                    document.Open();

                    // Definições de Fontes
                    iTextSharp.text.Font fonteNormal = iTextSharp.text.FontFactory.GetFont("Helvetica", 8);
                    // Three fonts are used throughout: 8-point Helvetica for body text, 9-point
                    // bold for section headings and 7-point for the receipt strip and the
                    // signature text.
                    iTextSharp.text.Font fonteNegrito = iTextSharp.text.FontFactory.GetFont("Helvetica-Bold", 9);
                    iTextSharp.text.Font fonteLinhaInfo = iTextSharp.text.FontFactory.GetFont("Helvetica", 7);

                    // Variáveis para Dados da Venda
                    string terminal = "", dataHora = "", observacao = "", usuario = "", empEndereco = "", empBairro = "", empCid = "", empCNPJ = "", empFant = "", empTel = "";
                    string codEmpresa = "", codVendedor = "", codigoCliente = "", nomeClienteVenda = "";
                    float subTotal = 0, totalVenda = 0, acrescimo = 0, desconto = 0, troco = 0;

                    // 1. Buscar Dados da Venda
                    conn.desconectar();
                    // Style 103 plus style 14 cut to eight characters gives "dd/mm/yyyy hh:mi:ss",
                    // and the receipt strip later relies on this layout. isnull turns missing
                    // money fields and CodVendedor into 0, so the parses never see empty text.
                    string sqlVenda = "select Codigo, Terminal, Usuario, isnull(Troco,0) Troco, CONVERT(VARCHAR(10), DataHora, 103) + ' '  + convert(VARCHAR(8), DataHora, 14) as DataHora, isnull(SubTotal,0) SubTotal, isnull(Desconto,0) Desconto, isnull(TotalVenda,0) TotalVenda, isnull(Acrescimo,0) Acrescimo, Observacao, CodEmp, isnull(CodVendedor,0) CodVendedor, CodCliente, NomeCliente from VendaC where Codigo = @codigo";
                    SqlCommand consultaV = new SqlCommand(sqlVenda, conn.conectar());
                    // A null sale code becomes an empty string; it matches no sale, leaving every
                    // sale field at its empty or zero default.
                    consultaV.Parameters.AddWithValue("@codigo", codigoVenda ?? "");
                    conn.conectar();
                    SqlDataReader leituraV = consultaV.ExecuteReader();
                    if (leituraV.HasRows)
                    {
                        while (leituraV.Read())
                        {
                            subTotal = float.Parse(leituraV["SubTotal"].ToString());
                            totalVenda = float.Parse(leituraV["TotalVenda"].ToString());
                            acrescimo = float.Parse(leituraV["Acrescimo"].ToString());
                            desconto = float.Parse(leituraV["Desconto"].ToString());
                            troco = float.Parse(leituraV["Troco"].ToString());
                            dataHora = leituraV["DataHora"].ToString();
                            terminal = leituraV["Terminal"].ToString();
                            observacao = leituraV["Observacao"].ToString();
                            usuario = leituraV["Usuario"].ToString();
                            codEmpresa = leituraV["CodEmp"].ToString();
                            codVendedor = leituraV["CodVendedor"].ToString(); // Captura Vendedor
                            codigoCliente = leituraV["CodCliente"].ToString();
                            nomeClienteVenda = leituraV["NomeCliente"].ToString();
                        }
                    }
                    conn.desconectar();

                    // 2. Dados da Empresa
                    conn.desconectar();
                    // The company here comes from the sale's CodEmp, so a sale from another
                    // company shows that company's name, CNPJ and address.
                    string sqlEmp = "select Fantasia, Telefone, CNPJ, Endereco, Bairro, Cidade from Empresa where Codigo = @codigo";
                    SqlCommand consultaE = new SqlCommand(sqlEmp, conn.conectar());
                    consultaE.Parameters.AddWithValue("@codigo", codEmpresa);
                    conn.conectar();
                    SqlDataReader leituraE = consultaE.ExecuteReader();
                    if (leituraE.HasRows)
                    {
                        while (leituraE.Read())
                        {
                            empFant = leituraE["Fantasia"].ToString();
                            empCNPJ = leituraE["CNPJ"].ToString();
                            empTel = leituraE["Telefone"].ToString();
                            empEndereco = leituraE["Endereco"].ToString();
                            empBairro = leituraE["Bairro"].ToString();
                            empCid = leituraE["Cidade"].ToString();
                        }
                    }
                    conn.desconectar();

                    // 3. Dados do Cliente (Define Cliente Fatura)
                    string codigoClienteFatura = codigoCliente;
                    string nomeClienteFatura = nomeClienteVenda;
                    bool vendaCrediario = false;

                    // Verifica Crediário na lista de pagamento para sobrescrever o cliente
                    if (listaPagamento.Count > 0)
                    {
                        for (int i = 0; i < listaPagamento.Count; i++)
                        {
                            // Any CRD entry replaces the sale's customer with the payment's
                            // customer; with several CRD entries, the last one in the list wins.
                            // vendaCrediario then turns on the signature block at the end of the
                            // PDF.
                            if (listaPagamento[i].tipoPagamento == "CRD")
                            {
                                codigoClienteFatura = listaPagamento[i].codCliente;
                                nomeClienteFatura = listaPagamento[i].nomeCliente;
                                vendaCrediario = true;
                            }
                        }
                    }
                    conn.desconectar();

                    // Busca detalhes do cliente
                    string nomeCliente = "", cpfCliente = "", enderecoCliente = "", bairroCliente = "", cidadeCliente = "", celularCliente = "", cepCliente = "", apelidoCliente = "";
                    // The left join keeps customers with no city; cid.Nome is then null and
                    // becomes an empty Cidade, which hides the Cidade line.
                    string sqlCli = "select cli.Codigo, cli.Apelido, cli.Nome, Cpf, Endereco, cli.CEP, NumeroEndereco, Bairro, Celular, cid.Nome Cidade from Cliente cli left join Cidade cid on cid.Codigo = cli.CodCidade where cli.Codigo = @codigo";
                    SqlCommand consultaC = new SqlCommand(sqlCli, conn.conectar());
                    // A null invoice code is passed as DBNull, which matches no customer, so every
                    // customer field stays empty.
                    consultaC.Parameters.AddWithValue("@codigo", (object)codigoClienteFatura ?? DBNull.Value);
                    conn.conectar();
                    SqlDataReader leituraC = consultaC.ExecuteReader();
                    if (leituraC.HasRows)
                    {
                        while (leituraC.Read())
                        {
                            nomeCliente = leituraC["Nome"].ToString();
                            cpfCliente = leituraC["Cpf"].ToString();
                            // As with the receipt, the " N° " separator makes the address
                            // non-empty whenever a customer row exists, so the Endereço line
                            // prints for every found customer.
                            enderecoCliente = leituraC["Endereco"].ToString() + " N° " + leituraC["NumeroEndereco"].ToString();
                            bairroCliente = leituraC["Bairro"].ToString();
                            cidadeCliente = leituraC["Cidade"].ToString();
                            celularCliente = leituraC["Celular"].ToString();
                            cepCliente = leituraC["CEP"].ToString();
                            apelidoCliente = leituraC["Apelido"].ToString();
                        }
                    }
                    conn.desconectar();


                    string nomeVendedor = "";
                    // isnull in the sale query turns a missing seller into "0", which skips the
                    // lookup. When no sale row is found, codVendedor is still "", so the lookup
                    // runs with an empty code.
                    if (codVendedor != "0")
                    {
                        // Busca nome do vendedor usando variáveis locais

                        nomeVendedor = campo.buscaCampoTabela("Nome", "Vendedor", codVendedor);

                    }


                    // ==========================
                    // CONSTRUÇÃO DO PDF
                    // ==========================

                    // --- CABEÇALHO ESTILO RECIBO ---
                    // Tabela 1: Texto "RECEBEMOS DE..."
                    iTextSharp.text.pdf.PdfPTable tabReciboTexto = new iTextSharp.text.pdf.PdfPTable(1);
                    tabReciboTexto.WidthPercentage = 100;

                    // The strip uses nomeCliente from the customer lookup, not the sale's
                    // NomeCliente. Substring(0, 10) keeps the dd/mm/yyyy part; when no sale was
                    // found, dataHora is "", Substring throws, and the outer catch shows the
                    // message after the file has already been truncated by FileMode.Create.
                    iTextSharp.text.pdf.PdfPCell cellReciboTxt = new iTextSharp.text.pdf.PdfPCell(new iTextSharp.text.Phrase(
                        "RECEBEMOS DE " + empFant.ToUpper() + " OS PRODUTOS CONSTANTES DA NOTA INDICADA ABAIXO\n" +
                        "CLIENTE: " + nomeCliente.ToUpper() + " - " + cpfCliente + "\n" +
                        "EMISSÃO: " + dataHora.Substring(0, 10) + " - VALOR TOTAL: R$ " + totalVenda.ToString("N2") + " - PEDIDO Nº: " + codigoVenda + "\n" +
                        "DATA DE RECEBIMENTO: ____/____/____  ASSINATURA: _________________________________", fonteLinhaInfo));

                    // The strip has a fixed height of 45 points, so it does not grow when the
                    // company or customer name is long.
                    cellReciboTxt.FixedHeight = 45;
                    cellReciboTxt.HorizontalAlignment = iTextSharp.text.Element.ALIGN_LEFT;
                    cellReciboTxt.Padding = 5;

                    tabReciboTexto.AddCell(cellReciboTxt);
                    document.Add(tabReciboTexto);

                    document.Add(new iTextSharp.text.Paragraph(" "));
                    // The arguments are line width 1, 100 percent of the page width, black,
                    // centred and a vertical offset of -5. LineWidth is then set to 0.5, so the
                    // thinner line is the one drawn.
                    iTextSharp.text.pdf.draw.LineSeparator lineRecibo = new iTextSharp.text.pdf.draw.LineSeparator(1f, 100f, iTextSharp.text.BaseColor.Black, iTextSharp.text.Element.ALIGN_CENTER, -5);
                    lineRecibo.LineWidth = 0.5f;
                    document.Add(new iTextSharp.text.Chunk(lineRecibo));
                    document.Add(new iTextSharp.text.Paragraph(" "));

                    // Tabela 2: Logo e Dados da Empresa (Horizontal)
                    iTextSharp.text.pdf.PdfPTable tabHeader = new iTextSharp.text.pdf.PdfPTable(2);
                    tabHeader.WidthPercentage = 100;
                    // Relative widths: the logo takes a fifth of the page width and the company
                    // block takes the rest.
                    tabHeader.SetWidths(new float[] { 20f, 80f });

                    // Célula da Logo
                    iTextSharp.text.pdf.PdfPCell cellLogo = new iTextSharp.text.pdf.PdfPCell();
                    cellLogo.Border = 0;
                    cellLogo.HorizontalAlignment = iTextSharp.text.Element.ALIGN_CENTER;
                    cellLogo.VerticalAlignment = iTextSharp.text.Element.ALIGN_MIDDLE;

                    // Tenta carregar a imagem do banco de dados
                    try
                    {
                        // The logo has its own try block, so a missing, unreadable or non-binary
                        // logo only leaves the logo cell empty while the rest of the PDF is still
                        // built.
                        conn.desconectar();
                        string sqlLogo = "select Logo from Empresa where Codigo = @codigo";
                        SqlCommand cmdLogo = new SqlCommand(sqlLogo, conn.conectar());
                        cmdLogo.Parameters.AddWithValue("@codigo", codEmpresa);
                        conn.conectar();
                        SqlDataReader drLogo = cmdLogo.ExecuteReader();
                        // Only the first row is read; HasRows && Read skips the block when the
                        // company has no row.
                        if (drLogo.HasRows && drLogo.Read())
                        {
                            if (drLogo["Logo"] != System.DBNull.Value && drLogo["Logo"].ToString() != "")
                            {
                                // The cast requires the Logo column to hold binary data; any other
                                // type throws and falls to the catch below.
                                byte[] imgBytes = (byte[])drLogo["Logo"];
                                iTextSharp.text.Image logo = iTextSharp.text.Image.GetInstance(imgBytes);

                                // Ajusta tamanho da logo
                                float maxWidth = 80;
                                float maxHeight = 60;

                                // Scaling keeps the aspect ratio and fits the logo inside 80 by
                                // 60. For example, a 160 by 60 logo gives scaleX 0.5 and scaleY 1,
                                // the smaller factor 0.5 is used, and the logo becomes 80 by 30.
                                // Logos already within both limits are left at their own size.
                                if (logo.Width > maxWidth || logo.Height > maxHeight)
                                {
                                    float scaleX = maxWidth / logo.Width;
                                    float scaleY = maxHeight / logo.Height;
                                    float scale = Math.Min(scaleX, scaleY);
                                    logo.ScaleAbsolute(logo.Width * scale, logo.Height * scale);
                                }
                                cellLogo.AddElement(logo);
                            }
                        }
                        conn.desconectar();
                    }
                    catch (Exception ex)
                    {
                        // Closes the connection even when the logo read fails partway through.
                        conn.desconectar();
                    }

                    tabHeader.AddCell(cellLogo);

                    // Célula Dados da Empresa
                    iTextSharp.text.pdf.PdfPCell cellEmpresa = new iTextSharp.text.pdf.PdfPCell();
                    cellEmpresa.Border = 0;
                    cellEmpresa.HorizontalAlignment = iTextSharp.text.Element.ALIGN_CENTER;
                    cellEmpresa.VerticalAlignment = iTextSharp.text.Element.ALIGN_MIDDLE;

                    // The company name is set in 14-point bold, left-aligned inside the cell.
                    iTextSharp.text.Paragraph pNomeEmp = new iTextSharp.text.Paragraph(empFant, iTextSharp.text.FontFactory.GetFont("Helvetica-Bold", 14));
                    pNomeEmp.Alignment = iTextSharp.text.Element.ALIGN_LEFT;
                    cellEmpresa.AddElement(pNomeEmp);

                    // CNPJ and phone are added only when present, but the address line is always
                    // added, so missing data still prints " - ".
                    if (!string.IsNullOrEmpty(empCNPJ))
                    {
                        iTextSharp.text.Paragraph pCnpj = new iTextSharp.text.Paragraph("CNPJ: " + empCNPJ, fonteNormal);
                        pCnpj.Alignment = iTextSharp.text.Element.ALIGN_LEFT;
                        cellEmpresa.AddElement(pCnpj);
                    }

                    iTextSharp.text.Paragraph pEnd = new iTextSharp.text.Paragraph(empEndereco + " - " + empCid, fonteNormal);
                    pEnd.Alignment = iTextSharp.text.Element.ALIGN_LEFT;
                    cellEmpresa.AddElement(pEnd);

                    if (!string.IsNullOrEmpty(empTel))
                    {
                        iTextSharp.text.Paragraph pTel = new iTextSharp.text.Paragraph("Tel: " + empTel, fonteNormal);
                        pTel.Alignment = iTextSharp.text.Element.ALIGN_LEFT;
                        cellEmpresa.AddElement(pTel);
                    }

                    tabHeader.AddCell(cellEmpresa);

                    // Adiciona cabeçalho ao documento
                    document.Add(tabHeader);
                    document.Add(new iTextSharp.text.Paragraph(" "));

                    // --- DADOS DO CLIENTE E VENDA ---
                    iTextSharp.text.pdf.PdfPTable tabDados = new iTextSharp.text.pdf.PdfPTable(2);
                    tabDados.WidthPercentage = 100;
                    // Relative widths of 60 and 40 put the customer block on the left and the sale
                    // block on the right.
                    tabDados.SetWidths(new float[] { 60f, 40f });

                    // Coluna Esquerda: Dados do Cliente
                    iTextSharp.text.pdf.PdfPCell cellCli = new iTextSharp.text.pdf.PdfPCell();
                    cellCli.Padding = 5;
                    cellCli.AddElement(new iTextSharp.text.Paragraph("DADOS DO CLIENTE", fonteNegrito));
                    // Nome and Fantasia are always printed, even empty, while the address, bairro,
                    // city, CEP and celular lines appear only when the field has a value.
                    cellCli.AddElement(new iTextSharp.text.Paragraph("Nome: " + nomeCliente, fonteNormal));
                    cellCli.AddElement(new iTextSharp.text.Paragraph("Fantasia: " + apelidoCliente, fonteNormal));
                    if (!string.IsNullOrEmpty(enderecoCliente)) cellCli.AddElement(new iTextSharp.text.Paragraph("Endereço: " + enderecoCliente, fonteNormal));
                    if (!string.IsNullOrEmpty(bairroCliente)) cellCli.AddElement(new iTextSharp.text.Paragraph("Bairro: " + bairroCliente, fonteNormal));
                    if (!string.IsNullOrEmpty(cidadeCliente)) cellCli.AddElement(new iTextSharp.text.Paragraph("Cidade: " + cidadeCliente, fonteNormal));
                    if (!string.IsNullOrEmpty(cepCliente)) cellCli.AddElement(new iTextSharp.text.Paragraph("CEP: " + cepCliente, fonteNormal));
                    if (!string.IsNullOrEmpty(celularCliente)) cellCli.AddElement(new iTextSharp.text.Paragraph("Celular: " + celularCliente, fonteNormal));

                    // Coluna Direita: Detalhes Venda
                    iTextSharp.text.pdf.PdfPCell cellVenda = new iTextSharp.text.pdf.PdfPCell();
                    cellVenda.Padding = 5;
                    cellVenda.AddElement(new iTextSharp.text.Paragraph("DADOS DA VENDA", fonteNegrito));
                    cellVenda.AddElement(new iTextSharp.text.Paragraph("Terminal: " + terminal, fonteNormal));
                    cellVenda.AddElement(new iTextSharp.text.Paragraph("Data: " + dataHora, fonteNormal));
                    cellVenda.AddElement(new iTextSharp.text.Paragraph("Pedido: " + codigoVenda, fonteNormal));
                    cellVenda.AddElement(new iTextSharp.text.Paragraph("Usuário: " + usuario, fonteNormal));
                    // The Vendedor line is shown only when the lookup returned a non-empty name.
                    if (!string.IsNullOrEmpty(nomeVendedor)) cellVenda.AddElement(new iTextSharp.text.Paragraph("Vendedor: " + nomeVendedor, fonteNormal));

                    tabDados.AddCell(cellCli);
                    tabDados.AddCell(cellVenda);
                    document.Add(tabDados);
                    document.Add(new iTextSharp.text.Paragraph(" "));

                    // --- TABELA DE PRODUTOS ---
                    iTextSharp.text.pdf.PdfPTable tabProdutos = new iTextSharp.text.pdf.PdfPTable(6);
                    tabProdutos.WidthPercentage = 100;
                    // Six relative widths match the six headers. AddCell fills cells left to right
                    // and wraps rows, so each item must add exactly six cells or every later cell
                    // shifts into the wrong column.
                    tabProdutos.SetWidths(new float[] { 8f, 40f, 8f, 12f, 10f, 12f });

                    // Cabeçalho Tabela
                    string[] headers = { "Cód", "Produto", "Un", "Vl. Unit", "Qtd", "Total" };
                    // The header row is shaded light grey (240, 240, 240) and centred.
                    foreach (string h in headers)
                    {
                        iTextSharp.text.pdf.PdfPCell cellHead = new iTextSharp.text.pdf.PdfPCell(new iTextSharp.text.Phrase(h, fonteNegrito));
                        cellHead.HorizontalAlignment = iTextSharp.text.Element.ALIGN_CENTER;
                        cellHead.BackgroundColor = new iTextSharp.text.BaseColor(240, 240, 240);
                        cellHead.Padding = 5;
                        tabProdutos.AddCell(cellHead);
                    }

                    // Itens
                    for (int i = 0; i < listaProdutos.Count; i++)
                    {
                        // Busca Unidade
                        string unidade = campo.buscaCampoTabela("Unidade", "Produto", listaProdutos[i].codigoProduto);
                       
                        // Cells go in header order: Cód, Produto, Un, Vl. Unit, Qtd, Total.
                        // Quantity follows unit price here, while the thermal receipt prints
                        // quantity first.
                        tabProdutos.AddCell(new iTextSharp.text.pdf.PdfPCell(new iTextSharp.text.Phrase(listaProdutos[i].codigoProduto, fonteNormal)) { HorizontalAlignment = iTextSharp.text.Element.ALIGN_CENTER, Padding = 5 });
                        tabProdutos.AddCell(new iTextSharp.text.pdf.PdfPCell(new iTextSharp.text.Phrase(listaProdutos[i].nomeProduto, fonteNormal)) { Padding = 5 });
                        tabProdutos.AddCell(new iTextSharp.text.pdf.PdfPCell(new iTextSharp.text.Phrase(unidade, fonteNormal)) { HorizontalAlignment = iTextSharp.text.Element.ALIGN_CENTER, Padding = 5 });
                        // Unit price and total are printed as the list stores them, with "R$ " in
                        // front and no N2 formatting.
                        tabProdutos.AddCell(new iTextSharp.text.pdf.PdfPCell(new iTextSharp.text.Phrase("R$ " + listaProdutos[i].precoUnitario, fonteNormal)) { HorizontalAlignment = iTextSharp.text.Element.ALIGN_RIGHT, Padding = 5 });
                        tabProdutos.AddCell(new iTextSharp.text.pdf.PdfPCell(new iTextSharp.text.Phrase(listaProdutos[i].quantidade, fonteNormal)) { HorizontalAlignment = iTextSharp.text.Element.ALIGN_CENTER, Padding = 5 });
                        tabProdutos.AddCell(new iTextSharp.text.pdf.PdfPCell(new iTextSharp.text.Phrase("R$ " + listaProdutos[i].precoTotal, fonteNormal)) { HorizontalAlignment = iTextSharp.text.Element.ALIGN_RIGHT, Padding = 5 });
                    }

                    document.Add(tabProdutos);
                    document.Add(new iTextSharp.text.Paragraph(" "));


                    // --- OBSERVAÇÕES E TOTAIS ---
                    iTextSharp.text.pdf.PdfPTable tabRodape = new iTextSharp.text.pdf.PdfPTable(2);
                    tabRodape.WidthPercentage = 100;
                    // Relative widths of 60 and 40 put observations on the left and values on the
                    // right, matching the customer and sale block above.
                    tabRodape.SetWidths(new float[] { 60f, 40f });

                    // Esquerda: Observações
                    iTextSharp.text.pdf.PdfPCell cellObs = new iTextSharp.text.pdf.PdfPCell();
                    cellObs.Padding = 5;
                    cellObs.AddElement(new iTextSharp.text.Paragraph("Observações:", fonteNegrito));
                    // The observation text is added only when present; the cell's FixedHeight of
                    // 60 keeps it from growing, so long observations do not get more room.
                    if (!string.IsNullOrEmpty(observacao))
                    {

                        cellObs.AddElement(new iTextSharp.text.Paragraph(observacao, fonteNormal));
                    }
                    // Altura fixa
                    cellObs.FixedHeight = 60;

                    // Direita: Valores
                    iTextSharp.text.pdf.PdfPCell cellVal = new iTextSharp.text.pdf.PdfPCell();
                    cellVal.Padding = 5;
                    cellVal.AddElement(new iTextSharp.text.Paragraph("Subtotal: R$ " + subTotal.ToString("N2"), fonteNormal));
                    // Only one adjustment line is shown: Acréscimo when it is positive, otherwise
                    // Desconto, even when the discount is zero. For example, acrescimo 0 and
                    // desconto 5 print a Desconto line with 5 shown to two decimals.
                    if (acrescimo > 0) cellVal.AddElement(new iTextSharp.text.Paragraph("Acréscimo: R$ " + acrescimo.ToString("N2"), fonteNormal));
                    else cellVal.AddElement(new iTextSharp.text.Paragraph("Desconto: R$ " + desconto.ToString("N2"), fonteNormal));

                    cellVal.AddElement(new iTextSharp.text.Paragraph(" ", fonteNormal)); // Espaço
                    // The total is the sale's TotalVenda, set in 12-point bold, not a sum of the
                    // item rows.
                    cellVal.AddElement(new iTextSharp.text.Paragraph("TOTAL: R$ " + totalVenda.ToString("N2"), iTextSharp.text.FontFactory.GetFont("Helvetica-Bold", 12)));

                    tabRodape.AddCell(cellObs);
                    tabRodape.AddCell(cellVal);
                    document.Add(tabRodape);
                    document.Add(new iTextSharp.text.Paragraph(" "));

                    // --- FORMA DE PAGAMENTO (Estilo Lista Simplificada A4) ---
                    if (listaPagamento != null && listaPagamento.Count > 0)
                    {
                        // The payment section is added only when listaPagamento has at least one
                        // entry.
                        document.Add(new iTextSharp.text.Paragraph("FORMA DE PAGAMENTO", fonteNegrito));
                        document.Add(new iTextSharp.text.Paragraph(" "));

                        iTextSharp.text.pdf.PdfPTable tabPag = new iTextSharp.text.pdf.PdfPTable(3);
                        tabPag.WidthPercentage = 100;
                        // Three roughly equal columns: Parcela, Vencimento and Valor.
                        tabPag.SetWidths(new float[] { 33f, 33f, 34f });

                        // Cabeçalho Pagamento
                        string[] headPag = { "Parcela", "Vencimento", "Valor" };
                        foreach (string h in headPag)
                        {
                            iTextSharp.text.pdf.PdfPCell c = new iTextSharp.text.pdf.PdfPCell(new iTextSharp.text.Phrase(h, fonteNegrito));
                            c.HorizontalAlignment = iTextSharp.text.Element.ALIGN_CENTER;
                            c.BackgroundColor = new iTextSharp.text.BaseColor(240, 240, 240);
                            c.Padding = 5;
                            tabPag.AddCell(c);
                        }

                        for (int i = 0; i < listaPagamento.Count; i++)
                        {


                            string desc = "";
                            switch (listaPagamento[i].tipoPagamento)
                            {
                                case "DIN": desc = "Dinheiro"; break;
                                case "CRD": desc = "Crediário"; break;
                                case "CRC": desc = "Cartão"; break;
                                case "PIX": desc = "PIX"; break;
                                case "CHV": desc = "Cheque à Vista"; break;
                                case "CHP": desc = "Cheque à Prazo"; break;
                                default: desc = listaPagamento[i].tipoPagamento; break;
                            }
                            // Parcela shows position over count across every payment entry,
                            // whatever its type; the third of four entries prints "3/4".
                            tabPag.AddCell(new iTextSharp.text.pdf.PdfPCell(new iTextSharp.text.Phrase((i + 1).ToString() + "/" + listaPagamento.Count.ToString(), fonteNormal)) { HorizontalAlignment = iTextSharp.text.Element.ALIGN_CENTER, Padding = 5 }); 
                            // The due date and amount are printed exactly as the list stores them,
                            // with "R$ " added before the amount.
                            tabPag.AddCell(new iTextSharp.text.pdf.PdfPCell(new iTextSharp.text.Phrase(listaPagamento[i].dataVencimento, fonteNormal)) { HorizontalAlignment = iTextSharp.text.Element.ALIGN_CENTER, Padding = 5 }); 
                            tabPag.AddCell(new iTextSharp.text.pdf.PdfPCell(new iTextSharp.text.Phrase("R$ " + listaPagamento[i].valorPago, fonteNormal)) { HorizontalAlignment = iTextSharp.text.Element.ALIGN_RIGHT, Padding = 5 });
                        }
                        document.Add(tabPag);
                        document.Add(new iTextSharp.text.Paragraph("\n"));
                    }

                    // --- ASSINATURA EM CASO DE CRÉDIÁRIO ---
                    if (vendaCrediario)
                    {
                        // The signature block is added only when a CRD payment was found. It pairs
                        // the invoice customer code with the name from the customer lookup.
                        iTextSharp.text.pdf.PdfPTable tabAss = new iTextSharp.text.pdf.PdfPTable(1);
                        tabAss.WidthPercentage = 100;
                        iTextSharp.text.pdf.PdfPCell cellAss = new iTextSharp.text.pdf.PdfPCell();
                        cellAss.Border = 0;
                        cellAss.AddElement(new iTextSharp.text.Paragraph("Declaro que recebi as mercadorias/serviços descritos neste documento.", fonteLinhaInfo));
                        cellAss.AddElement(new iTextSharp.text.Paragraph("\n"));
                        cellAss.AddElement(new iTextSharp.text.Paragraph("_________________________________________________", fonteNormal));
                        cellAss.AddElement(new iTextSharp.text.Paragraph("Assinatura do Cliente", fonteLinhaInfo));
                        cellAss.AddElement(new iTextSharp.text.Paragraph(codigoClienteFatura + " - " + nomeCliente, fonteLinhaInfo));
                        if (!string.IsNullOrEmpty(cpfCliente)) cellAss.AddElement(new iTextSharp.text.Paragraph("CPF/CNPJ: " + cpfCliente, fonteLinhaInfo));
                        cellAss.HorizontalAlignment = iTextSharp.text.Element.ALIGN_CENTER;
                        tabAss.AddCell(cellAss);
                        document.Add(tabAss);
                    }

                    // Close writes the rest of the PDF to the stream; the using block then
                    // disposes the stream, so the file is complete before Process.Start opens it.
                    document.Close();
                }

                // Abrir o arquivo
                System.Threading.Thread.Sleep(100); // Pequena pausa para garantir que o arquivo foi fechado pelo iTextSharp
                try
                {
                    // Process.Start with a file path opens it with the application associated with
                    // .pdf files.
                    System.Diagnostics.Process.Start(arquivoDestino);
                }
                catch (Exception ex)
                {
                }
            }
            catch (Exception ex)
            {
                // Any failure outside the logo and viewer blocks ends here; the message is shown
                // and no exception leaves the method.
                System.Windows.Forms.MessageBox.Show(ex.Message);
            }
        }
    }
}
