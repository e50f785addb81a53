/*
 * Collects generation errors in memory and renders them as a French text report: unknown lines,
 * stops missing from a line, unknown stops that bound the three-stop view per line and way, and
 * missing sections. The constructor loads a map from stop id to stop name from a CSV file. The
 * Declare methods ignore duplicates and can be called in any order. GetReport then labels every
 * stop id through that map. GetReport does not clear anything, so repeated calls give the same
 * text.
 */
using System;
using System.Collections.Generic;

using Bravetec.Commons.Data.Text;

namespace Bravetec.TilesProcessor.Engine
{
	/// <summary>
	/// Description of ErrorsReport.
	/// </summary>
	class ErrorsReport
	{		
		/// <summary>
		/// Maps stop id to display name, taken from the first two CSV columns. Rows with fewer than
		/// two fields are skipped.
		/// </summary>
		Dictionary<string,string> stopNames;
		
		/// <summary>
		/// Unknown line numbers, kept unique by a Contains check before each add.
		/// </summary>
		List<string> unknownLines;
		
		// ligne, liste des arrêts inconnus
		Dictionary<string,List<string>> unknownLineStops;

		// ligne, liste des sections sous forme de 'arret1:arret2' de la ligne inconnues
		Dictionary<string,List<string>> unknownLineSections;
		
		/// <summary>
		/// Maps line number to way to the list of stop ids.
		/// </summary>
		Dictionary<string, Dictionary<string, List<string>>> unknown3StopsViewBoundsOfStops;
		
		public ErrorsReport(string stopNamesFilePath)
		{
			stopNames = new Dictionary<string, string>();
			
			// Any exception while reading the CSV is only printed, including Dictionary.Add
			// throwing on a repeated stop id. Names added before it stay, and the collections
			// below are still created.
			try {
				using (CSVFileReader reader = new CSVFileReader(stopNamesFilePath, EmptyLineBehavior.EndOfFile)) {
					List<string> fields = new List<string>();
					while (reader.ReadRow(fields)) {
						if (fields.Count >= 2)
							stopNames.Add(fields[0], fields[1]);
					}
				}
			} catch(Exception e) {
				System.Console.WriteLine(e.Message);
			}
			
			unknownLines = new List<string>();
			unknownLineStops = new Dictionary<string, List<string>>();
			unknownLineSections = new Dictionary<string, List<string>>();
			unknown3StopsViewBoundsOfStops = new Dictionary<string, Dictionary<string, List<string>>>();
		}
		
		public void DeclareUnknownLine(string lineNumber)
		{
			if (!unknownLines.Contains(lineNumber))
				unknownLines.Add(lineNumber);
		}
		
		public void DeclareUnknownStop(string lineNumber, string stopId)
		{
			if (!unknownLineStops.ContainsKey(lineNumber))
				unknownLineStops.Add(lineNumber, new List<string>());

			if (!unknownLineStops[lineNumber].Contains(stopId))
				unknownLineStops[lineNumber].Add(stopId);
		}

		public void DeclareUnknown3StopsViewBoundsOfStop(string lineNumber, string way, string stopId)
		{
			if (!unknown3StopsViewBoundsOfStops.ContainsKey(lineNumber))
				unknown3StopsViewBoundsOfStops.Add(lineNumber, new Dictionary<string, List<string>>());
			
			if (!unknown3StopsViewBoundsOfStops[lineNumber].ContainsKey(way))
				unknown3StopsViewBoundsOfStops[lineNumber].Add(way, new List<string>());
			
			if (!unknown3StopsViewBoundsOfStops[lineNumber][way].Contains(stopId))
				unknown3StopsViewBoundsOfStops[lineNumber][way].Add(stopId);
		}
		
		public void DeclareUnknownSection(string lineNumber, string stop1Id, string stop2Id)
		{
			if (!unknownLineSections.ContainsKey(lineNumber))
				unknownLineSections.Add(lineNumber, new List<string>());
			
			// A section is stored once, whatever the order of its two stops: declaring ("A","B")
			// and then ("B","A") keeps only "A:B".
			if ((!unknownLineSections[lineNumber].Contains(stop1Id + ":" + stop2Id))
			    && (!unknownLineSections[lineNumber].Contains(stop2Id + ":" + stop1Id)))
			unknownLineSections[lineNumber].Add(stop1Id + ":" + stop2Id);
		}
		
