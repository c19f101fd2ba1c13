/*
 * Parses delimited text from a file, stream or string into an optional header and a list of CsvRow
 * objects, and writes them back out as comma-separated text. LoadFromFile and LoadFromString both
 * hand a StreamReader to LoadFromStream. LoadFromStream pulls logical records from ReadLine and
 * splits each one with SplitLine. ReadLine uses CountQuote to keep reading physical lines while a
 * quoted field is still open. SplitLine and RemoveEscape handle either doubled quotes or a
 * separate escape character before a quote. Output goes through WriteCsvItem and WriteCsvItems,
 * which always use a comma and double quotes, whatever separator was used to load.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;
using System.Linq;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.Utils;

namespace Daldevel.RemoteDesktopManager.Business
{
	public class Csv
	{
		/// <summary>
		/// Holds every row added by LoadFromStream or AddRow; the header is kept in Header and
		/// never appears in this list.
		/// </summary>
		private readonly List<CsvRow> rows = new List<CsvRow>();

		public bool HasHeader { get; private set; }
		public string[] Header { get; private set; }
		/// <summary>
		/// Each access builds a new array, so adding or removing items in it leaves the CSV
		/// unchanged, though the CsvRow objects themselves are shared.
		/// </summary>
		public CsvRow[] Rows => rows.ToArray();

		private const char DEFAULT_SEPARATOR = ',';
		private const char DEFAULT_ESCAPE_CHARACTER = '"';


		#region Public Static Methods
        public static Csv LoadFromFile(string fileName, bool hasHeader)
        {
            return LoadFromFile(fileName, hasHeader, DEFAULT_SEPARATOR, DEFAULT_ESCAPE_CHARACTER);
        }

        public static Csv LoadFromFile(string fileName, bool hasHeader, char separator, char escapeCharacter)
        {
            // A missing file gives null rather than an exception, so callers must check the
            // result.
            if (!File.Exists(fileName))
            {
                return null;
            }

            var encoding = FileUtils.GetFileEncoding(fileName);
            using (var reader = new StreamReader(fileName, encoding))
            {
                return LoadFromStream(reader, hasHeader, separator, escapeCharacter);
            }
        }


        public static Csv LoadFromStream(StreamReader reader, bool hasHeader, char separator, char escapeCharacter)
        {
            var result = new Csv { HasHeader = hasHeader };

            // When hasHeader is true, only the first logical record becomes the header, and every
            // later record becomes a row.
            bool isHeader = hasHeader;

            string temp;
            do
            {
                temp = ReadLine(reader, escapeCharacter);
                string[] items = SplitLine(temp, separator, escapeCharacter);

                if (isHeader)
                {
                    result.Header = items;
                    isHeader = false;
                }
                else
                {
                    result.AddRow(items);
                }
            }
            while (temp != null && !reader.EndOfStream);

            return result;
        }

        private static string ReadLine(StreamReader reader, char escapeCharacter)
        {
            string temp = null;
            int count;

            do
            {
                // Physical lines are joined with a newline while the quote count is odd, so a
                // quoted field spanning lines stays whole. For example, reading a,"b gives a count
                // of 1, so the next line c" is appended; the joined record has 2 quotes, which
                // ends the loop.
                temp = temp == null ? reader.ReadLine() ?? string.Empty : temp + "\n" + reader.ReadLine();
                count = CountQuote(temp, escapeCharacter);
            }
            while (count != 0 && (count % 2) != 0 && !reader.EndOfStream);

            return temp;
        }

        public static Csv LoadFromString(string data, bool hasHeader)
        {
            return LoadFromString(data, hasHeader, DEFAULT_SEPARATOR, DEFAULT_ESCAPE_CHARACTER);
        }

        public static Csv LoadFromString(string data, bool hasHeader, char separator, char escapeCharacter)
        {
            using (var dataStream = new MemoryStream(Encoding.UTF8.GetBytes(data)))
            using (var reader = new StreamReader(dataStream))
            {
                return LoadFromStream(reader, hasHeader, separator, escapeCharacter);
            }
        }

        /// <summary>
        /// Quotes the item when quoteAll is set or when it holds a double quote, comma, CR or LF,
        /// doubling each inner quote: say "hi" becomes "say ""hi""". A null item becomes an empty
        /// field.
        /// </summary>
        public static string WriteCsvItem(string item, bool quoteAll = false)
        {
            if (item == null)
            {
                return string.Empty;
            }

            if (quoteAll || item.IndexOfAny("\",\n\r".ToCharArray()) > -1)
            {
                return "\"" + item.Replace("\"", "\"\"") + "\"";
            }

            return item;
        }

        public static string WriteCsvItems(IEnumerable<string> items)
        {
            if (items == null)
            {
                return string.Empty;
            }

            var strItems = new List<string>();
            foreach (var item in items)
            {
                strItems.Add(WriteCsvItem(item));
            }

            return StringUtils.Concat(strItems.ToArray(), DEFAULT_SEPARATOR.ToString());
        }


		#endregion

		public void AddRow(string[] values)
		{
			AddRow(new CsvRow(values));
		}

		/// <summary>
		/// A null row is ignored instead of being stored.
		/// </summary>
		public void AddRow(CsvRow csvRow)
		{
			if (csvRow == null)
			{
				return;
			}

			rows.Add(csvRow);
		}

		/// <summary>
		/// With a double-quote escape every quote counts, so a doubled quote adds two and keeps the
		/// parity. With another escape such as a backslash, a backslash-quote pair is skipped, but
		/// two backslashes followed by a quote count as one, because the escape was itself escaped.
		/// </summary>
		private static int CountQuote(IEnumerable<char> line, char escapeCharacter)
		{
			int count = 0;

			if (escapeCharacter == '"')
			{
				foreach (char item in line)
				{
					if (item == '"')
					{
						count++;
					}
				}
			}
			else
			{
				var characters = line.ToArray();
				for (int i = 0; i < characters.Length; i++)
				{
					if (characters[i] == '"')
					{
                        //if a single escaping character precede a quote
                        if (i > 0 && characters[i - 1] == escapeCharacter)
                        {
                            //single, not double escaping character, we must not count this quote
                            if (i <= 1 || characters[i - 2] != escapeCharacter)
                            {
                                continue;
                            }
                        }

						count++;
					}
				}
			}

			return count;
		}

		/// <summary>
		/// Empty input returns null, so an empty field comes back as null. Doubled escape
		/// characters collapse to one before escape-quote pairs turn into a plain quote.
		/// </summary>
		private static string RemoveEscape(string stringNoQuotes, char escapeCharacter)
		{
			if (string.IsNullOrEmpty(stringNoQuotes))
			{
				return null;
			}

			if (escapeCharacter == '"')
			{
				return stringNoQuotes.Replace("\"\"", "\"");
			}

			return stringNoQuotes.Replace($"{escapeCharacter}{escapeCharacter}", escapeCharacter.ToString()).Replace($"{escapeCharacter}\"", "\"");
		}

		private static string[] SplitLine(string line, char separator, char escapeCharacter)
		{
			// a,"b, c, d"
			// a,"b "" c"

            if (line?.IndexOf("\"") == -1)
            {
                return line.Split(separator).Select(s => s.Trim()).ToArray();
            }

			var items = new List<string>();
			// quoteCount is 1 inside a quoted section and 0 outside. Each unescaped quote toggles
			// it, and a doubled quote toggles it twice, which leaves the state unchanged.
			int quoteCount = 0;
			string buffer = string.Empty;
			
			char[] chars = line.ToCharArray();
			for (int i = 0; i < chars.Length; i++)
			{
				if (chars[i] == '"')
				{
					if (escapeCharacter == '"')
					{
						// escaping: """"
						// a,"b, c, d"
						// a,"b "" c"
                        quoteCount += quoteCount == 0 ? 1 : -1;
					}
					else
					{
						// escaping: ' '' 
						if (i > 0 && chars[i - 1] == escapeCharacter)
						{
							// An escape-escape-quote sequence is a real quote and toggles the
							// state; a single escape before the quote makes the quote literal.
							if (i > 1 && chars[i - 2] == escapeCharacter)
							{
								quoteCount += quoteCount == 0 ? 1 : -1;
							}
						}
						else
						{
							quoteCount += quoteCount == 0 ? 1 : -1;
						}
					}
				}

				// Separators end a field only outside quotes; inside quotes, separators and quote
				// characters stay in the buffer. When a field ends, the buffer is trimmed, passed
				// to StringUtils.RemoveQuotes and then unescaped.
				if (quoteCount == 0 && chars[i] == separator)
				{
					string value = StringUtils.RemoveQuotes(buffer.Trim());
					value = RemoveEscape(value, escapeCharacter);
					items.Add(value);
					buffer = string.Empty;
				}
				else
				{
					buffer += chars[i];
				}
			}

			// The last field has no separator after it, so it is flushed here: a line with n
			// separators outside quotes yields n + 1 items, and a,"b, c" yields two.
			items.Add(RemoveEscape(StringUtils.RemoveQuotes(buffer.Trim()), escapeCharacter));

			return items.ToArray();
		}

        public void SetHeader(string[] value)
        {
            // HasHeader is true only for a non-null, non-empty array, so ToString leaves out an
            // empty header.
            this.HasHeader = value == null ? false : value.Length > 0;
            this.Header = value;
        }

        public override string ToString()
        {
            var sb = new StringBuilder();
            if (HasHeader)
            {
                sb.AppendLine(WriteCsvItems(this.Header));
            }
            // Each row ends with AppendLine, and every value goes through WriteCsvItems, so the
            // output always uses commas and double quotes.
            this.rows.ForEach(r => sb.AppendLine(WriteCsvItems(r.Values)));
            return sb.ToString();
        }

        public void WriteToFile(string fileName)
        {
            FileService.WriteAllText(fileName, ToString());
        }
	}
}
