/*
 * Checks SqlBatchParser.Split, which turns a script into batches with a start line and a repeat
 * count, and SqlBatchParser.Mask, which blanks out comments and string contents.
 */
using System;
using Principal.Aplicacoes;
using Xunit;

namespace Principal.Tests
{
    public class SqlBatchParserTests
    {
        [Fact]
        public void SeparaLotesPorGoComRepeticaoELinhaInicial()
        {
            var lotes = SqlBatchParser.Split("CREATE TABLE T (A int)\nGO\n\nINSERT INTO T VALUES (1)\ngo 3 \nSELECT * FROM T");

            Assert.Equal(3, lotes.Count);
            Assert.Equal(1, lotes[0].StartLine);
            Assert.Equal(3, lotes[1].StartLine);
            Assert.Equal(3, lotes[1].Repeat);
            Assert.Contains("INSERT", lotes[1].Text);
            Assert.Equal(6, lotes[2].StartLine);
            Assert.Equal(1, lotes[2].Repeat);
        }

        [Fact]
        public void GoDentroDeTextoOuComentarioNaoSepara()
        {
            // GO lines inside a string, a block comment or a bracketed name do not split the
            // script.
            var lotes = SqlBatchParser.Split("SELECT 'a\nGO\n'\n/* x\nGO\n*/\nSELECT [b\nGO]");

            Assert.Single(lotes);
        }

        [Fact]
        public void RecusaRepeticaoForaDoLimiteEComandosSqlcmd()
        {
            // The repeat count must be between 1 and 10000. The sqlcmd commands :setvar and !! are
            // refused with NotSupportedException.
            Assert.Throws<FormatException>(() => SqlBatchParser.Split("SELECT 1\nGO 0"));
            Assert.Throws<FormatException>(() => SqlBatchParser.Split("SELECT 1\nGO 10001"));
            Assert.Throws<NotSupportedException>(() => SqlBatchParser.Split(":setvar X 1\nSELECT 1"));
            Assert.Throws<NotSupportedException>(() => SqlBatchParser.Split("!!dir"));
        }

        [Fact]
        public void MascaraApagaComentariosEConteudoDeTexto()
        {
            // PARSEONLY appears once in a string, once in a line comment and once in a block
            // comment, and all three must vanish. The code outside them must stay where it was.
            string mascarado = SqlBatchParser.Mask("SELECT 'PARSEONLY' -- PARSEONLY\n/* PARSEONLY */ x");

            Assert.DoesNotContain("PARSEONLY", mascarado);
            Assert.Equal("SELECT ", mascarado.Substring(0, 7));
            Assert.EndsWith(" x", mascarado);
        }
    }
}
