/*
 * Lists the serial port names as a pick-only drop-down. The list is filled by RefreshPortsList or
 * by pressing F5, and SelectedPort reads or sets the choice by its text.
 */
using System;
using System.IO.Ports;
using System.Windows.Forms;

namespace Bravetec.Commons.View.Controls {
	
	public class COMPortComboBox : ComboBox {		
		public COMPortComboBox() {
			KeyDown += onKeyDown;

			DropDownStyle = ComboBoxStyle.DropDownList;
			Items.Clear();
		}

		public void RefreshPortsList() {
			Items.Clear();
			Items.AddRange(SerialPort.GetPortNames());
		}

		private void onKeyDown(Object sender, KeyEventArgs e){
			if(e.KeyCode==Keys.F5){
				RefreshPortsList();
			}
		}

		public String SelectedPort {
			get{
				if(SelectedItem!=null){
					return SelectedItem.ToString();
				}
				return null;
			}
			set{
				// A name that is not in the list is ignored and the current selection stays.
				int pos = FindStringExact(value);
				if (pos >= 0) {
					SelectedIndex = pos;
				}
			}
		}

	}
}
