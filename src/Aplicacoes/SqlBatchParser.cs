/*
 * Splits a T-SQL script into batches at GO lines and masks comments and literals so that words
 * inside them are ignored. Scanner keeps the open quote and the block-comment depth between calls,
 * so Split, feeding it one line at a time, knows whether each line begins and ends outside any
 * string or comment. Split records each batch's text, first line and repeat count from GO n, and
 * Mask applies the same scanning to a whole text in one call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace Principal.Aplicacoes
{
    internal static class SqlBatchParser
    {
        /// <summary>
        /// StartLine is the 1-based script line where the batch text begins; Repeat comes from GO n
        /// and is 1 for the last batch.
        /// </summary>
        internal sealed class Batch
        {
            public string Text;
            public int StartLine;
            public int Repeat;
        }

        private sealed class Scanner
        {
            /// <summary>
            /// quote holds the closing character awaited for an open literal or bracketed name,
            /// '\0' when none; depth counts nested block comments, and both persist across Mask
            /// calls.
            /// </summary>
            private char quote;
            private int depth;

            public bool Neutral { get { return quote == 0 && depth == 0; } }

            /// <summary>
            /// Returns a copy of the same length with comment and literal characters blanked; with
            /// markLiterals the opening quote becomes '?', and a line comment ends at a line break.
            /// </summary>
            public string Mask(string text, bool markLiterals = false)
            {
                char[] chars = text.ToCharArray();
                bool lineComment = false;
                for (int i = 0; i < text.Length; i++)
                {
                    char c = text[i];
                    char n = i + 1 < text.Length ? text[i + 1] : '\0';
                    if (lineComment)
                    {
                        if (c == '\r' || c == '\n') lineComment = false; else chars[i] = ' ';
                        continue;
                    }
                    if (depth > 0)
                    {
                        chars[i] = ' ';
                        if (c == '/' && n == '*') { depth++; chars[++i] = ' '; }
                        else if (c == '*' && n == '/') { depth--; chars[++i] = ' '; }
                        continue;
                    }
                    if (quote != 0)
                    {
                        chars[i] = ' ';
                        if (c == quote)
                        {
                            // A doubled closing character, as in 'it''s', is an escape and keeps
                            // the literal open.
                            if (n == quote) chars[++i] = ' ';
                            else quote = '\0';
                        }
                        continue;
                    }
                    if (c == '-' && n == '-') { lineComment = true; chars[i] = chars[++i] = ' '; }
                    else if (c == '/' && n == '*') { depth++; chars[i] = chars[++i] = ' '; }
                    else if (c == '\'' || c == '"' || c == '[')
                    {
                        quote = c == '[' ? ']' : c;
                        chars[i] = markLiterals ? '?' : ' ';
                    }
                }
                return new string(chars);
            }
        }

        public static List<Batch> Split(string sql)
        {
            List<Batch> batches = new List<Batch>();
            StringBuilder current = new StringBuilder();
            Scanner scanner = new Scanner();
            int line = 0, start = 1;
            using (StringReader reader = new StringReader(sql))
            {
                string row;
                while ((row = reader.ReadLine()) != null)
                {
                    line++;
                    bool neutral = scanner.Neutral;
                    // Literals are marked so that GO 'x', masked to GO ?, fails the pattern, while
                    // a trailing -- comment is blanked and still allowed.
                    string masked = scanner.Mask(row, true);
                    Match match = neutral ? Regex.Match(masked, @"^\s*GO(?:\s+([0-9]+))?\s*$", RegexOptions.IgnoreCase) : Match.Empty;
                    if (match.Success && scanner.Neutral)
                    {
                        int repeat = 1;
                        // Counts outside 1 to 10000, or too large for int, are rejected.
                        if (match.Groups[1].Success && (!int.TryParse(match.Groups[1].Value, out repeat) || repeat < 1 || repeat > 10000))
                            throw new FormatException("GO deve repetir de 1 a 10000 vezes. Linha " + line);
                        Add(batches, current, start, repeat);
                        start = line + 1;
                        continue;
                    }
                    if (neutral && Regex.IsMatch(masked, @"^\s*(:|!!)", RegexOptions.IgnoreCase))
                        throw new NotSupportedException("Comandos SQLCMD (:r, :setvar, !! etc.) não são suportados. Linha " + line);
                    current.AppendLine(row);
                }
            }
            Add(batches, current, start, 1);
            return batches;
        }

        private static void Add(List<Batch> batches, StringBuilder text, int line, int repeat)
        {
            // Blank batches are dropped but the buffer is still cleared, so an empty script yields
            // an empty list.
            if (!string.IsNullOrWhiteSpace(text.ToString())) batches.Add(new Batch { Text = text.ToString(), StartLine = line, Repeat = repeat });
            text.Clear();
        }

        public static string Mask(string sql) { return new Scanner().Mask(sql); }
    }
}
