/*
 * Produces the period report in two formats from the same inputs. GerarExcel fills an EPPlus
 * worksheet cell by cell and saves it. GerarPdf builds a landscape iTextSharp document holding one
 * table. Both bold the last row and give decimal cells currency formatting. The two methods share
 * only the title and the culture, so a caller can use either one alone.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using iTextSharp.text;
using iTextSharp.text.pdf;
using OfficeOpenXml;

namespace Principal.Relatorios
{
    /// <summary>
    /// Writes the period result (the status line, the grid's headers and rows, the last being the
    /// total) as .xlsx or .pdf into the caller's stream, which the caller closes. Amounts
    /// (decimal cells) are shown as pt-BR currency.
    /// </summary>
    public static class ReceberPagarVendasExportacao
    {
        /// <summary>
        /// Only the PDF text uses this culture. The worksheet stores raw decimals and relies on the
        /// fixed number format below.
        /// </summary>
        private static readonly CultureInfo Cultura = CultureInfo.GetCultureInfo("pt-BR");
        private const string Titulo = "Resultado por período";

        /// <summary>
        /// Layout: title in A1, description in A2, row 3 left blank, headers in row 4 and data from
        /// row 5. Each row needs at least as many cells as there are headers, and extra cells are
        /// ignored. With no rows, only the title, description and headers are written.
        /// </summary>
        public static void GerarExcel(Stream destino, string descricao, string[] cabecalhos, List<object[]> linhas)
        {
            using (var pacote = new ExcelPackage())
            {
                var planilha = pacote.Workbook.Worksheets.Add("Resultado");
                planilha.Cells[1, 1].Value = Titulo;
                planilha.Cells[1, 1].Style.Font.Bold = true;
                planilha.Cells[2, 1].Value = descricao;
                for (int c = 0; c < cabecalhos.Length; c++)
                {
                    planilha.Cells[4, c + 1].Value = cabecalhos[c];
                    planilha.Cells[4, c + 1].Style.Font.Bold = true;
                }
                for (int l = 0; l < linhas.Count; l++)
                    for (int c = 0; c < cabecalhos.Length; c++)
                    {
                        var celula = planilha.Cells[5 + l, c + 1];
                        celula.Value = linhas[l][c];
                        // Only decimal values get the currency format. Its second section covers
                        // negatives with a leading minus. Integers and doubles stay plain numbers.
                        if (linhas[l][c] is decimal)
                            celula.Style.Numberformat.Format = "\"R$\" #,##0.00;-\"R$\" #,##0.00";
                        // The last row is bolded as the total, so a single-row result is bold as
                        // well.
                        if (l == linhas.Count - 1)
                            celula.Style.Font.Bold = true;
                    }
                for (int c = 1; c <= cabecalhos.Length; c++)
                    planilha.Column(c).Width = c == 1 ? 18 : 16;
                pacote.SaveAs(destino);
            }
        }

        public static void GerarPdf(Stream destino, string descricao, string[] cabecalhos, List<object[]> linhas)
        {
            var documento = new Document(PageSize.A4.Rotate(), 30, 30, 30, 30);
            var escritor = PdfWriter.GetInstance(documento, destino);
            // Stops documento.Close from also closing destino, which stays open for the caller.
            escritor.CloseStream = false;
            documento.Open();
            documento.Add(new Paragraph(Titulo, FontFactory.GetFont(FontFactory.HELVETICA_BOLD, 14)));
            documento.Add(new Paragraph(descricao, FontFactory.GetFont(FontFactory.HELVETICA, 9)) { SpacingAfter = 10 });
            // Cells flow left to right across as many columns as there are headers. A row with a
            // different number of values shifts every later cell, and an incomplete final row is
            // left out of the table.
            var tabela = new PdfPTable(cabecalhos.Length) { WidthPercentage = 100 };
            foreach (string cabecalho in cabecalhos)
                tabela.AddCell(new PdfPCell(new Phrase(cabecalho, FontFactory.GetFont(FontFactory.HELVETICA_BOLD, 9))) { GrayFill = 0.9f });
            for (int l = 0; l < linhas.Count; l++)
            {
                // The last row uses the bold font so the total stands out.
                var fonte = FontFactory.GetFont(l == linhas.Count - 1 ? FontFactory.HELVETICA_BOLD : FontFactory.HELVETICA, 9);
                // Decimals become pt-BR currency text such as "R$ 1.234,50", aligned right. Every
                // other value goes through Convert.ToString, so null prints as an empty cell.
                foreach (object valor in linhas[l])
                    tabela.AddCell(new PdfPCell(new Phrase(valor is decimal d ? d.ToString("C2", Cultura) : Convert.ToString(valor, Cultura), fonte))
                    {
                        HorizontalAlignment = valor is decimal ? Element.ALIGN_RIGHT : Element.ALIGN_LEFT
                    });
            }
            documento.Add(tabela);
            // Close finishes the PDF structure. Without it, destino would hold an incomplete file.
            documento.Close();
        }
    }
}
