using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using Bravetec.Commons.Reporting;
using System.Security;
using System.IO;
using System.Windows.Forms;
using System.Globalization;
using System.Runtime.InteropServices;
using System.ComponentModel;
using Bravetec.PriveBex.Ihm;

namespace Bravetec.PriveBex.Engine
{
	/// <summary>
	/// Simulation of a bloc "shared database", gathering tu
	/// </summary>
	internal class SharedDatabase : BindingList<Field>
	{
		private Dictionary<string, Field> fields = new Dictionary<string, Field>();
		static readonly string DATE_VALUE_PATTERN = "dd/MM/yyyy";
		static readonly string TIME_VALUE_PATTERN = "HH:mm:ss";
		private string name = "";
		private int lag = 0;
		/// <summary> Tu columns names </summary>
		public static readonly string
			LigneParcourue_FIELD = "LigneParcourue",
			ServiceMateriel_FIELD = "ServiceMateriel",
			UH_Service_FIELD = "UH_Service" ,
			TypeJour_FIELD = "TypeJour",
			PeriodeHoraire_FIELD = "PeriodeHoraire",
			PeriodeTopo_FIELD = "PeriodeTopo",
			SensCourse_FIELD = "SensCourse",
			DestCourse_FIELD = "DestCourse",
			NbArretCourse_FIELD = "NbArretCourse",
			InfoArretsCourse_FIELD = "InfoArretsCourse",
			InfoArretsCorresp_FIELD = "InfoArretsCorresp",
			HeureDepartTDCourse_FIELD = "HeureDepartTDCourse",
			InfoArretsDeltaHeure_FIELD = "InfoArretsDeltaHeure",
			DernierArretFranchi_FIELD = "DernierArretFranchi",
			ProchainArret_FIELD = "ProchainArret",
			GPSLongLat_FIELD = "GPSLongLat",
			BattementTD_FIELD = "BattementTD",
			TypeCourse_FIELD = "TypeCourse",
			EtatLocalisation_FIELD = "EtatLocalisation",
			AutoMaintienEnCours_FIELD = "AutoMaintienEnCours",
			AutoMaintienCoupureImminent_FIELD = "AutoMaintienCoupureImminent",
			ComposteursBloques_FIELD = "ComposteursBloques",
			NbMsgCommerciauxValides_FIELD = "NbMsgCommerciauxValides",
			MsgCommerciauxValides_FIELD = "MsgCommerciauxValides",
			NbMsgPerturbationValides_FIELD = "NbMsgPerturbationValides",
			MsgPerturbationValides_FIELD = "MsgPerturbationValides",
			AnnonceSonoreAutoEnCours_FIELD = "AnnonceSonoreAutoEnCours",
			AnnonceSonorePICEnCours_FIELD = "AnnonceSonorePICEnCours",
			AnnonceSonoreMalvoyantEnCours_FIELD = "AnnonceSonoreMalvoyantEnCours",
			DmdMalvoyantEnCours_FIELD = "DmdMalvoyantEnCours",
			AppelDetresseEnCours_FIELD = "AppelDetresseEnCours",
			AppelAlerteEnCours_FIELD = "AppelAlerteEnCours",
			PortesOuvertes_FIELD = "PortesOuvertes",
			VitesseNulle_FIELD = "VitesseNulle",
			InhibitionAnnonceSonore_FIELD = "InhibitionAnnonceSonore",
			InhibitionAnnonceVisuelle_FIELD = "InhibitionAnnonceVisuelle",
			TransfertDonneesEnCours_FIELD = "TransfertDonneesEnCours",
			TOR_Alarme_1_FIELD = "TOR_Alarme_1",
			TOR_Alarme_2_FIELD = "TOR_Alarme_2",
			TOR_Alarme_3_FIELD = "TOR_Alarme_3", Date_FIELD = "Date", Heure_FIELD = "Heure", EtatProgression_FIELD = "EtatProgression", ChainageEnCours_FIELD = "ChainageEnCours";
		/// <summary> Tu columns names as an array </summary>
		public static readonly string[] FIELDS	=
			new string[]{
				LigneParcourue_FIELD, ServiceMateriel_FIELD, UH_Service_FIELD , TypeJour_FIELD,
				PeriodeHoraire_FIELD, PeriodeTopo_FIELD, SensCourse_FIELD, DestCourse_FIELD,
				NbArretCourse_FIELD, InfoArretsCourse_FIELD, InfoArretsCorresp_FIELD,
				HeureDepartTDCourse_FIELD, InfoArretsDeltaHeure_FIELD, DernierArretFranchi_FIELD,
				ProchainArret_FIELD, GPSLongLat_FIELD, BattementTD_FIELD, TypeCourse_FIELD,
				EtatLocalisation_FIELD, AutoMaintienEnCours_FIELD, AutoMaintienCoupureImminent_FIELD,
				ComposteursBloques_FIELD, NbMsgCommerciauxValides_FIELD, MsgCommerciauxValides_FIELD, NbMsgPerturbationValides_FIELD,
				MsgPerturbationValides_FIELD, AnnonceSonoreAutoEnCours_FIELD, AnnonceSonorePICEnCours_FIELD,
				AnnonceSonoreMalvoyantEnCours_FIELD, DmdMalvoyantEnCours_FIELD, AppelDetresseEnCours_FIELD, AppelAlerteEnCours_FIELD,
				PortesOuvertes_FIELD, VitesseNulle_FIELD, InhibitionAnnonceSonore_FIELD, InhibitionAnnonceVisuelle_FIELD,
				TransfertDonneesEnCours_FIELD, TOR_Alarme_1_FIELD, TOR_Alarme_2_FIELD, TOR_Alarme_3_FIELD, Date_FIELD, Heure_FIELD, EtatProgression_FIELD, ChainageEnCours_FIELD
			};
		
