/*
 * Loads and saves a fixed set of FieldProperty bindings together. It works either with named
 * configurations in a folder, where each name maps to the file name plus fileSuffix, or with an
 * explicit file path. LoadConfigurationsList records baseFolder, so it must run before the named
 * load and save methods.
 */
using System;
using System.Collections.Generic;
using Bravetec.Commons.Data.Text;
using System.IO;

namespace Bravetec.Commons.View {
	public class FormConfigurationFiles {
		private List<FieldProperty> fields;
		private String fileSuffix;
		private String baseFolder;

		public FormConfigurationFiles(String fileSuffix, FieldProperty[] fields) {
			this.fields = new List<FieldProperty>(fields);
			this.fileSuffix = fileSuffix;
		}

		public List<String> LoadConfigurationsList(String baseFolder) {
			this.baseFolder = baseFolder;
			string[] configFilesArray = Directory.GetFiles(baseFolder, "*" + fileSuffix);
			List<String> configurations = new List<String>();
			foreach (string configFile in configFilesArray) {
				// Cuts the suffix from each file name; "lab.cfg" with suffix ".cfg" gives "lab".
				configurations.Add(Path.GetFileName(configFile).Substring(0, Path.GetFileName(configFile).Length - fileSuffix.Length)); 
			}
			
			return configurations;
		}

		public Boolean LoadConfiguration(String configuration) {
			SettingsFile settingsfile = new SettingsFile(Path.Combine(baseFolder, configuration + fileSuffix));
			settingsfile.LoadFile();
			Boolean configExists = true;
			foreach (FieldProperty fieldProperty in fields) {
				// &= stays true only if every field found its setting. Every field is still
				// loaded, and missing ones get their defaults.
				configExists &= fieldProperty.Load(settingsfile);
			}
			return configExists;
		}

		public Boolean LoadFile(String filePath) {
			SettingsFile settingsfile = new SettingsFile(filePath);
			settingsfile.LoadFile();
			Boolean configExists = true;
			foreach (FieldProperty fieldProperty in fields) {
				configExists &= fieldProperty.Load(settingsfile);
			}
			return configExists;
		}

		public Boolean SaveConfiguration(String configuration) {
			// The file is not loaded first. Each field writes its value, then SaveFile's result is
			// returned.
			SettingsFile settingsfile = new SettingsFile(Path.Combine(baseFolder, configuration + fileSuffix));
			foreach (FieldProperty fieldProperty in fields) {
				fieldProperty.Save(settingsfile);
			}
			
			return settingsfile.SaveFile();
		}

		public Boolean SaveFile(String filePath) {
			SettingsFile settingsfile = new SettingsFile(filePath);
			foreach (FieldProperty fieldProperty in fields) {
				fieldProperty.Save(settingsfile);
			}

			return settingsfile.SaveFile();
		}
	}
}
