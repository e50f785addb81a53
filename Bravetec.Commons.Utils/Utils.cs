/*
 * Declares event-handler delegate types, each taking a sender object and one of four
 * event-argument types.
 */
using System.Xml.Serialization;

namespace Bravetec.Commons.Utils
{
	public delegate void ByteArrayEventHandler (object sender, ByteArrayEventArgs e);
	public delegate void DatedByteArrayEventHandler (object sender, DatedByteArrayEventArgs e);
	/// <summary>
	/// Generic over T, so each queue element type gets its own handler type.
	/// </summary>
	public delegate void QueueEventHandler <T> (object sender, QueueEventArgs <T> e);
	public delegate void BinaryDataEventHandler (object sender, BinaryDataEventArgs e);
}
