using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

/// <summary>
/// The part's string blob: at each id (an offset) the string's length (4 bytes), then its UTF-16 characters.
/// </summary>
internal static class StringTable
{
	private static readonly byte[] Blob = Build(new SortedDictionary<int, string>
	{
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
	});

	private static byte[] Build(SortedDictionary<int, string> entries)
	{
		var last = entries.Last();
		var blob = new byte[last.Key + 4 + 2 * last.Value.Length];
		int end = 0;
		foreach (var entry in entries)
		{
			if (entry.Key < end)
			{
				throw new InvalidOperationException($"String {entry.Key} overlaps the one before it");
			}
			BitConverter.GetBytes(entry.Value.Length).CopyTo(blob, entry.Key);
			Encoding.Unicode.GetBytes(entry.Value).CopyTo(blob, entry.Key + 4);
			end = entry.Key + 4 + 2 * entry.Value.Length;
		}
		return blob;
	}

	private static string Read(int id)
	{
		return Encoding.Unicode.GetString(Blob, id + 4, 2 * BitConverter.ToInt32(Blob, id));
	}

	internal static class StringLookup
	{
		public static string OfFtSi0pF(int id)
		{
			return Read(id);
		}
	}
}
