/*
 * Builds the item list of an electronic invoice (NF-e) from the NotaFiscalD rows of one stored
 * note and fills in each item's tax groups. CriarDet reads the items, the company's PIS, COFINS
 * and CBS rates and, for each product, its IBPTax rates, fuel data and extra description text. It
 * splits discount, other expenses and freight across the items and puts the rounding remainder on
 * the last one. For each item it calls CriarICMS, PIS, COFINS, IPI, CriarIBSCBS and
 * listaCombustivel; these add to note-wide total fields, and CriarIBSCBS also saves the item's
 * IBS/CBS values to NotaFiscalImpostos. CriarDet resets only the IBPTax totals at its start, while
 * totalPIS, totalCOFINS and the IBS/CBS totals are only added to in this code, so building another
 * note on the same instance adds onto their earlier values unless they are reset first.
 */
using Centralizador.classes;
using Principal.Formularios;
using QRCoder;
using System;
using System.Collections.Generic;
using System.Xml;
using System.Linq;
using System.Data;
using System.Windows.Forms;
using System.Data.SqlClient;
using Unimake.Business.DFe.Xml.NFe;
using ACBrLib.NFe;
using ProcNFe = Unimake.Business.DFe.Xml.NFe.ProcNFe;
using Unimake.Business.DFe.Servicos;
using Unimake.Business.DFe.Servicos.CTe;
using Unimake.Unidanfe;
using Unimake.Unidanfe.Enums;
using Unimake.Unidanfe.Configuration;
using System.Globalization;
using System.Drawing.Printing;
using System.Security.Cryptography.X509Certificates;
using Principal.Interfaces;
using ACBrLib.Core.Boleto.DFe;
using NFeCad = Unimake.Business.DFe.Xml.NFe.Ide;
using System.IO;
using System.Windows.Forms.VisualStyles;
using Unimake.Business.DFe.Servicos.Interop.Enums;
using System.ServiceProcess;
using System.Text.Json;
using System.Dynamic;
using System.Runtime.Serialization.Formatters;
using Newtonsoft.Json;
using Microsoft.Reporting.WinForms;
using System.Net.Http;
using System.Net.Http.Headers;
using File = System.IO.File;
using System.Diagnostics.Eventing.Reader;
using Principal.Classes;
using Unimake.Business.DFe.Security;
using iTextSharp.text;
using iTextSharp.text.pdf;
using System.Net.NetworkInformation;
using System.Management;
namespace Principal.Classes
{
    public partial class DocumentosEletronicos
    {
        /// <summary>
        /// Returns one Det per NotaFiscalD row of codigoNotaFiscalC, or an empty list when
        /// devolucaoXmlEmissao is set. totalProdutos, descontoNota and outrasDespesas are parsed in
        /// the current culture, so they must use its number format or decimal.Parse throws.
        /// totalProdutos is the base for splitting discount, other expenses and freight across the
        /// items.
        /// </summary>
        private System.Collections.Generic.List<Unimake.Business.DFe.Xml.NFe.Det> CriarDet(string totalProdutos, string descontoNota, string outrasDespesas, string codigoNotaFiscalC, string finalidadeEmissao, string numeroPedidoCliente, string UFEmitente, int codigoEmpresa, double aliqIBSMun, double totalFrete, string ufDestinatario)
        {
            // When a return XML is already loaded, nothing is read from the database and no totals
            // are reset; the caller gets an empty list.
            if (devolucaoXmlEmissao != null)
            {
                return new System.Collections.Generic.List<Unimake.Business.DFe.Xml.NFe.Det>();
            }

            // The IBPTax accumulators restart at zero for each note, and the item loop below adds
            // each item's rates and values to them.
            totaltributacaoestadual = 0;
            totaltributacaonacional = 0;
            tributacaototalnota = 0;
            totalTributacaEstadualNF = 0;
            totalTributacaoNacionalNF = 0;

            System.Collections.Generic.List<Unimake.Business.DFe.Xml.NFe.Det> det = new System.Collections.Generic.List<Unimake.Business.DFe.Xml.NFe.Det>();

            decimal totProdutos = decimal.Parse(totalProdutos);
            decimal vDescTotal = decimal.Parse(descontoNota);
            decimal vOutroTotal = decimal.Parse(outrasDespesas);
            // Freight arrives as a double and is converted once, so all of the splitting below is
            // done in decimal.
            decimal vFreteTotal = (decimal)totalFrete;
            // Running sum of the rounded freight shares, so the last item can take whatever is
            // left over.
            decimal somaFrete = 0;
            // Read once per note. Only the value "S" makes BuscaInformacaoProduto place the
            // product's extra text in InfAdProd, and "N" is the default when the parameter is
            // absent.
            string pdImprimirDescricaoCompletaProdutoNotaFiscal = pd.buscaParametroDinamico("IMPRIMIR_DESCRICAO_COMPLETA_PRODUTO_NOTA_FISCAL", codigoEmpresa, "NOTA_FISCAL", "IMPRIMIR A DESCRICAO COMPLETA DO PRODUTO NA NOTA FISCAL, VAI IMPRIMIR O QUE ESTÁ NO CAMPO DESCRICAO COMPLETA NA ABA OUTRAS INFORMACOES. S = SIM, N = NÃO. PADRÃO = N", "N");
            // listaProdutosNF is a field shared across calls. Clearing it keeps the items of a
            // previous note out of this one, and the loop below indexes it by ct.
            listaProdutosNF.Clear();
            conn.desconectar();
            // ISNULL turns missing numeric columns into 0, so decimal.Parse below never sees an
            // empty string. Text columns are not wrapped, so a NULL comes back as "".
            String consultaNotaFiscalD = "select Codigo, CodProduto, NomeProduto, isnull(Quantidade,0) Quantidade, isnull(PrecoUnitario,0) PrecoUnitario," +
             " isnull(PrecoTotal,0) PrecoTotal, CSOSN, isnull(ICMS,0) ICMS, isnull(ICMSST,0) ICMSST, CSTPisCofins, isnull(IPI,0) IPI, NCM, CFOP," +
             " DescricaoCFOP, Unidade, isnull(RedICMS,0) RedICMS, isnull(RedICMSST,0) RedICMSST, isnull(IVA,0) IVA, CSTIPI, isnull(BaseICMS,0) BaseICMS," +
             " isnull(ValorICMS,0) ValorICMS, isnull(BaseICMSST,0) BaseICMSST, isnull(ValorICMSST,0) ValorICMSST, CEST, EAN, isnull(PercIPIDevolvido,0) PercIPIDevolvido," +
             " isnull(ValorIPIDevolvido,0) ValorIPIDevolvido, isnull(ValorIPI, 0) ValorIPI, isnull(OrigemCST,0) OrigemCST, isnull(BaseIPI, 0) BaseIPI, CodCSTIBSCBC, CodClassificacaoTributaria," +
             " isnull(AliquotaDiferido,0) AliquotaDiferido from NotaFiscalD where CodNotaFiscalC = @CodNotaFiscalC";
            var consultaExecutadaNotaFiscalD = new System.Data.SqlClient.SqlCommand(consultaNotaFiscalD, conn.conectar());
            // A null note code is sent as DBNull, and the equality filter then matches no rows.
            consultaExecutadaNotaFiscalD.Parameters.AddWithValue("@CodNotaFiscalC", (object)codigoNotaFiscalC ?? DBNull.Value);
            conn.conectar();
            var resultadoNotFiscalD = consultaExecutadaNotaFiscalD.ExecuteReader();

            if (resultadoNotFiscalD.HasRows)
            {
                while (resultadoNotFiscalD.Read())
                {
                    // Each row becomes a produtosNF. Numeric values go through ToString and
                    // decimal.Parse in the same current culture. Each quantity is also added to
                    // totalQuatidadeProdutoNotaMono, which this method does not reset before
                    // adding.
                    var produto = new produtosNF
                    {
                        codigoNotaFiscalD = int.Parse(resultadoNotFiscalD["Codigo"].ToString()),
                        codigoProduto = resultadoNotFiscalD["CodProduto"].ToString(),
                        nomeProduto = resultadoNotFiscalD["NomeProduto"].ToString(),
                        quantidade = decimal.Parse(resultadoNotFiscalD["Quantidade"].ToString()),
                        precoUnitario = decimal.Parse(resultadoNotFiscalD["PrecoUnitario"].ToString()),
                        precoTotal = decimal.Parse(resultadoNotFiscalD["PrecoTotal"].ToString()),
                        csosn = resultadoNotFiscalD["CSOSN"].ToString(),
                        ICMS = decimal.Parse(resultadoNotFiscalD["ICMS"].ToString()),
                        ICMSST = decimal.Parse(resultadoNotFiscalD["ICMSST"].ToString()),
                        CSTPisCofins = resultadoNotFiscalD["CSTPisCofins"].ToString(),
                        IPI = decimal.Parse(resultadoNotFiscalD["IPI"].ToString()),
                        NCM = resultadoNotFiscalD["NCM"].ToString(),
                        CFOP = resultadoNotFiscalD["CFOP"].ToString(),
                        descricaoCFOP = resultadoNotFiscalD["DescricaoCFOP"].ToString(),
                        unidade = resultadoNotFiscalD["Unidade"].ToString(),
                        redICMS = decimal.Parse(resultadoNotFiscalD["RedICMS"].ToString()),
                        redICMSST = decimal.Parse(resultadoNotFiscalD["RedICMSST"].ToString()),
                        IVA = decimal.Parse(resultadoNotFiscalD["IVA"].ToString()),
                        CSTIPI = resultadoNotFiscalD["CSTIPI"].ToString(),
                        baseICMS = decimal.Parse(resultadoNotFiscalD["BaseICMS"].ToString()),
                        valorICMS = decimal.Parse(resultadoNotFiscalD["ValorICMS"].ToString()),
                        baseICMSST = decimal.Parse(resultadoNotFiscalD["BaseICMSST"].ToString()),
                        valorICMSST = decimal.Parse(resultadoNotFiscalD["ValorICMSST"].ToString()),
                        CEST = resultadoNotFiscalD["CEST"].ToString(),
                        EAN = resultadoNotFiscalD["EAN"].ToString(),
                        percIPIDevolvido = decimal.Parse(resultadoNotFiscalD["PercIPIDevolvido"].ToString()),
                        valorIPIDevolvido = decimal.Parse(resultadoNotFiscalD["ValorIPIDevolvido"].ToString()),
                        valorIPI = decimal.Parse(resultadoNotFiscalD["ValorIPI"].ToString()),
                        origemCST = resultadoNotFiscalD["OrigemCST"].ToString(),
                        baseIPI = decimal.Parse(resultadoNotFiscalD["BaseIPI"].ToString()),
                        codCSTIBSCBS = resultadoNotFiscalD["CodCSTIBSCBC"].ToString(),
                        codClassificacaoTributaria = resultadoNotFiscalD["CodClassificacaoTributaria"].ToString(),
                        aliquotaDiferido = decimal.Parse(resultadoNotFiscalD["AliquotaDiferido"].ToString()),

                    };

                    // Atualizando a quantidadem para o produto monofasico
                    totalQuatidadeProdutoNotaMono += decimal.Parse(resultadoNotFiscalD["Quantidade"].ToString());

                    // Adicionando o objeto à lista
                    listaProdutosNF.Add(produto);
                }

            }
            conn.desconectar();
            //BUSCANDO DADOS DA EMPRESA
            decimal valorPisEmpresa = 0;
            // The company rates default to zero when no Empresa row matches. PIS and COFINS
            // amounts then come out zero, and the CBS rate passed to CriarIBSCBS is zero.
            decimal valorCofinsEmpresa = 0;
            decimal aliquotaCBSEmpresa = 0;

            conn.desconectar();
            String consultDadosEmpresa = "select isnull(PerPIS, 0) PerPis, isnull(PerCOFINS,0) PerCofins, isnull(AliquotaCBS,0) AliquotaCBS from Empresa where Codigo = @CodigoEmpresa";
            var consultaExecutada = new System.Data.SqlClient.SqlCommand(consultDadosEmpresa, conn.conectar());
            consultaExecutada.Parameters.AddWithValue("@CodigoEmpresa", codigoEmpresa.ToString());
            conn.conectar();
            var resultadoDadosEmpresa = consultaExecutada.ExecuteReader();
            if (resultadoDadosEmpresa.HasRows)
            {
                // If several rows match, the values from the last row read are kept.
                while (resultadoDadosEmpresa.Read())
                {
                    valorPisEmpresa = decimal.Parse(resultadoDadosEmpresa["PerPIS"].ToString());
                    valorCofinsEmpresa = decimal.Parse(resultadoDadosEmpresa["PerCOFINS"].ToString());
                    aliquotaCBSEmpresa = decimal.Parse(resultadoDadosEmpresa["AliquotaCBS"].ToString());
                }
            }
            conn.desconectar();

            // VARIAVEIS PARA AJUSTE DE CENTAVOS (RESTO PARA O ÚLTIMO ITEM)
            decimal somaDescAplicado = 0;
            // These hold the sums of the rounded shares already given to earlier items. The last
            // item receives the header total minus these sums, so the item values add up exactly
            // to the header totals.
            decimal somaOutroAplicado = 0;
            
            // Items are processed in query order. Position ct becomes NItem ct + 1 and decides
            // which item is last and takes the remainders.
            for (int ct = 0; ct < listaProdutosNF.Count; ct++)
            {
                // These defaults stay when the product query returns no row: no IBPTax rates, no
                // ANP code (so no Comb group), no beneficio code and no extra text.
                decimal iBPTaxAliqNac = 0;
                decimal iBPTaxAliqEst = 0;
                string CodProdutoANP = "";
                string DescricaoProdutoANP = "";
                double AliquotaIBSUF = 0;
                string CodigoBeneficioFiscal = "";
                string InfAdProd = "";


                conn.desconectar();
                // Because of the inner joins, a row comes back only if the product is active, has
                // a tax rule for the destination UF with contribuinte type 1 and note type 1, and
                // has matching CFOP and NCM rows. If any of these is missing, no row is returned
                // and the defaults above remain.
                string consultaAliquotasIbptax = @"
    SELECT
        n.AliqNacIBPTax,
        n.AliqEstIBPTax,
        a.CodProdutoANP,
        a.DescricaoProdutoANP,
        ISNULL(b.AliquotaIBSUF, 0) AS AliquotaIBSUF,
        ISNULL(b.CodigoBeneficioFiscal, '') AS CodigoBeneficioFiscal,
        a.DescricaoCompleta,
        a.Marca,
        a.Modelo,
        a.Ano,
        a.Chassi,
        a.Motor,
        a.Frota,
        a.Versao,
        a.Cor
    FROM Produto a
    INNER JOIN TributacaoD b
        ON a.CodTributacao = b.CodTributacaoC
    INNER JOIN CFOP c
        ON b.CFOP = c.CFOP
    INNER JOIN NCM n
        ON a.NCM = n.NCM
    WHERE b.UF = @UF
      AND b.CodTipoContribuinte = 1
      AND b.CodTipoNotaFiscal = 1
      AND a.Ativo = 'S'
      AND a.Codigo = @CodigoProduto";

                // The finally block disconnects even when the query or a parse throws.
                try
                {
                    using (var cmd = new System.Data.SqlClient.SqlCommand(consultaAliquotasIbptax, conn.conectar()))
                    {
                        cmd.Parameters.Add("@UF", System.Data.SqlDbType.VarChar, 2).Value = ufDestinatario;
                        // codigoProduto is text bound to an Int parameter, so it must hold a
                        // number for the command to run.
                        cmd.Parameters.Add("@CodigoProduto", System.Data.SqlDbType.Int).Value = listaProdutosNF[ct].codigoProduto;

                        using (var reader = cmd.ExecuteReader())
                        {
                            // If the joins return several rows, only the first one is used.
                            if (reader.Read())
                            {
                                iBPTaxAliqNac = decimal.Parse(reader["AliqNacIBPTax"].ToString());
                                iBPTaxAliqEst = decimal.Parse(reader["AliqEstIBPTax"].ToString());
                                CodProdutoANP = reader["CodProdutoANP"].ToString();
                                DescricaoProdutoANP = reader["DescricaoProdutoANP"].ToString();
                                // The IBS state rate comes from the tax rule; ISNULL makes it 0
                                // when absent.
                                AliquotaIBSUF = double.Parse(reader["AliquotaIBSUF"].ToString());
                                CodigoBeneficioFiscal = reader["CodigoBeneficioFiscal"].ToString();

                                // InfAdProd starts with the full description and then adds "Label:
                                // value" for each non-blank vehicle field, all joined by " | ".
                                // For example, description "Item A", Marca "M1" and Cor "Azul"
                                // give "Item A | Marca: M1 | Cor: Azul".
                                var partesInfAd = new List<string>();

                                string descricaoCompleta = reader["DescricaoCompleta"].ToString();

                                if (!string.IsNullOrWhiteSpace(descricaoCompleta))
                                {
                                    partesInfAd.Add(descricaoCompleta);
                                }

                                // campos holds column names and rotulos holds the printed labels
                                // at the same positions. k indexes both arrays, so they must keep
                                // the same length and order.
                                string[] campos = new string[]
                                {
                                    "Marca", "Modelo", "Ano", "Chassi", "Motor", "Frota", "Versao", "Cor"
                                };
                                string[] rotulos = new string[]
                                {
                                    "Marca", "Modelo", "Ano", "Chassi", "Motor", "Frota", "Versão", "Cor"
                                };

                                for (int k = 0; k < campos.Length; k++)
                                {
                                    string valor = reader[campos[k]].ToString();
                                    if (!string.IsNullOrWhiteSpace(valor))
                                    {
                                        partesInfAd.Add(rotulos[k] + ": " + valor.Trim());
                                    }
                                }

                                // If the description and all fields are blank, the result is an
                                // empty string, and BuscaInformacaoProduto then returns empty
                                // output.
                                InfAdProd = string.Join(" | ", partesInfAd);
                            }
                        }
                    }
                }
                finally
                {
                    conn.desconectar();
                }

                // precoTotal is formatted with grouping and two decimals in the current culture.
                // The dots are then removed and the comma turned into a dot so the text parses
                // invariantly. With pt-BR style formatting, 1234.5 becomes "1.234,50", then
                // "1234,50", then "1234.50". These replacements assume that style of formatting.
                string precoTotal = listaProdutosNF[ct].precoTotal.ToString("N2");
                precoTotal = precoTotal.Replace(".", "");
                precoTotal = precoTotal.Replace(',', '.');
                // A zero product total is replaced by 1 to avoid dividing by zero, so the check
                // below passes for any non-negative total.
                if (totProdutos == 0) totProdutos = 1;
                decimal vBCItemBase = decimal.Parse(precoTotal, System.Globalization.CultureInfo.InvariantCulture.NumberFormat);


                // ===================== DESCONTO E OUTRAS DESPESAS =====================

                decimal vDescItem = 0;
                decimal vOutroItem = 0;

                if (totProdutos > 0)
                {
                    // The last item takes the remainder. A discount of 10.00 over three items of
                    // 100.00 (total 300.00) gives 3.33, 3.33 and then 10.00 - 6.66 = 3.34.
                    if (ct == listaProdutosNF.Count - 1)
                    {
                        // último item recebe o restante, para bater com o total do cabeçalho
                        vDescItem = vDescTotal - somaDescAplicado;
                        vOutroItem = vOutroTotal - somaOutroAplicado;
                    }
                    else
                    {
                        // Each share is proportional to the item's part of the product total and
                        // rounded half away from zero. For example, 100.00 × 10.00 / 300.00 =
                        // 3.3333, which becomes 3.33.
                        decimal propDesc = (vBCItemBase * vDescTotal) / totProdutos;
                        vDescItem = Math.Round(propDesc, 2, MidpointRounding.AwayFromZero);

                        decimal propOutro = (vBCItemBase * vOutroTotal) / totProdutos;
                        vOutroItem = Math.Round(propOutro, 2, MidpointRounding.AwayFromZero);

                        somaDescAplicado += vDescItem;
                        somaOutroAplicado += vOutroItem;
                    }

                    // Rounding again keeps the last item's remainder at two decimals when the
                    // header totals carry more decimals.
                    vDescItem = Math.Round(vDescItem, 2, MidpointRounding.AwayFromZero);
                    vOutroItem = Math.Round(vOutroItem, 2, MidpointRounding.AwayFromZero);
                }

                // The state and national IBPTax rates themselves, not amounts, are summed into
                // these totals, one rate per item.
                totaltributacaoestadual += iBPTaxAliqEst;
                totaltributacaonacional += iBPTaxAliqNac;
                decimal iBPTaxAliqGeral = iBPTaxAliqEst + iBPTaxAliqNac;

                // The IBPTax base is the item total minus its discount share plus its
                // other-expenses share. Freight is not included.
                decimal baseCalculo = decimal.Parse(listaProdutosNF[ct].precoTotal.ToString("N2")) - vDescItem + vOutroItem;
                // Example: base 100.00 with state rate 18 and national rate 13.45 gives 31.45. The
                // combined value is rounded with Math.Round's default to-even mode, while the
                // state and national parts below are summed unrounded.
                decimal totalTributosIBPTax = (baseCalculo * iBPTaxAliqGeral) / 100;
                decimal valorTributosIBPTax = System.Math.Round(totalTributosIBPTax, 2);
                decimal valorTributosIBPTaxEstadual = (baseCalculo * iBPTaxAliqEst) / 100;
                totalTributacaEstadualNF += valorTributosIBPTaxEstadual;
                decimal valorTributosIBPTaxNacional = (baseCalculo * iBPTaxAliqNac) / 100;
                totalTributacaoNacionalNF += valorTributosIBPTaxNacional;
                tributacaototalnota += valorTributosIBPTax;

                // ===================== FRETE =====================
                string teste = listaProdutosNF[ct].EAN;
                // An empty EAN is sent as "SEM GTIN" in both CEAN and CEANTrib.
                if (teste == "")
                    teste = "SEM GTIN";

                decimal vFreteItem = 0;

                // The freight share is the item's fraction of the product total times the freight
                // total, rounded to two decimals with the default to-even mode. With no freight,
                // every share stays zero.
                if (totProdutos > 0 && vFreteTotal > 0)
                {
                    // Rateio proporcional ao valor do item
                    vFreteItem = ((vBCItemBase / totProdutos) * vFreteTotal);

                    vFreteItem = Math.Round(vFreteItem, 2);
                    somaFrete += vFreteItem;
                }

                // último item recebe o resto para bater o total do frete
                if (ct == listaProdutosNF.Count - 1)
                {
                    // The last item again absorbs the remainder. Freight of 10.00 over three items
                    // of 100.00 gives 3.33, 3.33 and 3.33 + 0.01 = 3.34.
                    decimal diferencaFrete = vFreteTotal - somaFrete;
                    if (Math.Abs(diferencaFrete) > 0)
                    {
                        vFreteItem += diferencaFrete;
                        vFreteItem = Math.Round(vFreteItem, 2);
                    }
                }


                // ===================== TOTAL ITEM PARA IBS/CBS =====================
                decimal totalProdutoItem = listaProdutosNF[ct].precoTotal;   // valor bruto do item
                // These item values feed the IBS/CBS base computed below.
                decimal descontoItem = vDescItem;                            // desconto do item
                decimal outrasDespesasItem = vOutroItem;                     // outras despesas do item
                decimal freteItem = vFreteItem;                           // frete rateado do item
                decimal vICMSItem = listaProdutosNF[ct].valorICMS;           // valor do ICMS deste item

                // PIS E COFINS DA EMPRESA, como emitidos: só os CST 01 e 02 cobram, sobre a base
                // sem ICMS e ICMS ST
                bool cobraPisCofins = listaProdutosNF[ct].CSTPisCofins == "01" || listaProdutosNF[ct].CSTPisCofins == "02";
                // These are the same rounded inputs the PIS and COFINS calls below receive. As a
                // result, the amounts subtracted from the IBS/CBS base equal the amounts placed in
                // the PIS and COFINS tags.
                decimal basePisCofinsItem = BasePisCofins(Math.Round(totalProdutoItem, 2, MidpointRounding.AwayFromZero), Math.Round(listaProdutosNF[ct].valorICMS, 2, MidpointRounding.AwayFromZero), Math.Round(listaProdutosNF[ct].valorICMSST, 2, MidpointRounding.AwayFromZero));
                // The rates are rounded to two decimals before use. An item of 100.00 with ICMS
                // 18.00 and no ST gives base 82.00, PIS at 1.65% of 1.353 → 1.35, and COFINS at
                // 7.6% of 6.232 → 6.23. Any other CST gives zero.
                decimal valorPisItem = cobraPisCofins ? Math.Round((basePisCofinsItem * Math.Round(valorPisEmpresa, 2, MidpointRounding.AwayFromZero)) / 100, 2, MidpointRounding.AwayFromZero) : 0;
                decimal valorCofinsItem = cobraPisCofins ? Math.Round((basePisCofinsItem * Math.Round(valorCofinsEmpresa, 2, MidpointRounding.AwayFromZero)) / 100, 2, MidpointRounding.AwayFromZero) : 0;

                // BASE BRUTA IBS/CBS
                decimal valorBaseIBSCBS =
                    totalProdutoItem
                    + freteItem
                    + outrasDespesasItem
                    - descontoItem
                    - vICMSItem
                    - valorPisItem
                    - valorCofinsItem;

                // Example: 100.00 + freight 5.00 + other 0 - discount 10.00 - ICMS 18.00 - PIS
                // 1.35 - COFINS 6.23 = 69.42. A negative result is floored at zero before rounding
                // half away from zero.
                if (valorBaseIBSCBS < 0)
                    valorBaseIBSCBS = 0;

                // arredondamento para NF-e
                valorBaseIBSCBS = Math.Round(valorBaseIBSCBS, 2, MidpointRounding.AwayFromZero);


                // ===================== TAG PROD DO NOVO LEIAUTE =====================
                det.Add(new Unimake.Business.DFe.Xml.NFe.Det
                {
                    NItem = ct + 1,
                    Prod = new Unimake.Business.DFe.Xml.NFe.Prod
                    {
                        CProd = listaProdutosNF[ct].codigoProduto,
                        CEAN = teste,
                        XProd = listaProdutosNF[ct].nomeProduto,
                        NCM = listaProdutosNF[ct].NCM,
                        CFOP = listaProdutosNF[ct].CFOP,
                        UCom = listaProdutosNF[ct].unidade,
                        QCom = decimal.Parse(listaProdutosNF[ct].quantidade.ToString("N4")),
                        VUnCom = decimal.Parse(listaProdutosNF[ct].precoUnitario.ToString("N4")),
                        VProd = double.Parse(listaProdutosNF[ct].precoTotal.ToString("N2")),
                        CEANTrib = teste,
                        UTrib = listaProdutosNF[ct].unidade,
                        QTrib = decimal.Parse(listaProdutosNF[ct].quantidade.ToString("N4")),
                        VUnTrib = decimal.Parse(listaProdutosNF[ct].precoUnitario.ToString("N4")),
                        IndTot = Unimake.Business.DFe.Servicos.SimNao.Sim,
                        VDesc = (double)vDescItem,
                        VOutro = (double)vOutroItem,
                        CEST = listaProdutosNF[ct].CEST,
                        XPed = numeroPedidoCliente,
                        CBenef = CodigoBeneficioFiscal,
                        VFrete = (double)vFreteItem,
                        Comb = listaCombustivel(CodProdutoANP, DescricaoProdutoANP, double.Parse(listaProdutosNF[ct].precoUnitario.ToString("N2")), listaProdutosNF[ct].nomeProduto)
                    },
                    InfAdProd = BuscaInformacaoProduto(InfAdProd,pdImprimirDescricaoCompletaProdutoNotaFiscal),
                    Imposto = new Unimake.Business.DFe.Xml.NFe.Imposto
                    {
                        VTotTrib = (double)valorTributosIBPTax,
                        ICMS = CriarICMS(
                               listaProdutosNF[ct].csosn,
                               double.Parse(listaProdutosNF[ct].baseICMSST.ToString("N2")),
                               double.Parse(listaProdutosNF[ct].valorICMSST.ToString("N2")),
                               double.Parse(listaProdutosNF[ct].redICMSST.ToString("N2")),
                               double.Parse(listaProdutosNF[ct].ICMSST.ToString("N2")),
                               double.Parse(listaProdutosNF[ct].IVA.ToString("N2")),
                               double.Parse(listaProdutosNF[ct].baseICMS.ToString("N2")),
                               double.Parse(listaProdutosNF[ct].valorICMS.ToString("N2")),
                               double.Parse(listaProdutosNF[ct].redICMS.ToString("N2")),
                               double.Parse(listaProdutosNF[ct].ICMS.ToString("N2")),
                               double.Parse(listaProdutosNF[ct].precoUnitario.ToString("N2")),
                               double.Parse(listaProdutosNF[ct].quantidade.ToString("N3")),
                               listaProdutosNF[ct].origemCST,
                               double.Parse(listaProdutosNF[ct].aliquotaDiferido.ToString("N2"))
                               ),
                        PIS = PIS(listaProdutosNF[ct].CSTPisCofins, Math.Round(valorPisEmpresa, 2, MidpointRounding.AwayFromZero), Math.Round(listaProdutosNF[ct].precoTotal, 2, MidpointRounding.AwayFromZero), Math.Round(listaProdutosNF[ct].valorICMS, 2, MidpointRounding.AwayFromZero), Math.Round(listaProdutosNF[ct].valorICMSST, 2, MidpointRounding.AwayFromZero)),
                        COFINS = COFINS(listaProdutosNF[ct].CSTPisCofins, Math.Round(valorCofinsEmpresa, 2, MidpointRounding.AwayFromZero), Math.Round(listaProdutosNF[ct].precoTotal, 2, MidpointRounding.AwayFromZero), Math.Round(listaProdutosNF[ct].valorICMS, 2, MidpointRounding.AwayFromZero), Math.Round(listaProdutosNF[ct].valorICMSST, 2, MidpointRounding.AwayFromZero)),
                        IPI = IPI(listaProdutosNF[ct].CSTIPI, double.Parse(listaProdutosNF[ct].IPI.ToString("N2")), double.Parse(listaProdutosNF[ct].baseIPI.ToString("N2"))),
                        IBSCBS = CriarIBSCBS(listaProdutosNF[ct].codCSTIBSCBS, listaProdutosNF[ct].codClassificacaoTributaria, double.Parse(valorBaseIBSCBS.ToString("N2")), (double)aliquotaCBSEmpresa, AliquotaIBSUF, aliqIBSMun, false, false, int.Parse(codigoNotaFiscalC), listaProdutosNF[ct].codigoNotaFiscalD, listaProdutosNF[ct].codigoProduto)
                    },
                    ImpostoDevol = CriarTribDevol(ct, finalidadeEmissao)
                });
            }

            // Each Det was built from one row. Quantities and unit prices were rounded to four
            // decimals and money values to two, through ToString and Parse in the current culture.
            // Building each IBSCBS group also saved that item's values to NotaFiscalImpostos, so
            // the note's tax rows are updated every time this method runs.
            return det;

        }
        /// <summary>
        /// Returns the extra product text only when the parameter is exactly "S" (case-sensitive),
        /// trimmed and cut to its first 500 characters. Blank text or any other parameter value
        /// gives an empty string; a 620-character text yields its first 500.
        /// </summary>
        private string BuscaInformacaoProduto(string descricaoProduto, string pdImprimirDescricaoCompletaProdutoNotaFiscal)