		public string GetReport()
		{
			// The body stays empty when nothing was declared, which selects the "Aucune erreur"
			// text below.
			string v = "";
			
			// LIGNES INCONNUES
			if (unknownLines.Count > 0) {
				v += ">>> LIGNES INCONNUES\r\n";
				
				string st = "";
				foreach (string s in unknownLines)
					st += (st.Length == 0 ? "" : ", " ) + s;
				
				v += st + "\r\n\r\n";
			}
			
			// ARRETS NON TROUVES DANS UNE LIGNE
			if (unknownLineStops.Count > 0) {
				v += ">>> ARRETS NON TROUVES DANS UNE LIGNE\r\n";

				string tmp;
				foreach (KeyValuePair<string, List<string>> entry in unknownLineStops) {
					v += "  - Ligne [" + entry.Key + "] : ";
					
					// Up to six stops are joined on one line separated by commas. With seven or
					// more, each stop gets its own "+ Arret" line under the line header.
					if (entry.Value.Count <= 6) {
						tmp = "";
						foreach (string s in entry.Value) {
							tmp += (tmp.Length == 0 ? "" : ", " ) + getStopString(s);
						}	
						v += tmp + "\r\n";
					} else {
						v += "\r\n";
						
						foreach (string s in entry.Value) {
							v += "    + Arret " + getStopString(s) + "\r\n";
						}	
					}						
				}
				
				v += "\r\n";
			}
			
			// DELIMITATIONS DE LA VUE TROIS ARRETS NON TROUVES DANS UNE LIGNE
			if (unknown3StopsViewBoundsOfStops.Count > 0) {
				v += ">>> DELIMITATIONS DE LA VUE 3 ARRETS D'ARRETS NON TROUVES DANS UNE LIGNE\r\n";
				
				string tmp;
				foreach (KeyValuePair<string, Dictionary<string, List<string>>> entry in unknown3StopsViewBoundsOfStops) {
					v += "  - Ligne [" + entry.Key + "] : \r\n";
					
					foreach (KeyValuePair<string, List<string>> entry2 in entry.Value) {
						v += "    - Sens [" + entry2.Key + "] : ";
						
						// This uses the same six-stop threshold as the section above, indented one
						// level deeper per way.
						if (entry2.Value.Count <= 6) {
							tmp = "";
							foreach (string s in entry2.Value) {
								tmp += (tmp.Length == 0 ? "" : ", " ) + getStopString(s);
							}	
							v += tmp + "\r\n";
						} else {
							v += "\r\n";
							
							foreach (string s in entry2.Value) {
								v += "      + Arret " + getStopString(s) + "\r\n";
							}	
						}						
					}
				}
				
				v += "\r\n";
			}
			
			// SECTIONS NON TROUVEES DANS UNE LIGNE
			if (unknownLineSections.Count > 0) {
				v += ">>> SECTIONS NON TROUVEES DANS UNE LIGNE\r\n";

				foreach (KeyValuePair<string, List<string>> entry in unknownLineSections) {
					v += "  - Ligne [" + entry.Key + "] : \r\n";
					
					foreach (string s in entry.Value) {
						// Recovers the two stop ids that DeclareUnknownSection stored as
						// "stop1:stop2".
						string[] arr = s.Split(':');
						v += "    - Section entre " + getStopString(arr[0]) + " et " + getStopString(arr[1]) + "\r\n";
					}	
				}				
				
				v += "\r\n";
			}
			
			if (v.Length == 0)
				v = "Aucune erreur à signaler.";
			
			// The fixed banner is prepended in every case, even when the body is the no-error
			// message.
			return ">>> *************************\r\n>>> RAPPORT DE GENERATION\r\n>>> *************************\r\n\r\n" + v;
		}

		private string getStopString(string stop)
		{
			// An id missing from the map renders as "id (??)". A known id renders as "'name'
			// (id)", so stop "12" named "Gare" gives "'Gare' (12)".
			string st = stop + " (??)";
			if (stopNames.ContainsKey(stop))
				st =  "'" + stopNames[stop] + "' (" + stop + ")";
			
			return st;
		}
	}
}
