/*
 * Asks a remote endpoint for the latest release version, compares it numerically with the running
 * version, and records a pending notice in the passed Settings object, which it saves. Terminate
 * sets a shared static flag that is passed by reference into the post call and checked after it
 * returns, so a pending check can be abandoned. NotifyNewVersion later shows the update prompt and
 * returns true only when the user agrees to download, so the caller can shut down.
 */
using System;
using System.Windows.Forms;
using System.Diagnostics;

namespace MemPro
{
	class Update
	{
		static bool m_Terminated;

		public static void Terminate()
		{
			m_Terminated = true;
		}

		// converts string of numbers split by decimal points into array of ints, one per element
		// we do it this way so we can compare versions i.e. 1.9.2.0 vs 1.10.0.0
		// after the conversion this comparison becomes natural numeric comparison
		static int[] SplitVersion(string version)
		{
			if (string.IsNullOrEmpty(version))
				return null;

			string[] parts = version.Split('.');
			int[] numbers = new int[parts.Length];
			for (int i = 0; i < parts.Length; ++i)
			{
				string part = parts[i];
				for (int k = 0; k < part.Length; ++k)
				{
					var c = part[k];
					// Any non-digit character, such as a sign or letter in "1.9b", rejects the
					// whole version; an empty part from "1..2" passes this loop but fails
					// conversion below.
					if (c < '0' || c > '9')
						return null;
				}

				try
				{
					// A part too large for an int throws and also yields null.
					numbers[i] = Convert.ToInt32(parts[i]);
				}
				catch (Exception)
				{
					return null;
				}
			}

			return numbers;
		}

		public static void CheckForUpdate(Settings settings)
		{
			string error = null;
			string post_data = "";
			bool failed_to_connect = false;

			string response = Registration.Php.Post("https://www.updates.example/update.php", post_data, ref failed_to_connect, ref error, ref m_Terminated);

			if (m_Terminated)
				return;

			// A non-null error signals failure; response holds the body only on success.
			if (error != null)
			{
				// error
				return;
			}

			if (response == null)
				return;

			string new_version = response.Trim();
			int[] new_version_array = SplitVersion(new_version);

			if (new_version_array == null)
			{
				return;
			}

			int[] cur_version_array = SplitVersion(Program.Version);

			bool update_available = false;
			// Only the first three parts count, most significant first: new 1.10.0 against current
			// 1.9.2 is equal at index 0 and wins at index 1 (10 > 9). Equal first three parts
			// leave it false.
			for (int i = 0; i < 3; ++i)
			{
				if (new_version_array[i] < cur_version_array[i])
				{
					update_available = false;
					break;
				}

				if (new_version_array[i] > cur_version_array[i])
				{
					update_available = true;
					break;
				}
			}

			// A version already recorded does not raise the notice a second time.
			if (update_available && new_version != settings.LastVersionChecked)
			{
				settings.NotifyNewVersion = true;
				settings.LastVersionChecked = new_version;
				settings.Write();
			}
		}

		public static void OnCheckForUpdateComplete(bool succeeded, bool update_available, string new_version, Settings settings)
		{
			if (!succeeded)
				return;

			// Unlike CheckForUpdate, this saves settings even when no newer version exists.
			settings.NewVersionAvailable = update_available;
			if (update_available && new_version != settings.LastVersionChecked)
			{
				settings.NotifyNewVersion = true;
				settings.LastVersionChecked = new_version;
			}
			settings.Write();
		}

		public static bool NotifyNewVersion(Settings settings)
		{
			// Cleared and saved before the dialog, so closing it still stops repeat prompts.
			settings.NotifyNewVersion = false;
			settings.Write();
			AutoUpdate auto_update = new AutoUpdate();
			DialogResult auto_update_yesno = auto_update.ShowDialog();

			if (auto_update.DontAskAgain)
			{
				settings.CheckForUpdates = false;
				settings.Write();
			}

			// Download starts only if the user chose Yes and then confirms with OK.
			if (auto_update_yesno == DialogResult.Yes)
			{
				if (MessageBox.Show("MemPro will now shut down and download the latest version in your browser. Please run the installer once it has downloaded.", "MemPro Update", MessageBoxButtons.OKCancel, MessageBoxIcon.Information) == DialogResult.OK)
				{
					Process.Start("https://www.updates.example/download.php?file=MemPro_x64_setup.exe&type=exe&message=Update");
					return true;
				}
			}
			return false;
		}
	}
}
