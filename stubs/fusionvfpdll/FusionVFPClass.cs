// Stand-in for the Visual FoxPro class over Solid Business Central's tables (fusionvfpdll).
// Business Central is a host program that can't be had here: this plain stand-in reads the
// dBASE/FoxPro .DBF tables in the current folder (C, N, D and L fields) and answers the calls
// that the program makes. It writes nothing into the tables.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace fusionvfpdll
{
    public class FusionVFPClass
    {
        private static readonly Regex selectPattern = new Regex(
            @"^select recno\(\) as recno, deleted\(\) as deleted, \* from ([\w\\]+)(?: where ([\w+]+) = '([^']*)')? into cursor vfptmp$",
            RegexOptions.IgnoreCase);

        private string lastError = "";
        private readonly StringBuilder messages = new StringBuilder();
        private Table cursor;

        public string GetLastError() => lastError;

        public string GetMessages()
        {
            string text = messages.ToString();
            messages.Clear();
            return text;
        }

        public void InitSetup() => call(() =>
        {
            if (!File.Exists("GMBIL.DBF"))
            {
                throw new FileNotFoundException("GMBIL.DBF is not in " + Environment.CurrentDirectory);
            }
        });

        public void RunCommand(string cmd) => call(() =>
        {
            if (cmd.Trim().Equals("close all", StringComparison.OrdinalIgnoreCase))
            {
                cursor = null;
                return;
            }
            Match match = selectPattern.Match(cmd.Trim());
            if (!match.Success)
            {
                throw new NotSupportedException("Unsupported command: " + cmd);
            }
            Table table = Table.Read(match.Groups[1].Value);
            if (match.Groups[2].Success)
            {
                // Fields are joined at their full width; as in FoxPro with SET EXACT OFF, the
                // value needs only to begin with the text compared.
                int[] fields = match.Groups[2].Value.Split('+').Select(table.FieldIndex).ToArray();
                string value = match.Groups[3].Value;
                table.Records.RemoveAll(r => !string.Concat(fields.Select(f => r.Values[f])).StartsWith(value, StringComparison.Ordinal));
            }
            cursor = table;
        });

        public void CopyAliasToCsv(string alias, string path) => call(() =>
        {
            if (cursor == null || !alias.Equals("vfptmp", StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidOperationException("Alias " + alias + " is not found.");
            }
            var sb = new StringBuilder();
            sb.Append("recno,deleted");
            foreach (Field field in cursor.Fields)
            {
                sb.Append(',').Append(field.Name.ToLowerInvariant());
            }
            sb.Append("\r\n");
            foreach (Record record in cursor.Records)
            {
                sb.Append(record.Recno).Append(',').Append(record.Deleted ? 'T' : 'F');
                for (int i = 0; i < cursor.Fields.Count; i++)
                {
                    sb.Append(',').Append(csvValue(cursor.Fields[i], record.Values[i]));
                }
                sb.Append("\r\n");
            }
            File.WriteAllText(path, sb.ToString(), Encoding.GetEncoding(1252));
        });

        public int GetReccount(string table)
        {
            int count = 0;
            call(() => count = Table.Read(table).Records.Count);
            return count;
        }

        public string GetLastBillno(string subno, string type)
        {
            string billno = "";
            call(() =>
            {
                Table table = Table.Read("GMBIL");
                int mb = table.FieldIndex("MB"), bilOrd = table.FieldIndex("BIL_ORD"), no = table.FieldIndex("BILLNO");
                billno = table.Records
                    .Where(r => r.Values[mb].Trim() == subno && r.Values[bilOrd].Trim() == type)
                    .Select(r => r.Values[no].Trim())
                    .OrderBy(b => b, StringComparer.Ordinal)
                    .LastOrDefault() ?? "";
            });
            return billno;
        }

        public void SaveTrans(string first, string second) => save("Saved transaction", first, second);

        public void SaveCount(string first, string second) => save("Saved count", first, second);

        public void ReadMemFileToFile(string name) => call(() => File.Copy(name + ".MEM", "BB594D5F.TMP", true));

        private void save(string what, string first, string second) => call(() =>
        {
            XDocument.Load(first);
            int items = XDocument.Load(second).Root.Elements().Count();
            messages.AppendLine(string.Format("{0}: {1} item(s)", what, items));
        });

        /// <summary>
        /// Each call first clears the last error; a failure becomes the last error.
        /// </summary>
        private void call(Action action)
        {
            lastError = "";
            try
            {
                action();
            }
            catch (Exception e)
            {
                lastError = e.Message;
            }
        }

        private static string csvValue(Field field, string raw)
        {
            switch (field.Type)
            {
                case 'C':
                    return "\"" + raw.Trim() + "\"";
                case 'D':
                    DateTime date;
                    return DateTime.TryParseExact(raw, "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out date)
                        ? date.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture) : "";
                case 'L':
                    return "TtYy".IndexOf(raw.Trim()) >= 0 && raw.Trim().Length == 1 ? "T" : "F";
                default:
                    return raw.Trim();
            }
        }

        private class Field
        {
            public string Name;
            public char Type;
            public int Length;
        }

        private class Record
        {
            public int Recno;
            public bool Deleted;
            public string[] Values;
        }

        /// <summary>
        /// A .DBF file: a 32-byte header, 32-byte field descriptors ended by 0x0D, then
        /// fixed-width records, each led by its deletion flag.
        /// </summary>
        private class Table
        {
            public List<Field> Fields = new List<Field>();
            public List<Record> Records = new List<Record>();

            public int FieldIndex(string name)
            {
                int index = Fields.FindIndex(f => f.Name.Equals(name.Trim(), StringComparison.OrdinalIgnoreCase));
                if (index < 0)
                {
                    throw new ArgumentException("Variable '" + name + "' is not found.");
                }
                return index;
            }

            public static Table Read(string name)
            {
                string path = Path.ChangeExtension(name, ".DBF");
                if (!File.Exists(path))
                {
                    throw new FileNotFoundException("File '" + path + "' does not exist.");
                }
                byte[] data = File.ReadAllBytes(path);
                Encoding encoding = Encoding.GetEncoding(1252);
                int count = BitConverter.ToInt32(data, 4);
                int headerLength = BitConverter.ToInt16(data, 8);
                int recordLength = BitConverter.ToInt16(data, 10);
                var table = new Table();
                for (int pos = 32; data[pos] != 0x0D; pos += 32)
                {
                    table.Fields.Add(new Field
                    {
                        Name = encoding.GetString(data, pos, 11).TrimEnd('\0'),
                        Type = (char)data[pos + 11],
                        Length = data[pos + 16],
                    });
                }
                for (int i = 0; i < count; i++)
                {
                    int pos = headerLength + i * recordLength;
                    var record = new Record { Recno = i + 1, Deleted = data[pos] == '*', Values = new string[table.Fields.Count] };
                    pos++;
                    for (int f = 0; f < table.Fields.Count; f++)
                    {
                        record.Values[f] = encoding.GetString(data, pos, table.Fields[f].Length);
                        pos += table.Fields[f].Length;
                    }
                    table.Records.Add(record);
                }
                return table;
            }
        }
    }
}
