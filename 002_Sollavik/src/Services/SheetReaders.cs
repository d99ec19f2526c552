/*
 * Turns a delimited text, XML or JSON file into one ArraySheet named after the file, whose rows
 * are lists of cell strings. The delimited reader keeps rows as it parses them and does not pad
 * them to equal length. The XML and JSON readers first find a repeated group of records. They then
 * build a header row from every field name, in first-seen order, and give each record one row
 * aligned to that header, with "" where a field is missing. Text files are read in the encoding
 * that DelimitedReader.DetectEncoding reports.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;
namespace Sollavik.Services
{
    // ───────── DelimitedSheetReader — CSV/TXT ─────────
    internal static class DelimitedSheetReader
    {
        public static IEnumerable<ISheetLike> Read(string filePath)
        {
            string text = File.ReadAllText(filePath, DelimitedReader.DetectEncoding(filePath));
            char delimiter = DetectDelimiter(text);
            var rows = ParseRows(text, delimiter);
            return new ISheetLike[] { new ArraySheet(Path.GetFileNameWithoutExtension(filePath), rows) };
        }

        /// <summary>
        /// Picks the candidate seen most often in the first non-blank line. Only a strictly greater
        /// count replaces the current pick, so a tie keeps the earlier candidate, and a line with
        /// none of them gives ';'. Example: "a;b,c,d" counts ';' 1, '\t' 0, ',' 2, '|' 0, so ','
        /// wins.
        /// </summary>
        private static char DetectDelimiter(string text)
        {
            string firstLine = text.Split('\n').FirstOrDefault(l => l.Trim().Length > 0) ?? "";
            char best = ',';
            int bestCount = -1;
            foreach (char candidate in new[] { ';', '\t', ',', '|' })
            {
                int count = firstLine.Count(c => c == candidate);
                if (count > bestCount) { bestCount = count; best = candidate; }
            }
            return best;
        }

        /// <summary>
        /// A character-by-character state machine. Inside quotes, delimiters and newlines are kept
        /// as text. Outside quotes, '\r' is dropped, so CRLF and LF endings give the same rows.
        /// Example: "a""b",c gives the cells a"b and c.
        /// </summary>
        private static List<IReadOnlyList<string>> ParseRows(string text, char delimiter)
        {
            var rows = new List<IReadOnlyList<string>>();
            var cur = new StringBuilder();
            var rowCells = new List<string>();
            bool inQuotes = false;
            for (int i = 0; i < text.Length; i++)
            {
                char ch = text[i];
                if (inQuotes)
                {
                    if (ch == '"')
                    {
                        // A doubled quote inside quotes stands for one literal quote and consumes
                        // both characters; a single quote closes the quoted part.
                        if (i + 1 < text.Length && text[i + 1] == '"') { cur.Append('"'); i++; }
                        else inQuotes = false;
                    }
                    else cur.Append(ch);
                    continue;
                }
                // A quote outside quoted mode opens it anywhere in a cell and is not kept itself,
                // so x"y"z reads as xyz.
                if (ch == '"') { inQuotes = true; continue; }
                if (ch == delimiter)
                {
                    rowCells.Add(cur.ToString()); cur.Clear();
                }
                else if (ch == '\r') { /* ignore */ }
                else if (ch == '\n')
                {
                    rowCells.Add(cur.ToString()); cur.Clear();
                    AddRow(rows, rowCells);
                    rowCells = new List<string>();
                }
                else cur.Append(ch);
            }
            // Flushes a last row that has no trailing newline. After a final newline both buffers
            // are empty, so no extra row is added.
            if (cur.Length > 0 || rowCells.Count > 0)
            {
                rowCells.Add(cur.ToString());
                AddRow(rows, rowCells);
            }
            return rows;
        }

        /// <summary>
        /// Rows whose cells are all blank or whitespace are dropped, so blank lines produce no row.
        /// </summary>
        private static void AddRow(List<IReadOnlyList<string>> rows, List<string> cells)
        {
            // Skip fully-empty rows.
            if (cells.Any(c => !string.IsNullOrWhiteSpace(c)))
                rows.Add(cells);
        }
    }

    // ───────── XmlSheetReader ─────────
    internal static class XmlSheetReader
    {
        public static IEnumerable<ISheetLike> Read(string filePath)
        {
            var doc = XDocument.Load(filePath);
            if (doc.Root == null) return Array.Empty<ISheetLike>();
            var records = GetRecords(doc.Root);
            if (records.Count == 0) return Array.Empty<ISheetLike>();

            var headers = new List<string>();
            // Attributes are listed before child elements within each record, and each name is
            // added once across all records.
            foreach (var rec in records)
                foreach (var name in DirectChildNames(rec))
                    if (!headers.Contains(name)) headers.Add(name);

            var rows = new List<IReadOnlyList<string>> { headers };
            foreach (var rec in records)
                rows.Add(headers.Select(h => GetColumnValue(rec, h)).ToList());

            return new ISheetLike[] { new ArraySheet(Path.GetFileNameWithoutExtension(filePath), rows) };
        }

        /// <summary>
        /// Uses the root's most frequent child name if it occurs at least twice. Otherwise it looks
        /// one level down and takes the first root child whose own most frequent child repeats.
        /// Failing both, it returns the root's group, which may hold a single element. Example: in
        /// &lt;Export&gt;&lt;Info/&gt;&lt;Items&gt;&lt;Item/&gt;&lt;Item/&gt;&lt;/Items&gt;&lt;/Export&gt;,
        /// the root's groups each count 1, so the two Item elements are returned.
        /// </summary>
        private static List<XElement> GetRecords(XElement root)
        {
            var top = GroupRecords(root);
            if (top.Count >= 2) return top;
            foreach (var child in root.Elements())
            {
                var repeated = GroupRecords(child);
                if (repeated.Count >= 2) return repeated;
            }
            return top;
        }

        internal static List<XElement> GroupRecords(XElement parent)
        {
            // Groups by local name, ignoring namespaces. On a tie the stable descending sort keeps
            // the name that appears first in the document.
            var group = parent.Elements().GroupBy(e => e.Name.LocalName).OrderByDescending(g => g.Count()).FirstOrDefault();
            return group?.ToList() ?? new List<XElement>();
        }

        private static IEnumerable<string> DirectChildNames(XElement parent)
        {
            foreach (var attr in parent.Attributes()) yield return attr.Name.LocalName;
            foreach (var child in parent.Elements()) yield return child.Name.LocalName;
        }

        /// <summary>
        /// A child element wins over an attribute of the same name, and only the first match is
        /// read. An element's Value joins all its descendant text before trimming.
        /// </summary>
        private static string GetColumnValue(XElement record, string column)
        {
            var match = record.Elements().FirstOrDefault(e => e.Name.LocalName == column);
            if (match != null) return match.Value.Trim();
            return record.Attributes().FirstOrDefault(a => a.Name.LocalName == column)?.Value.Trim() ?? "";
        }
    }

    // ───────── JsonSheetReader ─────────
    internal static class JsonSheetReader
    {
        public static IEnumerable<ISheetLike> Read(string filePath)
        {
            var root = JToken.Parse(File.ReadAllText(filePath, DelimitedReader.DetectEncoding(filePath)));
            var array = FindRecordArray(root);
            // Only object entries of the array become records; strings, numbers and nested arrays
            // in it are ignored.
            var records = array?.OfType<JObject>().ToList() ?? new List<JObject>();
            if (records.Count == 0) return Array.Empty<ISheetLike>();

            var headers = new List<string>();
            foreach (var rec in records)
                foreach (var prop in rec.Properties())
                    if (!headers.Contains(prop.Name)) headers.Add(prop.Name);

            var rows = new List<IReadOnlyList<string>> { headers };
            foreach (var rec in records)
                rows.Add(headers.Select(h => rec[h] != null && rec[h].Type != JTokenType.Null ? rec[h].ToString() : "").ToList());

            return new ISheetLike[] { new ArraySheet(Path.GetFileNameWithoutExtension(filePath), rows) };
        }

        /// <summary>
        /// A root array is returned as it is, even with no objects in it. For an object root, the
        /// first property whose value is an array holding at least one object is used; deeper
        /// levels are not searched, and anything else gives null.
        /// </summary>
        private static JArray FindRecordArray(JToken root)
        {
            if (root is JArray arr) return arr;
            if (root is JObject obj)
            {
                foreach (var prop in obj.Properties())
                {
                    if (prop.Value is JArray inner && inner.OfType<JObject>().Any())
                        return inner;
                }
            }
            return null;
        }
    }

    internal static class DelimitedReader
    {
        public static Encoding DetectEncoding(string path)
        {
            using var sr = new StreamReader(path, Encoding.UTF8, detectEncodingFromByteOrderMarks: true);
            // CurrentEncoding reports the byte order mark only after a read; with no mark it stays
            // UTF-8.
            sr.Peek();                  // force BOM detection
            return sr.CurrentEncoding;
        }
    }
}
