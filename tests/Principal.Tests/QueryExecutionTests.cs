/*
 * Runs SQL scripts through QueryExecution.Execute and checks the tables, messages, errors,
 * cancellation flag and current database it reports. The Executar helper sets the first editor
 * line, the analyse flag and the token, and it collects every reported message into one list. The
 * tests cover GO with a repeat count, naming of duplicate and unnamed columns, message order,
 * mapping an error back to an editor line, analysis without execution, cancellation between
 * batches, and USE changing the database.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Threading;
using Principal.Aplicacoes;
using Xunit;

namespace Principal.Tests
{
    /// <summary>The SQL console engine against the SQL Server stand-in.</summary>
    public class QueryExecutionTests
    {
        /// <summary>
        /// The callback locks the list because messages may be reported from another thread. The
        /// fixed 30 argument is the same in every test.
        /// </summary>
        static QueryExecution.Result Executar(string sql, List<string> mensagens, bool analisar = false, int primeiraLinha = 1, CancellationToken token = default)
            => new QueryExecution().Execute(sql, primeiraLinha, analisar, 30, token, m => { lock (mensagens) mensagens.Add(m); });

        [Fact]
        public void ExecutaLotesComRepeticaoEDevolveTabelasEMensagens()
        {
            var mensagens = new List<string>();
            // GO 3 runs the INSERT batch three times, so the grouped row for Id 1 counts 3. The
            // SELECT lists Id twice and has an unnamed aggregate.
            string script = "CREATE TABLE #Itens (Id int, Nome varchar(20))\nGO\nINSERT INTO #Itens VALUES (1, 'Arroz')\nGO 3\nPRINT 'inseridos'\n" +
                            "SELECT Id, Id, Nome, COUNT(*) FROM #Itens GROUP BY Id, Nome";

            using (var r = Executar(script, mensagens))
            {
                Assert.Null(r.Error);
                var tabela = r.Tables.Single();
                Assert.Equal("Resultado 1", tabela.TableName);
                // The second Id gets the suffix _2, and the unnamed fourth column is named after
                // its 1-based position.
                Assert.Equal(new[] { "Id", "Id_2", "Nome", "Coluna4" }, tabela.Columns.Cast<System.Data.DataColumn>().Select(c => c.ColumnName));
                Assert.Equal(new object[] { 1, 1, "Arroz", 3 }, tabela.Rows[0].ItemArray);
                Assert.Equal("Principal", r.Database);
            }
            // Mono's SqlClient repeats the text of an info message in its Message.
            Assert.Equal(6, mensagens.Count);
            // Indexes 0 to 2 are the row counts of the three repeated inserts and index 4 is
            // another row count. PRINT sits between them at index 3, and the result summary comes
            // last.
            Assert.All(mensagens.Take(3).Append(mensagens[4]), m => Assert.Equal("(1 linha(s) afetada(s))", m));
            Assert.StartsWith("inseridos", mensagens[3]);
            Assert.Equal("Resultado 1: 1 linha(s) retornada(s).", mensagens[5]);
        }

        [Fact]
        public void ErroInformaALinhaDoEditor()
        {
            var mensagens = new List<string>();

            using (var r = Executar("SELECT 1\nGO\n\nSELECT *\nFROM NaoExiste", mensagens, primeiraLinha: 10))
            {
                Assert.IsType<SqlException>(r.Error);
                // The first batch's table is kept even though a later batch fails.
                Assert.Single(r.Tables);
            }
            Assert.StartsWith("Msg 208, Level 16, State 1, Linha 13" + Environment.NewLine + "Invalid object name 'NaoExiste'.", mensagens.Last());
        }

        [Fact]
        public void AnalisarNaoExecutaNadaERecusaParseonlyNoScript()
        {
            var mensagens = new List<string>();

            // In analyse mode the CREATE never runs, so the next plain execution cannot find the
            // table.
            using (var r = Executar("CREATE TABLE AnaliseTeste (a int)\nGO\nINSERT INTO AnaliseTeste VALUES (1)", mensagens, analisar: true))
                Assert.Null(r.Error);
            using (var r = Executar("SELECT * FROM AnaliseTeste", mensagens))
                Assert.Contains("Invalid object name 'AnaliseTeste'", r.Error.Message);
            // A script that sets PARSEONLY itself is refused in analyse mode with
            // InvalidOperationException instead of a server error.
            using (var r = Executar("SET PARSEONLY ON\nSELECT 1", mensagens, analisar: true))
                Assert.IsType<InvalidOperationException>(r.Error);
        }

        [Fact]
        public void CancelamentoPeloTokenInterrompeOScript()
        {
            var mensagens = new List<string>();
            // The token fires after 300 ms, during the 2-second wait, so the SELECT batch never
            // runs. Cancellation is reported through Cancelled, not through Error.
            using (var cancelar = new CancellationTokenSource(300))
            using (var r = Executar("WAITFOR DELAY '00:00:02'\nGO\nSELECT 1", mensagens, token: cancelar.Token))
            {
                Assert.True(r.Cancelled);
                Assert.Null(r.Error);
                Assert.Empty(r.Tables);
            }
        }

        [Fact]
        public void UseTrocaOBancoInformado()
        {
            // Database follows the USE statement rather than staying on the default Principal.
            using (var r = Executar("USE master", new List<string>()))
                Assert.Equal("master", r.Database);
        }
    }
}
