/*
 * Persists named string values for the registration code in one of two places, chosen by
 * Registration.StoreMode. One is registry values under
 * LocalMachine\Software\Manufacturer\ProductName. The other is a binary dictionary file in the
 * user's application data folder. Store routes each get or set to the matching Utils helper, and
 * in file mode every set reads the existing entries and rewrites the whole file so other names
 * survive. Failures come back as text through ref parameters, alongside a false or null return.
 * The file also declares the result enums and the completion delegate used by the verification
 * code.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using BRIVOBEXCoreCLR;



namespace Registration
{
	internal class Store
	{
		/// <summary>
		/// Returns false for a StoreMode value that has no case.
		/// </summary>
		public static bool SetValue(String name, String value, bool overwrite, ref string error)
		{
			switch(Registration.StoreMode)
			{
				case StoreMode.Registry:
					return Utils.SetRegistryValue(Registration.Manufacturer, Registration.ProductName, name, value, overwrite, ref error);
				case StoreMode.LocalFile:
					return SetLocalFileValue(name, value, overwrite, ref error);
			}
			return false;
		}

		/// <summary>
		/// Returns null for a StoreMode value that has no case.
		/// </summary>
		public static String GetValue(String name, ref string error)
		{
			switch(Registration.StoreMode)
			{
				case StoreMode.Registry:
					return Utils.GetRegistryKey(Registration.Manufacturer, Registration.ProductName, name, ref error);
				case StoreMode.LocalFile:
					return GetLocalFileValue(name, ref error);
			}
			return null;
		}

		/// <summary>
		/// A failed read, such as a missing file, is tolerated: Read has cleared dict and the error
		/// is then discarded, so the first set creates a file holding only this entry. With
		/// overwrite false, an existing name keeps its old value but the file is still rewritten.
		/// </summary>
		private static bool SetLocalFileValue(String name, String value, bool overwrite, ref string error)
		{
			Log.WriteLine("SetLocalFileValue name: " + name);

			Dictionary<String, String> dict = new Dictionary<string, string>();

			Utils.Read(dict, LocalStoreFilenmae, ref error);
			error = null;
			if (!dict.ContainsKey(name) || overwrite)
			{
				dict[name] = value;
			}
			if (!Utils.Write(dict, LocalStoreFilenmae, ref error))
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Sets error both when the file cannot be read and when the name is absent. Both cases
		/// return null.
		/// </summary>
		private static string GetLocalFileValue(String name, ref string error)
		{
			Dictionary<String, String> dict = new Dictionary<string, string>();

			if (!Utils.Read(dict, LocalStoreFilenmae, ref error))
			{
				return null;
			}

			if (dict.ContainsKey(name))
			{
				return dict[name];
			}

			error = "value " + name + " not found in " + LocalStoreFilenmae;
			return null;
		}

		/// <summary>
		/// For a product name P, this yields the application data folder, then P\P.sclreg.
		/// </summary>
		private static string LocalStoreFilenmae
		{
			get { return System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\" + Registration.ProductName + "\\" + Registration.ProductName + ".sclreg"; }
		}
	}


	public enum StoreMode
	{
		Registry,
		LocalFile
	};

	/// <summary>
	/// Aliases share values. DemoCodeCheckFailed equals DemoCheckFailed (1),
	/// RegistrationKeyCheckFailed equals RegistrationCheckFailed (2), and DemoExpired equals
	/// Expired (4), while NotInternetConnection is 3.
	/// </summary>
	public enum FullVerificationResult
	{
		Passed,
		DemoCheckFailed,
		DemoCodeCheckFailed = DemoCheckFailed,
		RegistrationCheckFailed,
		RegistrationKeyCheckFailed = RegistrationCheckFailed,
		NotInternetConnection,
		Expired,
		DemoExpired = Expired
	};

	/// <summary>
	/// Values run from 0 to 4 in declaration order; these are the numbers the form logs through int
	/// casts.
	/// </summary>
	public enum RegVerifyResult
	{
		Passed,
		Failed,
		ProblemWritingToRegistry,
		LimitExceeded,
		FailedToConnect
	};


	public delegate void VerificationCompleteCallbackHandler(FullVerificationResult result, String error);


	public class Utils
	{
		/// <summary>
		/// Opens Software for writing under LocalMachine and creates the manufacturer and product
		/// subkeys when they are absent.
		/// </summary>
		public static bool SetRegistryValue(string manufacturer, string product_name, string name, string value, bool overwrite, ref string error)
		{
			error = null;
			try
			{
				Microsoft.Win32.RegistryKey localmachine = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("Software", true);
				if (localmachine == null)
				{
					error = "failed to find Software key";
					return false;
				}

				Microsoft.Win32.RegistryKey manufacturer_key = localmachine.CreateSubKey(manufacturer);
				if (manufacturer_key == null)
				{
					error = "Failed to find manufacturer key";
					return false;
				}

				Microsoft.Win32.RegistryKey product_key = manufacturer_key.CreateSubKey(product_name);

				if (product_key == null)
				{
					error = "Failed to find project key";
					return false;
				}

				String current_value = (String)product_key.GetValue(name);
				// Writes when the value is absent, or when overwrite is set and the value differs.
				// With overwrite false, an existing value is left as it is and true is returned.
				// After writing, the value is read back to confirm it was stored.
				if ((overwrite && current_value != value) || (current_value == null))
				{
					product_key.SetValue(name, value);
					if (product_key.GetValue(name) == null)
					{
						error = "Failed to set registry key " + name;
						return false;
					}
				}
				return true;
			}
			catch (System.Exception e)
			{
				error = e.Message;
				return false;
			}
		}

		/// <summary>
		/// Read-only counterpart of SetRegistryValue, with one message per missing level. Unlike
		/// SetRegistryValue, it never clears error on success.
		/// </summary>
		public static String GetRegistryKey(string manufacturer, string product_name, string name, ref string error)
		{
			try
			{
				Microsoft.Win32.RegistryKey machine = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("Software");
				if (machine == null)
				{
					error = "Failed to find software key. Please reinstall this application.";
					return null;
				}

				Microsoft.Win32.RegistryKey manufacturer_key = machine.OpenSubKey(manufacturer);
				if (manufacturer_key == null)
				{
					error = "Failed to find registry manufacturer key. Please reinstall this application.";
					return null;
				}

				Microsoft.Win32.RegistryKey project_key = manufacturer_key.OpenSubKey(product_name);
				if (project_key == null)
				{
					error = "Failed to find registry project key. Please reinstall this application.";
					return null;
				}

				// the registry key exists, retrieve its value from the registry
				String value = (String)project_key.GetValue(name);

				if (value == null)
				{
					error = "Failed to find registration key \"" + name + "\". Please reinstall this application.";
				}

				return value;
			}
			catch (System.Exception e)
			{
				error = e.Message;
				return null;
			}
		}

		/// <summary>
		/// The format is an Int32 count followed by that many pairs of length-prefixed strings,
		/// matching Write. A duplicate key keeps its last value. dict is cleared first, so a
		/// failure part-way leaves it empty or partly filled.
		/// </summary>
		public static bool Read(Dictionary<String, String> dict, String filename, ref string error)
		{
			dict.Clear();

			// read this data from a local file
			if (!System.IO.File.Exists(filename))
			{
				error = "Failed reading " + filename + ". File doesn't exist";
				return false;
			}

			try
			{
				System.IO.BinaryReader reader = new System.IO.BinaryReader(new System.IO.FileStream(filename, System.IO.FileMode.Open));

				// first the count
				int count = reader.ReadInt32();

				for (int i = 0; i < count; i++)
				{
					string key = reader.ReadString();
					string value = reader.ReadString();
					dict[key] = value;
				}
				reader.Close();
			}
			catch (System.Exception e)
			{
				error = e.Message;
				return false;
			}
			return true;
		}

		/// <summary>
		/// Creates the folder if needed. FileMode.Create truncates any existing file, so the
		/// dictionary fully replaces the old contents.
		/// </summary>
		public static bool Write(Dictionary<String, String> dict, String filename, ref string error)
		{
			try
			{
				string dir = System.IO.Path.GetDirectoryName(filename);
				if (!System.IO.Directory.Exists(dir))
				{
					System.IO.Directory.CreateDirectory(dir);
				}

				System.IO.BinaryWriter writer = new System.IO.BinaryWriter(new System.IO.FileStream(filename, System.IO.FileMode.Create));

				// first write the count
				writer.Write(dict.Count);

				foreach (string key in dict.Keys)
				{
					writer.Write(key);
					writer.Write(dict[key]);
				}
				writer.Close();
				return true;
			}
			catch (System.Exception e)
			{
				error = "Failed to write " + filename + "\n" + e.Message;
				return false;
			}
		}


		/// <summary>
		/// Hashes the bytes from Encoding.Default, so the result depends on that encoding.
		/// BitConverter gives dash-separated uppercase hex pairs, and removing the dashes leaves 32
		/// characters.
		/// </summary>
		public static string MD5Hash(String value)
		{
			string hash = "";
			using (MD5 md5 = new MD5CryptoServiceProvider())
			{
				hash = BitConverter.ToString(md5.ComputeHash(Encoding.Default.GetBytes(value)));
			}

			return hash.Replace("-", string.Empty);
		}

	}

}