		/// <summary> Tu columns default values, in the order of FIELDS </summary>
		public static readonly string[] DEFAULT_VALUES =
			new string[]{
				"", "", "", "",
				"", "", "", "",
				"", "", "",
				"", "", "",
				"", "", "", "",
				"HORS SERVICE", "non", "non",
				"non", "0", "", "0",
				"", "non", "non", "non",
				"non", "non", "non", "non",
				"oui", "non", "non", "non",
				"OFF", "OFF", "OFF", "", "", "", ""
			};

		/// <summary>
		/// Name of the shared database (not necessarily set)
		/// </summary>
		public string Name
		{
			get
			{
				return name;
			}
			set
			{
				name = value;
			}
		}

		/// <summary>
		/// Lag of this Shared Database
		/// </summary>
		public int Lag
		{
			get
			{
				return lag;
			}
			set
			{
				lag = value;
			}
		}

		public string LagString
		{
			get {
				return LagToLagString(lag);
			}
			set
			{
				lag = LagStringToLag(value);
			}
		}

		/// <summary>
		/// Clones this database
		/// </summary>
		/// <returns>A new database instance with the same values</returns>
		public SharedDatabase Clone()
		{
			SharedDatabase result = new SharedDatabase();
			// Only field names and values are copied; Name and Lag stay at their defaults ("" and
			// 0).
			foreach (Field field in this)
			{
				result.addFieldValue(field.Name, field.Value);
			}
			return result;
		}

		/// <summary>
		/// Adds the given field
		/// </summary>
		/// <param name="field">name of the field</param>
		/// <param name="value">value of the field</param>
		void addFieldValue(string field, string value)
		{
			Field f = new Field(field, value);
			Add(f);
			// The field is kept both in the list (for binding and order) and in the dictionary
			// (for lookup by name). Dictionary.Add throws on a duplicate name, so the same name
			// can never be added twice; SetValue checks for it first.
			fields.Add(field, f);
		}

		/// <summary>
		/// Writes this database to XML
		/// </summary>
		/// <param name="forceTime">Whether to force the time to Now</param>
		/// <returns></returns>
		public string ToXml(bool forceTime)
		{
			string result = "<info>";
			// Both fields are set from one reading of DateTime.Now, so across midnight the date
			// and the time come from the same day.
			if(forceTime) {
				DateTime now = DateTime.Now;
				fields[Date_FIELD].Value = DateTimeToDateString(now);
				fields[Heure_FIELD].Value = DateTimeToTimeString(now);
			}
			foreach (Field field in this)
			{
                // Values are wrapped in double quotes and XML-escaped; Merge and LoadFromXMLFile
                // strip one leading and one trailing quote on read, so a value that itself starts
                // or ends with a quote loses that character on reload.
                result += "<" + field.Name + ">\"" + SecurityElement.Escape(field.Value) + "\"</" + field.Name + ">";
			}
			result += "</info>";
			return result;
		}

		/// <summary>
		/// Saves this Shared Database in XML, automatic file naming
		/// </summary>
		/// <param name="folderPath"></param>
		public string SaveToFile(string folderPath)
		{
			// This rewrites the stored name itself, not just the file name, so Name changes after
			// a save.
			foreach(char c in Path.GetInvalidFileNameChars()) {
				name = name.Replace(c, '_');
			}
            // Lag is zero-padded to five digits so files sort by lag, e.g. lag 125 and name
            // "depot" give "00125-depot.xml". DecodeFileName reads this back by splitting on the
            // first '-'.
            string fileName = Path.Combine(folderPath, lag.ToString("00000") + "-" + name + ".xml");
			File.WriteAllText(fileName, "<?xml version=\"1.0\" encoding=\"UTF-8\"?>"+ToXml(false), Encoding.UTF8);
			return fileName;
		}

