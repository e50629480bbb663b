/*
 * Builds a machine fingerprint from network, CPU, disk, memory, optical drive, video, IDE and SCSI
 * hardware, and compares it with a stored copy. Each Get*Info method queries one WMI class and
 * flattens the chosen properties into a ':'-joined string through GetProperties, or returns
 * "error" when the query throws. GetFingerprint computes the eight entries once under a lock and
 * caches them for the process. GetFingerprintMd5 hashes each entry. That hashed form is sent as
 * request arguments, saved as a registry string, or compared field by field against a saved string
 * to count how many hardware parts changed.
 */
using System;
using System.Net.NetworkInformation;
using System.Management;
using System.Collections.Generic;

namespace Registration
{
  public class HardwareFingerprint
  {
		/// <summary>
		/// Appends the hex bytes of every adapter's physical address, each followed by ':'. For
		/// example, one adapter gives "AA-BB-CC-DD-EE-FF:". An adapter whose lookup throws is
		/// skipped, and an adapter with no address adds just ":". Adapter order comes from the OS,
		/// so the string depends on that enumeration order.
		/// </summary>
		private static string GetMACAddress()
		{
			try {
				NetworkInterface[] all_interfaces = NetworkInterface.GetAllNetworkInterfaces();
				string mac_address = "";

				foreach (NetworkInterface adapter in all_interfaces) {
					try {
						byte[] bytes = adapter.GetPhysicalAddress ().GetAddressBytes ();
						mac_address += BitConverter.ToString (bytes) + ":";
					} catch (Exception) {
					}
				}
				return mac_address;
			} catch (Exception) {
			}
			return "error";
		}

		/// <summary>
		/// Concatenates the properties of every processor instance with no separator between
		/// instances. If any step throws, the result is "error" even when some instances were
		/// already read.
		/// </summary>
		private static string GetProcessorInfo()
		{
			string[] properties_names = 
			{
				"Description", "Architecture", "Caption", "L2CacheSize", "L3CacheSize", 
				"Manufacturer", "MaxClockSpeed", "Name", "NumberOfCores", "ProcessorId"
			};

			string str_ret = "";
			try {
				ManagementClass management_class = new ManagementClass ("Win32_Processor");
				foreach (ManagementObject management_object in management_class.GetInstances()) {
					str_ret += GetProperties (management_object, properties_names);
				}
			} catch (Exception) {
				str_ret = "error";
			}
			return str_ret;
		}

		/// <summary>
		/// Only the first disk returned by the query contributes. "error" is returned when no disk
		/// is listed or the query throws.
		/// </summary>
		private static string GetSystemDriveInfo()
		{
			string[] properties_names = 
			{
				"BytesPerSector", "Caption", "Model", "SerialNumber", "Size", "TotalSectors", "TotalTracks", "TracksPerCylinder"
			};

			try {
				ManagementObjectSearcher search = new ManagementObjectSearcher("SELECT * FROM Win32_DiskDrive");
				foreach (ManagementObject management_object in search.Get())
				{
					return GetProperties(management_object, properties_names);
				}
			} catch (Exception) {
			}
			return "error";
		}

		/// <summary>
		/// Only the first memory module contributes, so other modules do not affect the
		/// fingerprint.
		/// </summary>
		private static string GetMemoryInfo()
		{
			string[] properties_names = 
			{
				"Capacity", "Manufacturer", "SerialNumber", "Speed", "DataWidth"
			};
			const string search_query = "SELECT * FROM Win32_PhysicalMemory";

			try {
				ManagementObjectSearcher search = new ManagementObjectSearcher(search_query);
				foreach (ManagementObject management_object in search.Get())
				{
					return GetProperties(management_object, properties_names);
				}
			} catch (Exception) {
			}
			return "error";
		}

		/// <summary>
		/// Only the first optical drive is used. A machine without one yields "error", which is
		/// still a stable value to hash and compare.
		/// </summary>
		private static string GetCDROMInfo()
		{
			string[] properties_names = { "SerialNumber", "DeviceID", "Manufacturer" };
			const string search_query = "Select * from Win32_CDROMDrive";

			try {
				ManagementObjectSearcher searcher = new ManagementObjectSearcher(new SelectQuery(search_query));
				foreach (ManagementObject mgt_obj in searcher.Get())
				{
					return GetProperties(mgt_obj, properties_names);
				}
			} catch (Exception) {
			}
			return "error";
		}

