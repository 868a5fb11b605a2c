/*
 * Main controller that owns the card reading device and turns its input into DataLoaded events.
 * The device is a keyboard-fed CardReader when the configured name is empty, else a SerialReader
 * on that port. KeyPressed decodes key events into characters and feeds them to the current
 * reader. The Select methods switch devices and save the choice only when initialization succeeds.
 */
#region Using directives

using System;
using Microsoft.Practices.CompositeUI;
using System.Windows.Forms;
using Microsoft.Practices.CompositeUI.EventBroker;
using Microsoft.Practices.CompositeUI.Utility;
using Microsoft.Practices.CompositeUI.SmartParts;

using log4net;
using System.IO;
using Pelrinex.Properties;
using System.Runtime.InteropServices;
using System.Text;
using Pelrinex.Data;
#endregion

namespace Pelrinex {
	public class PelrinexController : Controller {
		#region private fields
		private Pelrinex.Properties.Settings cfg = Pelrinex.Properties.Settings.Open();
		private CardReader dev;
		#endregion

		public PelrinexController() {
			InitializeReadingDevice(cfg.ReadingDevice);
		}

		/// <summary>
		/// Disposes any current reader before building the new one, then subscribes data_Loaded and
		/// enables it. On IOException it falls back and returns false. For example, with COM3
		/// saved, a failing COM5 reinitializes COM3, while a failing COM3 falls back to the
		/// keyboard.
		/// </summary>
		private bool InitializeReadingDevice(string device) {
			try {
				if (dev != null)
					dev.Dispose();
				if (String.IsNullOrEmpty(device))
					dev = new CardReader();
				else
					dev = new SerialReader(device);
				dev.Loaded += new CardReader.LoadedEventHandler(data_Loaded);
				dev.Enabled = true;
				return true;
			} catch (IOException iox) {
				System.Windows.Forms.MessageBox.Show(
					iox.Message
					, Resources.Error
					, MessageBoxButtons.OK
					, MessageBoxIcon.Error);
				// The saved reader, or the keyboard when the saved one failed, replaces the disposed one.
				InitializeReadingDevice(device == cfg.ReadingDevice ? String.Empty : cfg.ReadingDevice);
				return false;
			}
		}

		private void data_Loaded(string data) {
			DataLoaded(this, new DataEventArgs<string>(data));
		}

		[EventSubscription("event://KeyPressed", Thread = ThreadOption.UserInterface)]
		public void KeyPressed(object sender, EventArgs e) {
			//ricostruzione del carattere da keycode
			IntPtr key_code = ((DataEventArgs<IntPtr>)e).Data;
			// GetKeyboardState fills one byte per virtual key, so ToAscii applies the current
			// Shift and Caps Lock state; MapVirtualKey with map type 0 yields the scan code
			// ToAscii takes as its second argument.
			byte[] keyState = new byte[256];
			GetKeyboardState(keyState);
			uint virtualKeyCode = MapVirtualKey((uint)key_code, 0);
			StringBuilder inBuffer = new StringBuilder();
			// ToAscii returns 1 when exactly one character was produced; other results, such as no
			// character or two, are not passed to the reader.
			if (1 == ToAscii((uint)key_code, virtualKeyCode, keyState, inBuffer, 0))
				dev.Read(inBuffer[0]);
		}

		[DllImport("user32.dll")]
		private static extern uint MapVirtualKey(uint uCode, uint uMapType);
		[DllImport("user32.dll")]
		static extern bool GetKeyboardState(byte[] lpKeyState);
		[DllImport("user32.dll")]
		static extern int ToAscii(uint uVirtKey, uint uScanCode, byte[] lpKeyState, [Out] StringBuilder lpChar, uint uFlags);

		[EventPublication("event://DataLoaded", PublicationScope.WorkItem)]
		public event EventHandler<DataEventArgs<string>> DataLoaded;

		[EventPublication("event://Exit", PublicationScope.Global)]
		public event EventHandler Exit;
		public void WriteToLog_Clicked() {
			cfg.WriteToLog = !cfg.WriteToLog;
		}

		internal void ShowHelp() {
			using (var f = new Help()) {
				f.ShowDialog();
			}
		}

		internal void ShowAbout() {
			using (AboutForm f = new AboutForm()) {
				f.ShowDialog();
			}
		}

		internal void Closing() {
			this.Exit(this, null);
		}

		#region event Handling
		internal bool SelectKeyboard() {
			if (InitializeReadingDevice(String.Empty)) {
				cfg.ReadingDevice = String.Empty;
				return true;
			}
			return false;
		}

		internal bool SelectSerialport(string port) {
			if (InitializeReadingDevice(port)) {
				cfg.ReadingDevice = port;
				return true;
			}
			return false;
		}

		internal void SwitchSplash(bool splashState) {
			cfg.ShowSplashScreen = splashState;
		}
		#endregion
	}
}