		#region accès
		/// <summary>
		/// Sets a value for the specified field
		/// </summary>
		/// <param name="field"></param>
		/// <param name="value"></param>
		public void SetValue(string field, string value)
		{
			if(!fields.ContainsKey(field)) {
				addFieldValue(field, value);
            }
            else {
                fields[field].Value = value;
            }
		}
		/// <summary>
		/// Gets the specified field value
		/// </summary>
		/// <param name="field"></param>
		/// <returns></returns>
		public string GetValue(string field)
		{
			// Throws KeyNotFoundException for a name that was never added.
			return fields[field].Value;
		}
		/// <summary>
		/// Gets the specified field value, returning the default value if the field does not exist
		/// </summary>
		/// <param name="field"></param>
		/// <param name="defaultValue"></param>
		/// <returns></returns>
		public string TryGetValue(string field, string defaultValue)
		{
			try {
				// A missing field name returns defaultValue instead of throwing as GetValue does.
				return fields[field].Value;
			}
			catch(KeyNotFoundException) {
				return defaultValue;
			}
		}

		/// <summary>
		/// Gets the DateTime field, read from the Time and Date fields
		/// </summary>
		/// <returns></returns>
		public DateTime GetDateTimeField()
		{
			// This needs both fields to match "dd/MM/yyyy HH:mm:ss" exactly. The empty defaults
			// from CreateDefault make ParseExact throw.
			return DateTimeStringToDateTime(fields[Date_FIELD].Value+" "+fields[Heure_FIELD].Value);
		}
		/// <summary>
		/// Sets the DateTime field, write to the Time and Date fields
		/// </summary>
		/// <param name="dateTime"></param>
		public void SetDateTimeField(DateTime dateTime)
		{
			fields[Date_FIELD].Value = DateTimeToDateString(dateTime);
			fields[Heure_FIELD].Value = DateTimeToTimeString(dateTime);
		}
		#endregion

		#region conversions
		public static string DateTimeToTimeString(DateTime dateTime)
		{
			return dateTime.ToString(TIME_VALUE_PATTERN, CultureInfo.InvariantCulture);
		}

		public static string DateTimeToDateString(DateTime dateTime)
		{
			return dateTime.ToString(DATE_VALUE_PATTERN, CultureInfo.InvariantCulture);
		}

		public static string DateTimeToDateTimeString(DateTime dateTime)
		{
			return dateTime.ToString(DATE_VALUE_PATTERN + " " + TIME_VALUE_PATTERN, CultureInfo.InvariantCulture);
		}
        
		public static DateTime TimeStringToDateTime(string timeString)
		{
			return DateTime.ParseExact(timeString, TIME_VALUE_PATTERN, CultureInfo.InvariantCulture);
		}

		public static DateTime DateTimeStringToDateTime(string dateTimeString)
		{
			return DateTime.ParseExact(dateTimeString, DATE_VALUE_PATTERN + " " + TIME_VALUE_PATTERN, CultureInfo.InvariantCulture);
		}

		public static DateTime DateStringToDateTime(string dateString)
		{
			return DateTime.ParseExact(dateString, DATE_VALUE_PATTERN, CultureInfo.InvariantCulture);
		}
		/// <summary>
		/// Converts lag string ("hh:mm:ss") to integer time in seconds
		/// </summary>
		/// <param name="lagString"></param>
		/// <returns></returns>
		public static int LagStringToLag(string lagString)
		{
			// TimeSpan.Parse accepts "hh:mm:ss" and also forms with days, such as "1.02:00:00".
			// Fractional seconds are truncated, e.g. "00:02:05" gives 125.
			return (int)TimeSpan.Parse(lagString).TotalSeconds;
		}
		/// <summary>
		/// Converts lag integer (seconds) to string "hh:mm:ss"
		/// </summary>
		/// <param name="lag">Lag in seconds</param>
		/// <returns></returns>
		public static string LagToLagString(int lag)
		{
			// 125 gives "00:02:05", and 90000 gives "1.01:00:00", which LagStringToLag reads back
			// to the same value.
			return TimeSpan.FromSeconds(lag).ToString();
		}
		#endregion
		/// <summary>
		/// Decodes a file name (with its four-character extension)
		/// </summary>
		/// <param name="fileName"></param>
		/// <param name="lag"></param>
		/// <param name="name"></param>
		public static void DecodeFileName(string fileName, out int lag, out string name) {
			int startName = 0;
			lag = 0;
			try {
				string[] splitted = fileName.Split('-');
				lag = int.Parse(splitted[0]);
				startName = splitted[0].Length + 1;
			}
			catch (Exception) {
				/// does not have a lag, do nothing
			}
			// The last four characters are dropped as the extension, so a name shorter than four
			// characters throws here. When the part before the first '-' is not an integer, lag
			// stays 0 and the whole stem becomes the name, e.g. "00125-depot.xml" gives lag 125
			// and name "depot", while "depot.xml" gives lag 0 and name "depot".
			name = fileName.Substring(startName, fileName.Length - startName - 4);
		}
		#region merge / loading + creation
		/// <summary>
		/// Merges with infoNode XmlNode (usually from an existing file) and returns a new database.
		/// </summary>
		/// <param name="infoNode"></param>
		/// <returns></returns>
		public SharedDatabase Merge(XmlNode infoNode)
		{
			// The merge works on a clone, so this database is left unchanged.
			SharedDatabase merged = Clone();
			string value;
			foreach (XmlNode node in infoNode )
			{
				value = node.InnerText; 
				if (value.StartsWith("\""))
				{
					value = value.Substring(1);
				}
				if (value.EndsWith("\""))
				{
					value = value.Substring(0, value.Length - 1);
				}
				// Unknown element names are appended as new fields, while known ones are
				// overwritten in place.
				merged.SetValue(node.Name, value);
			}
			return merged;
		}

