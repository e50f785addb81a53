/*
 * Checks the shared utilities: directory copy and MD5, byte, hex, BCD and endian conversions, IPv4
 * subnet helpers, the IntEnumSet bit set, LocalizedString culture fallback and XML, UDPServer,
 * ConcurrentQueueThread and TimeSensor. The threaded tests start a worker, poll up to 50 times at
 * 100 ms until the expected results arrive, then stop the worker in a finally block so a failed
 * assertion does not leave it running.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml;
using Bravetec.Commons.Utils;
using Xunit;

namespace Bravetec.Tests
{
    public class UtilsTests
    {
        /// <summary>
        /// Gives IntEnumSet an enum type to bind to, with values 0 to 3.
        /// </summary>
        private enum Day { Monday, Tuesday, Wednesday, Thursday }

        [Fact]
        public void DirectoryCopyKeepsOrOverwritesFilesAndChecksumsMatch()
        {
            string source = TestFolder.Create(), target = TestFolder.Create();
            Directory.CreateDirectory(Path.Combine(source, "sub"));
            File.WriteAllText(Path.Combine(source, "a.txt"), "abc");
            File.WriteAllText(Path.Combine(source, "sub", "b.txt"), "new");
            Directory.CreateDirectory(Path.Combine(target, "sub"));
            File.WriteAllText(Path.Combine(target, "sub", "b.txt"), "old");

            // Without overwrite, the missing a.txt is copied and the sub folder entered, but the
            // existing sub/b.txt keeps "old".
            FilesUtils.DirectoryCopy(source, target, true, false);
            Assert.Equal("abc", File.ReadAllText(Path.Combine(target, "a.txt")));
            Assert.Equal("old", File.ReadAllText(Path.Combine(target, "sub", "b.txt")));
            // With overwrite the same call replaces it.
            FilesUtils.DirectoryCopy(source, target, true, true);
            Assert.Equal("new", File.ReadAllText(Path.Combine(target, "sub", "b.txt")));
            Assert.Throws<DirectoryNotFoundException>(() => FilesUtils.DirectoryCopy(Path.Combine(source, "none"), target, true, true));

            // Uppercase hex MD5 of the three bytes "abc" written above.
            Assert.Equal("900150983CD24FB0D6963F7D28E17F72", FilesUtils.GetMd5Checksum(Path.Combine(target, "a.txt")));
        }

        [Fact]
        public void FormatConversions()
        {
            // Printable bytes stay characters; 10 and 255 come out in decimal inside angle
            // brackets.
            Assert.Equal("AB<10><255>", FormatConvertions.BytesToString(new byte[] { 65, 66, 10, 255 }));
            // Pairs are read in turn: ab is 0xab, 01 is 0x01, the invalid zz becomes 0, and the
            // odd trailing 7 is dropped, so 7 characters give 3 bytes.
            Assert.Equal(new byte[] { 0xab, 0x01, 0 }, FormatConvertions.HexaStringToBytes("ab01zz7"));
            Assert.Equal("4142", FormatConvertions.StringToHexaString("AB"));
            Assert.Equal("0aff", FormatConvertions.BytesToHexaString(new byte[] { 10, 255 }));
            // '*' in the pattern matches any character.
            Assert.True(FormatConvertions.CompareHexaString("0a*f", "0a1f"));
            Assert.False(FormatConvertions.CompareHexaString("0a1f", "0a2f"));
            // Each decimal digit takes a nibble, so 42 becomes 0x42; 100 has three digits and
            // gives 0.
            Assert.Equal(0x42, FormatConvertions.ByteToBCD(42));
            Assert.Equal(0, FormatConvertions.ByteToBCD(100));

            byte[] buffer = new byte[6];
            int index = 0;
            // Each write advances index, by 2 then by 4; -2 is written as two's complement ff ff
            // ff fe.
            FormatConvertions.WriteBigEndianInt16(buffer, ref index, 0x1234);
            FormatConvertions.WriteBigEndianInt32(buffer, ref index, -2);
            Assert.Equal(new byte[] { 0x12, 0x34, 0xff, 0xff, 0xff, 0xfe }, buffer);
            index = 0;
            Assert.Equal(0x1234, FormatConvertions.ExtractBigEndianInt16(buffer, ref index));
            Assert.Equal(-2, FormatConvertions.ExtractBigEndianInt32(buffer, ref index));
            Assert.Equal(6, index);

            byte[] int64s = { 0, 0, 0, 1, 0, 0, 0, 0, 0, 0, 0, 0, 0x80, 0, 0, 0 };
            index = 0;
            // The first 8 bytes are 2^32 and the next 8 are 0x80000000, that is 2^31.
            Assert.Equal(4294967296, FormatConvertions.ExtractBigEndianInt64(int64s, ref index));
            Assert.Equal(2147483648, FormatConvertions.ExtractBigEndianInt64(int64s, ref index));
            // Reversing all 16 bytes puts the second value's bytes first in little-endian order,
            // so the two values come back swapped.
            Array.Reverse(int64s);
            index = 0;
            Assert.Equal(2147483648, FormatConvertions.ExtractLitleEndianInt64(int64s, ref index));
            Assert.Equal(4294967296, FormatConvertions.ExtractLitleEndianInt64(int64s, ref index));
            Assert.Equal(16, index);
        }

        [Fact]
        public void IpAddressesSubnetsAndRanges()
        {
            // A /26 mask puts 77 in the block 64 to 127, so the network is .64 and the broadcast
            // .127; .100 shares it and .200 does not.
            IPAddress address = IPAddress.Parse("192.0.2.77"), mask = IPAddress.Parse("255.255.255.192");
            Assert.Equal(IPAddress.Parse("192.0.2.127"), address.GetBroadcastAddress(mask));
            Assert.Equal(IPAddress.Parse("192.0.2.64"), address.GetNetworkAddress(mask));
            Assert.True(IPAddress.Parse("192.0.2.100").IsInSameSubnet(address, mask));
            Assert.False(IPAddress.Parse("192.0.2.200").IsInSameSubnet(address, mask));
            // An IPv6 mask with an IPv4 address throws.
            Assert.Throws<ArgumentException>(() => address.GetBroadcastAddress(IPAddress.Parse("ffff::")));
            // Octets compare as numbers, so 9 sorts before 10, unlike the strings.
            Assert.True(IPUtils.CompareIPsV4("192.0.2.9", "192.0.2.10") < 0);
            Assert.Equal(0, IPUtils.CompareIPsV4("192.0.2.9", "192.0.2.9"));
            // The range includes both ends and carries from .255 into the next third octet.
            Assert.Equal(new List<string> { "192.0.2.254", "192.0.2.255", "192.0.3.0", "192.0.3.1" }, IPUtils.GenerateIPsRange("192.0.2.254", "192.0.3.1"));
            // An IPv6 address has no IPv4 mask to share a subnet with.
            Assert.Null(IPUtils.GetMyIPFor(IPAddress.Parse("2001:db8::1")));
        }

        [Fact]
        public void IntEnumSetConvertsToBitsAndChecksItsType()
        {
            // The constructor's value fixes the element type; Fill(9), binary 1001, sets members 0
            // and 3, Monday and Thursday.
            IntEnumSet set = new IntEnumSet(Day.Monday);
            set.Fill(9);
            Assert.Equal(new[] { 0, 3 }, set.ToIntArray());
            Assert.True(set.Contains(Day.Thursday));
            // A value of another enum type throws InvalidCastException.
            Assert.Throws<InvalidCastException>(() => set.Add(DayOfWeek.Friday));

            IntEnumSet other = new IntEnumSet(Day.Monday);
            other.Fill(new short[] { 3, 1 });
            // other holds 3 and 1, so its intersection with {0, 3} is {3}.
            Assert.Equal(new short[] { 3 }, set.IntersectionWith(other).ToShortArray());
            // set lacks Tuesday, so this is false until Tuesday leaves other.
            Assert.False(set.ContainsAll(other));
            other.Remove(Day.Tuesday);
            Assert.True(set.ContainsAll(other));
            set.Add(Day.Wednesday);
            // Wednesday is member 2: bits 0, 2 and 3 give 1 + 4 + 8 = 13, and adding it twice
            // changes nothing.
            Assert.Equal(13, set.ToInt());
            set.Add(Day.Wednesday);
            Assert.Equal(13, set.ToInt());
            // Fill(-1) leaves the set empty.
            set.Fill(-1);
            Assert.Equal(0, set.Count);
        }

        [Fact]
        public void LocalizedStringFallsBackToTheParentCultureAndRoundTripsXml()
        {
            LocalizedString text = new LocalizedString("Stop", "fr", "Arrêt");
            // fr-FR has no entry of its own and falls back to its parent fr.
            Assert.Equal("Arrêt", text[CultureInfo.GetCultureInfo("fr-FR")]);
            // Looked up by name, de-DE gives null while de gives the default.
            Assert.Null(text["de-DE"]);
            Assert.Equal("Stop", text["de"]);
            Assert.Equal("Stop", text.DefaultValue);

            StringBuilder xml = new StringBuilder();
            using (XmlWriter writer = XmlWriter.Create(xml))
            {
                writer.WriteStartElement("name");
                // SaveToNode writes inside an element the caller opens and closes.
                text.SaveToNode(writer);
                writer.WriteEndElement();
            }
            XmlDocument document = new XmlDocument();
            document.LoadXml(xml.ToString());
            LocalizedString read = new LocalizedString(document.DocumentElement);
            Assert.Equal("Arrêt", read["fr"]);
            Assert.Equal("Stop", read.DefaultValue);
            // An element with only text becomes the default value.
            document.LoadXml("<name>Stop</name>");
            Assert.Equal("Stop", new LocalizedString(document.DocumentElement).DefaultValue);

            // Joining works culture by culture; where one side lacks a culture its part is empty,
            // giving "Arrêt - " and " - Bus".
            LocalizedString joined = text.Concatenate(new LocalizedString("Bus", "de", "Bus"), " - ");
            Assert.Equal("Stop - Bus", joined.DefaultValue);
            Assert.Equal("Arrêt - ", joined["fr"]);
            Assert.Equal(" - Bus", joined["de"]);
        }

        [Fact]
        public void UdpServerReceivesSentDataAndReportsAnInvalidPort()
        {
            int port;
            // Binding port 0 makes the system pick a free port, which is released again before the
            // server binds it.
            using (UdpClient probe = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
                port = ((IPEndPoint)probe.Client.LocalEndPoint).Port;
            UDPServer server = new UDPServer(port);
            List<string> received = new List<string>();
            // The handler runs on the server thread, so the list is locked.
            server.ReceivedData += (sender, e) => { lock (received) received.Add(Encoding.ASCII.GetString(e.Data)); };
            Assert.True(server.Initialize());
            Thread thread = server.StartInThread();
            try
            {
                // 70000 is above the highest UDP port, 65535; Initialize returns false and reports
                // the error through InProgressMessage.
                UDPServer invalid = new UDPServer(70000);
                string error = null;
                invalid.InProgressMessage += (sender, e) => error = e.Message;
                Assert.False(invalid.Initialize());
                Assert.StartsWith("Error while opening UDP receive socket at port [70000]", error);

                Assert.True(UDPServer.SendData("127.0.0.1", port, Encoding.ASCII.GetBytes("one")));
                Assert.True(UDPServer.SendData("127.0.0.1", port, Encoding.ASCII.GetBytes("two")));
                for (int wait = 0; wait < 50 && received.Count < 2; wait++)
                    Thread.Sleep(100);
                lock (received)
                    Assert.Equal(new[] { "one", "two" }, received);
            }
            finally
            {
                server.RequestStop();
                // Join waits until the stopped server thread has ended.
                thread.Join();
            }
        }

        [Fact]
        public void ConcurrentQueueThreadHandsItemsOnInOrderPastAFailure()
        {
            string current = Environment.CurrentDirectory;
            // The queue's failure is expected in log.txt, read with a relative path below, so the
            // test runs in a fresh folder and restores the directory in the finally block.
            Environment.CurrentDirectory = TestFolder.Create();
            ConcurrentQueueThread<int> queue = new ConcurrentQueueThread<int>();
            List<int> handled = new List<int>();
            queue.Dequeued += (sender, e) =>
            {
                // Item 2 throws; items 3 and 4 are still handled in order.
                if (e.Item == 2) throw new InvalidOperationException("item 2");
                lock (handled) handled.Add(e.Item);
            };
            try
            {
                for (int i = 1; i <= 4; i++)
                    queue.Add(i);
                queue.StartInThread();
                for (int wait = 0; wait < 50 && handled.Count < 3; wait++)
                    Thread.Sleep(100);
                lock (handled)
                    Assert.Equal(new[] { 1, 3, 4 }, handled);
                Assert.Contains("item 2", File.ReadAllText("log.txt"));
            }
            finally
            {
                queue.RequestStop();
                Environment.CurrentDirectory = current;
            }
        }

        [Fact]
        public void TimeSensorReportsItsMeasuresUpToItsMaximum()
        {
            // At most 3 measures are kept.
            TimeSensor sensor = new TimeSensor(3);
            sensor.Measure(1);
            Thread.Sleep(20);
            sensor.Measure(2);
            sensor.Measure(3);
            sensor.Measure(4);
            string report = sensor.Report(10);
            // The fourth measure is past the maximum; the short second interval is a dot.
            Assert.StartsWith("Total: " + sensor.TotalTimeMilliseconds() + "\r\n", report);
            // After the total comes one line with the 1>2 interval as a number and then a single
            // dot.
            Assert.Matches("^1>2=[0-9.,]+\\.$", report.Substring(report.IndexOf('\n') + 1));
            // The lower bound 15 leaves room for the timer's coarseness around the 20 ms sleep.
            Assert.InRange(sensor.TotalTimeMilliseconds(), 15, 1000);
        }
    }
}
