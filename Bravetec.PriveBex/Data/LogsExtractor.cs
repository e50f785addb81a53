using System;

namespace Bravetec.PriveBex.Data
{
    public class LineInLog
    {
        public readonly string LogFileName;
        public readonly int LineNumber;
        public DateTime LineTime;

        public LineInLog(string logFileName, int lineNumber, DateTime lineTime)
        {
            this.LogFileName = logFileName;
            this.LineNumber = lineNumber;
            this.LineTime = lineTime;
        }

        /// <summary>
        /// Reads the text after the last dot of the file name. A bare ".log" name gives -1 and a
        /// numeric suffix gives its number, so "HttpIneoExchange.log.3" gives 3. Any suffix that
        /// int.Parse rejects also falls back to -1.
        /// </summary>
        public int GetLogFileNumber()
        {
            string[] parts = LogFileName.Split('.');
            if (parts[parts.Length - 1] == "log")
                return -1;
            else
            {
                int p;
                try
                {
                    p = int.Parse(parts[parts.Length - 1]);
                }
                catch (Exception)
                {
                    p = -1;
                }
                return p;
            }
        }
    }

    public class K10LogsPeriod
    {
        public LineInLog Start;
        public LineInLog End;

        public System.Collections.Generic.List<string> GetPeriodLogFiles()
        {
            int startP = this.Start.GetLogFileNumber();
            int endP = this.End.GetLogFileNumber();

            System.Collections.Generic.List<string> logFiles = new System.Collections.Generic.List<string>();
            // Counts down from Start's number to End's, so Start needs the higher suffix. For
            // example, 2 and -1 yield log.2, log.1, log.0 and then the bare HttpIneoExchange.log.
            // If Start is lower than End, the list is empty.
            for (int p = startP; p >= endP; p--)
                logFiles.Add(@"HttpIneoExchange.log" + (p == -1 ? "" : @"." + p));

            return logFiles;
        }
    }
}