		/// <summary>
		/// Creates a SharedDatabase from an Xml File. Some Fields may be missing. Lag and Name are deduced 
		/// from the file name: the part before the first '-' is the lag, the rest is the name.
		/// </summary>
		/// <param name="filePath"></param>
		/// <returns></returns>
		public static SharedDatabase LoadFromXMLFile(string filePath) {
			int lag = 0;
			string name = "";
			DecodeFileName(Path.GetFileName(filePath), out lag, out name);
			SharedDatabase result = new SharedDatabase();
			result.lag = lag;
			result.name = name;
			XmlDocument infoDoc = new XmlDocument();
			using (XmlReader reader = XmlReader.Create(filePath)) {
				infoDoc.Load(reader);
			}
			XmlNode root = infoDoc.SelectSingleNode("info");
			string value;
			// Fields are added in file order, so the list order follows the file, and a field
			// absent from the file is absent here too. A repeated element name in the file makes
			// addFieldValue throw.
			foreach (XmlNode node in root) {
				value = node.InnerText;
				if (value.StartsWith("\"")) {
					value = value.Substring(1);
				}
				if (value.EndsWith("\"")) {
					value = value.Substring(0, value.Length - 1);
				}
				result.addFieldValue(node.Name, value);
			}
			return result;
		}

		/// <summary>
		/// Deletes all database files in the specified dataset folder
		/// </summary>
		/// <param name="datasetFolderPath">Shared database folder path</param>
		public static void CleanDataset(string datasetFolderPath) {
			string[] files = Directory.GetFiles(datasetFolderPath, "*.xml");
			foreach (string f in files) {
				File.Delete(f);
			}
		}

		/// <summary>
		/// Gets the Max Lag among the database files of the specified dataset folder
		/// </summary>
		/// <param name="datasetFolderPath">Shared database folder path</param>
		/// <returns></returns>
		public static int GetDatasetMaxLag(string datasetFolderPath) {
			string[] files = Directory.GetFiles(datasetFolderPath, "*.xml");
			// Files without a lag count as 0. An empty folder also returns 0.
			int max = 0;

			foreach (string f in files) {
				int lag = 0;
				string name = "";
				DecodeFileName(Path.GetFileName(f), out lag, out name);
				if (lag > max) {
					max = lag;
				}
			}
			return max;
		}

		/// <summary>
		/// Creates an empty shared database with all Field but empty values
		/// </summary>
		/// <returns></returns>
		public static SharedDatabase CreateEmpty()
		{
			SharedDatabase sd = new SharedDatabase();
			foreach (string fieldName in FIELDS)
			{
				sd.addFieldValue(fieldName, "");
			}

			return sd;
		}

		/// <summary>
		/// Creates an empty shared database with all Field but default values
		/// </summary>
		/// <returns></returns>
		public static SharedDatabase CreateDefault()
		{
			SharedDatabase sd = new SharedDatabase();
			for (int i = 0; i < FIELDS.Length; i++)
			{
				// DEFAULT_VALUES must stay the same length as FIELDS and in the same order, or
				// this indexes past its end or pairs values with the wrong fields.
				sd.addFieldValue(FIELDS[i], DEFAULT_VALUES[i]);
			}

			return sd;
        } 
        #endregion
		/// <summary>
		/// Gets the index of the given field name in FIELDS
		/// </summary>
		/// <param name="fieldName"></param>
		/// <returns></returns>
		public static int GetFieldIndex(string fieldName){
			// Returns -1 for a name that is not in FIELDS.
			return Array.IndexOf<string>(FIELDS, fieldName);
		}
		public void FillDatagrid(DataGridView dataGridView) {
			dataGridView.DataSource = this;
		}
	}
}
