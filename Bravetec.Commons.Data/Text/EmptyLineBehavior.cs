namespace Bravetec.Commons.Data.Text {
	/// <summary>
	/// What CSVFileReader does when it meets an empty line.
	/// </summary>
	public enum EmptyLineBehavior {
		/// <summary>
		/// An empty line ends the reading, as the end of the file does.
		/// </summary>
		EndOfFile,
		/// <summary>
		/// An empty line is skipped and the reading goes on with the next line.
		/// </summary>
		Concat
	}
}
