using System;
using System.Threading;
using System.Net;
using System.Net.Sockets;
using Bravetec.Commons.Reporting;

namespace Bravetec.Commons.Utils
{

	/// <summary>
	/// Event argument class for a BinaryDataEventHandler
	/// </summary>
	public class BinaryDataEventArgs : EventArgs
	{
		/// <summary>
		/// Event data.
		/// </summary>
		public readonly byte[] Data;

		/// <summary>
		/// Simple constructor.
		/// </summary>
		/// <param name="data">Event data.</param>
		public BinaryDataEventArgs(byte[] data)
		{
			Data = data;
		}
	}

	/// <summary>
	/// Simple UDP server that handles only one destination port.
	/// 
	/// It fires BinaryDataEventHandler events when new data are received
	/// with the whole received data as a byte array.
	/// 
	/// The server stops when a RequestStop method is received, caller needs to
	/// call it in a multi-threaded usage.
	/// </summary>
	public class UDPServer : OperationInProgress
	{
		#region BinaryDataEventHandler members

		/// <summary>
		/// Event occuring for each received data on the UDP server port.
		/// </summary>
		public event BinaryDataEventHandler ReceivedData;

		#endregion BinaryDataEventHandler members

		#region private members

		private volatile bool shouldStop;

		/// <summary>
		/// Buffer max length for the UDP server.
		/// Longer UDP message won't be handled.
		/// </summary>
		private const int BufferLength = 2048;

		/// <summary>
		/// Socket to receive UDP packets.
		/// </summary>
		private Socket receiveSocket;

		private int listeningPort;

		private Boolean multicast = false;
		private IPAddress multicastIp;

		#endregion private members

		#region constructors


		/// <summary>
		/// Simple contructor for a listening UDP server on a given port
		/// </summary>
		/// <param name="listeningPort">The listening port.</param>
		public UDPServer(int listeningPort)
		{
			this.listeningPort = listeningPort;
		}

		#endregion constructors

		#region accessors-mutators

		/// <summary>
		/// Notify the caller this UDP server should request UDP server thread exits.
		/// </summary>
		public void RequestStop()
		{
			shouldStop = true;
		}

		#endregion accessors-mutators

		#region opening

		/// <summary>
		/// Initialize the UDP server, opening the listening socket on the given port.
		/// </summary>
		/// <returns>true if well initialized.</returns>
		public bool Initialize()
		{
			try
			{
				sendInProgressInformationMessage("Initializing UDP sever on port [" + listeningPort + "]...");
				receiveSocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
				IPEndPoint localEndPoint = new IPEndPoint(IPAddress.Any, listeningPort);
				receiveSocket.Bind(localEndPoint);

				// A 10 ms timeout keeps Receive from blocking, so Run can check shouldStop
				// regularly.
				receiveSocket.ReceiveTimeout = 10;

				if (multicast)
				{
					// multicast is never set in the code shown here, so this branch only runs if
					// the field is changed.
					receiveSocket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.AddMembership, new MulticastOption(multicastIp, IPAddress.Any));
				}
			}
			catch (Exception e)
			{
				sendInProgressErrorMessage("Error while opening UDP receive socket at port [" + listeningPort + "]: " + e.Message);
				if (receiveSocket != null)
				{
					receiveSocket.Close();
				}
				return false;
			}
			return true;
		}

		#endregion opening

		#region runnable

		/// <summary>
		/// The server thread entry point.
		/// </summary>
		public void Run()
		{
			while (!shouldStop)
			{
				byte[] data = read();
				// An empty array means either a timeout or an error, so the thread sleeps 100 ms
				// before trying again.
				if (data.Length == 0)
				{
					if (shouldStop)
					{
						break;
					}
					// nothing coming, sleeping some time in this thread
					Thread.Sleep(100);
					continue;
				}
				// Read once, so a handler removed by another thread meanwhile cannot leave it null.
				BinaryDataEventHandler receivedData = ReceivedData;
				if (receivedData != null)
				{
					// Handlers run on the server thread; a slow handler delays the reading of the
					// next packets.
					receivedData(this, new BinaryDataEventArgs(data));
				}
			}
			// Server should stop here
			sendInProgressInformationMessage("Stopping UDP server on port [" + listeningPort + "]...");

			if (receiveSocket != null)
			{
				// The socket is closed only when the loop exits.
				receiveSocket.Close();
			}
		}

		/// <summary>
		/// A simple threading method that returns the thread of the new
		/// started UDPServer
		/// </summary>
		/// <returns>the new thread just started</returns>
		public Thread StartInThread()
		{
			Thread t = new Thread(new ThreadStart(this.Run));
			t.Start();
			return t;
		}

		#endregion runnable

		#region reading

		/// <summary>
		/// Method to read on the UDP socket buffer.
		/// 
		/// Returns an empty array (length == 0) if nothing has been read.
		/// </summary>
		/// <returns>The the UDP packet data.</returns>
		private byte[] read()
		{
			if (receiveSocket == null)
			{
				throw new InvalidOperationException("Read asked but no receive socket");
			}
			byte[] bufferRes = new byte[BufferLength];
			try
			{
				// A datagram longer than BufferLength throws a SocketException here and is dropped
				// as if nothing had arrived.
				int len = receiveSocket.Receive(bufferRes);
				byte[] res = new byte[len];
				Array.Copy(bufferRes, res, len);
				return res;
			}
			catch (SocketException)
			{
				// nothing received, it's ok
				return new byte[0];
			}
			catch (Exception e)
			{
				sendInProgressErrorMessage("Error while reading on UDP socket: " + e.Message);
				return new byte[0];
			}
		}

		#endregion reading

		#region statics

		public static bool SendData(String ip, int port, byte[] data)
		{
			IPAddress ipa = IPAddress.Parse(ip);

			Socket sendSocket = new Socket(AddressFamily.InterNetwork,
									SocketType.Dgram,
									ProtocolType.Udp);
			IPEndPoint serverEndpoint = new IPEndPoint(ipa, port);
			bool res = false;
			try
			{
				// Connect on a UDP socket only sets the default destination; no packets are
				// exchanged.
				sendSocket.Connect(serverEndpoint);
				// Returns true only when every byte was accepted for sending; it does not mean the
				// data was delivered.
				res = sendSocket.Send(data) == data.Length;
			}
			finally
			{
				sendSocket.Close();
			}
			return res;
		}

		#endregion statics

	}
}
