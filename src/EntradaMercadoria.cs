/*
 * Turns the items of an imported invoice XML into rows of the goods-entry grid, one queued item at
 * a time. ProcessarProximoItemXml drives the queue and hands each item to geraprodutosNovo. That
 * method folds ST, FCP and IPI into the unit cost, then looks the product up by the supplier's
 * item code, then by barcode, and otherwise opens a link-or-register dialog. A found or linked
 * product goes to insereitemgrid, and a split kit goes to ProcessarKitEntradaXml. The returned
 * ResultadoProcessamentoProduto tells the queue whether to drop, retry, defer or abandon the item.
 * The methods share the connection conn, the command comando, the global parametros values set by
 * dialogs, and the flag continuaimportando, which a cancel turns off to stop the queue.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
namespace Principal
{
    public partial class EntradaMercadoria : Form
    {
        //  Inserir um item
        private ResultadoProcessamentoProduto geraprodutosNovo(string custoNota, string quantidadeNota,
            string descontoNota, string unidadeNota, string nomeprodutoNota,
            string codigoprodutoNota, string codigodebarraNota, string ncmNota, string codigonovofornecedor,
            string novonomefornecedor, string outrasdepesas, string cfop, string icmsST,
            decimal quantidadeCompradaItens, string ncmXML, string ipi, string outrasDespesas,
            string icmsSTItem, string ipiItem, decimal baseIPI, decimal valorIPI, decimal baseICMS, decimal valorICMS,
            string cst, string totalProduto, string fundoCombatePobresa,
            bool permitirPular,
            bool ignorarBuscaPorEan = false)
        {
            // Any exception from parsing, queries or dialogs lands in the catch at the end, which
            // shows the message, clears the screen, stops the import and returns Cancelado. So a
            // zero quantity or a non-numeric string ends the whole import, not only this item.
            try
            {
                // nota
                decimal custoNotaDecimal = Convert.ToDecimal(custoNota, CultureInfo.InvariantCulture);

                // Invariant culture reads the XML numbers with a dot as the decimal separator, so
                // "2.5000" is 2.5 whatever the machine's regional settings are.
                decimal quantidadeNotaDecimal = Convert.ToDecimal(quantidadeNota, CultureInfo.InvariantCulture);

                // insere o icms ST por item
                decimal icmsSt = Convert.ToDecimal(icmsSTItem, CultureInfo.InvariantCulture);
                // The FCP value is parsed here but is only joined to the ST value after the item
                // total below has been built.
                decimal valorfundp = Convert.ToDecimal(fundoCombatePobresa, CultureInfo.InvariantCulture);

                // insere o IPI por item
                decimal IPItem = Convert.ToDecimal(ipiItem, CultureInfo.InvariantCulture);

                // insere o valor do total do produto
                decimal totalNoItem = Convert.ToDecimal(totalProduto, CultureInfo.InvariantCulture);

                // insere o desconto caso haja
                decimal descontoItemdecimal = Convert.ToDecimal(descontoNota, CultureInfo.InvariantCulture);

                // Each amount is applied only when positive, so zero or negative values leave the
                // total alone. Example: totalProduto 20, ST 4, IPI 2 and discount 1 give 20 + 4 +
                // 2 - 1 = 25.
                if (icmsSt > 0)
                    totalNoItem = totalNoItem + icmsSt;
                if (IPItem > 0)
                    totalNoItem = totalNoItem + IPItem;
                if (descontoItemdecimal > 0)
                    totalNoItem = totalNoItem - descontoItemdecimal;

                // FCP is added to ST only after totalNoItem has been built, so the item total
                // holds ST without FCP while the unit cost holds both. The kit split subtracts
                // valorfundp again to recover ST alone.
                icmsSt = icmsSt + valorfundp;

                // This is the ST plus FCP share per invoice unit. Example: ST 4, FCP 1 and
                // quantity 2 give 5 / 2 = 2.5. A quantity of 0 throws DivideByZeroException here,
                // which ends the import through the outer catch.
                decimal icmsDividido = (icmsSt / quantidadeNotaDecimal);
                // Only a positive share is added, so a negative ST value never lowers the unit
                // cost.
                if (icmsDividido > 0) // sempre q for maior q 0 o ValorIcmsSt do XML é o custo,se QTTE = 1
                    custoNotaDecimal += icmsDividido;

                // This is the IPI share per invoice unit. Continuing the example, 2 / 2 = 1, so a
                // unit cost of 10 becomes 10 + 2.5 + 1 = 13.5.
                decimal ipiDividido = (IPItem / quantidadeNotaDecimal);
                if (ipiDividido > 0)
                    custoNotaDecimal += ipiDividido;

                // Other expenses stay an item total here; they are spread over stock units only in
                // the cost formulas below.
                decimal outrasdepesasNotadecimal = Convert.ToDecimal(outrasdepesas, CultureInfo.InvariantCulture);

                decimal ipiNota = decimal.Parse(ipi);

                // This becomes true once a product found by supplier code or barcode has been
                // added. While it is false, the link-or-register dialog path below runs.
                bool cadastrou = false;

                conn.desconectar();


                // verifica se o produto existe no cadastro
                {
                    //verifca pelo código da nota 
                    string sql = "select prd.Codigo, prd.Descricao, prd.Unidade, PermiteDecimal, pre.PrecoVenda, pre.PrecoCusto, pre.PrecoVendaPrazo, " +
                        "fo.QuantidadeEmbalagem, est.EstoqueAtual, prd.NCM, prd.CodTributacao " +
                        "from Produto as prd inner join ProdutoFornecedor " +
                        "as fo on prd.Codigo = fo.CodProduto inner join ProdutoPreco as pre on prd.Codigo = pre.CodProduto inner join ProdutoEstoque est on est.CodProduto = prd.Codigo " +
                        "where fo.CodProdutoFornecedor = @CodProdutoFornecedor" +
                        " and fo.CodFornecedor = @CodFornecedor and pre.CodEmp = @CodEmp and est.CodEmp = @CodEmp";
                    // The first lookup finds the product already linked to this supplier's own
                    // item code, joined to the price and stock rows of the current company
                    // (CodEmp). Null codes are sent as empty strings, so the parameters always
                    // carry a value.
                    SqlCommand query = new SqlCommand(sql, conn.conectar());
                    query.Parameters.AddWithValue("@CodProdutoFornecedor", codigoprodutoNota ?? "");
                    query.Parameters.AddWithValue("@CodFornecedor", codigonovofornecedor ?? "");
                    query.Parameters.AddWithValue("@CodEmp", parametros.CodEmpresa.ToString());
                    conn.conectar();
                    SqlDataReader dados1 = query.ExecuteReader();

                    // ignorarBuscaPorEan skips this lookup and the barcode lookup, so the item
                    // goes straight to the link dialog. The queue sets it after a Revincular
                    // result. Only the first matching row is read.
                    if (dados1.HasRows && !ignorarBuscaPorEan)
                    {

                        if (dados1.Read())
                        {

                            decimal EstoqueAtual = decimal.Parse(dados1["EstoqueAtual"].ToString());
                            // The packaging quantity stored on the supplier link turns invoice
                            // units into stock units. A box of 12 bought 2 times gives 24 units in
                            // stock.
                            decimal QuantidadeEmbalagem = decimal.Parse(dados1["QuantidadeEmbalagem"].ToString()); // pega a quantidade da embalagem em banco
                            decimal quantidadeCompradaCalculada = (QuantidadeEmbalagem * quantidadeNotaDecimal);//calcula a quantidade de itens no XML para jogar ao estoque

                            // This gives the cost per stock unit: the invoice unit cost spread
                            // over the packaging, plus other expenses and minus the discount
                            // spread over all stock units. Example: 13.5 / 12 + 6 / 24 - 0 / 24 =
                            // 1.375. A packaging quantity of 0 throws and ends the import.
                            decimal custoatualizado = (custoNotaDecimal / QuantidadeEmbalagem) + (outrasdepesasNotadecimal / quantidadeCompradaCalculada) - (descontoItemdecimal / quantidadeCompradaCalculada); // divide o valor do custo pela quantidade da embalagem
                            // This is the item's total cost in stock units, used for the margin.
                            // Example: 1.375 × 24 = 33.
                            decimal custoatualizadoparcalculomargem = custoatualizado * quantidadeCompradaCalculada;
                            string idenProd = dados1["Codigo"].ToString();
                            decimal custoprodutofindb = decimal.Parse(dados1["PrecoCusto"].ToString());
                            decimal precovendaprodutofindb = decimal.Parse(dados1["PrecoVenda"].ToString());
                            decimal precovendaprazoprodutofindb = decimal.Parse(dados1["PrecoVendaPrazo"].ToString());
                            decimal diferencacustovenda = (precovendaprodutofindb - custoprodutofindb);
                            decimal cal = 0;
                            // The current markup is taken as a percent of the stored cost. Cost 10
                            // and price 15 give (15 - 10) / 10 × 100 = 50. When the stored cost is
                            // 0, the markup stays 0, so mode "M" prices the item at its new cost.
                            if (custoprodutofindb > 0)
                                cal = (diferencacustovenda / custoprodutofindb) * 100;
                            decimal valoratualizado = 0;
                            decimal novoprecovenda = 0;


                            // Mode "M" keeps the markup percent on the new cost: 1.375 + 1.375 ×
                            // 50 / 100 = 2.0625. Mode "V" keeps the stored sale price. Any other
                            // value leaves the new price at 0.
                            if (mantemvalormargem == "M")
                            {
                                valoratualizado = custoatualizado * cal / 100;
                                novoprecovenda = custoatualizado + valoratualizado;
                            }
                            else if (mantemvalormargem == "V")
                            {
                                novoprecovenda = precovendaprodutofindb; // tendo q colocar uma caixa de texto para preencher o valor para cada item
                            }

                            // After a Concluido insert, this flag keeps the barcode path and the
                            // dialog path below from running for the same item.
                            cadastrou = true;
                            // The stored product data, the invoice taxes and the per-stock-unit
                            // cost go to the grid insert. QuantidadeEmbalagem is passed by ref, so
                            // the called method can change it. Any result other than Concluido is
                            // handed back to the queue unchanged.
                            ResultadoProcessamentoProduto insereitem = insereitemgrid(dados1["PermiteDecimal"].ToString(), quantidadeCompradaCalculada, unidadeNota, dados1["Descricao"].ToString(),
                                    dados1["Codigo"].ToString(), custoatualizado, custoatualizadoparcalculomargem, custoatualizado,
                                   novoprecovenda, cal, descontoItemdecimal, EstoqueAtual, dados1["NCM"].ToString(),
                                   dados1["CodTributacao"].ToString(), ncmXML, precovendaprazoprodutofindb, baseIPI, valorIPI,
                                    baseICMS, valorICMS, cfop, cst, icmsSTItem, fundoCombatePobresa, custoNota, custoprodutofindb, quantidadeNotaDecimal,
                                   ref QuantidadeEmbalagem, codigonovofornecedor, codigoprodutoNota);
                            if (insereitem != ResultadoProcessamentoProduto.Concluido) return insereitem;

                            descontoimportaxml = "0";
                            outrasdespesasimportaxml = "0";
                        }

                    }

                    // The barcode lookup runs only when the supplier-code lookup added nothing. A
                    // barcode match has no supplier link yet, so the packaging quantity comes from
                    // a dialog, and a ProdutoFornecedor link is saved afterwards.
                    if (!cadastrou && !ignorarBuscaPorEan)
                    {
                        conn.desconectar();

                        int codigoProdutoEan = 0;

                        string sql2 = "select prd.Codigo, prd.Descricao, prd.Unidade, PermiteDecimal, prc.PrecoVenda, prc.PrecoVendaPrazo, prc.PrecoCusto, est.EstoqueAtual, prd.NCM, prd.CodTributacao" +
                            " from Produto as prd inner join ProdutoPreco prc on  prd.Codigo = prc.CodProduto inner join ProdutoEstoque est on est.CodProduto = prd.Codigo inner join EAN as en on en.CodProduto = prd.Codigo where en.EAN = @EAN" +
                            " and Prc.CodEmp = @CodEmp and est.CodEmp = @CodEmp";

                        SqlCommand query2 = new SqlCommand(sql2, conn.conectar());
                        query2.Parameters.AddWithValue("@EAN", codigodebarraNota ?? "");
                        query2.Parameters.AddWithValue("@CodEmp", parametros.CodEmpresa.ToString());
                        conn.conectar();
                        SqlDataReader dados2 = query2.ExecuteReader();

                        if (dados2.HasRows)
                        {
                            // When a barcode belongs to several products, only the first row
                            // returned is used.
                            dados2.Read();
                            decimal EstoqueAtual1 = decimal.Parse(dados2["EstoqueAtual"].ToString());
                            // This code is kept for the ProdutoFornecedor insert below. int.Parse
                            // requires the Codigo column to hold an integer.
                            codigoProdutoEan = int.Parse(dados2["Codigo"].ToString());

                            // Reset before the dialog so the packaging quantity read after it is
                            // only the one that this dialog sets.
                            parametros.quantidadeembalagementrada = 0;
                            Aplicacoes.EmbalagemEntradaMercadoria frm = new Aplicacoes.EmbalagemEntradaMercadoria(dados2["Codigo"].ToString(),
                                dados2["Descricao"].ToString(), codigonovofornecedor, novonomefornecedor, codigoprodutoNota, quantidadeNotaDecimal);

                            // The dialog is modal. Its answer comes back through frm.cancelou,
                            // frm.vinculouOutroProduto and parametros.quantidadeembalagementrada.
                            frm.ShowDialog();

                            // A cancel here abandons the whole import. The screen is cleared,
                            // continuaimportando stops the loop, and Cancelado makes the queue
                            // discard the remaining items.
                            if (frm.cancelou)
                            {
                                MessageBox.Show("Entrada de mercadoria cancelada!");
                                limpatela();
                                txbCodigo.Focus();
                                continuaimportando = false;
                                return ResultadoProcessamentoProduto.Cancelado;
                            }
                            else if (frm.vinculouOutroProduto)
                            {
                                // The whole method runs again with the same arguments. If the
                                // dialog stored a supplier link for this item code, the first
                                // lookup can now match it.
                                return geraprodutosNovo(custoNota, quantidadeNota, descontoNota, unidadeNota, nomeprodutoNota, codigoprodutoNota,
                                    codigodebarraNota, ncmNota, codigonovofornecedor, novonomefornecedor, outrasdepesas, cfop, icmsST, quantidadeCompradaItens, ncmXML,
                                    ipi, outrasDespesas, icmsSTItem, ipiItem, baseIPI, valorIPI, baseICMS, valorICMS, cst,
                                    totalProduto, fundoCombatePobresa, permitirPular, ignorarBuscaPorEan);
                            }
                            else
                            {

                                // This packaging quantity was typed in the dialog. A value of 0
                                // throws at the division below and ends the import.
                                decimal QuantidadeEmbalagem = parametros.quantidadeembalagementrada;
                                decimal quantidadeCompradaCalculada = (QuantidadeEmbalagem * quantidadeNotaDecimal);//calcula a quantidade de itens no XML para jogar ao estoque

                                // The same per-stock-unit cost formula as the supplier-code path
                                // is used, with the dialog's packaging quantity.
                                decimal custoatualizado = (custoNotaDecimal / QuantidadeEmbalagem) + (outrasdepesasNotadecimal / quantidadeCompradaCalculada) - (descontoItemdecimal / quantidadeCompradaCalculada);// divide o valor do custo pela quantidade da embalagem
                                decimal custoatualizadoparcalculomargem = custoatualizado * quantidadeCompradaCalculada;
                                decimal custoprodutofindb = decimal.Parse(dados2["PrecoCusto"].ToString());
                                decimal precovendaprodutofindb = decimal.Parse(dados2["PrecoVenda"].ToString());
                                decimal precovendaprazoprodutofindb = decimal.Parse(dados2["PrecoVendaPrazo"].ToString());
                                decimal diferencacustovenda = (precovendaprodutofindb - custoprodutofindb);
                                // The markup is computed as in the supplier-code path: a percent
                                // over the stored cost, or 0 when that cost is 0.
                                decimal cal2 = 0;
                                if (custoprodutofindb > 0)
                                    cal2 = (diferencacustovenda / custoprodutofindb) * 100;
                                decimal valoratualizado2 = 0;
                                decimal novoprecovenda2 = 0;


                                if (mantemvalormargem == "M")
                                {
                                    valoratualizado2 = custoatualizado * cal2 / 100;
                                    novoprecovenda2 = custoatualizado + valoratualizado2;
                                }
                                else if (mantemvalormargem == "V")
                                {
                                    novoprecovenda2 = precovendaprodutofindb; // tendo q colocar uma caixa de texto para preencher o valor para cada item
                                }

                                cadastrou = true;

                                // The grid insert gets the same argument set as in the
                                // supplier-code path. Any result other than Concluido stops here,
                                // before the supplier link is saved.
                                ResultadoProcessamentoProduto insereitem = insereitemgrid(dados2["PermiteDecimal"].ToString(), quantidadeCompradaCalculada, unidadeNota, dados2["Descricao"].ToString(),
                                           dados2["Codigo"].ToString(), custoatualizado, custoatualizadoparcalculomargem, custoatualizado,
                                           novoprecovenda2, cal2, descontoItemdecimal, EstoqueAtual1, dados2["NCM"].ToString(),
                                           dados2["CodTributacao"].ToString(), ncmXML, precovendaprazoprodutofindb, baseIPI, valorIPI, baseICMS, valorICMS, cfop, cst,
                                           icmsSTItem, fundoCombatePobresa, custoNota, custoprodutofindb, quantidadeNotaDecimal, ref QuantidadeEmbalagem,
                                           codigonovofornecedor, codigoprodutoNota);
                                if (insereitem != ResultadoProcessamentoProduto.Concluido) return insereitem;

                                descontoimportaxml = "0";
                                outrasdespesasimportaxml = "0";

                                // This turns the packaging quantity into a dot-decimal string.
                                // Under a culture with dot grouping and comma decimals, 1234.5
                                // gives "1.234,500", then "1234,500", then "1234.500".
                                string quantidadeEmbalagemSql = QuantidadeEmbalagem.ToString("N3");
                                quantidadeEmbalagemSql = quantidadeEmbalagemSql.Replace(".", "");
                                quantidadeEmbalagemSql = quantidadeEmbalagemSql.Replace(',', '.');

                                // cadastrar fornecedor do rpoduto
                                try
                                {
                                    conn.desconectar();
                                    conn.conectar();

                                    // Saving the link lets the next import of this supplier item
                                    // code be found by the first lookup, with this packaging
                                    // quantity. The shared comando has its parameters cleared
                                    // before and after, so no values from earlier statements are
                                    // sent with it.
                                    comando.CommandText = "INSERT INTO ProdutoFornecedor(CodProduto, CodProdutoFornecedor, CodFornecedor, NomeFornecedor, QuantidadeEmbalagem) VALUES (" +
                  "@CodProduto, @CodProdutoFornecedor, @CodFornecedor, @NomeFornecedor, @QuantidadeEmbalagem)";
                                    comando.Parameters.Clear();
                                    comando.Parameters.AddWithValue("@CodProduto", codigoProdutoEan.ToString());
                                    comando.Parameters.AddWithValue("@CodProdutoFornecedor", codigoprodutoNota ?? "");
                                    comando.Parameters.AddWithValue("@CodFornecedor", codigonovofornecedor ?? "");
                                    comando.Parameters.AddWithValue("@NomeFornecedor", novonomefornecedor ?? "");
                                    comando.Parameters.AddWithValue("@QuantidadeEmbalagem", quantidadeEmbalagemSql);
                                    comando.ExecuteNonQuery();
                                    comando.Parameters.Clear();
                                    conn.desconectar();
                                    // This flag is set after the link is saved. The final block
                                    // below reads it only when cadastrou is false, which is not
                                    // the case here.
                                    parametros.cadastrouproduto = true;
                                }
                                catch (Exception er)
                                {
                                    // A failed link insert only shows the message. The item is
                                    // already in the grid, and the method goes on to return
                                    // Concluido.
                                    MessageBox.Show(er.Message);
                                }
                            }
                        }
                    }

                    // This path runs when neither lookup matched, or when both were skipped. Both
                    // flags are reset first, so values left by earlier dialogs are not read as
                    // this dialog's answer.
                    if (!cadastrou) // cadastra o produto se nao foi encontrado ne arquivo
                    {
                        parametros.cadastrouproduto = false;
                        parametros.produtoconsumo = false;

                        // The last argument is the item total: the unit cost with ST, FCP and IPI,
                        // times the quantity, plus other expenses, minus the discount. Example:
                        // 13.5 × 2 + 6 - 0 = 33. permitirPular decides whether the dialog offers
                        // to skip the item.
                        VincularCadastrarProdutoEntradaMercadoria buscaprodutovincular = new VincularCadastrarProdutoEntradaMercadoria(codigoprodutoNota,
                            nomeprodutoNota, codigodebarraNota, ncmNota, unidadeNota, custoNotaDecimal, quantidadeNota,
                            codigonovofornecedor, novonomefornecedor, quantidadeNotaDecimal, cfop, permitirPular,
                            custoNotaDecimal * quantidadeNotaDecimal + outrasdepesasNotadecimal - descontoItemdecimal);

                        buscaprodutovincular.ShowDialog();

                        // A skipped item returns Adiado, and the queue moves it to the end.
                        if (buscaprodutovincular.pulou)
                        {
                            conn.desconectar();
                            return ResultadoProcessamentoProduto.Adiado;
                        }

                        // For a kit split, the item total from above is passed along with ST
                        // without FCP (icmsSt holds both at this point) and FCP on its own. The
                        // raw invoice cost times the quantity, with no taxes added, is also
                        // passed: 10 × 2 = 20 in the example.
                        if (!buscaprodutovincular.cancelou && buscaprodutovincular.desmembrouKit)
                            return ProcessarKitEntradaXml(buscaprodutovincular.ItensKit, custoNotaDecimal * quantidadeNotaDecimal + outrasdepesasNotadecimal - descontoItemdecimal, descontoItemdecimal,
                                baseIPI, valorIPI, baseICMS, valorICMS, cfop, cst, icmsSt - valorfundp, valorfundp,
                                Convert.ToDecimal(custoNota, CultureInfo.InvariantCulture) * quantidadeNotaDecimal, codigoprodutoNota);

                        if (!buscaprodutovincular.cancelou)
                        {
                            // Registering a new product opens the Produto form with a
                            // per-stock-unit cost, built from the packaging quantity typed in the
                            // link dialog.
                            if (buscaprodutovincular.cadastrar) 
                            {
                                // A packaging quantity of 0 makes the divisions below throw, which
                                // ends the import.
                                decimal valorPacote = buscaprodutovincular.QuantidadeEmbalagemDecimal;
                                decimal quantidadeTotalItem = valorPacote * quantidadeNotaDecimal;
                                // Same per-stock-unit cost as for a linked item, using the packaging
                                // quantity typed in the dialog.
                                decimal custoUnitarioProduto = custoNotaDecimal / valorPacote +
                                    outrasdepesasNotadecimal / quantidadeTotalItem -
                                    descontoItemdecimal / quantidadeTotalItem;
                                // The flag is cleared right before the form, so a true value read
                                // after it reflects what happened while the form was open.
                                parametros.cadastrouproduto = false;
                                Produto frm = new Produto(codigodebarraNota, nomeprodutoNota, ncmNota, unidadeNota,
                                    custoUnitarioProduto, cfop, parametros.CodEmpresa, true);
                                frm.ShowDialog();


                                if (parametros.cadastrouproduto)
                                {
                                    // The highest product code is taken as the code of the product
                                    // just saved in the Produto form.
                                    int codigoSiscom = buscaCodProduto();
                                    // Formatted with three decimals, as the packaging quantity of a
                                    // linked item, then turned into a dot-decimal string.
                                    string valorPacoteSql = valorPacote.ToString("N3");
                                    // The text conversion matches the barcode-link path, giving a
                                    // dot-decimal string with three decimals.
                                    valorPacoteSql = valorPacoteSql.Replace(".", "");
                                    valorPacoteSql = valorPacoteSql.Replace(',', '.');
                                    conn.desconectar();
                                    conn.conectar();
                                    comando.CommandText = "INSERT INTO ProdutoFornecedor(CodProduto, CodProdutoFornecedor, " +
                                        "CodFornecedor, NomeFornecedor, QuantidadeEmbalagem) VALUES (" +
                                        "@CodProduto, @CodProdutoFornecedor, " +
                                        "@CodFornecedor, @NomeFornecedor, " +
                                        "@QuantidadeEmbalagem)";
                                    comando.Parameters.Clear();
                                    comando.Parameters.AddWithValue("@CodProduto", codigoSiscom.ToString());
                                    comando.Parameters.AddWithValue("@CodProdutoFornecedor", codigoprodutoNota ?? "");
                                    // Here the supplier code and name come from the form's text
                                    // boxes, not from codigonovofornecedor. Convert.ToInt32 throws
                                    // on a non-numeric code, and the outer catch handles it.
                                    comando.Parameters.AddWithValue("@CodFornecedor", Convert.ToInt32(txbCodFornecedor.Text).ToString());
                                    comando.Parameters.AddWithValue("@NomeFornecedor", txbFornecedor.Text);
                                    comando.Parameters.AddWithValue("@QuantidadeEmbalagem", valorPacoteSql);
                                    comando.ExecuteNonQuery();
                                    comando.Parameters.Clear();
                                    conn.desconectar();
                                }
                                else
                                {
                                    // Closed without saving: the same item goes back to the
                                    // link dialog.
                                    parametros.cadastrouproduto = false;
                                    // The queue keeps this item at the head with
                                    // IgnorarBuscaPorEan set, so the link dialog opens again for
                                    // it.
                                    return ResultadoProcessamentoProduto.Revincular;
                                }
                            }
                        }

                        // A cancel in the link dialog stops the whole import, just like a cancel
                        // in the packaging dialog.
                        if (buscaprodutovincular.cancelou)
                        {
                            MessageBox.Show("Entrada de mercadoria cancelada!");
                            limpatela();
                            txbCodigo.Focus();
                            continuaimportando = false;
                            return ResultadoProcessamentoProduto.Cancelado;
                        }

                        // Once a product has been linked or registered, the supplier-code lookup
                        // runs again to pick up the new link and its stored packaging quantity. If
                        // it still returns no row, nothing is added and the method still returns
                        // Concluido.
                        if (parametros.cadastrouproduto)
                        {
                            conn.desconectar();

                            // This query has the same shape as the first lookup. Its row feeds the
                            // same cost, markup and grid insert steps.
                            string sql1 = "select prd.Codigo, prd.Descricao, prd.Unidade, PermiteDecimal, pre.PrecoVenda, pre.PrecoVendaPrazo, pre.PrecoCusto, " +
                                "fo.QuantidadeEmbalagem, est.EstoqueAtual, prd.NCM, prd.CodTributacao from Produto as prd inner join ProdutoFornecedor as fo on prd.Codigo = fo.CodProduto inner join " +
                            " ProdutoPreco as pre on prd.Codigo = pre.CodProduto inner join ProdutoEstoque est on est.CodProduto = prd.Codigo where fo.CodProdutoFornecedor = @CodProdutoFornecedor " +
                            " and fo.CodFornecedor = @CodFornecedor and pre.CodEmp = @CodEmp and est.CodEmp = @CodEmp";

                            SqlCommand query1 = new SqlCommand(sql1, conn.conectar());
                            query1.Parameters.AddWithValue("@CodProdutoFornecedor", codigoprodutoNota ?? "");
                            query1.Parameters.AddWithValue("@CodFornecedor", codigonovofornecedor ?? "");
                            query1.Parameters.AddWithValue("@CodEmp", parametros.CodEmpresa.ToString());
                            conn.conectar();
                            SqlDataReader dados3 = query1.ExecuteReader();

                            if (dados3.HasRows)
                            {
                                if (dados3.Read())
                                {
                                    decimal EstoqueAtual = decimal.Parse(dados3["EstoqueAtual"].ToString());
                                    // The packaging quantity comes from the link just stored, so a
                                    // zero value throws at the division below.
                                    decimal QuantidadeEmbalagem = decimal.Parse(dados3["QuantidadeEmbalagem"].ToString()); // pega a quantidade da embalagem em banco
                                    decimal quantidadeCompradaCalculada = (QuantidadeEmbalagem * quantidadeNotaDecimal);//calcula a quantidade de itens no XML para jogar ao estoque

                                    decimal custoatualizado = (custoNotaDecimal / QuantidadeEmbalagem) + (outrasdepesasNotadecimal / quantidadeCompradaCalculada) - (descontoItemdecimal / quantidadeCompradaCalculada); // divide o valor do custo pela quantidade da embalagem
                                    decimal custoatualizadoparcalculomargem = custoatualizado * quantidadeCompradaCalculada;
                                    string idenProd = dados3["Codigo"].ToString();
                                    decimal custoprodutofindb = decimal.Parse(dados3["PrecoCusto"].ToString());
                                    decimal precovendaprodutofindb = decimal.Parse(dados3["PrecoVenda"].ToString());
                                    decimal precovendaprazoprodutofindb = decimal.Parse(dados3["PrecoVendaPrazo"].ToString());
                                    decimal diferencacustovenda = (precovendaprodutofindb - custoprodutofindb);
                                    decimal cal = 0;
                                    if (custoprodutofindb > 0)
                                        cal = (diferencacustovenda / custoprodutofindb) * 100;
                                    decimal valoratualizado = 0;
                                    decimal novoprecovenda = 0;


                                    // The price rule is the same as in the earlier paths: "M"
                                    // keeps the markup percent, "V" keeps the stored price, and
                                    // anything else leaves 0.
                                    if(mantemvalormargem == "M")
                                    {
                                        valoratualizado = custoatualizado * cal / 100;
                                        novoprecovenda = custoatualizado + valoratualizado;
                                    }
                                    else if (mantemvalormargem == "V")
                                    {
                                        novoprecovenda = precovendaprodutofindb; // tendo q colocar uma caixa de texto para preencher o valor para cada item
                                    }


                                    ResultadoProcessamentoProduto insereitem = insereitemgrid(dados3["PermiteDecimal"].ToString(), quantidadeCompradaCalculada, unidadeNota, dados3["Descricao"].ToString(),
                                             dados3["Codigo"].ToString(), custoatualizado, custoatualizadoparcalculomargem, custoatualizado,
                                             novoprecovenda, cal, descontoItemdecimal, EstoqueAtual, dados3["NCM"].ToString(),
                                             dados3["CodTributacao"].ToString(), ncmXML, precovendaprazoprodutofindb, baseIPI, valorIPI, baseICMS, valorICMS, cfop, cst,
                                             icmsSTItem, fundoCombatePobresa, custoNota, custoprodutofindb, quantidadeNotaDecimal, ref QuantidadeEmbalagem,
                                             codigonovofornecedor, codigoprodutoNota);
                                    if (insereitem != ResultadoProcessamentoProduto.Concluido) return insereitem;

                                    descontoimportaxml = "0";
                                    outrasdespesasimportaxml = "0";
                                }
                            }

                        }

                        else if (parametros.produtoconsumo)
                        {
                            // A consumption entry adds no grid row. It only marks the form through
                            // the label and produtoconsumo, then returns Concluido, so the item
                            // leaves the queue.
                            lblProdutoConsumo.Visible = true;
                            produtoconsumo = "S";
                        }
                        else
                        {
                            // The dialog closed without a link, a new product or a consumption
                            // mark, so the entry is refused and the whole import stops.
                            System.Windows.Forms.MessageBox.Show("Entrada de Mercadoria não permitida");
                            limpatela();
                            txbCodigo.Focus();
                            continuaimportando = false;
                            return ResultadoProcessamentoProduto.Cancelado;
                        }
                    }

                }

                // Every path that did not return early ends here, including a link insert that
                // failed and a final lookup that found no row.
                return ResultadoProcessamentoProduto.Concluido;
            }
            catch (Exception er)
            {
                MessageBox.Show(er.Message);
                continuaimportando = false;
                limpatela();
                return ResultadoProcessamentoProduto.Cancelado;
            }
        }

        /// <summary>
        /// Adds one grid row per kit component for a single XML item, on an all-or-nothing basis.
        /// The component list, the matching total and the 100% split are checked first. Discount,
        /// tax bases, taxes and invoice cost are then split over the components with
        /// RatearValorKit, and every row is built before any is added. On any error, the rows and
        /// counters added by this call are undone, and Revincular sends the item back to the link
        /// dialog.
        /// </summary>
        private ResultadoProcessamentoProduto ProcessarKitEntradaXml(IList<VincularCadastrarProdutoEntradaMercadoria.ItemKitEntrada> componentes, decimal totalEsperado, decimal desconto, decimal baseIPI, decimal valorIPI,
            decimal baseICMS, decimal valorICMS, string cfop, string cst, decimal valorICMSST, decimal valorFCP,
            decimal custoTotalNota, string codigoXml)
        {
            // These snapshots of the grid row count and the item and quantity counters are
            // restored in the catch.
            int antesLinhas = dgvProduto.Rows.Count;
            int antesItem = iten;
            decimal antesContador = itenrodape;
            decimal antesQuantidade = qtdentrada;
            try
            {
                // A kit needs at least two components, and each product may appear only once.
                if (componentes == null || componentes.Count < 2 || componentes.Select(x => x.CodigoProduto).Distinct().Count() != componentes.Count)
                    throw new InvalidOperationException("A composicao do kit deve conter produtos diferentes.");
                // The component totals must equal the item total rounded to two places away from
                // zero. For example, 100.005 must be matched by components summing to 100.01.
                if (componentes.Sum(x => x.CustoTotal) != decimal.Round(totalEsperado, 2, MidpointRounding.AwayFromZero))
                    throw new InvalidOperationException("O total dos componentes difere do total do item XML.");
                List<decimal> percentuais = componentes.Select(x => x.PercentualCusto).ToList();
                // Percentages must add to exactly 100, because every tax and discount is split by
                // them below.
                if (percentuais.Sum() != 100m)
                    throw new InvalidOperationException("O rateio do kit deve totalizar 100%.");
                // Each split array is indexed by the component position i in the loop below.
                decimal[] descontos = VincularCadastrarProdutoEntradaMercadoria.RatearValorKit(desconto, percentuais, 2);
                decimal[] baseIpis = VincularCadastrarProdutoEntradaMercadoria.RatearValorKit(baseIPI, percentuais, 2);
                decimal[] ipis = VincularCadastrarProdutoEntradaMercadoria.RatearValorKit(valorIPI, percentuais, 2),
                    baseIcmss = VincularCadastrarProdutoEntradaMercadoria.RatearValorKit(baseICMS, percentuais, 2),
                    icmss = VincularCadastrarProdutoEntradaMercadoria.RatearValorKit(valorICMS, percentuais, 2),
                    stss = VincularCadastrarProdutoEntradaMercadoria.RatearValorKit(valorICMSST, percentuais, 2),
                    fcps = VincularCadastrarProdutoEntradaMercadoria.RatearValorKit(valorFCP, percentuais, 2),
                    custosTotais = VincularCadastrarProdutoEntradaMercadoria.RatearValorKit(custoTotalNota, percentuais, 2);
                List<object[]> linhas = new List<object[]>();
                DateTime validade;
                // Rows are only collected in this loop and are added to the grid after every
                // component has passed its checks, so a failure inside the loop leaves the grid
                // untouched.
                for (int i = 0; i < componentes.Count; i++)
                {
                    VincularCadastrarProdutoEntradaMercadoria.ItemKitEntrada s = componentes[i];
                    // The quantity must be positive with at most three decimals: 1.5 passes, while
                    // 0 and 1.2345 are refused.
                    if (s.QuantidadeEntrada <= 0 || decimal.Round(s.QuantidadeEntrada, 3) != s.QuantidadeEntrada)
                        throw new InvalidOperationException("Quantidade invalida no componente " + s.Descricao);
                    DataTable r = new DataTable();
                    // The connection is closed before the query and again in finally, even when
                    // the query throws. The rows are loaded into a DataTable, so the reader is
                    // closed before the grid is touched.
                    conn.desconectar();
                    try
                    {
                        // The product must be active and have price and stock rows for the current
                        // company. The subquery counts its active DesmembramentoC rows.
                        using (SqlCommand c = new SqlCommand("SELECT prd.Codigo, prd.Descricao, prd.Unidade, prd.PermiteDecimal, pre.PrecoCusto, pre.PrecoVenda, pre.PrecoVendaPrazo, est.EstoqueAtual, (SELECT COUNT(1) FROM DesmembramentoC dc WHERE dc.CodProduto = prd.Codigo AND dc.Inativo = 'N') AS DesmembramentoAtivo FROM Produto prd INNER JOIN ProdutoPreco pre ON pre.CodProduto = prd.Codigo INNER JOIN ProdutoEstoque est ON est.CodProduto = prd.Codigo WHERE prd.Codigo = @Produto AND prd.Ativo = 'S' AND pre.CodEmp = @Empresa AND est.CodEmp = @Empresa", conn.conectar()))
                        {
                            c.Parameters.AddWithValue("@Produto", s.CodigoProduto);
                            c.Parameters.AddWithValue("@Empresa", parametros.CodEmpresa);
                            using (SqlDataReader rd = c.ExecuteReader()) r.Load(rd);
                        }
                    }
                    finally { conn.desconectar(); }
                    if (r.Rows.Count == 0) throw new InvalidOperationException("Produto sem preco ou estoque na empresa: " + s.Descricao);
                    DataRow p = r.Rows[0];
                    // A product that already has an active split setup cannot be a kit component.
                    if (Convert.ToInt32(p["DesmembramentoAtivo"]) > 0)
                        throw new InvalidOperationException("O componente ja possui desmembramento ativo: " + s.Descricao);
                    // When PermiteDecimal is "N", only whole quantities are accepted: 2 passes,
                    // 2.5 is refused.
                    if (Convert.ToString(p["PermiteDecimal"]) == "N" && s.QuantidadeEntrada % 1 != 0)
                        throw new InvalidOperationException("O produto nao permite quantidade fracionada: " + s.Descricao);
                    // A lot number needs an expiry date, and any expiry date given must parse as
                    // dd/MM/yyyy.
                    if ((!string.IsNullOrWhiteSpace(s.Lote) && string.IsNullOrWhiteSpace(s.DataValidade))
                        || (!string.IsNullOrWhiteSpace(s.DataValidade) && !DateTime.TryParseExact(s.DataValidade, "dd/MM/yyyy", CultureInfo.GetCultureInfo("pt-BR"), DateTimeStyles.None, out validade)))
                        throw new InvalidOperationException("Confira o lote e a validade de " + s.Descricao);
                    decimal estoqueAtual = Convert.ToDecimal(p["EstoqueAtual"]);
                    // If the product is already in the grid, that row's column 10 (stock after its
                    // entry) replaces the stock from the database, so repeated entries add up.
                    // When several rows match, the last one wins.
                    foreach (DataGridViewRow linha in dgvProduto.Rows)
                        if (!linha.IsNewRow && Convert.ToString(linha.Cells[1].Value) == s.CodigoProduto.ToString()) estoqueAtual = ObterDecimalGrid(linha, 10);
                    decimal precoVenda = Convert.ToDecimal(p["PrecoVenda"]);
                    // The unit cost comes from the component's own total, e.g. 24 / 3 = 8. With
                    // price 10 the margin is (10 - 8) × 100 / 8 = 25.
                    decimal custoUnitario = s.CustoTotal / s.QuantidadeEntrada;
                    decimal margem = custoUnitario > 0 ? (precoVenda - custoUnitario) * 100 / custoUnitario : 0;
                    // The values follow the grid's column order. Column 0 is the item number iten
                    // + i, column 10 is the stock after this entry, and column 24 is the split
                    // invoice cost per unit. Costs use six decimals, quantities three and money
                    // two.
                    linhas.Add(new object[] {
                        iten + i, s.CodigoProduto.ToString(), Convert.ToString(p["Descricao"]), Convert.ToString(p["Unidade"]), custoUnitario.ToString("N6"), s.QuantidadeEntrada.ToString("N3"),
                        s.CustoTotal.ToString("N2"), custoUnitario.ToString("N6"), precoVenda.ToString("N2"), margem.ToString("N2"), (estoqueAtual + s.QuantidadeEntrada).ToString("N3"),
                        descontos[i].ToString("N2"), Convert.ToDecimal(p["PrecoCusto"]).ToString("N2"), s.Lote, s.DataValidade, Convert.ToDecimal(p["PrecoVendaPrazo"]).ToString("N2"), baseIpis[i].ToString("N2"),
                        ipis[i].ToString("N2"), baseIcmss[i].ToString("N2"), icmss[i].ToString("N2"), cfop, cst, stss[i].ToString("N2"),
                        fcps[i].ToString("N2"), (custosTotais[i] / s.QuantidadeEntrada).ToString("N6"), "0", Convert.ToDecimal(p["PrecoCusto"]).ToString("N2"), estoqueAtual.ToString("N3") });
                }
                // Each row's Tag records the XML item code it came from.
                foreach (object[] valores in linhas) { int r = dgvProduto.Rows.Add(valores); dgvProduto.Rows[r].Tag = "KIT XML: " + codigoXml; }
                // iten and itenrodape advance by the number of components, and qtdentrada by their
                // summed quantity.
                iten += linhas.Count; itenrodape += linhas.Count;
                qtdentrada += componentes.Sum(x => x.QuantidadeEntrada);
                dgvProduto.ClearSelection();
                // The grid scrolls so the last row added is visible.
                if (dgvProduto.Rows.Count > 0) dgvProduto.FirstDisplayedScrollingRowIndex = dgvProduto.Rows.Count - 1;
                atualizaTotais();
                return ResultadoProcessamentoProduto.Concluido;
            }
            catch (Exception ex)
            {
                while (dgvProduto.Rows.Count > antesLinhas) dgvProduto.Rows.RemoveAt(dgvProduto.Rows.Count - 1);
                // With the rows added by this call already removed above, the counters return to
                // their snapshots and the totals are recomputed.
                iten = antesItem; itenrodape = antesContador; qtdentrada = antesQuantidade; atualizaTotais();
                MessageBox.Show(ex.Message, "Desmembramento do kit", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                // Revincular makes the queue reopen the link dialog for the same XML item.
                return ResultadoProcessamentoProduto.Revincular;
            }
        }

        /// <summary>
        /// Works through itensPendentesXml one item at a time on the UI thread. The item at index 0
        /// is processed, and the result decides whether it is dropped, kept for re-linking, moved
        /// to the end, or whether the whole queue is cleared.
        /// </summary>
        private async void ProcessarProximoItemXml()
        {
            // A call made while the loop is already running, for instance from an event raised
            // during one of its modal dialogs, returns at once, so only one loop works the queue.
            if (processandoFilaXml || !continuaimportando) return;
            processandoFilaXml = true;
            try
            {
                while (itensPendentesXml.Count > 0 && continuaimportando)
                {
                    // Task.Yield hands control back to the Windows Forms message loop before each
                    // item and then resumes on the UI thread, so the screen can repaint between
                    // items.
                    await Task.Yield();
                    // Skip is offered only when other items are waiting and this one was neither
                    // deferred before nor being re-linked, so a deferred item cannot be deferred a
                    // second time.
                    ItemEntradaXml produto = itensPendentesXml[0];
                    // Cada retorno equivale a uma decisão na tela de vínculo.
                    // Assim, cancelar o novo produto retorna ao mesmo item.
                    ResultadoProcessamentoProduto resultado = geraprodutosNovo(produto.CustoNota,
                        produto.QuantidadeNota, produto.DescontoNota,
                        produto.UnidadeNota, produto.NomeProdutoNota, produto.CodigoProdutoNota,
                        produto.CodigoBarraNota, produto.NcmNota, produto.CodigoFornecedor,
                        produto.NomeFornecedor, produto.OutrasDespesasItem, produto.Cfop,
                        produto.IcmsStNota, produto.QuantidadeItensNota, produto.NcmXml, produto.IpiNota,
                        produto.OutrasDespesasNota, produto.IcmsStItem, produto.IpiItem, produto.BaseIpi,
                        produto.ValorIpi, produto.BaseIcms, produto.ValorIcms, produto.Cst,
                        produto.TotalProduto, produto.FundoCombatePobreza,
                        itensPendentesXml.Count > 1 && !produto.FoiAdiado && !produto.IgnorarBuscaPorEan,
                        produto.IgnorarBuscaPorEan);
                    // Concluido removes the item. Revincular keeps it at the head with
                    // IgnorarBuscaPorEan set, so the next pass goes straight to the link dialog.
                    // Adiado moves it to the end marked FoiAdiado. Any other result clears the
                    // queue and leaves.
                    if (resultado == ResultadoProcessamentoProduto.Concluido) itensPendentesXml.RemoveAt(0);
                    else if (resultado == ResultadoProcessamentoProduto.Revincular)
                        produto.IgnorarBuscaPorEan = true;
                    else if (resultado == ResultadoProcessamentoProduto.Adiado)
                    {
                        itensPendentesXml.RemoveAt(0);
                        produto.FoiAdiado = true;
                        itensPendentesXml.Add(produto);
                    }
                    else { itensPendentesXml.Clear(); return; }
                }
                // The finished title is shown only when the queue was emptied without a cancel
                // stopping the import.
                if (continuaimportando && itensPendentesXml.Count == 0) Text = "Entrada de Mercadoria - XML processado";
            }
            finally { processandoFilaXml = false; }
        }

        /// <summary>
        /// Returns the highest Codigo in Produto, or 0 when the table is empty, thanks to isnull.
        /// The caller uses it as the code of a product just registered.
        /// </summary>
        int buscaCodProduto()
        {
            conn.desconectar();

            string buscacod = "select isnull(max(codigo),0) as Codigo from Produto";
            SqlCommand querybuscacod = new SqlCommand(buscacod, conn.conectar());
            conn.conectar();
            SqlDataReader dadosbuscacod = querybuscacod.ExecuteReader();
            // An aggregate query without GROUP BY yields one row, so the return inside the loop
            // runs on the first read. The trailing return of 0 is reached only when no row comes
            // back.
            if (dadosbuscacod.HasRows)
            {
                while (dadosbuscacod.Read())
                {
                    return Convert.ToInt32(dadosbuscacod["Codigo"]);
                }
            }
            conn.desconectar();
            return 0;
        }



    }
}