		/// <summary>
		/// Every video controller adds its properties plus a trailing ':'. No controllers gives an
		/// empty string rather than "error".
		/// </summary>
		private static string GetVideoCardInfo()
		{
			string[] properties_names = { "Description", "AdapterRAM" };
			const string search_query = "Select * from Win32_VideoController";

			try {
				ManagementObjectSearcher searcher = new ManagementObjectSearcher(new SelectQuery(search_query));
				string str_ret = "";
				foreach (ManagementObject managaement_objects in searcher.Get())
				{
					str_ret += GetProperties(managaement_objects, properties_names) + ":";
				}
				return str_ret;
			} catch (Exception) {
			}
			return "error";
		}

		/// <summary>
		/// Collects all IDE controllers in the same way, each entry ending in ':'.
		/// </summary>
		private static string GetIDEControllerInfo()
		{
			string[] properties_names = { "Description" };
			const string search_query = "Select * from Win32_IDEController";

			try {
				ManagementObjectSearcher searcher = new ManagementObjectSearcher(new SelectQuery(search_query));
				string str_ret = "";
				foreach (ManagementObject management_object in searcher.Get())
				{
					str_ret += GetProperties(management_object, properties_names) + ":";
				}
				return str_ret;
			} catch (Exception) {
			}
			return "error";
		}

		/// <summary>
		/// Only the first SCSI controller is used, with ':' appended. No controller yields "error".
		/// </summary>
		private static string GetSCSIControllerInfo()
		{
			string[] properties_names = { "Description" };
			const string search_query = "Select * from Win32_SCSIController";

			try {
				ManagementObjectSearcher searcher = new ManagementObjectSearcher(new SelectQuery(search_query));
				foreach (ManagementObject management_object in searcher.Get())
				{
					return GetProperties(management_object, properties_names) + ":";
				}
			} catch (Exception) {
			}
			return "error";
		}

		/// <summary>
		/// Joins the values of the requested properties with ':' in array order, skipping names
		/// whose lookup is null or throws. A null value adds nothing between its separators. For
		/// example, {"Description","AdapterRAM"} gives "Desc:1073741824". Returns null, not "",
		/// when no property was found.
		/// </summary>
		private static string GetProperties(ManagementObject management_oject, string[] properties)
		{
			string str_ret = null;
			foreach (string property in properties) {
				try {
					PropertyData data = management_oject.Properties[property];
					if (data != null) {
						if (str_ret == null) {
							str_ret = "";
						} else {
							str_ret += ":";
						}
						str_ret += data.Value;
					}
				} catch (Exception) {
				}
			}
			return str_ret;
		}

		private static void DebugWrite(string name, string value)
		{
		}
	
		private static void DebugPrintProperties(ManagementObjectSearcher searcher)
		{
				foreach (ManagementBaseObject share in searcher.Get()){
					foreach (PropertyData p in ((ManagementObject)share).Properties)
						{
						}
				}
		}		

		/// <summary>
		/// Calling this also forces the fingerprint to be computed and cached.
		/// </summary>
		public static void DebugPrint ()
		{
			var f = GetFingerprint();
			foreach (var item in f) {
				DebugWrite(item.Key, item.Value);
			}
		}

    /// <summary>
    /// The lock makes the first caller fill the cache while others wait. All callers then receive
    /// the same dictionary instance, so changing it affects every later reader.
    /// </summary>
    public static Dictionary<string, string> GetFingerprint()
    {
    	lock (m_FingerPrintLock) {
    		if (m_Fingerprint == null) {
    			m_Fingerprint = new Dictionary<string, string>();
    			m_Fingerprint["mac"] = GetMACAddress();
    			m_Fingerprint["cpu"] = GetProcessorInfo();
    			m_Fingerprint["hd"] = GetSystemDriveInfo();
    			m_Fingerprint["memory"] = GetMemoryInfo();
    			m_Fingerprint["cdrom"] = GetCDROMInfo();
    			m_Fingerprint["video"] = GetVideoCardInfo();
    			m_Fingerprint["ide"] = GetIDEControllerInfo();
    			m_Fingerprint["scsi"] = GetSCSIControllerInfo();
    		}
    	}
    	return m_Fingerprint;
    }

