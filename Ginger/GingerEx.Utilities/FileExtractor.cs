/*
 * Turns a CSV file into rows keyed by column name. GetDataFromCsv reads the whole file, lets
 * ReadCsv split it into records of raw fields, takes the first record as the header and maps each
 * later record onto it.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace GingerEx.Utilities
{
    public static class FileExtractor
    {
        /// <summary>
        /// The rows of a CSV file (the first line names the columns) as column name to value;
        /// headers gets the column names. Fields may be quoted ("a, b", "say ""hi""", line breaks).
        /// </summary>
        public static List<Dictionary<string, string>> GetDataFromCsv(string filePath, ref List<string> headers)
        {
            List<List<string>> records = ReadCsv(File.ReadAllText(filePath));
            // Headers are trimmed but values are not; an empty file gives no headers and no rows.
            headers = records.Count == 0 ? new List<string>() : records[0].Select(h => h.Trim()).ToList();
            // A ref parameter cannot be used inside a lambda, hence the local copy.
            List<string> columns = headers;
            // Records whose fields are all empty, such as blank lines, are dropped. Short records
            // pad with empty strings, extra fields are ignored, and a repeated header keeps its
            // first value: headers Name,Name,City with record a,b give Name=a, City empty.
            return records.Skip(1).Where(r => r.Any(f => f.Length > 0))
                .Select(r => columns.Select((c, i) => new { c, v = i < r.Count ? r[i] : string.Empty }).GroupBy(p => p.c).ToDictionary(g => g.Key, g => g.First().v)).ToList();
        }

        /// <summary>The values of a cell, as PlannerAddIn.BE.Common reads them.</summary>
        public static List<string> GetCommaSeperatedValues(string value)
        {
            return PlannerAddIn.BE.Common.GetCommaSeperatedValues(value);
        }

        /// <summary>
        /// quoted is true between an opening and a closing quote, where commas and line breaks are
        /// kept as text.
        /// </summary>
        private static List<List<string>> ReadCsv(string text)
        {
            List<List<string>> records = new List<List<string>>();
            List<string> record = new List<string>();
            StringBuilder field = new StringBuilder();
            bool quoted = false;
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (quoted)
                {
                    // Inside quotes a doubled quote is one literal quote, so "say ""hi""" yields
                    // say "hi".
                    if (c == '"' && i + 1 < text.Length && text[i + 1] == '"')
                    {
                        field.Append(c);
                        i++;
                    }
                    else if (c == '"')
                    {
                        quoted = false;
                    }
                    else
                    {
                        field.Append(c);
                    }
                }
                else if (c == '"')
                {
                    quoted = true;
                }
                else if (c == ',')
                {
                    record.Add(field.ToString());
                    field.Clear();
                }
                else if (c == '\n' || c == '\r')
                {
                    // CRLF counts as one break; a lone CR or LF also ends a record.
                    if (c == '\r' && i + 1 < text.Length && text[i + 1] == '\n')
                    {
                        i++;
                    }
                    record.Add(field.ToString());
                    field.Clear();
                    records.Add(record);
                    record = new List<string>();
                }
                else
                {
                    field.Append(c);
                }
            }
            // Keeps a last record with no trailing line break; text ending in a break adds nothing
            // more.
            if (field.Length > 0 || record.Count > 0)
            {
                record.Add(field.ToString());
                records.Add(record);
            }
            return records;
        }
    }
}
