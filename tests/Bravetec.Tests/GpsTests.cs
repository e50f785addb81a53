/*
 * Tests coordinate format conversions, distances and bearings between WGS84 points, building and
 * parsing RMC and GGA sentences, and writing sentences to a serial device. The serial test uses
 * socat to make two linked pseudo-terminals: the device writes into one end while the test reads
 * the bytes from the other. It then checks the message reported when a port cannot be opened.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using Bravetec.Commons.GPS;
using Bravetec.Commons.GPS.NMEA;
using Bravetec.Commons.Reporting;
using Xunit;

namespace Bravetec.Tests
{
    public class GpsTests
    {
        [Fact]
        public void CoordinateFormatsConvertAndPrint()
        {
            // DMS 47°25'30" gives 47 + 25/60 + 30/3600 = 47.425 degrees.
            Assert.Equal(47.425m, GPSFormat.Convert(472530m, PointFormat.DegreesMinutesSeconds, PointFormat.Degrees));
            // 47.5 degrees is 47°30', packed as DDMM into 4730.
            Assert.Equal(4730m, GPSFormat.Convert(47.5m, PointFormat.Degrees, PointFormat.DegreesMinutes));
            // The sign carries over: -47.425 becomes -472530.
            Assert.Equal(-472530m, GPSFormat.Convert(-47.425m, PointFormat.Degrees, PointFormat.DegreesMinutesSeconds));
            Assert.Equal(47.5m, Math.Round(GPSFormat.Convert(4730m, PointFormat.DegreesMinutes, PointFormat.Degrees), 6));
            Assert.Equal(-47.5m, new WGS84Point(-4730m, 0m, PointFormat.DegreesMinutes).Latitude);
            // Seconds are printed followed by a tenth after the quote sign: -47.5 gives 47°, 30',
            // 0.0".
            Assert.Equal("-47° 30' 0\"0", GPSFormat.WGS84FloatToString(-47.5m));
            // The minus sign is kept even though the whole degrees are 0.
            Assert.Equal("-0° 30' 0\"0", GPSFormat.WGS84FloatToString(-0.5m));
        }

        [Fact]
        public void PointMathsAreConsistent()
        {
            WGS84Point origin = new WGS84Point(45m, 4m);
            WGS84Point north = new WGS84Point(46m, 4m);
            // 111195 m is one degree of arc on a sphere of about 6371 km radius, the distance
            // between these two points a degree of latitude apart.
            Assert.Equal(111195, origin.DistanceTo(north), 0);
            Assert.Equal(0, origin.BearingTo(north), 6);
            Assert.Equal(180, origin.BearingFrom(north), 6);
            // 111195 m in 3600 s is about 111.19 km/h.
            Assert.Equal(111.19, north.SpeedFrom(origin, 3600), 2);

            // Builds the point 10000 m from the origin at bearing 90, due east.
            WGS84Point east = new WGS84Point(origin, 10000, 90);
            Assert.Equal(10000, origin.DistanceTo(east), 0);
            Assert.Equal(90, origin.BearingTo(east), 1);
            // X is the east offset and Y the north offset, in metres; Y may be anything from 0 to
            // 20.
            System.Drawing.Point distances = origin.DistancesTo(east);
            Assert.InRange(distances.X, 9990, 10010);
            Assert.InRange(distances.Y, 0, 20);

            // Identical points, and points on one parallel, are 0 m apart on the shared axis.
            WGS84Point parallel = new WGS84Point(43.9m, 4m);
            Assert.Equal(0, parallel.DistanceTo(parallel));
            Assert.Equal(0, parallel.DistancesTo(new WGS84Point(43.9m, 5m)).Y);
        }

        [Fact]
        public void RmcIsBuiltAndParsedBack()
        {
            DateTime time = new DateTime(2026, 3, 15, 8, 30, 15);
            RMC built = new RMC(time, true, new WGS84Point(-47.5m, -3.25m), 12.34m, 90m, 1.5m);
            // Time is hhmmss and 'A' marks a fix. -47.5 prints as 4730.0,S and -3.25 as 315.00,W,
            // with no leading zeros. Speed is cut to one decimal (12.3), the date is ddmmyy, and
            // the variation of 1.5 is marked W. The checksum follows the '*' as two hex digits.
            Assert.Equal("$GPRMC,083015,A,4730.0,S,315.00,W,12.3,90,150326,1.5,W*" + built.Checksum.ToString("X2"), built.RawSentence);
            byte checksum = 0;
            // The NMEA checksum is the XOR of every character between '$' and '*'.
            foreach (char c in built.RawSentence.Substring(1, built.RawSentence.IndexOf('*') - 1))
                checksum ^= (byte)c;
            Assert.Equal(checksum, built.Checksum);

            RMC parsed = new RMC(built.RawSentence);
            Assert.Equal(time, parsed.FixDateTime);
            Assert.True(parsed.Fix);
            Assert.Equal(-47.5m, parsed.Position.Latitude);
            Assert.Equal(-3.25m, parsed.Position.Longitude);
            // Only one decimal of speed was written, so 12.3 comes back.
            Assert.Equal(12.3m, parsed.Speed);
            Assert.Equal(checksum, parsed.Checksum);

            // A device may drop the date's leading zero and send hundredths of seconds.
            RMC device = new RMC("$GPRMC,083015.50,V,4730.000,N,00315.000,E,,,50326,,*1F");
            Assert.Equal(new DateTime(2026, 3, 5, 8, 30, 15), device.FixDateTime);
            Assert.False(device.Fix);
            // The empty speed field is read as 0.
            Assert.Equal(0m, device.Speed);
            // Hour 00 and a six-digit date give the 15th at 00:30:15.
            Assert.Equal(new DateTime(2026, 3, 15, 0, 30, 15), new RMC("$GPRMC,003015.50,A,4730.000,N,00315.000,E,,,150326,,*35").FixDateTime);
            // A sentence with too few fields is refused with ArgumentException.
            Assert.Throws<ArgumentException>(() => new RMC("$GPRMC,083015,A*00"));
        }

        [Fact]
        public void GgaIsBuiltWithEmptyDgpsFieldsWhenUnset()
        {
            GGA gga = new GGA(new DateTime(2026, 3, 15, 8, 30, 15), new WGS84Point(47.5m, 3.25m), FixQuality.DgpsFix, 8, 0.94m, 35.25m, "M", 47m, "M", 0, 0);
            // Quality DgpsFix is written as 2. HDOP 0.94 and altitude 35.25 are printed with one
            // decimal, and the geoid height 47 as an integer. A DGPS age and station of 0 leave
            // both last fields empty.
            Assert.StartsWith("$GPGGA,083015,4730.0,N,315.00,E,2,8,0.9,35.2,M,47,M,,*", gga.RawSentence);
            GGA dgps = new GGA(DateTime.MinValue, new WGS84Point(0m, 0m), FixQuality.GpsFix, 4, 1m, 0m, "M", 0m, "M", 12, 7);
            // Non-zero DGPS age and station are written as given.
            Assert.Contains(",M,12,7*", dgps.RawSentence);
        }

        [Fact]
        public void SerialDeviceWritesSentencesAndReportsOpeningErrors()
        {
            string folder = TestFolder.Create();
            string device = Path.Combine(folder, "gps-in"), reader = Path.Combine(folder, "gps-out");
            // socat links two raw pseudo-terminals, with echo off, at these paths; bytes written
            // to one end come out of the other unchanged.
            using (Process socat = Process.Start(new ProcessStartInfo("socat", "pty,raw,echo=0,link=" + device + " pty,raw,echo=0,link=" + reader) { UseShellExecute = false }))
            {
                try
                {
                    // Waits up to 50 × 100 ms for socat to create both links.
                    for (int wait = 0; wait < 50 && !(File.Exists(device) && File.Exists(reader)); wait++)
                        Thread.Sleep(100);
                    // The reading end is opened before any write, so the sentences can be read
                    // from it afterwards.
                    using (FileStream output = new FileStream(reader, FileMode.Open, FileAccess.Read))
                    {
                        GPSSerialDevice serial = new GPSSerialDevice(device, 4800);
                        List<string> messages = new List<string>();
                        serial.InProgressMessage += (sender, e) => messages.Add(e.Criticity + ":" + e.Message);
                        // On failure the collected messages are shown as the assertion's message.
                        Assert.True(serial.Initialize(), string.Join("\n", messages));
                        RMC rmc = new RMC(new DateTime(2026, 3, 15, 8, 30, 15), true, new WGS84Point(47.5m, 3.25m), 0m, 0m, 0m);
                        GGA gga = new GGA(new DateTime(2026, 3, 15, 8, 30, 15), new WGS84Point(47.5m, 3.25m), FixQuality.GpsFix, 5, 1m, 10m, "M", 0m, "M", 0, 0);
                        Assert.True(serial.WriteSentences(new List<NMEASentence> { rmc, gga }));
                        serial.Close();

                        // Each sentence is followed by CR LF.
                        string expected = rmc.RawSentence + "\r\n" + gga.RawSentence + "\r\n";
                        byte[] buffer = new byte[expected.Length];
                        int read = 0;
                        // Read may return fewer bytes than asked, so it loops until the whole
                        // expected length has arrived.
                        while (read < buffer.Length)
                            read += output.Read(buffer, read, buffer.Length - read);
                        Assert.Equal(expected, Encoding.ASCII.GetString(buffer));
                        // Each written sentence is reported once as InfoOut, in write order.
                        Assert.Equal(new[] { "InfoOut:" + rmc.RawSentence, "InfoOut:" + gga.RawSentence }, messages);
                    }
                }
                finally
                {
                    // Runs in finally, so socat is ended even when an assertion fails.
                    socat.Kill();
                }
            }

            GPSSerialDevice missing = new GPSSerialDevice(Path.Combine(folder, "no-port"), 4800);
            string error = null;
            missing.InProgressMessage += (sender, e) => error = e.Criticity + ":" + e.Message;
            Assert.False(missing.Initialize());
            // Opening a missing port fails with an Error message naming the port and its speed.
            Assert.StartsWith("Error:Error while opening COM port [" + Path.Combine(folder, "no-port") + "] at speed [4800]", error);
        }
    }
}
