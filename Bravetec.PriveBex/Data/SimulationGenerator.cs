/*
 * Turns a CSV route description into a folder of simulated SharedDatabase snapshots, one saved
 * file per moment of a journey. extractRouteDefinition reads the route row, the optional message
 * rows and the stop rows, and invents each stop's distance and durations from the route's mean
 * times. generateRouteFromCsv then works through optional HLP, departure, each inner stop, the
 * terminus and optional HLP again. At each step it clones a common database built once for the
 * route, sets its localisation fields, adds a duration to the shared lag field, stamps the time
 * through updateLag and saves. Both GenerateDataset overloads prepare the folder first, which
 * either clears it or sets lag so new snapshots follow the existing ones.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Bravetec.PriveBex.Engine;
using Bravetec.Commons.Data.Text;
using Bravetec.PriveBex.L10n;
using System.Text;

namespace Bravetec.PriveBex.Data
{
    internal class SimulationGenerator
    {
        private RouteData routeData;
        private List<StopData> stopsData = new List<StopData>();
        private List<MessageData> messagesData = new List<MessageData>();
        /// <summary>
        /// Base time for every snapshot: the route row's start time if it parsed, otherwise the
        /// moment generation began.
        /// </summary>
        private DateTime startDate;
        /// <summary>
        /// Running offset in seconds from startDate. Only the constructor and append mode in
        /// prepareDatasetFolder assign it outright, and every step adds to it. So a second
        /// non-append generation on the same instance starts where the previous one ended.
        /// </summary>
        private int lag;

        public SimulationGenerator()
        {
            this.lag = 0;
        }

        /// <summary>
        /// Never appends. The target is either a fixed dataset folder under the user temp path or a
        /// folder beside the CSV named after it, so C:\routes\L12.csv gives C:\routes\L12. That
        /// folder is handed to SharedDatabase.CleanDataset before writing.
        /// </summary>
        public string GenerateDataset(string filePath, bool inTempFolder)
        {
            string folderPath = "";

            if (inTempFolder)
                folderPath = Path.Combine(Path.GetTempPath(), @"Bravetec\PriveBex\dataset");
            else
                folderPath = Path.Combine(Path.GetDirectoryName(filePath), Path.GetFileNameWithoutExtension(filePath));

            this.prepareDatasetFolder(folderPath, false, -1);
            this.generateRouteFromCsv(filePath, folderPath);

            return folderPath;
        }

        public string GenerateDataset(string filePath, string folderPath, bool addToFiles, int lagWithPreviousFiles)
        {
            // Real destination folder
            string finalFolderPath = folderPath;
            // When appending, snapshots go straight into folderPath beside the files already
            // there. Otherwise a subfolder named after the CSV is used and cleaned.
            if (addToFiles == false)
                // The dataset folder takes the name of the file
                finalFolderPath = Path.Combine(folderPath, Path.GetFileNameWithoutExtension(filePath));

            this.prepareDatasetFolder(finalFolderPath, addToFiles, lagWithPreviousFiles);
            this.generateRouteFromCsv(filePath, finalFolderPath);

            return finalFolderPath;
        }

        private void prepareDatasetFolder(string folderPath, bool addToFiles, int lagWithPreviousFiles)
        {
            if (Directory.Exists(folderPath) == false)
                Directory.CreateDirectory(folderPath);

            // Append mode starts lag at GetDatasetMaxLag's result plus the requested gap, so an
            // existing 1200 and a gap of 60 put the first snapshot at 1260 s. The -1 passed by the
            // first overload is never read, because that path always cleans instead.
            if (addToFiles == false)
                SharedDatabase.CleanDataset(folderPath);
            else
                this.lag = SharedDatabase.GetDatasetMaxLag(folderPath) + lagWithPreviousFiles;
        }

        private void generateRouteFromCsv(string filePath, string folderPath)
        {
            this.extractRouteDefinition(filePath);
            // Departure and terminus each need their own stop, so a route with fewer than two
            // stops writes no files. createCommonDatabase below also reads the first and last
            // stop.
            if (this.stopsData.Count < 2)
                return;

            this.startDate = DateTime.Now;
            if (this.routeData.Start != default(DateTime))
                this.startDate = this.routeData.Start;

            Random random = new Random();
            SharedDatabase commonFields = this.createCommonDatabase();

            // Base database
            SharedDatabase newDatabase = null;

            // HLP before circuit
            if (this.routeData.HLPTimeBefore > 0)
            {
                // Built from the default database rather than the route's common fields. updateLag
                // gets no Random here, so no stop lists are filled. The snapshot sits at the
                // current lag, before HLPTimeBefore is added.
                newDatabase = SharedDatabase.CreateDefault();
                newDatabase.SetDateTimeField(DateTime.Now);
                newDatabase.SetValue(SharedDatabase.TypeCourse_FIELD, "HLP");
                this.fillLocalisation(newDatabase, "HLP", "", -1, -1, true);
                newDatabase.Name = Texts.HLP_START;
                this.updateLag(null, newDatabase, this.lag);
                newDatabase.SaveToFile(folderPath);
            }

            // Beginning
            newDatabase = commonFields.Clone();
            this.fillLocalisation(newDatabase, "T. DEPART", "TDEPART", -1, 0, true);
            newDatabase.Name = Texts.AT_DEPARTURE_X.Replace(@"%s", shortStopName(stopsData[0]));
            // Departure follows the HLP snapshot by HLPTimeBefore seconds. When that value is 0,
            // departure falls at the starting lag.
            this.lag += this.routeData.HLPTimeBefore;
            this.updateLag(random, newDatabase, this.lag);
            newDatabase.SaveToFile(folderPath);

            // Only inner stops (1 to Count-2) are looped, since departure and terminus are
            // separate steps. isDeviating marks a run of planned-deviation stops. lastStopIndex
            // advances by one per non-deviation stop handled and picks the stop whose durations
            // are added.
            var isDeviating = false;
            var lastStopIndex = 0;

            // File for each stop
            for (int i = 1; i < this.stopsData.Count - 1; i++)
            {
                if (this.stopsData[i].Status == StopStatus.PlannedDeviation)
                {
                    // Only the first stop of a deviation run writes a snapshot, pointing the
                    // next-stop field at that deviation stop. Later deviation stops in the run add
                    // neither files nor lag.
                    if (isDeviating == false)
                    {
                        // DEV PROG before sation
                        newDatabase = commonFields.Clone();
                        this.fillLocalisation(newDatabase, "EN LIGNE", "ISTATION", lastStopIndex, i, false);
                        newDatabase.Name = Texts.BEFORE_X.Replace(@"%s", shortStopName(this.stopsData[i]));
                        this.lag += this.stopsData[lastStopIndex].TimeAtStop;
                        this.updateLag(random, newDatabase, this.lag);
                        newDatabase.SaveToFile(folderPath);

                        isDeviating = true;
                    }
                }
                else
                {
                    // Travel toward a transfer stop is marked as programmed deviation; travel
                    // toward any other stop is marked as on line.
                    var stopStatus = this.stopsData[i].Status == StopStatus.Transfer ? "DEV PROG" : "EN LIGNE";

                    if (isDeviating == true)
                    {
                        // DEV PROG end
                        newDatabase = commonFields.Clone();
                        // Leaving a deviation run replaces the before and approaching snapshots
                        // with a single DEV PROG snapshot, written 10 s later with no next stop.
                        this.fillLocalisation(newDatabase, "DEV PROG", "ISTATION", lastStopIndex, -1, false);
                        newDatabase.Name = "DEV PROG";
                        this.lag += 10;
                        this.updateLag(random, newDatabase, this.lag);
                        newDatabase.SaveToFile(folderPath);
                    }
                    else
                    {
                        // Before station
                        newDatabase = commonFields.Clone();
                        // A normal approach writes two snapshots: the first after the previous
                        // stop's dwell time, the second after its arriving time.
                        this.fillLocalisation(newDatabase, stopStatus, "ISTATION", lastStopIndex, i, false);
                        newDatabase.Name = Texts.BEFORE_X.Replace(@"%s", shortStopName(this.stopsData[i]));
                        this.lag += this.stopsData[lastStopIndex].TimeAtStop;
                        this.updateLag(random, newDatabase, this.lag);
                        newDatabase.SaveToFile(folderPath);

                        // Approaching station
                        newDatabase = commonFields.Clone();
                        this.fillLocalisation(newDatabase, stopStatus, "ASTATION", lastStopIndex, i, false);
                        newDatabase.Name = Texts.APPROACHING_X.Replace(@"%s", shortStopName(this.stopsData[i]));
                        this.lag += this.stopsData[lastStopIndex].TimeArrivingAtStop;
                        this.updateLag(random, newDatabase, this.lag);
                        newDatabase.SaveToFile(folderPath);
                    }

                    // At station
                    newDatabase = commonFields.Clone();
                    this.fillLocalisation(newDatabase, stopStatus, "ARRCOM", lastStopIndex, i, true);
                    newDatabase.Name = Texts.AT_X.Replace(@"%s", shortStopName(this.stopsData[i]));
                    // After a deviation, no approaching snapshot was written, so the previous
                    // stop's arriving time is added here too. With arriving 20 and TimeToNext 90,
                    // the step is 110 s instead of 90 s.
                    this.lag += (isDeviating ? this.stopsData[lastStopIndex].TimeArrivingAtStop : 0) + this.stopsData[lastStopIndex].TimeToNext;
                    this.updateLag(random, newDatabase, this.lag);
                    newDatabase.SaveToFile(folderPath);
                    isDeviating = false;

                    lastStopIndex += 1;
                }
            }

            // Before destination
            newDatabase = commonFields.Clone();
            // The terminus steps treat the second-to-last stop as the last stop passed and the
            // last stop as next, and add the second-to-last stop's durations.
            this.fillLocalisation(newDatabase, "EN LIGNE", "ISTATION", this.stopsData.Count - 2, this.stopsData.Count - 1, false);
            newDatabase.Name = Texts.BEFORE_TERMINUS_X.Replace(@"%s", shortStopName(this.stopsData[this.stopsData.Count - 1]));
            this.lag += this.stopsData[this.stopsData.Count - 2].TimeAtStop;
            this.updateLag(random, newDatabase, this.lag);
            newDatabase.SaveToFile(folderPath);

            // Approaching destination
            newDatabase = commonFields.Clone();
            this.fillLocalisation(newDatabase, "EN LIGNE", "ASTATION", this.stopsData.Count - 2, this.stopsData.Count - 1, false);
            newDatabase.Name = Texts.ARRIVING_AT_TERMINUS_X.Replace(@"%s", shortStopName(this.stopsData[this.stopsData.Count - 1]));
            this.lag += this.stopsData[this.stopsData.Count - 2].TimeArrivingAtStop;
            this.updateLag(random, newDatabase, this.lag);
            newDatabase.SaveToFile(folderPath);

            // Destination
            newDatabase = commonFields.Clone();
            this.fillLocalisation(newDatabase, "T. ARRIVE", "TARRIVE", this.stopsData.Count - 2, this.stopsData.Count - 1, true);
            newDatabase.Name = Texts.AT_TERMINUS_X.Replace(@"%s", shortStopName(this.stopsData[this.stopsData.Count - 1]));
            this.lag += this.stopsData[this.stopsData.Count - 2].TimeToNext;
            this.updateLag(random, newDatabase, this.lag);
            newDatabase.SaveToFile(folderPath);
            // Added after saving, so the closing HLP snapshot lands after the last stop's own
            // TimeToNext.
            this.lag += this.stopsData[this.stopsData.Count - 1].TimeToNext;

            // HLP after circuit
            if (this.routeData.HLPTimeAfter > 0)
            {
                newDatabase = SharedDatabase.CreateDefault();
                newDatabase.SetDateTimeField(DateTime.Now);
                newDatabase.SetValue(SharedDatabase.TypeCourse_FIELD, "HLP");
                this.fillLocalisation(newDatabase, "HLP", "", -1, -1, true);
                newDatabase.Name = Texts.HLP_END;
                this.updateLag(null, newDatabase, this.lag);
                newDatabase.SaveToFile(folderPath);
            }
            // Added outside the if, so lag also advances by HLPTimeAfter whether or not the HLP
            // snapshot was written.
            this.lag += this.routeData.HLPTimeAfter;
        }

        /// <summary>
        /// Sets the five localisation fields. A negative index leaves the last-passed or next-stop
        /// field empty, which the HLP and DEV PROG snapshots rely on.
        /// </summary>
        private void fillLocalisation(SharedDatabase database, string journeyStatus, string stopStatus, int lastStopIndex, int nextStopIndex, bool nullSpeed)
        {
            database.SetValue(SharedDatabase.VitesseNulle_FIELD, nullSpeed ? "oui" : "non");
            database.SetValue(SharedDatabase.EtatLocalisation_FIELD, journeyStatus);
            database.SetValue(SharedDatabase.EtatProgression_FIELD, stopStatus);
            database.SetValue(SharedDatabase.DernierArretFranchi_FIELD, lastStopIndex < 0 ? "" : shortStopDescription(this.stopsData[lastStopIndex]));
            database.SetValue(SharedDatabase.ProchainArret_FIELD, nextStopIndex < 0 ? "" : shortStopDescription(this.stopsData[nextStopIndex]));
        }

        // Define route from csv
        private void extractRouteDefinition(string filePath)
        {
            // CSV file reader
            CSVFileReader reader = new CSVFileReader(filePath, Encoding.Default, EmptyLineBehavior.Concat);

            // Rows are handled by index: rows 0 and 2 are skipped and row 1 holds the route.
            // MessagesCount message rows follow from index 3. If column 10 was given, one more row
            // is skipped, then each row is a stop. With 2 messages, messages sit at 3–4, row 5 is
            // skipped and stops start at 6.
            List<string> row = new List<string>();

            int rowIndex = 0;
            this.stopsData.Clear();
            this.messagesData.Clear();
            Random random = new Random();
            // A file without a route row thus leaves Start at default, and generateRouteFromCsv
            // falls back to the current time.
            this.routeData.Start = default(DateTime);

            int messagesFields = 0;

            // Read each row
            while (reader.ReadRow(row))
            {
                // Route definition
                if (rowIndex == 1)
                {
                    // The whole route record is reset, so any column absent here keeps its
                    // default. Numeric columns go through int.Parse and throw on non-numeric text.
                    this.routeData = default(RouteData);
                    this.routeData.LineNumber = row[0];
                    this.routeData.StopsListId = row[1];
                    this.routeData.Way = row[2];
                    this.routeData.HLPTimeBefore = 0;
                    this.routeData.HLPTimeAfter = 0;
                    this.routeData.MessagesCount = 0;
                    this.routeData.DeviationLagInformation = 0;
                    if (row.Count > 3 && row[3].Length >= 1)
                        this.routeData.MeanTimeBetweenStops = int.Parse(row[3]);
                    if (row.Count > 4 && row[4].Length >= 1)
                        this.routeData.MeanTimeArrivingAtStop = int.Parse(row[4]);
                    if (row.Count > 5 && row[5].Length >= 1)
                        this.routeData.MeanTimeAtStop = int.Parse(row[5]);
                    if (row.Count > 6 && row[6].Length >= 1)
                        this.routeData.HLPTimeBefore = int.Parse(row[6]);
                    if (row.Count > 7 && row[7].Length >= 1)
                        this.routeData.HLPTimeAfter = int.Parse(row[7]);
                    // An unparsable start time is swallowed, leaving Start at default so the
                    // current time is used.
                    if (row.Count > 8 && row[8].Length >= 1)
                        try
                        {
                            this.routeData.Start = SharedDatabase.DateTimeStringToDateTime(row[8]);
                        }
                        catch (Exception)
                        {
                        }
                    if (row.Count > 9 && row[9].Length >= 1)
                        this.routeData.DeviationLagInformation = int.Parse(row[9]);
                    if (row.Count > 10 && row[10].Length >= 1)
                    {
                        this.routeData.MessagesCount = int.Parse(row[10]);
                        // A present count column implies one extra row after the messages, which
                        // the stop range below skips.
                        messagesFields = 1;
                    }
                }
                // Messages definition
                else if (rowIndex >= 3 && rowIndex <= 3 + this.routeData.MessagesCount - 1)
                {
                    var messageData = default(MessageData);
                    messageData.Start = -1;
                    messageData.End = -1;
                    // A blank Start stays -1 and so matches every non-negative lag. A blank End
                    // stays -1, so the message never shows at a non-negative lag.
                    if (row[0].Length >= 1)
                        messageData.Start = int.Parse(row[0]);
                    if (row[1].Length >= 1)
                        messageData.End = int.Parse(row[1]);
                    messageData.Text = row[2];
                    this.messagesData.Add(messageData);
                }
                // Stops definitions
                else if (rowIndex >= 3 + this.routeData.MessagesCount + messagesFields)
                {
                    StopData data = default(StopData);
                    if (row.Count > 2)
                        data.Status = stringToStopStatus(row[2]);
                    data.Number = row[0];
                    data.Name = row[1];
                    data.NumTD = random.Next(485123).ToString();
                    // Distances fall in 320–479, and time to next scales by distance/400. With
                    // MeanTimeBetweenStops 90, a distance of 320 gives 72 s and 479 gives 107 s.
                    data.DistanceToNext = random.Next(320, 480);
                    data.TimeToNext = (int)((float)data.DistanceToNext * (float)this.routeData.MeanTimeBetweenStops / 400d);
                    // Dwell and arriving times are 60–139 % of their route means, so a draw of 120
                    // with MeanTimeAtStop 30 gives 36 s.
                    data.TimeAtStop = (int)(((float)random.Next(60, 140) * (float)this.routeData.MeanTimeAtStop) / 100d);
                    data.TimeArrivingAtStop = (int)(((float)random.Next(60, 140) * (float)this.routeData.MeanTimeArrivingAtStop) / 100d);
                    this.stopsData.Add(data);
                }
                // The same list is reused for each row, so it is emptied before the next ReadRow.
                row.Clear();
                rowIndex += 1;
            }
            reader.Dispose();
        }

        private static StopStatus stringToStopStatus(string statusString)
        {
            switch (statusString)
            {
                case "DEV PROG": return StopStatus.PlannedDeviation;
                case "DEV MAN": return StopStatus.ManualDeviation;
                case "REPORT": return StopStatus.Transfer;
                default: return StopStatus.Normal;
            }
        }

        /// <summary>
        /// Stop format for the last-passed and next-stop fields: name, NumTD and number joined by
        /// commas.
        /// </summary>
        private static string shortStopDescription(StopData stopData)
        {
            return (stopData.Name + @"," + stopData.NumTD + @"," + stopData.Number);
        }

        private static string shortStopName(StopData stopData)
        {
            return (@"'" + stopData.Name + @"' (" + stopData.Number + @")");
        }

        private static string randomYesNo(Random random, string yes, string no)
        {
            return random.Next(2) == 1 ? yes : no;
        }

        // Set fields which stay the same in a route
        private SharedDatabase createCommonDatabase()
        {
            // Needs at least one stop, since it reads the first and last. The time, stop lists and
            // messages set here are overwritten on each clone by updateLag.
            Random random = new Random();
            SharedDatabase database = SharedDatabase.CreateEmpty();

            database.SetValue(SharedDatabase.LigneParcourue_FIELD, this.routeData.LineNumber);
            database.SetValue(SharedDatabase.ServiceMateriel_FIELD, this.routeData.LineNumber + "01");
            database.SetValue(SharedDatabase.UH_Service_FIELD, "");
            database.SetValue(SharedDatabase.TypeJour_FIELD, "1");
            database.SetValue(SharedDatabase.PeriodeHoraire_FIELD, "3");
            database.SetValue(SharedDatabase.PeriodeTopo_FIELD, "45");
            database.SetValue(SharedDatabase.SensCourse_FIELD, this.routeData.Way);
            database.SetValue(SharedDatabase.DestCourse_FIELD, this.stopsData[this.stopsData.Count - 1].Name);
            database.SetValue(SharedDatabase.NbArretCourse_FIELD, this.stopsData.Count.ToString());
            database.SetValue(SharedDatabase.HeureDepartTDCourse_FIELD, SharedDatabase.DateTimeToTimeString(this.startDate));
            // Uses lag 0. With the default DeviationLagInformation of 0, the base list includes
            // planned-deviation stops and omits transfer stops.
            this.setStopsLists(random, database, 0);
            database.SetValue(SharedDatabase.GPSLongLat_FIELD, "");
            database.SetValue(SharedDatabase.BattementTD_FIELD, "");
            database.SetValue(SharedDatabase.TypeCourse_FIELD, "COM");
            database.SetValue(SharedDatabase.AutoMaintienEnCours_FIELD, "non");
            database.SetValue(SharedDatabase.AutoMaintienCoupureImminent_FIELD, "non");
            database.SetValue(SharedDatabase.ComposteursBloques_FIELD, "non");
            database.SetValue(SharedDatabase.NbMsgCommerciauxValides_FIELD, "0");
            database.SetValue(SharedDatabase.MsgCommerciauxValides_FIELD, "");
            database.SetValue(SharedDatabase.NbMsgPerturbationValides_FIELD, "0");
            database.SetValue(SharedDatabase.MsgPerturbationValides_FIELD, "");
            database.SetValue(SharedDatabase.AnnonceSonoreAutoEnCours_FIELD, "non");
            database.SetValue(SharedDatabase.AnnonceSonorePICEnCours_FIELD, "non");
            database.SetValue(SharedDatabase.AnnonceSonoreMalvoyantEnCours_FIELD, "non");
            database.SetValue(SharedDatabase.DmdMalvoyantEnCours_FIELD, "non");
            database.SetValue(SharedDatabase.AppelDetresseEnCours_FIELD, "non");
            database.SetValue(SharedDatabase.AppelAlerteEnCours_FIELD, "non");
            database.SetValue(SharedDatabase.PortesOuvertes_FIELD, "non");
            database.SetValue(SharedDatabase.InhibitionAnnonceSonore_FIELD, "non");
            database.SetValue(SharedDatabase.InhibitionAnnonceVisuelle_FIELD, "non");
            database.SetValue(SharedDatabase.TransfertDonneesEnCours_FIELD, "non");
            database.SetValue(SharedDatabase.TOR_Alarme_1_FIELD, "OFF");
            database.SetValue(SharedDatabase.TOR_Alarme_2_FIELD, "OFF");
            database.SetValue(SharedDatabase.TOR_Alarme_3_FIELD, "OFF");
            database.SetValue(SharedDatabase.Date_FIELD, SharedDatabase.DateTimeToDateString(this.startDate));
            database.SetValue(SharedDatabase.Heure_FIELD, SharedDatabase.DateTimeToTimeString(this.startDate));
            database.SetValue(SharedDatabase.ChainageEnCours_FIELD, this.stopsData[0].Name + @"-" + this.stopsData[this.stopsData.Count - 1].Name + @"," + this.routeData.StopsListId);

            return database;
        }

        private void setStopsLists(Random random, SharedDatabase database, int currentLag)
        {
            // Iterate on stops
            string stopList = "";
            string deltaList = "";
            string corrList = "";
            TimeSpan delta = new TimeSpan(0, 0, 0);
            foreach (StopData stopData in this.stopsData)
            {
                // Planned-deviation stops are listed only up to DeviationLagInformation and
                // transfer stops only after it, so the list switches routes at that lag. With 300,
                // lag 250 shows deviation stops and hides transfers, and lag 350 does the reverse.
                if ((stopData.Status != StopStatus.PlannedDeviation || currentLag <= this.routeData.DeviationLagInformation)
                    && (stopData.Status != StopStatus.Transfer || currentLag > this.routeData.DeviationLagInformation))
                {
                    // O/N flags are drawn afresh on every call, so they can differ between
                    // snapshots while NumTD and distance stay fixed.
                    stopList += (stopList.Length > 0 ? "/" : "") + stopData.Name + @"," + randomYesNo(random, "O", "N") + @"," + stopData.DistanceToNext + @"," + stopData.NumTD + @"," + stopData.Number + @"," + randomYesNo(random, "O", "N");
                    corrList += (corrList.Length > 0 ? ",N" : "N");
                    // Offsets are cumulative, and the first listed stop is always 00:00:00. Each
                    // listed stop then adds its TimeToNext, its TimeAtStop and the route's mean
                    // arriving time, so 90+30+20 puts the next stop at 00:02:20.
                    deltaList += (deltaList.Length > 0 ? "/" : "") + delta.Hours.ToString(@"00") + ":" + delta.Minutes.ToString(@"00") + ":" + delta.Seconds.ToString(@"00");
                    delta = delta.Add(TimeSpan.FromSeconds(stopData.TimeToNext + stopData.TimeAtStop + this.routeData.MeanTimeArrivingAtStop));
                }
            }
            database.SetValue(SharedDatabase.InfoArretsCourse_FIELD, stopList);
            database.SetValue(SharedDatabase.InfoArretsDeltaHeure_FIELD, deltaList);
            database.SetValue(SharedDatabase.InfoArretsCorresp_FIELD, corrList);
        }

        private void updateLag(Random random, SharedDatabase database, int currentLag)
        {
            // The snapshot time is startDate plus lag seconds, so a lag of 150 after a 08:00:00
            // start gives 08:02:30.
            database.SetValue(SharedDatabase.Heure_FIELD, SharedDatabase.DateTimeToTimeString(this.startDate.AddSeconds(currentLag)));
            database.Lag = currentLag;

            // A null Random, as the HLP snapshots pass, keeps whatever stop lists the database
            // already holds.
            if (random != null)
                this.setStopsLists(random, database, currentLag);

            this.setMessagesList(database, currentLag);
        }

        private void setMessagesList(SharedDatabase database, int currentLag)
        {
            List<string> messages = new List<string>();
            foreach (MessageData messageData in this.messagesData)
            {
                // Bounds are inclusive, in seconds of lag. Matching texts are joined with '/', and
                // their count replaces the empty defaults from the common database.
                if (currentLag >= messageData.Start && currentLag <= messageData.End)
                    messages.Add(messageData.Text);
            }
            {
                string messagesString = "";
                foreach (string message in messages)
                    messagesString += (messagesString.Length > 0 ? "/" : "") + message;
                database.SetValue(SharedDatabase.MsgPerturbationValides_FIELD, messagesString);
                database.SetValue(SharedDatabase.NbMsgPerturbationValides_FIELD, messages.Count.ToString());
            }
        }
    }
}
