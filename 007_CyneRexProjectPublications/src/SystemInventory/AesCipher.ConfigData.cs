/*
 * Reads a configuration into the fields of ConfigData. Load fills each field from a named
 * attribute of one child element under a ConfigNode root. Most reads sit in their own try block,
 * so a missing or malformed attribute falls back to a fixed default and the next field still
 * loads. WriteEncryptedPayload and ReadFromFile share one pipeline: decrypt bytes with a fresh
 * AesCipher, copy them into a rewound stream, build a ConfigNode and pass it to LoadLicense.
 * ReadFromFile then passes several nonempty fields through CombinePath together with the file
 * path.
 */
using System;
using System.IO;
using static SystemInventory.AesCipher.InvokeHelpers;

namespace SystemInventory
{
	internal sealed partial class AesCipher
	{
		internal sealed partial class ConfigData
		{
			/// <summary>
			/// Fields are read in a fixed order, and one step depends on it: IsGridEnabled must be
			/// set before Signature is chosen. In each guarded read, the value set in the catch
			/// equals the value used when the attribute is missing, so an absent attribute and an
			/// unparsable one end the same way.
			/// </summary>
			public void Load(AesCipher.ConfigNode configNode)
			{
				AesCipher.ElementNode element = configNode.GetRoot().GetElement((string)LookupString(12018));

				try
				{
					object value = GetAttribute(element, LookupString(10016));
					// HasExpiry is assigned only when the attribute is nonempty. An empty
					// attribute keeps whatever value the field already had, while a parse failure
					// forces false.
					if (value != null && GetLength(value) > 0)
					{
						this.HasExpiry = ParseBool(value);
					}
				}
				catch
				{
					this.HasExpiry = false;
				}

				try
				{
					object value = GetAttribute(element, LookupString(10058));
					if (value != null)
					{
						string text = (string)value;
						// The text is read as fixed-width digits: characters 0–3 give the year,
						// 4–5 the month and 6–7 the day. Text shorter than eight characters or an
						// invalid date throws, and the empty catch leaves CreatedOn unchanged.
						string year = text.Substring(0, 4);
						string month = text.Substring(4, 2);
						string day = text.Substring(6, 2);
						this.CreatedOn = new DateTime(Convert.ToInt32(year), Convert.ToInt32(month), Convert.ToInt32(day));
					}
				}
				catch
				{
				}

				// This read has no catch, so an exception here leaves Load with the fields above
				// already set and those below untouched.
				this.Cache.LoadFromString((string)GetAttribute(element, LookupString(8842)));

				try
				{
					object value = GetAttribute(element, LookupString(11070));
					this.IsCommercial = value != null ? bool.Parse((string)value) : false;
				}
				catch
				{
					this.IsCommercial = false;
				}

				try
				{
					object value = GetAttribute(element, LookupString(9860));
					this.EnableCache = value != null ? bool.Parse((string)value) : false;
				}
				catch
				{
					this.EnableCache = false;
				}

				try
				{
					object value = GetAttribute(element, LookupString(9898));
					this.AllowRetry = value != null ? ParseBool(value) : true;
				}
				catch
				{
					this.AllowRetry = true;
				}

				try
				{
					object value = GetAttribute(element, LookupString(9936));
					this.AllowOffline = value != null ? ParseBool(value) : true;
				}
				catch
				{
					this.AllowOffline = true;
				}

				try
				{
					object value = GetAttribute(element, LookupString(9978));
					this.EnableChecksum = value != null ? bool.Parse((string)value) : true;
				}
				catch
				{
					this.EnableChecksum = true;
				}

				try
				{
					object value = GetAttribute(element, LookupString(11120));
					this.IsDirty = value != null ? ParseBool(value) : false;
				}
				catch
				{
					this.IsDirty = false;
				}

				try
				{
					object value = GetAttribute(element, LookupString(11174));
					this.Format2 = value != null
						? (LicenseTypes.LicenseKind)Enum.Parse(typeof(LicenseTypes.LicenseKind), (string)value)
						: LicenseTypes.LicenseKind.Trial_Days;
				}
				catch
				{
					this.Format2 = LicenseTypes.LicenseKind.Trial_Days;
				}

				try
				{
					object value = GetAttribute(element, LookupString(11224));
					this.Copies = value != null ? Convert.ToInt32(value) : 1;
				}
				catch
				{
					this.Copies = 1;
				}

				try
				{
					object value = GetAttribute(element, LookupString(10856));
					this.IsFloating = value != null ? ParseBool(value) : false;
				}
				catch
				{
					this.IsFloating = false;
				}

				try
				{
					object value = GetAttribute(element, LookupString(10918));
					this.IsGridEnabled = value != null ? ParseBool(value) : true;
				}
				catch
				{
					this.IsGridEnabled = true;
				}

				// Signature comes either from KeyDeriver or from a Base64 attribute. Neither
				// branch is guarded, so a missing or invalid attribute throws out of Load.
				if (this.IsGridEnabled)
				{
					this.Signature = new AesCipher.KeyDeriver().DeriveKey();
				}
				else
				{
					this.Signature = Convert.FromBase64String((string)GetAttribute(element, LookupString(12054)));
				}

				try
				{
					object value = GetAttribute(element, LookupString(10990));
					this.IsStrict = value != null ? ParseBool(value) : false;
				}
				catch
				{
					this.IsStrict = false;
				}

				try
				{
					object value = GetAttribute(element, LookupString(10546));
					this.MarginBottom = value != null ? Convert.ToInt32(value) : 1;
				}
				catch
				{
					this.MarginBottom = 1;
				}

				try
				{
					object value = GetAttribute(element, LookupString(10594));
					this.GraceDays = value != null ? Convert.ToInt32(value) : 5;
				}
				catch
				{
					this.GraceDays = 5;
				}

				try
				{
					this.NGOx7bCOCI = (string)GetAttribute(element, LookupString(11974));
				}
				catch
				{
					this.NGOx7bCOCI = "";
				}

				try
				{
					// Layout is cleared first so that any failure below leaves it null rather than
					// holding a layout from an earlier load.
					this.Layout = null;
					object value = GetAttribute(element, LookupString(12102));
					if (value != null)
					{
						string digits = (string)value;
						// Each group of three decimal digits becomes one byte; for example
						// "072101" yields bytes 72 and 101. Digits after the last full group are
						// ignored, and a group above 255 throws, leaving Layout null.
						byte[] bytes = new byte[digits.Length / 3];
						for (int i = 0; i < bytes.Length; i++)
						{
							bytes[i] = Convert.ToByte(digits.Substring(i * 3, 3));
						}
						MemoryStream stream = new MemoryStream();
						WriteBytes(stream, bytes, 0, bytes.Length);
						// Writing leaves the position at the end, so the stream is rewound before
						// ConfigNode reads it.
						stream.Position = 0L;
						this.Layout = new AesCipher.ConfigNode(stream);
					}
				}
				catch
				{
				}

				try
				{
					// Attributes is emptied before parsing, so a failure partway through keeps
					// only the pairs added before it.
					this.Attributes.Clear();
					string text = (string)GetAttribute(element, LookupString(9056));
					string[] parts = (string[])SplitText(text, new char[] { '|' });
					// Parts are taken as key/value pairs. With an odd count the last part is
					// dropped; for example, five parts give two entries.
					for (int i = 0; i < parts.Length / 2; i++)
					{
						// The key and the value get the same two substitutions in the same order,
						// so both sides of a pair are transformed alike.
						object key = ReplaceText(ReplaceText(parts[i * 2], LookupString(9012), LookupString(9006)), LookupString(9028), LookupString(2460));
						string entry = parts[i * 2 + 1]
							.Replace((string)LookupString(9012), (string)LookupString(9006))
							.Replace((string)LookupString(9028), (string)LookupString(2460));
						this.Attributes.Add(key, entry);
					}
				}
				catch
				{
				}
			}

