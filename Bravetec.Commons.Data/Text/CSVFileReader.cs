using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Bravetec.Commons.Data.Text {
	/// <summary>
	/// Reads a comma-separated file row by row. A field in double quotes may hold commas, line
	/// breaks and doubled quotes.
	/// </summary>
	public class CSVFileReader : IDisposable {
		private StreamReader reader;
		private EmptyLineBehavior emptyLineBehavior;

		public CSVFileReader(string filePath, Encoding encoding, EmptyLineBehavior emptyLineBehavior) {
			this.reader = new StreamReader(filePath, encoding);
			this.emptyLineBehavior = emptyLineBehavior;
		}

		public CSVFileReader(string filePath, EmptyLineBehavior emptyLineBehavior)
			: this(filePath, Encoding.UTF8, emptyLineBehavior) {
		}

		/// <summary>
		/// Replaces the content of row by the fields of the next row; false at the end of the file.
		/// </summary>
		public bool ReadRow(List<string> row) {
			row.Clear();
			string line = reader.ReadLine();
			while (line != null && line.Length == 0) {
				if (emptyLineBehavior == EmptyLineBehavior.EndOfFile)
					return false;
				line = reader.ReadLine();
			}
			if (line == null)
				return false;

			StringBuilder field = new StringBuilder();
			bool quoted = false;
			int i = 0;
			while (true) {
				if (i == line.Length) {
					if (quoted) {
						// A quoted field goes on over the line break.
						string next = reader.ReadLine();
						if (next != null) {
							field.Append('\n');
							line = next;
							i = 0;
							continue;
						}
					}
					row.Add(field.ToString());
					return true;
				}
				char c = line[i++];
				if (quoted) {
					if (c != '"')
						field.Append(c);
					else if (i < line.Length && line[i] == '"')
						field.Append(line[i++]);
					else
						quoted = false;
				} else if (c == '"') {
					quoted = true;
				} else if (c == ',') {
					row.Add(field.ToString());
					field.Length = 0;
				} else {
					field.Append(c);
				}
			}
		}

		public void Dispose() {
			reader.Dispose();
		}
	}
}
