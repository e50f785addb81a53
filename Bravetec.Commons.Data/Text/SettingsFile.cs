/*
 * Keeps name/value pairs in memory and loads or saves them as lines of "name=value" text at one
 * path. LoadFile replaces every pair with those of the file, while the setters change only memory
 * until SaveFile writes all pairs back in the dictionary's enumeration order.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Bravetec.Commons.Data.Text {
	/// <summary>
	/// Named settings kept in a text file of "name=value" lines.
	/// </summary>
	public class SettingsFile {
		private string filePath;
		private Dictionary<string, string> settings = new Dictionary<string, string>();

		public SettingsFile(string filePath) {
			this.filePath = filePath;
		}

		/// <summary>
		/// Reads the settings of the file; a missing file leaves no setting.
		/// </summary>
		public void LoadFile() {
			settings.Clear();
			if (!File.Exists(filePath))
				return;
			foreach (string line in File.ReadAllLines(filePath)) {
				// The split is at the first '=', so a value may itself hold '=': "a=b=c" gives
				// name "a" and value "b=c". Lines with no '=' or starting with it are ignored, and
				// a repeated name keeps its last value.
				int separator = line.IndexOf('=');
				if (separator > 0)
					settings[line.Substring(0, separator)] = line.Substring(separator + 1);
			}
		}

		public bool SaveFile() {
			List<string> lines = new List<string>();
			foreach (KeyValuePair<string, string> setting in settings)
				lines.Add(setting.Key + "=" + setting.Value);
			try {
				// Any write failure is reported only through the false result.
				File.WriteAllLines(filePath, lines.ToArray());
				return true;
			} catch (Exception) {
				return false;
			}
		}

		public bool HasSetting(string name) {
			return settings.ContainsKey(name);
		}

		public string this[string name] {
			// A missing name throws KeyNotFoundException here and in GetInt and GetBool, so call
			// HasSetting first when a name may be absent.
			get { return settings[name]; }
		}

		public int GetInt(string name) {
			return int.Parse(settings[name]);
		}

		public bool GetBool(string name) {
			return bool.Parse(settings[name]);
		}

		public void SetString(string name, string value) {
			settings[name] = value;
		}

		public void SetInt(string name, int value) {
			settings[name] = value.ToString();
		}

		public void SetBool(string name, bool value) {
			settings[name] = value.ToString();
		}
	}
}
