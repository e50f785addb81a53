using System;

namespace Bravetec.Commons.Utils {

	/// <summary>
	/// Used to send a byte[] to an event handler.
	/// </summary>
	public class ByteArrayEventArgs : EventArgs
	{
		private byte[] array;
		/// <summary>
		/// The array is shared with the caller rather than copied, so changes to it are seen by
		/// every handler.
		/// </summary>
		public byte[] Array { get { return array; } }

		/// <summary>
		/// Build the ByteArrayEventArgs.
		/// </summary>
		/// <param name="array">The byte[] to send.</param>
		public ByteArrayEventArgs(byte[] array)
		{
			this.array = array;
		}
	}

	/// <summary>
	/// Used to send a byte[] + date to an event handler.
	/// </summary>
	public class DatedByteArrayEventArgs : EventArgs
	{
		private byte[] array;
		private DateTime date;
		/// <summary>
		/// Array is held by reference as given; Date is whatever the sender passed in.
		/// </summary>
		public byte[] Array { get { return array; } }
		public DateTime Date { get { return date; } }

		/// <summary>
		/// Build the ByteArrayEventArgs.
		/// </summary>
		/// <param name="array">The byte[] to send.</param>
		/// <param name="date">The date associated with the array.</param>
		public DatedByteArrayEventArgs(byte[] array, DateTime date)
		{
			this.array = array;
			this.date = date;
		}
	}
}
