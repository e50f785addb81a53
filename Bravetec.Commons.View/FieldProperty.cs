/*
 * Binds one WinForms control to a named setting in a SettingsFile. A constructor records the
 * control kind and a default and hooks the control's change events. Load fills the control from
 * the file or the default, and Save writes it back. Any edit turns the background yellow until
 * Save restores the window colour. Multi-line text boxes are stored as one string joined by " | ",
 * plus a "_Multiline" marker setting.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.Drawing;

using Bravetec.Commons.Data.Text;

namespace Bravetec.Commons.View {
	public class FieldProperty {
		private enum ControlType { TextBox, NumericUpDown, StringComboBox, EnumComboBox, CheckBox }

		/// <summary>
		/// Set by the constructor overload; Load and Save switch on it to choose the cast and the
		/// default field.
		/// </summary>
		private ControlType type;
		private Control control;
		private string defaultValueString;
		private int defaultValueInt;
		private Boolean defaultValueBool;
		private Enum defaultValueEnum;
		private string propertyName;

		/// <summary>
		/// True only while Load fills the control, so the change events it raises do not mark the
		/// field yellow.
		/// </summary>
		private Boolean changingValue;

		public FieldProperty(string propertyName, TextBox fieldControl, string defaultValue) {
			this.type = FieldProperty.ControlType.TextBox;
			this.control = fieldControl;
			this.propertyName = propertyName;
			this.defaultValueString = defaultValue;
			fieldControl.TextChanged += FieldProperty_ValueChanged;
		}
		public FieldProperty(string propertyName, NumericUpDown fieldControl, Int32 defaultValue) {
			this.type = FieldProperty.ControlType.NumericUpDown;
			this.control = fieldControl;
			this.propertyName = propertyName;
			this.defaultValueInt = defaultValue;
			fieldControl.ValueChanged += FieldProperty_ValueChanged;
		}
		public FieldProperty(string propertyName, ComboBox fieldControl, string defaultValue) {
			this.type = FieldProperty.ControlType.StringComboBox;
			this.control = fieldControl;
			this.propertyName = propertyName;
			this.defaultValueString = defaultValue;
			// Both events are hooked because the value can change by picking an item or by editing
			// the text.
			fieldControl.SelectedIndexChanged += FieldProperty_ValueChanged;
			fieldControl.TextChanged += FieldProperty_ValueChanged;
		}
		public FieldProperty(string propertyName, ComboBox fieldControl, Enum defaultValue) {
			this.type = FieldProperty.ControlType.EnumComboBox;
			this.control = fieldControl;
			this.propertyName = propertyName;
			this.defaultValueEnum = defaultValue;
			fieldControl.SelectedIndexChanged += FieldProperty_ValueChanged;
			fieldControl.TextChanged += FieldProperty_ValueChanged;
		}
		public FieldProperty(string propertyName, CheckBox fieldControl, Boolean defaultValue) {
			this.type = FieldProperty.ControlType.CheckBox;
			this.control = fieldControl;
			this.propertyName = propertyName;
			this.defaultValueBool = defaultValue;
			fieldControl.CheckedChanged += FieldProperty_ValueChanged;
		}

		private void FieldProperty_ValueChanged(object sender, EventArgs e) {
			if (!changingValue)
				this.control.BackColor = Color.Yellow;
		}

		/// <summary>
		/// Returns whether the file held this setting; when it did not, the stored default is shown
		/// instead.
		/// </summary>
		public Boolean Load(SettingsFile settingsFile) {
			changingValue = true;
			Boolean configExists = settingsFile.HasSetting(propertyName);
			switch(type) {
				case FieldProperty.ControlType.TextBox:
					if (configExists) {
						// The marker written by Save decides whether to split. "a/b | c" becomes
						// "a/b|c" and then the lines "a/b" and "c".
						if (settingsFile.HasSetting(propertyName + "_Multiline")) {
							((TextBox)control).Lines = settingsFile[propertyName].Replace(" | ", "|").Split('|');
						} else {
							((TextBox)control).Text = settingsFile[propertyName];
						}
					}else{
						((TextBox)control).Text = defaultValueString;
					}
					break;
				case FieldProperty.ControlType.NumericUpDown:
					((NumericUpDown)control).Value = configExists ? settingsFile.GetInt(propertyName) : defaultValueInt;
					break;
				case FieldProperty.ControlType.StringComboBox:
					((ComboBox)control).Text = configExists ? settingsFile[propertyName] : defaultValueString;
					break;
				case FieldProperty.ControlType.EnumComboBox:
					((ComboBox)control).SelectedItem = configExists ? Enum.Parse(defaultValueEnum.GetType(), settingsFile[propertyName]) : defaultValueEnum;
					break;
				case FieldProperty.ControlType.CheckBox:
					((CheckBox)control).Checked = configExists ? settingsFile.GetBool(propertyName) : defaultValueBool;
					break;
			}
			changingValue = false;
			return configExists;
		}

		public void Save(SettingsFile settingsFile) {
			switch (type) {
				case FieldProperty.ControlType.TextBox:
					TextBox control = ((TextBox)this.control);
					// Multi-line boxes also store the _Multiline marker that Load checks before
					// splitting.
					if (control.Multiline) {
						settingsFile.SetBool(propertyName + "_Multiline", true);
						settingsFile.SetString(propertyName, getListAsString((TextBox)this.control));
					} else {
						settingsFile.SetString(propertyName, control.Text);
					}
					break;
				case FieldProperty.ControlType.NumericUpDown:
					// The decimal Value is cast to int, so any fraction is dropped.
					settingsFile.SetInt(propertyName, (int)((NumericUpDown)this.control).Value);
					break;
				case FieldProperty.ControlType.StringComboBox:
					settingsFile.SetString(propertyName, ((ComboBox)this.control).Text);
					break;
				case FieldProperty.ControlType.EnumComboBox:
					// Enum values are stored by name, matching the Enum.Parse in Load.
					settingsFile.SetString(propertyName, ((ComboBox)this.control).SelectedItem.ToString());
					break;
				case FieldProperty.ControlType.CheckBox:
					settingsFile.SetBool(propertyName, ((CheckBox)this.control).Checked);
					break;
			}
			// Clears the yellow edit mark once the value has been written.
			this.control.BackColor = SystemColors.Window;
		}


		private String getListAsString(TextBox textBox) {
			StringBuilder constraintsForProjectString = new StringBuilder();
			int lineIndex = 0;
			foreach (string constraint in textBox.Lines) {
				// Any "|" inside a line becomes "/" so it cannot be mistaken for the separator;
				// "a|b","c" is stored as "a/b | c". Every line but the first is preceded by the
				// separator, so empty first lines are kept.
				constraintsForProjectString.Append((lineIndex++ == 0 ? "" : " | ") + constraint.Replace("|", "/"));
			}
			return constraintsForProjectString.ToString();
		}
	}
}
