using System.Collections.Generic;

/// <summary>
/// The part's string table, by id (the offset of the string in the original string blob).
/// </summary>
internal static class StringTable
{
	private static readonly Dictionary<int, string> Strings = new Dictionary<int, string>
	{
		// hardware identifiers (WMI)
		{ 320, " " },
		{ 908, "Win32_ComputerSystemProduct" },
		{ 964, "UUID" },
		{ 1096, "MediaType" },
		{ 1140, "InterfaceType" },
		{ 1170, "USB" },
		{ 1180, "1394" },
		{ 1192, "SELECT * FROM Win32_DiskDrive" },
		{ 1254, "DeviceID" },
		{ 1274, "Removable Media" },
		{ 1308, "SerialNumber" },
		{ 1336, "SELECT * FROM Win32_PhysicalMedia" },
		{ 1406, "Tag" },
		{ 1416, "None" },
		{ 1450, "Win32_BaseBoard" },
		{ 1492, "Win32_NetworkAdapterConfiguration" },
		{ 1562, "IPEnabled" },
		{ 1584, "MACAddress" },
		{ 1608, ":" },
		// RSA key XML
		{ 1790, "Modulus" },
		{ 1808, "Exponent" },
		{ 1828, "P" },
		{ 1834, "Q" },
		{ 1840, "DP" },
		{ 1848, "DQ" },
		{ 1856, "InverseQ" },
		{ 1876, "D" },
		{ 1882, "Data length must equal key length" },
		{ 1954, "Key not set" },
		{ 1980, "Value exceeds modulus" },
		{ 2026, "No private key" },
		// licence element and its attributes
		{ 2460, "\r\n" },
		{ 8842, "cache" },
		{ 9006, "|" },
		{ 9012, "&pipe;" },
		{ 9028, "&#x0D;&#x0A;" },
		{ 9056, "attributes" },
		{ 9860, "enableCache" },
		{ 9898, "allowRetry" },
		{ 9936, "allowOffline" },
		{ 9978, "checksum" },
		{ 10016, "hasExpiry" },
		{ 10058, "created" },
		{ 10546, "marginBottom" },
		{ 10594, "graceDays" },
		{ 10856, "floating" },
		{ 10918, "grid" },
		{ 10990, "strict" },
		{ 11070, "commercial" },
		{ 11120, "dirty" },
		{ 11174, "kind" },
		{ 11224, "copies" },
		{ 11974, "key" },
		{ 12018, "License" },
		{ 12054, "signature" },
		{ 12102, "layout" },
		// CsvWriter
		{ 3284, "\r\n" },
		{ 3292, "[" },
		{ 3298, "]" },
		{ 3304, "No section written yet" },
		{ 3366, "The writer is closed" },
		{ 3410, "\n" },
		{ 3416, "index" },
		// MessageBoxForm
		{ 14042, "panel1" },
		{ 14058, "label2" },
		{ 14074, "The message of the program is shown here; press OK to close the window and go on." },
		{ 14240, "Microsoft Sans Serif" },
		{ 14284, "label1" },
		{ 14300, "Message from CyneRex." },
		{ 14346, "button1" },
		{ 14364, "OK" },
		{ 14372, "MessageBoxForm" },
	};

	internal static class StringLookup
	{
		public static string GetString(int id)
		{
			return Strings[id];
		}
	}
}