        {


            if (string.IsNullOrWhiteSpace(descricaoProduto))
                return string.Empty;

            if (pdImprimirDescricaoCompletaProdutoNotaFiscal == "S")
            {
                descricaoProduto = descricaoProduto.Trim();

                return descricaoProduto.Length <= 500
                    ? descricaoProduto
                    : descricaoProduto.Substring(0, 500);
            }
            else
            {
                return string.Empty;
            }

        }

        // ===================== BASE DO IBS/CBS =====================
        private decimal CalcularBaseIBSCBS( decimal vProd, decimal vFrete, decimal vSeg, decimal vOutro, decimal vDesc, decimal vICMS, decimal vPIS, decimal vCOFINS, decimal vIS = 0.0m)
        {
            // Applies the same base rule as the inline calculation in CriarDet, with insurance and
            // vIS added: 100 + 5 + 0 + 0 - 10 - 18 - 1.35 - 6.23 + 0 = 69.42.
            decimal valorBaseIBSCBS =
                        vProd
                        + vFrete
                        + vSeg
                        + vOutro
                        - vDesc
                        - vICMS
                        - vPIS
                        - vCOFINS
                        + vIS;

            // A negative total becomes zero before the half-away-from-zero rounding.
            if (valorBaseIBSCBS < 0)
                valorBaseIBSCBS = 0;

            return Math.Round(valorBaseIBSCBS, 2, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// Builds one item's IBS/CBS group, adds its amounts to the note totals and saves them in
        /// NotaFiscalImpostos. Each amount is the base times the rate divided by 100, passed
        /// through ArredondaFiscalNFe. Because the totals only grow, each item must be passed once
        /// per build.
        /// </summary>
        public Unimake.Business.DFe.Xml.NFe.IBSCBS CriarIBSCBS(string cst, string cClassTrib, double baseCalc, double aliqCBS, double aliqIBSUF, double aliqIBSMun, bool usaCreditoPresumido, bool transfCredito, int codigoNotaFiscalC, int CodigoNotaFiscalD, string codigoProduto)
        {
            
            
            


            // Blank codes fall back to these fixed values in the tag; neither code is written to
            // the table.
            if (string.IsNullOrWhiteSpace(cst))
                cst = "000";

            if (string.IsNullOrWhiteSpace(cClassTrib))
                cClassTrib = "000001";

            // The year comes from the machine's current date, not the note's. During 2026 the
            // passed rates are replaced by 0.1 for IBS UF, 0 for IBS municipal and 0.9 for CBS; in
            // other years the caller's rates are used.
            if(System.DateTime.Now.Year == 2026)
            {
                aliqIBSUF = 0.1;
                aliqIBSMun = 0;
                aliqCBS = 0.9;
            }

            // Clamping negatives to zero keeps every amount and total added below non-negative.
            if (baseCalc < 0) baseCalc = 0;
            if (aliqCBS < 0) aliqCBS = 0;
            if (aliqIBSUF < 0) aliqIBSUF = 0;
            if (aliqIBSMun < 0) aliqIBSMun = 0;


            // The group starts with the CST and classification, and GIBSCBS is attached once the
            // amounts are computed.
            var ibs = new Unimake.Business.DFe.Xml.NFe.IBSCBS
            {
                CST = cst,
                CClassTrib = cClassTrib
            };

            // ---------------------------------------------------------
            // CÁLCULO COM ARREDONDAMENTO PADRÃO FISCAL
            // ---------------------------------------------------------
            double vbc = ArredondaFiscalNFe(baseCalc);

            // Rates are percentages. Base 1000.00 at 0.1 gives 1000 × 0.001 = 1.00 before
            // ArredondaFiscalNFe, and at 0.9 gives 9.00.
            double vIbsUf = ArredondaFiscalNFe(vbc * (aliqIBSUF / 100.0));
            double vIbsMun = ArredondaFiscalNFe(vbc * (aliqIBSMun / 100.0));
            double vCbs = ArredondaFiscalNFe(vbc * (aliqCBS / 100.0));
            
            // ---------------------------------------------------------
            // ACUMULANDO TOTAIS GERAIS DA NOTA
            // ---------------------------------------------------------
            vIbsUfTotal += vIbsUf;
            // These note totals are only increased here, so calling this twice for the same item
            // counts it twice.
            vIbsMunTotal += vIbsMun;
            vCbsTotal += vCbs;
            valorBaseCalculoIBSCBSTotal += vbc;

            // ---------------------------------------------------------
            // MONTA O OBJETO PARA A NOTA FISCAL
            // ---------------------------------------------------------
            ibs.GIBSCBS = new Unimake.Business.DFe.Xml.NFe.GIBSCBS
            {
                VBC = vbc,

                GIBSUF = new Unimake.Business.DFe.Xml.NFe.GIBSUF
                {
                    PIBSUF = aliqIBSUF,
                    VIBSUF = vIbsUf
                },

                GIBSMun = new Unimake.Business.DFe.Xml.NFe.GIBSMun
                {
                    PIBSMun = aliqIBSMun,
                    VIBSMun = vIbsMun
                },

                VIBS = vIbsUf + vIbsMun,

                GCBS = new Unimake.Business.DFe.Xml.NFe.GCBS
                {
                    PCBS = aliqCBS,
                    VCBS = vCbs
                }
            };

            // A separate ConexaoNova connection is opened for each item, independent of the conn
            // used by CriarDet. The using blocks dispose the connection and command after the
            // statement runs.
            ConexaoNova conexao = new ConexaoNova();

            // The batch first checks that the item still exists in NotaFiscalD. If it does not,
            // its NotaFiscalImpostos row is deleted and nothing is written. Otherwise the row
            // keyed by note and item is updated when present or inserted when absent.
            using (var cn = conexao.Abrir())
            using (var cmd = new System.Data.SqlClient.SqlCommand(@"
-- 1) Se o item não existe mais na nota, remove impostos e sai
IF NOT EXISTS (
    SELECT 1
    FROM NotaFiscalD d
    WHERE d.CodNotaFiscalC = @CodNotaFiscalC
      AND d.Codigo = @CodNotaFiscalD
)
BEGIN
    DELETE FROM NotaFiscalImpostos
    WHERE CodNotaFiscalC = @CodNotaFiscalC
      AND CodNotaFiscalD = @CodNotaFiscalD;
    RETURN;
END

-- 2) Se existe, faz UPSERT
IF EXISTS (
    SELECT 1
    FROM NotaFiscalImpostos
    WHERE CodNotaFiscalC = @CodNotaFiscalC
      AND CodNotaFiscalD = @CodNotaFiscalD
)
BEGIN
    UPDATE NotaFiscalImpostos
    SET 
        BaseCalculoIBSCBS = @BaseCalculoIBSCBS,
        AliquotaCBS      = @AliquotaCBS,
        AliquotaIBSUF    = @AliquotaIBSUF,
        AliquotaIBSMun   = @AliquotaIBSMun,
        ValorCBS         = @ValorCBS,
        ValorIBSUF       = @ValorIBSUF,
        ValorIBSMun      = @ValorIBSMun,
        CodProduto       = @CodProduto
    WHERE CodNotaFiscalC = @CodNotaFiscalC
      AND CodNotaFiscalD = @CodNotaFiscalD;
END
ELSE
BEGIN
    INSERT INTO NotaFiscalImpostos
    (
        CodNotaFiscalC,
        CodNotaFiscalD,
        BaseCalculoIBSCBS,
        AliquotaCBS,
        AliquotaIBSUF,
        AliquotaIBSMun,
        ValorCBS,
        ValorIBSUF,
        ValorIBSMun,
        CodProduto
    )
    VALUES
    (
        @CodNotaFiscalC,
        @CodNotaFiscalD,
        @BaseCalculoIBSCBS,
        @AliquotaCBS,
        @AliquotaIBSUF,
        @AliquotaIBSMun,
        @ValorCBS,
        @ValorIBSUF,
        @ValorIBSMun,
        @CodProduto
    );
END
", cn))
            {
                // Allows up to 120 seconds for the batch.
                cmd.CommandTimeout = 120;

                // Amounts are declared decimal(18,2) and rates decimal(10,4), and each double is
                // converted with Convert.ToDecimal.
                var p = cmd.Parameters.Add("@BaseCalculoIBSCBS", System.Data.SqlDbType.Decimal);
                p.Precision = 18; p.Scale = 2;
                p.Value = Convert.ToDecimal(vbc);

                p = cmd.Parameters.Add("@AliquotaCBS", System.Data.SqlDbType.Decimal);
                p.Precision = 10; p.Scale = 4;
                p.Value = Convert.ToDecimal(aliqCBS);

                p = cmd.Parameters.Add("@AliquotaIBSUF", System.Data.SqlDbType.Decimal);
                p.Precision = 10; p.Scale = 4;
                p.Value = Convert.ToDecimal(aliqIBSUF);

                p = cmd.Parameters.Add("@AliquotaIBSMun", System.Data.SqlDbType.Decimal);
                p.Precision = 10; p.Scale = 4;
                p.Value = Convert.ToDecimal(aliqIBSMun);

                p = cmd.Parameters.Add("@ValorCBS", System.Data.SqlDbType.Decimal);
                p.Precision = 18; p.Scale = 2;
                p.Value = Convert.ToDecimal(vCbs);

                p = cmd.Parameters.Add("@ValorIBSUF", System.Data.SqlDbType.Decimal);
                p.Precision = 18; p.Scale = 2;
                p.Value = Convert.ToDecimal(vIbsUf);

                p = cmd.Parameters.Add("@ValorIBSMun", System.Data.SqlDbType.Decimal);
                p.Precision = 18; p.Scale = 2;
                p.Value = Convert.ToDecimal(vIbsMun);

                // --- TAG DO ITEM/PRODUTO ---
                cmd.Parameters.Add("@CodNotaFiscalC", System.Data.SqlDbType.Int).Value = codigoNotaFiscalC;

                // The note and item codes key the row. codigoProduto is text bound to an Int
                // parameter and must be numeric.
                cmd.Parameters.Add("@CodNotaFiscalD", System.Data.SqlDbType.Int).Value = CodigoNotaFiscalD;

                cmd.Parameters.Add("@CodProduto", System.Data.SqlDbType.Int).Value = codigoProduto;

                // This runs once per item while CriarDet builds its list, so a failure here throws
                // out of CriarDet and no items are returned.
                cmd.ExecuteNonQuery();
            }


            // The returned group carries the same amounts that were just saved.
            return ibs;
        }
        /// <summary>
        /// Example: 100.00 - ICMS 18.00 - ICMS ST 5.00 = 77.00. If the taxes exceed the base, the
        /// result is 0.
        /// </summary>
        private decimal BasePisCofins( decimal baseCalculo, decimal valorIcms = 0, decimal valorIcmsSt = 0)
        {
            decimal baseCalc = baseCalculo - valorIcms - valorIcmsSt;
            if (baseCalc < 0) baseCalc = 0;
            return Math.Round(baseCalc, 2, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// Chooses the PIS group by CST. CST 01 and 02 are taxed on a base from BasePisCofins and
        /// add their value to totalPIS. CST 04 to 09 give a non-taxed group and 03 a quantity
        /// group, both holding only the CST. Any other value, including an empty CST, gives a
        /// PISOutr with zero base, rate and value.
        /// </summary>
        private Unimake.Business.DFe.Xml.NFe.PIS PIS(string cst, decimal percentualPis, decimal basePis, decimal valorIcms = 0, decimal valorIcmsSt = 0)
        {
            
            var pis = new Unimake.Business.DFe.Xml.NFe.PIS();

            if (cst == "01" || cst == "02")
            {
                decimal baseCalc = BasePisCofins(basePis, valorIcms, valorIcmsSt);
                // Example: base 82.00 at 1.65% is 1.353, rounded half away from zero to 1.35.
                decimal valorPis = Math.Round((baseCalc * percentualPis) / 100, 2, MidpointRounding.AwayFromZero);



                pis.PISAliq = new Unimake.Business.DFe.Xml.NFe.PISAliq
                {
                    CST = cst,
                    VBC = (double)baseCalc,
                    PPIS = (double)percentualPis,
                    VPIS = (double)valorPis
                };
                // totalPIS is a note-wide field that only grows here.
                totalPIS = totalPIS + valorPis;

            }
            else if (cst == "04" || cst == "05" || cst == "06" || cst == "07" || cst == "08" || cst == "09")
            {

                pis.PISNT = new Unimake.Business.DFe.Xml.NFe.PISNT
                {
                    CST = cst
                };
            }
            else if (cst == "03")
            {

                pis.PISQtde = new Unimake.Business.DFe.Xml.NFe.PISQtde
                {
                    CST = cst
                };
            }
            else // 49, 99
            {

                pis.PISOutr = new Unimake.Business.DFe.Xml.NFe.PISOutr
                {
                    CST = cst,
                    VBC = 0.00,
                    PPIS = 0.00,
                    VPIS = 0.00
                };
            }

            
            return pis;
        }

        /// <summary>
        /// Uses the same CST branching as PIS, with the COFINS rate and totalCOFINS.
        /// </summary>
        private Unimake.Business.DFe.Xml.NFe.COFINS COFINS(string cst, decimal percentualCofins, decimal baseCofins, decimal valorIcms = 0, decimal valorIcmsSt = 0)
        {

            var cofins = new Unimake.Business.DFe.Xml.NFe.COFINS();

            if (cst == "01" || cst == "02")
            {
                decimal baseCalc = BasePisCofins(baseCofins, valorIcms, valorIcmsSt);
                // Example: base 82.00 at 7.6% is 6.232, rounded half away from zero to 6.23.
                decimal valorCofins = Math.Round((baseCalc * percentualCofins) / 100, 2, MidpointRounding.AwayFromZero);

                cofins.COFINSAliq = new Unimake.Business.DFe.Xml.NFe.COFINSAliq
                {
                    CST = cst,
                    VBC = (double)baseCalc,
                    PCOFINS = (double)percentualCofins,
                    VCOFINS = (double)valorCofins
                };
                // totalCOFINS is a note-wide field that only grows here.
                totalCOFINS = totalCOFINS + valorCofins;
            }
            else if (cst == "04" || cst == "05" || cst == "06" || cst == "07" || cst == "08" || cst == "09")
            {

                cofins.COFINSNT = new Unimake.Business.DFe.Xml.NFe.COFINSNT
                {
                    CST = cst
                };
            }
            else if (cst == "03")
            {

                cofins.COFINSQtde = new Unimake.Business.DFe.Xml.NFe.COFINSQtde
                {
                    CST = cst
                };
            }
            else
            {

                cofins.COFINSOutr = new Unimake.Business.DFe.Xml.NFe.COFINSOutr
                {
                    CST = cst,
                    VBC = 0.00,
                    PCOFINS = 0.00,
                    VCOFINS = 0.00
                };
            }



            return cofins;
        }


        /// <summary>
        /// The IPI value is not rounded. The enquadramento code depends only on the CST. The taxed
        /// CSTs (00, 49, 50, 99) build the taxed block; the others the non-taxed one.
        /// </summary>
        private Unimake.Business.DFe.Xml.NFe.IPI IPI(string cstIPI, double percentualIPI, double baseIPI)
        {
            // The caller rounds base and rate to two decimals, so base 333.33 at 5 gives 16.6665,
            // kept as is in VIPI. CST 99 gets enquadramento 608 together with the taxed block,
            // while 00, 49 and 50 fall through to 999. CST 52, 54 and 55 get their own codes with
            // the non-taxed block.
            var ipi = new Unimake.Business.DFe.Xml.NFe.IPI();

            // Valor do IPI (calculado)
            double valorIPI = (baseIPI * percentualIPI) / 100;

            // Código de enquadramento
            if (cstIPI == "54")
                ipi.CEnq = "099";
            else if (cstIPI == "55")
                ipi.CEnq = "199";
            else if (cstIPI == "52")
                ipi.CEnq = "399";
            else if (cstIPI == "99")
                ipi.CEnq = "608";
            else
                ipi.CEnq = "999";

            // CST monta o bloco Trib
            if (cstIPI == "00" || cstIPI == "49" || cstIPI == "50" || cstIPI == "99")
                ipi.IPITrib = new Unimake.Business.DFe.Xml.NFe.IPITrib
                {
                    CST = cstIPI,
                    VBC = baseIPI,         // base do IPI
                    PIPI = percentualIPI,  // alíquota
                    VIPI = valorIPI        // valor calculado
                };
            else
                ipi.IPINT = new Unimake.Business.DFe.Xml.NFe.IPINT
                {
                    CST = cstIPI
                };
            

            return ipi;
        }

        /// <summary>
        /// Returns a single fuel group when the product has an ANP code, with PGLP fixed at 100,
        /// PGNn and PGNi at 0, and VPart set to the item's unit price. UFCons comes from
        /// UFEmitente(ufemitente).
        /// </summary>
        private System.Collections.Generic.List<Unimake.Business.DFe.Xml.NFe.Comb> listaCombustivel(string codigoProdutoANP, string nomeProdutoANP, double valorItem, string descricaoProduto)

        {
            System.Collections.Generic.List<Unimake.Business.DFe.Xml.NFe.Comb> comb = new System.Collections.Generic.List<Unimake.Business.DFe.Xml.NFe.Comb>();
             // The ANP description falls back to the product name when the stored one is empty.
             string descricaoAjustada = nomeProdutoANP;
             if(descricaoAjustada =="")
                descricaoAjustada = descricaoProduto;
             if(codigoProdutoANP != "")
            {
                
                comb.Add(new Unimake.Business.DFe.Xml.NFe.Comb

                {
                    CProdANP = codigoProdutoANP,
                    DescANP = descricaoAjustada,
                    PGLP = 100,
                    PGNn = 0,
                    PGNi = 0,
                    VPart = valorItem,
                    UFCons = UFEmitente(ufemitente),
                });
                return comb;
            }
            else
            {
                // Without an ANP code, totalQuatidadeProdutoNotaMono is zeroed and null is
                // returned, leaving Prod.Comb unset. CriarDet sums the quantities of all items
                // before this runs, so the total survives only when every item has an ANP code.
                // For example, items of 10 and 5 where the second has no code end with 0.
                totalQuatidadeProdutoNotaMono = 0;
                return null;
            }
            
        }
    }
}
