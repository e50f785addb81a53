/*
 * Finds sessions in rotated HTTP exchange logs and replays a chosen session into saved snapshots
 * of merged data. ExtractLoggedPeriod reads the files with suffix .9 down to .0, then the
 * unsuffixed log, and cuts the line stream into periods, each opened by an initialization message.
 * ExtractLogFiles then calls ExtractLogFile once per file of a period, bounding the first file by
 * the period's start line and the last by its end line. The fields currentDatabase,
 * currentSimulationStartTime and lineCounter persist between calls. ExtractLogFile waits for an
 * initialization line only while currentDatabase is still null.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Drawing2D;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using Bravetec.Commons.Reporting;
using Bravetec.PriveBex.Data;
using Bravetec.PriveBex.Engine;
using System.Globalization;
using Bravetec.PriveBex.L10n;

namespace Bravetec.PriveBex.Data
{
    class K10LogsExtractor : OperationInProgress
    {
        /// <summary>
        /// The whole message field of a line must equal this text for LineInfo to flag it as a
        /// session start.
        /// </summary>
        private const String INITIALIZATION_MESSAGE = "Initialization of HTTP INEO Client";

        /// <summary>
        /// Merged data of the current session: null until an initialization line is met, then
        /// replaced by a fresh instance at each one so values do not carry over between sessions.
        /// </summary>
        private SharedDatabase currentDatabase;
        /// <summary>
        /// Reference time that ExtractLogFile subtracts from each line's time to get its lag in
        /// seconds.
        /// </summary>
        private DateTime currentSimulationStartTime;

        /// <summary>
        /// 1-based number of the line being read, reset for each file and inserted into every
        /// warning by getLineL10nMessage.
        /// </summary>
        private int lineCounter;

        /// <summary>
        /// Returns periods in reading order. Lines before the first initialization message belong
        /// to no period, and a period with no later start runs to the last valid line of the last
        /// file read.
        /// </summary>
        public List<K10LogsPeriod> ExtractLoggedPeriod(String folderPath)
        {
            List<K10LogsPeriod> periods = new List<K10LogsPeriod>();
            String[] files = new String[11];
            for (int i = 0; i < 10; i++)
            {
                // For i = 0 the suffix is 10 - 0 - 1 = 9, and for i = 9 it is 0, so higher
                // suffixes are read first and the live log, set next, comes last.
                files[i] = System.IO.Path.Combine(folderPath, "HttpIneoExchange.log." + (10 - i - 1));
            }
            files[10] = System.IO.Path.Combine(folderPath, "HttpIneoExchange.log");

            LineInLog currentLine = null;
            K10LogsPeriod currentPeriod = null;

            for (int f = 0; f < files.Length; f++)
            {
                String path = files[f];
                // Missing files are skipped without a message, so a folder holding only the live
                // log yields at most one read.
                if (!File.Exists(path)) continue;
                sendInProgressInformationMessage("Read of file " + (f + 1) + "/" + files.Length + " - [" + Path.GetFileName(path) + "]...");

                StreamReader fr = new StreamReader(path);
                initProgression((UInt32)fr.BaseStream.Length);

                String line = "";
                lineCounter = 0;
                while ((line = fr.ReadLine()) != null)
                {
                    lineCounter++;
                    progression((UInt32)fr.BaseStream.Position);
                    // Badly formed lines and lines with an unreadable time never become
                    // currentLine, so a period's End is always the last line that parsed.
                    if (checkLineFormat(line) == false) continue;

                    LineInfo info = extractLineInfo(line);
                    if (info == null) continue;

                    // The previous period is closed before currentLine is replaced, so its End is
                    // the line just before this start rather than the start itself.
                    if (info.IsStartMessage && currentPeriod != null)
                    {
                        currentPeriod.End = currentLine;
                        periods.Add(currentPeriod);
                    }

                    currentLine = new LineInLog(path, lineCounter, info.DateTime);

                    if (info.IsStartMessage)
                    {
                        currentPeriod = new K10LogsPeriod();
                        currentPeriod.Start = currentLine;

                        currentDatabase = new SharedDatabase();
                    }

                    // Time-only lines carry no usable date, so their time is taken from the
                    // date-time field of the merged data instead. Before the first initialization
                    // message there is no session to merge into, and the line is left as read.
                    if (info.HasDate == false)
                    {
                        XmlNode infoNode = getInfoNode(info.Message);
                        if (infoNode == null || currentDatabase == null) continue;

                        currentDatabase = currentDatabase.Merge(infoNode);

                        currentLine.LineTime = currentDatabase.GetDateTimeField();
                    }

                }

                progression((UInt32)fr.BaseStream.Position);
                fr.Close();

            }

            // Closes the period still open after all files, ending it at the last valid line read
            // in any of them.
            if (currentPeriod != null)
            {
                currentPeriod.End = currentLine;
                periods.Add(currentPeriod);
            }

            return periods;
        }

        /// <summary>
        /// A line passes if it starts with "[", ends with "]" and contains "] [", for example
        /// "[10:15:30.250] [&lt;info/&gt;]"; any other line raises a warning and is skipped.
        /// </summary>
        private bool checkLineFormat(string line)
        {
            if (!line.StartsWith("[") || !line.Contains("] [") || !line.EndsWith("]"))
            {
                sendInProgressWarningMessage(getLineL10nMessage("Bad formed"));
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns the root element only when it is named info. Text that is not XML, or XML with
        /// another root, gives a warning and null.
        /// </summary>
        private XmlNode getInfoNode(String message)
        {
            XmlDocument doc = new XmlDocument();
            try
            {
                doc.LoadXml(message);
            }
            catch (XmlException e)
            {
                sendInProgressWarningMessage(getLineL10nMessage("XML error while decoding message."));
                sendInProgressWarningMessage(e.Message);
                return null;
            }
            XmlNode infoNode = doc.SelectSingleNode("info");
            if (infoNode == null)
            {
                sendInProgressWarningMessage(getLineL10nMessage("No info node"));
                return null;
            }

            return infoNode;
        }

        /// <summary>
        /// Splits on ']', so the message is the text up to the next ']' after the timestamp. The
        /// full date format is tried first; a time-only stamp is accepted with HasDate false.
        /// </summary>
        private LineInfo extractLineInfo(string line)
        {
            String[] fields = line.Split(']');

            DateTime dateTime;
            bool hasDate = false;
            try
            {
                dateTime = DateTime.ParseExact(fields[0].Substring(1), "yyyy/MM/dd HH:mm:ss.fff", System.Globalization.CultureInfo.InvariantCulture);
                hasDate = true;
            }
            catch (FormatException)
            {
                try
                {
                    dateTime = DateTime.ParseExact(fields[0].Substring(1), "HH:mm:ss.fff", System.Globalization.CultureInfo.InvariantCulture);
                }
                catch (FormatException)
                {
                    sendInProgressWarningMessage(getLineL10nMessage("Bad date time: [" + fields[0].Substring(1) + "]"));
                    return null;
                }
            }

            // For "[10:15:30.250] [Initialization of HTTP INEO Client]", fields[1] is "
            // [Initialization of HTTP INEO Client" and Substring(2) drops the leading " [".
            return new LineInfo(dateTime, fields[1].Substring(2), hasDate);
        }

        private String getLineL10nMessage(String message)
        {
            // Prefixes the message with the localized line label, its %s replaced by the current
            // line number.
            return L10n.Texts.LINE_X_.Replace("%s", lineCounter.ToString()) + message;
        }

        /// <summary>
        /// A negative startLine or endLine means no bound on that side. With a default
        /// simulationStartTime, the time of the initialization line becomes the reference. With a
        /// non-default startTimeInFile, lines at or before that time are merged but not saved.
        /// </summary>
        public void ExtractLogFile(DateTime simulationStartTime, DateTime startTimeInFile, int startLine, int endLine, String filePath, String outputFolderPath)
        {
            if (!File.Exists(filePath)) return;
            
            if (!Directory.Exists(outputFolderPath))
                Directory.CreateDirectory(outputFolderPath);

            sendInProgressInformationMessage(Texts.EXTRACTION_OF_FILE_X.Replace("%s", filePath));

            // With no data yet, lines are skipped until an initialization line; otherwise
            // extraction continues from the data already merged.
            bool isFirst = this.currentDatabase == null;
            bool started = !isFirst;

            StreamReader fr = new StreamReader(filePath);
            initProgression((UInt32)fr.BaseStream.Length);

            String line = "";
            lineCounter = 0;
            Int32 nbDayPassed = 0;
            while ((line = fr.ReadLine()) != null)
            {
                lineCounter++;
                if (startLine >= 0)
                {
                    if (lineCounter < startLine) continue;
                }

                if (endLine >= 0)
                {
                    // Lines past endLine are still read to the end of the file, only skipped.
                    if (lineCounter > endLine) continue;
                }

                progression((UInt32)fr.BaseStream.Position);

                if (!checkLineFormat(line)) continue;

                LineInfo info = extractLineInfo(line);
                if (info == null) continue;

                if (isFirst == true && started == false)
                {
                    // The initialization line only resets the data and the reference time; it is
                    // not merged itself.
                    if (info.IsStartMessage)
                    {
                        currentDatabase = new SharedDatabase();
                        if (simulationStartTime == default(DateTime))
                        {
                            currentSimulationStartTime = info.DateTime;
                        }
                        else
                        {
                            currentSimulationStartTime = simulationStartTime;
                        }
                        started = true;
                        continue;
                    }
                    else
                    {
                        continue;
                    }
                }

                XmlNode infoNode = getInfoNode(info.Message);
                if (infoNode == null) continue;

                // An info node whose only child is Heure changes nothing but the time, so no
                // snapshot is saved for it.
                if (infoNode.ChildNodes.Count == 1 && infoNode.ChildNodes[0].Name == "Heure")
                {
                    //If message contains only time update, skip
                    sendInProgressDebugMessage(getLineL10nMessage("Only time update. Skipping."));
                    continue;
                }

                currentDatabase = currentDatabase.Merge(infoNode);

                // Merging comes before this test, so lines skipped here still shape the data of
                // later snapshots.
                if ((startTimeInFile != default(DateTime)) && (info.DateTime <= startTimeInFile)) {
                  continue;
                }

                currentDatabase.Lag = (Int32)(info.DateTime - currentSimulationStartTime).TotalSeconds + nbDayPassed;

                if (currentDatabase.Lag < 0)
                {
                    nbDayPassed += 3600 * 24;
                    currentDatabase.Lag += nbDayPassed;
                }

                // Name is the Heure, EtatLocalisation and EtatProgression values joined by "_",
                // with "$" for any missing field.
                currentDatabase.Name = currentDatabase.TryGetValue(SharedDatabase.Heure_FIELD, "$") + "_" + currentDatabase.TryGetValue(SharedDatabase.EtatLocalisation_FIELD, "$") + "_" + currentDatabase.TryGetValue(SharedDatabase.EtatProgression_FIELD, "$");

                sendInProgressDebugMessage(getLineL10nMessage("Save [" + currentDatabase.Name + "] at [" + currentDatabase.Lag + "]."));

                // Each accepted line writes one snapshot into outputFolderPath.
                currentDatabase.SaveToFile(outputFolderPath);

            }

            progression((UInt32)fr.BaseStream.Position);
            fr.Close();
        }

        /// <summary>
        /// With several files, the middle ones are read whole; with one file, both the start and
        /// end bounds apply to it. Default times make each session's initialization line its
        /// reference.
        /// </summary>
        internal void ExtractLogFiles(String folderPath, K10LogsPeriod k10LogsPeriod, String outputFolderPath)
        {
            List<String> fileNames = k10LogsPeriod.GetPeriodLogFiles();

            for (int i = 0; i < fileNames.Count; i++)
            {
                ExtractLogFile(default(DateTime), default(DateTime), i == 0 ? k10LogsPeriod.Start.LineNumber : -1, i == fileNames.Count - 1 ? k10LogsPeriod.End.LineNumber : -1, System.IO.Path.Combine(folderPath, fileNames[i]), outputFolderPath);
            }
        }

        /// <summary>
        /// Timestamp, message and flags taken from one well-formed log line.
        /// </summary>
        private class LineInfo
        {
            public readonly DateTime DateTime;
            public readonly bool HasDate;
            public readonly String Message;
            public readonly bool IsStartMessage;

            public LineInfo(DateTime dateTime, String message, bool hasDate)
            {
                this.DateTime = dateTime;
                this.Message = message;
                this.HasDate = hasDate;

                this.IsStartMessage = message == INITIALIZATION_MESSAGE;
            }

        }
    }
}
