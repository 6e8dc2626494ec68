/*
 * Runs a SQL script on one new connection: it splits the script into GO-separated batches, runs
 * each one (repeated as the batch asks) and collects result sets, server messages and errors into
 * a Result that the caller owns and disposes. Execute drives the flow, ReadResults turns each
 * result set into a DataTable, and RunNonQuery issues the SET PARSEONLY switches used by the
 * analyse mode. Activate, Deactivate and Cancel share activeCommand under the gate lock, so Cancel
 * reaches whatever command is running at that moment, whether it is called directly or through the
 * token registration. Errors and cancellation are recorded in the Result rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Threading;

namespace Principal.Aplicacoes
{
    internal sealed class QueryExecution
    {
        /// <summary>
        /// Guards activeCommand between the executing thread and Cancel, which may run on another
        /// thread or inside the token callback.
        /// </summary>
        private readonly object gate = new object();
        private SqlCommand activeCommand;

        /// <summary>
        /// Outcome of one Execute call; Tables keeps result sets in arrival order, including one
        /// only partly loaded when cancellation or an error stopped reading.
        /// </summary>
        internal sealed class Result : IDisposable
        {
            public readonly List<DataTable> Tables = new List<DataTable>();
            public Exception Error;
            public bool Cancelled;
            public string Database;

            public void Dispose()
            {
                foreach (DataTable table in Tables) table.Dispose();
                Tables.Clear();
            }
        }

        /// <summary>
        /// Does nothing when no command is active; exceptions from the cancel attempt are swallowed
        /// so a late or redundant cancel cannot fail the caller.
        /// </summary>
        public void Cancel()
        {
            lock (gate)
            {
                if (activeCommand == null) return;
                try { activeCommand.Cancel(); }
                catch (InvalidOperationException) { }
                catch (SqlException) { }
            }
        }

        /// <summary>
        /// firstLine is the caller's line number for the first line of sql and is used to map
        /// server error lines back; parseOnly makes the server only check the syntax, running each
        /// batch once.
        /// </summary>
        public Result Execute(string sql, int firstLine, bool parseOnly, int timeout, CancellationToken token, Action<string> message)
        {
            Result result = new Result();
            int line = firstLine;

            try
            {
                List<SqlBatchParser.Batch> batches = SqlBatchParser.Split(sql);
                // The search runs on masked text, so PARSEONLY inside a comment or string literal
                // is ignored; the script may not set it because this method issues SET PARSEONLY
                // ON and OFF itself.
                if (parseOnly && System.Text.RegularExpressions.Regex.IsMatch(SqlBatchParser.Mask(sql), @"\bPARSEONLY\b", System.Text.RegularExpressions.RegexOptions.IgnoreCase))
                    throw new InvalidOperationException("Remova SET PARSEONLY do script antes de usar Analisar.");
                token.ThrowIfCancellationRequested();

                // The registration is disposed before the connection, so the Cancel callback stops
                // being registered before the connection closes.
                using (SqlConnection connection = new Classes.ConexaoNova().Abrir())
                using (CancellationTokenRegistration registration = token.Register(Cancel))
                {
                    // Checked again after the connection opens, because a cancel during the open
                    // had no command to reach.
                    token.ThrowIfCancellationRequested();
                    if (parseOnly) RunNonQuery(connection, "SET PARSEONLY ON", timeout, token);
                    try
                    {
                        foreach (SqlBatchParser.Batch batch in batches)
                        {
                            // Maps the batch to the caller's numbering: with firstLine 10 and
                            // StartLine 5, line becomes 14, the base for error reports.
                            line = firstLine + batch.StartLine - 1;
                            for (int repeat = 0; repeat < (parseOnly ? 1 : batch.Repeat); repeat++)
                            {
                                token.ThrowIfCancellationRequested();
                                using (SqlCommand command = new SqlCommand(batch.Text, connection))
                                {
                                    command.CommandTimeout = timeout;
                                    // The handlers are attached per command and removed in
                                    // finally, so repeated batches on the same connection do not
                                    // stack handlers and duplicate messages.
                                    SqlInfoMessageEventHandler info = (s, e) => message(e.Message);
                                    StatementCompletedEventHandler statement = (s, e) => message("(" + e.RecordCount + " linha(s) afetada(s))");
                                    connection.InfoMessage += info;
                                    command.StatementCompleted += statement;
                                    Activate(command, token);
                                    try
                                    {
                                        if (parseOnly) command.ExecuteNonQuery();
                                        else ReadResults(command, result, token, message);
                                    }
                                    finally
                                    {
                                        Deactivate();
                                        connection.InfoMessage -= info;
                                        command.StatementCompleted -= statement;
                                    }
                                }
                            }
                        }
                    }
                    finally
                    {
                        // Read in finally so the current database is recorded even after an error,
                        // including a change made by the script.
                        result.Database = connection.Database;
                        if (parseOnly && connection.State == ConnectionState.Open)
                        {
                            // Uses CancellationToken.None so PARSEONLY is switched off even after
                            // a cancel; a failure here becomes a message instead of replacing the
                            // run's outcome.
                            try { RunNonQuery(connection, "SET PARSEONLY OFF", timeout, CancellationToken.None); }
                            catch (Exception finish) { message("Falha ao finalizar análise: " + finish.Message); }
                        }
                    }
                }
            }
            catch (OperationCanceledException) { result.Cancelled = true; }
            catch (SqlException ex)
            {
                // A SqlException raised once the token is set is counted as cancellation, since
                // cancelling a running command can surface as a SqlException.
                if (token.IsCancellationRequested) result.Cancelled = true;
                else
                {
                    result.Error = ex;
                    foreach (SqlError error in ex.Errors)
                        message("Msg " + error.Number + ", Level " + error.Class + ", State " + error.State + ", Linha " +
                                (string.IsNullOrEmpty(error.Procedure) ? line + Math.Max(1, error.LineNumber) - 1 : error.LineNumber) +
                                (string.IsNullOrEmpty(error.Procedure) ? "" : ", Procedimento " + error.Procedure) + Environment.NewLine + error.Message);
                }
            }
            catch (Exception ex)
            {
                result.Error = ex;
                message(ex.Message);
            }
            return result;
        }

        /// <summary>
        /// A continue inside the do-while jumps to the NextResult condition, so result sets without
        /// columns are skipped without ending the loop.
        /// </summary>
        private static void ReadResults(SqlCommand command, Result result, CancellationToken token, Action<string> message)
        {
            using (SqlDataReader reader = command.ExecuteReader())
                do
                {
                    if (reader.FieldCount == 0) continue;
                    // The numbering continues across batches and repeats because it counts the
                    // tables already in the Result.
                    DataTable table = new DataTable("Resultado " + (result.Tables.Count + 1));
                    HashSet<string> names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        string original = reader.GetName(i);
                        // Names are made unique case-insensitively while Caption keeps the
                        // server's name: Id, id and an unnamed third column become Id, id_2 and
                        // Coluna3, with captions Id, id and (sem nome).
                        string unique = string.IsNullOrEmpty(original) ? "Coluna" + (i + 1) : original;
                        int sequence = 2;
                        while (!names.Add(unique)) unique = (string.IsNullOrEmpty(original) ? "Coluna" + (i + 1) : original) + "_" + sequence++;
                        DataColumn column = table.Columns.Add(unique, reader.GetFieldType(i));
                        column.Caption = string.IsNullOrEmpty(original) ? "(sem nome)" : original;
                    }
                    // The table is added before loading, so one cut short by a cancel still sits
                    // in the Result where Dispose reaches it.
                    result.Tables.Add(table);
                    table.BeginLoadData();
                    try
                    {
                        while (reader.Read())
                        {
                            // Checked per row so a large result set stops soon after cancellation.
                            token.ThrowIfCancellationRequested();
                            object[] values = new object[reader.FieldCount];
                            reader.GetValues(values);
                            table.Rows.Add(values);
                        }
                    }
                    finally { table.EndLoadData(); }
                    message(table.TableName + ": " + table.Rows.Count + " linha(s) retornada(s).");
                } while (reader.NextResult());
        }

        /// <summary>
        /// Runs one statement as the active command so that Cancel can reach it as well.
        /// </summary>
        private void RunNonQuery(SqlConnection connection, string text, int timeout, CancellationToken token)
        {
            using (SqlCommand command = new SqlCommand(text, connection))
            {
                command.CommandTimeout = timeout;
                Activate(command, token);
                try { command.ExecuteNonQuery(); }
                finally { Deactivate(); }
            }
        }

        /// <summary>
        /// The token is checked under the same lock Cancel takes, so a cancellation either throws
        /// here before the command is published or finds it in activeCommand afterwards.
        /// </summary>
        private void Activate(SqlCommand command, CancellationToken token)
        {
            lock (gate)
            {
                token.ThrowIfCancellationRequested();
                activeCommand = command;
            }
        }

        private void Deactivate()
        {
            lock (gate) { activeCommand = null; }
        }
    }
}