    /// <summary>
    /// Builds a new dictionary on each call, so callers may change it freely. The hashes are
    /// recomputed every time from the cached raw values.
    /// </summary>
    public static Dictionary<string, string> GetFingerprintMd5()
    {
    	var fp = GetFingerprint();
    	Dictionary<string, string> ret = new Dictionary<string, string>();
    	foreach (var item in fp) {
    		ret[item.Key] = Utils.MD5Hash(item.Value);
    	}
    	return ret;
    }

    /// <summary>
    /// Produces a form-encoded fragment beginning with '&amp;', in the fixed order mac, cpu, hd,
    /// memory, cdrom, video, ide, scsi. It also logs each hash under an index that follows the same
    /// order.
    /// </summary>
    public static string GetFingerPrintPhpArgs()
    {
    	var fp = GetFingerprintMd5();
    	string server_args = "";
    	server_args += "&mac=" + fp["mac"] +
    					"&cpu=" + fp["cpu"] +
    					"&hd=" + fp["hd"] +
    					"&memory=" + fp["memory"] +
    					"&cdrom=" + fp["cdrom"] +
    					"&video=" + fp["video"] +
    					"&ide=" + fp["ide"] +
    					"&scsi=" + fp["scsi"];

    	BRIVOBEXCoreCLR.Log.WriteLine("fingerprint[0]: " + fp["mac"]);
    	BRIVOBEXCoreCLR.Log.WriteLine("fingerprint[1]: " + fp["cpu"]);
    	BRIVOBEXCoreCLR.Log.WriteLine("fingerprint[2]: " + fp["hd"]);
    	BRIVOBEXCoreCLR.Log.WriteLine("fingerprint[3]: " + fp["memory"]);
    	BRIVOBEXCoreCLR.Log.WriteLine("fingerprint[4]: " + fp["cdrom"]);
    	BRIVOBEXCoreCLR.Log.WriteLine("fingerprint[5]: " + fp["video"]);
    	BRIVOBEXCoreCLR.Log.WriteLine("fingerprint[6]: " + fp["ide"]);
    	BRIVOBEXCoreCLR.Log.WriteLine("fingerprint[7]: " + fp["scsi"]);

    	return server_args;
    }

    /// <summary>
    /// Eight hashes, each followed by ':', in the same fixed order that GetFingerprintDiff reads
    /// back. The trailing ':' leaves an empty ninth field after splitting, which is ignored.
    /// </summary>
    public static string GetFingerprintRegistryValue()
    {
    	var fp = GetFingerprintMd5();
    	string ret = "";
    	ret += fp["mac"] + ":" +
    		fp["cpu"] + ":" +
    		fp["hd"] + ":" +
    		fp["memory"] + ":" +
    		fp["cdrom"] + ":" +
    		fp["video"] + ":" +
    		fp["ide"] + ":" +
    		fp["scsi"] + ":";
    	return ret;
    }

    /// <summary>
    /// Returns how many of the eight fields differ, from 0 to 8. A stored string with fewer than
    /// eight ':'-separated fields throws IndexOutOfRangeException. The fields line up only when no
    /// hash contains ':'.
    /// </summary>
    public static int GetFingerprintDiff(string registry_key_fingerprint)
    {
    	var reg_fp = registry_key_fingerprint.Split(':');
    	int i = 0;
    	string reg_mac = reg_fp[i++];
    	string reg_cpu = reg_fp[i++];
    	string reg_hd = reg_fp[i++];
    	string reg_memory = reg_fp[i++];
    	string reg_cdrom = reg_fp[i++];
    	string reg_video = reg_fp[i++];
    	string reg_ide = reg_fp[i++];
    	string reg_scsi = reg_fp[i++];

    	var fp = GetFingerprintMd5();
    	int comp = 0;

    	if (fp["mac"] != reg_mac) {
    		comp++;
    	}
    	if (fp["cpu"] != reg_cpu) {
    		comp++;
    	}
    	if (fp["hd"] != reg_hd) {
    		comp++;
    	}
    	if (fp["memory"] != reg_memory) {
    		comp++;
    	}
    	if (fp["cdrom"] != reg_cdrom) {
    		comp++;
    	}
    	if (fp["video"] != reg_video) {
    		comp++;
    	}
    	if (fp["ide"] != reg_ide) {
    		comp++;
    	}
    	if (fp["scsi"] != reg_scsi) {
    		comp++;
    	}
    	return comp;
    }

		static object m_FingerPrintLock = new object();
		static Dictionary<string, string> m_Fingerprint;
  }

} // namespace Registration