			/// <summary>
			/// Decrypts an in-memory payload and loads it through the same steps as ReadFromFile,
			/// without the path adjustments that follow there.
			/// </summary>
			public void WriteEncryptedPayload(byte[] data)
			{
				MemoryStream input = new MemoryStream();
				input.Write(data, 0, data.Length);
				AesCipher cipher = new AesCipher();
				byte[] decrypted = cipher.Decrypt(input, true);
				MemoryStream output = new MemoryStream(decrypted.Length);
				output.Position = 0L;
				WriteBytes(output, decrypted, 0, decrypted.Length);
				// The copy is rewound after writing so ConfigNode reads the decrypted bytes from
				// the start.
				output.Position = 0L;
				AesCipher.ConfigNode node = new AesCipher.ConfigNode(output);
				CloseStream(output);
				LoadLicense(node);
			}

			public void ReadFromFile(string path)
			{
				// The whole file is read into memory and closed before decryption begins.
				FileStream file = new FileStream(path, FileMode.Open, FileAccess.Read);
				file.Position = 0L;
				byte[] content = new byte[file.Length];
				file.Read(content, 0, content.Length);
				CloseStream(file);

				MemoryStream input = new MemoryStream();
				WriteBytes(input, content, 0, content.Length);
				AesCipher cipher = new AesCipher();
				byte[] decrypted = cipher.Decrypt(input, true);

				MemoryStream output = new MemoryStream(decrypted.Length);
				output.Position = 0L;
				WriteBytes(output, decrypted, 0, decrypted.Length);
				output.Position = 0L;
				AesCipher.ConfigNode node = new AesCipher.ConfigNode(output);
				CloseStream(output);
				LoadLicense(node);

				// Only nonempty fields are passed to CombinePath with the file path; empty ones
				// stay as they are.
				if (GetLength(this.Email) > 0)
				{
					this.Email = CombinePath(path, this.Email);
				}
				if (this.Title.Length > 0)
				{
					this.Title = CombinePath(path, this.Title);
				}
				if (GetLength(this.Author) > 0)
				{
					this.Author = CombinePath(path, this.Author);
				}
				if (GetLength(this.Subject) > 0)
				{
					this.Subject = CombinePath(path, this.Subject);
				}
				if (GetLength(this.Keywords2) > 0)
				{
					this.Keywords2 = CombinePath(path, this.Keywords2);
				}
				if (GetLength(this.Body) > 0)
				{
					this.Body = CombinePath(path, this.Body);
				}
			}
		}
	}
}
