/*
 * Builds an RMC and a GGA sentence for the position given on the command line, then parses the RMC
 * back and prints all three. It writes both sentences to a serial port at 4800 baud, then starts a
 * UDP server and sends each sentence to it over the loopback. It waits up to 5 s for both to come
 * back. The exit code tells how it ended: 0 when both arrived, 1 on missing arguments, 2 when the
 * serial port fails, 3 when the UDP server fails, 4 when a sentence was not received.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Threading;
using Bravetec.Commons.GPS;
using Bravetec.Commons.GPS.NMEA;
using Bravetec.Commons.Reporting;
using Bravetec.Commons.Utils;

namespace Bravetec.Examples.GPS
{
    /// <summary>
    /// Builds an RMC and a GGA sentence for a position, parses the RMC back, writes both to a
    /// serial port and sends them to a UDP server on the loopback, printing what it receives.
    /// </summary>
    static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length < 3)
            {
                Console.WriteLine("Usage: GPSExample <latitude> <longitude> <serial port> [UDP port, 10110]");
                return 1;
            }
            // Invariant culture, so the coordinates are read with '.' as the decimal separator.
            WGS84Point position = new WGS84Point(args[0], args[1], CultureInfo.InvariantCulture);
            // The UDP port is optional and defaults to 10110; a non-numeric value makes int.Parse
            // throw.
            int udpPort = args.Length > 3 ? int.Parse(args[3]) : 10110;
            DateTime now = DateTime.UtcNow;

            RMC rmc = new RMC(now, true, position, 12.5m, 90m, 0m);
            GGA gga = new GGA(now, position, FixQuality.GpsFix, 8, 0.9m, 35.2m, "M", 47.0m, "M", 0, 0);
            // Parsing the built sentence shows that it round-trips.
            RMC parsed = new RMC(rmc.RawSentence);
            Console.WriteLine("RMC built : " + rmc.RawSentence);
            Console.WriteLine("GGA built : " + gga.RawSentence);
            Console.WriteLine("RMC parsed: " + parsed.FixDateTime.ToString("u") + " " + parsed.Position + (parsed.Fix ? " fix" : " no fix"));

            List<NMEASentence> sentences = new List<NMEASentence> { rmc, gga };
            GPSSerialDevice device = new GPSSerialDevice(args[2], 4800);
            device.InProgressMessage += (sender, e) => Console.WriteLine("Serial " + e.Criticity + ": " + e.Message);
            // WriteSentences runs only if Initialize succeeded; either failure returns before
            // Close.
            if (!device.Initialize() || !device.WriteSentences(sentences))
                return 2;
            device.Close();

            UDPServer server = new UDPServer(udpPort);
            server.InProgressMessage += (sender, e) => Console.WriteLine("UDP " + e.Criticity + ": " + e.Message);
            int received = 0;
            server.ReceivedData += (sender, e) =>
            {
                Console.WriteLine("UDP received: " + Encoding.ASCII.GetString(e.Data).TrimEnd());
                // The handler runs on the server's thread, so the count is raised atomically.
                Interlocked.Increment(ref received);
            };
            if (!server.Initialize())
                return 3;
            Thread serverThread = server.StartInThread();
            foreach (NMEASentence sentence in sentences)
                UDPServer.SendData("127.0.0.1", udpPort, Encoding.ASCII.GetBytes(sentence.RawSentence + NMEASentence.EndOfSentence));
            // Polls every 100 ms, at most 50 times, so it gives up after about 5 s.
            for (int wait = 0; wait < 50 && received < sentences.Count; wait++)
                Thread.Sleep(100);
            server.RequestStop();
            // Waits for the server thread to finish before the exit code is returned.
            serverThread.Join();
            return received == sentences.Count ? 0 : 4;
        }
    }
}
