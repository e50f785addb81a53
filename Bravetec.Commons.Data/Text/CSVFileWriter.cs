using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Bravetec.Commons.Data.Text {
	/// <summary>
	/// Writes comma-separated rows that CSVFileReader reads back.
	/// </summary>
	public class CSVFileWriter : IDisposable {
		private StreamWriter writer;

		public CSVFileWriter(string filePath, Encoding encoding) {
			this.writer = new StreamWriter(filePath, false, encoding);
		}

		/// <summary>
		/// A field holding a comma, a quote or a line break is written in quotes, its quotes
		/// doubled.
		/// </summary>
		public void WriteRow(List<string> row) {
			for (int i = 0; i < row.Count; i++) {
				string field = row[i] ?? "";
				if (field.IndexOfAny(new char[] { ',', '"', '\r', '\n' }) >= 0)
					field = "\"" + field.Replace("\"", "\"\"") + "\"";
				writer.Write((i == 0 ? "" : ",") + field);
			}
			writer.WriteLine();
		}

		public void Dispose() {
			writer.Dispose();
		}
	}
}
