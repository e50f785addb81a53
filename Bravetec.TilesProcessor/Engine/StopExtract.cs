/*
 * Holds one stop extraction record, made of a line, a way, a stop and an integer top-left point.
 * Lists of records move to and from a UTF-8 CSV file, one row per record with the five fields in
 * that order. Serialize and the list constructor mirror each other, and the static Save and Load
 * methods apply them row by row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Drawing;
using Bravetec.Commons.Data.Text;

namespace Bravetec.TilesProcessor.Engine
{
    class StopExtract
    {
        string line = "";
        public string Line
        {
            get { return line; }
            set { line = value; }
        }
        string way = "";
        public string Way
        {
            get { return way; }
            set { way = value; }
        }
        string stop = "";
        public string Stop
        {
            get { return stop; }
            set { stop = value; }
        }
        Point topLeftRgf93 = new Point(0, 0);
        public Point TopLeftRgf93
        {
            get { return topLeftRgf93; }
            set { topLeftRgf93 = value; }
        }

        public StopExtract() { }
        /// <summary>
        /// A row with fewer than five fields leaves the defaults (empty strings and 0,0), and extra
        /// fields are ignored. The fourth and fifth fields must be integers, or int.Parse throws
        /// FormatException.
        /// </summary>
        public StopExtract(List<string> record)
        {
            if (record.Count < 5)
                return;
            line = record[0];
            way = record[1];
            stop = record[2];
            this.topLeftRgf93.X = int.Parse(record[3]);
            this.topLeftRgf93.Y = int.Parse(record[4]);
        }

        public List<string> Serialize()
        {
            return new List<string>()
                {
                    this.line,
                    this.way,
                    this.stop,
                    this.topLeftRgf93.X.ToString(),
                    this.topLeftRgf93.Y.ToString()
                };
        }

        public static void SaveStopExtracts(string filePath, List<StopExtract> stopExtractions)
        {
            CSVFileWriter writer = new CSVFileWriter(filePath, Encoding.UTF8);
            foreach (StopExtract extract in stopExtractions)
            {
                writer.WriteRow(extract.Serialize());
            }
            writer.Dispose();
        }

        /// <summary>
        /// Returns null, not an empty list, when the file is missing. One record list is passed to
        /// every ReadRow call, and each StopExtract copies out the values it needs right away.
        /// </summary>
        public static List<StopExtract> LoadStopExtracts(string filePath)
        {
            if (!System.IO.File.Exists(filePath))
                return null;
            CSVFileReader reader = new CSVFileReader(filePath, Encoding.UTF8, EmptyLineBehavior.EndOfFile);
            List<string> record = new List<string>();
            List<StopExtract> extracts = new List<StopExtract>();
            while (reader.ReadRow(record))
            {
                extracts.Add(new StopExtract(record));
            }
            reader.Dispose();
            return extracts;
        }
    }
}
