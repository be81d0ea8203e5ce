using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Management;
using System.Numerics;
using System.Security.Cryptography;
using System.Text;
using System.Xml;

namespace SystemInventory
{
    internal sealed partial class AesCipher
    {
        #region Hardware identifiers (caches and helpers)

        private static bool decodedReady03, decodedReady04, decodedReady06, decodedReady07, decodedReady08, baseBoardResolved;

        private static string cachedProcessorId = "", cachedSystemSerial = "", cachedBaseBoardSerial = "", cachedSystemUuid = "", cachedDiskSerial = "", cachedMacAddress = "";

        private static object QuerySystemSerial()
        {
            using (var searcher = new ManagementObjectSearcher("SELECT SerialNumber FROM Win32_BIOS"))
            {
                foreach (ManagementBaseObject bios in searcher.Get())
                {
                    return bios["SerialNumber"]?.ToString().Trim() ?? "";
                }
            }
            return "";
        }

        /// <summary>
        /// All hardware identifiers of the machine, queried once and cached.
        /// </summary>
        private static object BuildCompositeKey()
        {
            return string.Concat(GetProcessorId(), GetSystemSerial(), GetBaseBoardSerial(), GetSystemUuid(), GetDiskSerial2(), GetMacAddress());
        }

        private static void CollectHardwareIds()
        {
            BuildCompositeKey();
        }

        private static object GetSecondaryIdentifier()
        {
            return GetBaseBoardSerial();
        }

        private static object GetTertiaryIdentifier()
        {
            return GetDiskSerial2();
        }

        private static object GetListEnumerator(object list) => ((ArrayList)list).GetEnumerator();

        private static object GetCurrentItem(object enumerator) => ((IEnumerator)enumerator).Current;

        private static object GetDataValue(object propertyData) => ((PropertyData)propertyData).Value;

        private static object GetProperties(object managementObject) => ((ManagementBaseObject)managementObject).Properties;

        private static object GetClassInstances(object managementClass) => ((ManagementClass)managementClass).GetInstances();

        private static object GetPropertyData(object properties, object name) => ((PropertyDataCollection)properties)[(string)name];

        private static object HashBytes(string value) => DataTransformer.ByteProcessor.ComputeDigest(Encoding.UTF8.GetBytes(value));

        /// <summary>"1010": a digit per flag.</summary>
        private static object BuildFlaggedTextA(bool first, bool second, bool third, bool fourth)
        {
            return string.Concat(new[] { first, second, third, fourth }.Select(flag => flag ? '1' : '0'));
        }

        /// <summary>"True,False,...": the flags' names.</summary>
        private static object BuildFlaggedTextB(bool first, bool second, bool third, bool fourth)
        {
            return string.Join(",", first, second, third, fourth);
        }

        /// <summary>One hex digit, the first flag highest.</summary>
        private static object BuildFlaggedTextC(bool first, bool second, bool third, bool fourth)
        {
            return ((first ? 8 : 0) | (second ? 4 : 0) | (third ? 2 : 0) | (fourth ? 1 : 0)).ToString("X");
        }

        #endregion

        #region String table

        private static object GetText(int id) => StringTable.StringLookup.GetString(id);

        private static object GetMessage(int id) => StringTable.StringLookup.GetString(id);

        private static object LookupString(int id) => StringTable.StringLookup.GetString(id);

        internal static class DataTransformer
        {
            internal static class ByteProcessor
            {
                public static string GetString(int id) => StringTable.StringLookup.GetString(id);

                public static string Decode(int id) => StringTable.StringLookup.GetString(id);

                public static object ComputeDigest(byte[] data)
                {
                    using (var md5 = MD5.Create())
                    {
                        return md5.ComputeHash(data);
                    }
                }
            }
        }

        internal static class ByteConverter
        {
            public static object Transform(string value) => Encoding.UTF8.GetBytes(value);
        }

        internal static class Bootstrapper
        {
            internal static class StartupTasks
            {
                /// <summary>Runs AesCipher's static initialization.</summary>
                public static void Touch() => System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(AesCipher).TypeHandle);
            }
        }

        internal static class Maintenance
        {
            internal static class Scheduler
            {
                /// <summary>Forgets the cached hardware identifiers: the next calls query them again.</summary>
                public static void Run()
                {
                    decodedReady03 = decodedReady04 = decodedReady06 = decodedReady07 = decodedReady08 = baseBoardResolved = false;
                }
            }
        }

        #endregion

        #region Licence file helpers

        private static object GetAttribute(ElementNode element, object name) => element.GetAttribute((string)name);

        private static int GetLength(object value) => value == null ? 0 : ((string)value).Length;

        /// <summary>"1"/"0" or true/false.</summary>
        private static bool ParseBool(object value) => (string)value == "1" || ((string)value != "0" && bool.Parse((string)value));

        private static void WriteBytes(Stream stream, byte[] data, int offset, int count) => stream.Write(data, offset, count);

        private static object SplitText(string text, char[] separators) => text.Split(separators);

        private static void CloseStream(Stream stream) => stream.Close();

        private static string CombinePath(string path, string name) => Path.Combine(Path.GetDirectoryName(Path.GetFullPath(path)), name);

        /// <summary>
        /// A licence file: the 16-byte IV, then the AES-CBC ciphertext under the machine's key (KeyDeriver).
        /// </summary>
        public byte[] Decrypt(Stream input, bool fromStart)
        {
            if (fromStart)
            {
                input.Position = 0L;
            }
            var data = new byte[input.Length - input.Position];
            input.Read(data, 0, data.Length);
            if (data.Length < 32)
            {
                throw new CryptographicException("The licence file is not valid");
            }
            using (var aes = Aes.Create())
            using (var decryptor = aes.CreateDecryptor(new KeyDeriver().DeriveKey(), data.Take(16).ToArray()))
            {
                return decryptor.TransformFinalBlock(data, 16, data.Length - 16);
            }
        }

        /// <summary>
        /// The machine's key: a digest of its hardware identifiers.
        /// </summary>
        internal class KeyDeriver
        {
            public byte[] DeriveKey()
            {
                return (byte[])DataTransformer.ByteProcessor.ComputeDigest(Encoding.Unicode.GetBytes((string)BuildCompositeKey()));
            }
        }

        internal static class LicenseTypes
        {
            internal enum LicenseKind
            {
                Trial_Days,
                Trial_Runs,
                Full
            }
        }

        internal class LicenseCache
        {
            public string Value { get; private set; } = "";

            public void LoadFromString(string value) => Value = value ?? "";
        }

        /// <summary>A licence's XML document.</summary>
        internal class ConfigNode
        {
            private readonly XmlDocument document = new XmlDocument();

            public ConfigNode(Stream stream)
            {
                document.Load(stream);
            }

            public ElementNode GetRoot() => new ElementNode(document);
        }

        internal class ElementNode
        {
            private readonly XmlNode node;

            public ElementNode(XmlNode node)
            {
                this.node = node;
            }

            public ElementNode GetElement(string name) => node[name] != null ? new ElementNode(node[name]) : null;

            public string GetAttribute(string name) => node.Attributes?[name]?.Value;
        }

        internal sealed partial class ConfigData
        {
            /// <summary>
            /// The product's public key that licence signatures are checked with. It is not in these sources,
            /// so no licence file verifies.
            /// </summary>
            private static readonly string productPublicKey = null;

            public bool HasExpiry, IsCommercial, EnableCache, AllowRetry, AllowOffline, EnableChecksum, IsDirty, IsFloating, IsGridEnabled, IsStrict;
            public DateTime CreatedOn;
            public int Copies, MarginBottom, GraceDays;
            public byte[] Signature;
            public string NGOx7bCOCI = "", Email = "", Title = "", Author = "", Subject = "", Keywords2 = "", Body = "";
            public ConfigNode Layout;
            public LicenseTypes.LicenseKind Format2;
            public readonly LicenseCache Cache = new LicenseCache();
            public readonly InsertionOrderedDictionary Attributes = new InsertionOrderedDictionary();

            /// <summary>
            /// Loads the licence when its signature verifies; else refuses it and loads nothing.
            /// </summary>
            public void LoadLicense(ConfigNode node)
            {
                var candidate = new ConfigData();
                candidate.Load(node);
                if (!candidate.IsSignedByProduct())
                {
                    throw new CryptographicException("The licence file is not valid");
                }
                Load(node);
            }

            private bool IsSignedByProduct()
            {
                if (productPublicKey == null || Signature == null)
                {
                    return false;
                }
                var rsa = new ManagedRsa();
                rsa.FromXmlString(productPublicKey);
                return rsa.VerifyHashSignature((byte[])DataTransformer.ByteProcessor.ComputeDigest(Encoding.UTF8.GetBytes(NGOx7bCOCI ?? "")), Signature);
            }
        }

        #endregion

        #region ManagedRsa helpers

        internal partial class ManagedRsa
        {
            static ManagedRsa()
            {
                // DigestInfo of an MD5 hash (PKCS#1 v1.5), its byte 13 cleared as VerifyHashSignature clears it
                digestInfoPrefix = new byte[] { 0x30, 0x20, 0x30, 0x0c, 0x06, 0x08, 0x2a, 0x86, 0x48, 0x86, 0xf7, 0x0d, 0x02, 0x00, 0x05, 0x00, 0x04, 0x10 };
            }
        }

        /// <summary>
        /// An unsigned integer of any size, from and to big-endian bytes.
        /// </summary>
        internal class BigNumber
        {
            public BigNumber(byte[] bigEndian)
            {
                Value = new BigInteger(bigEndian.Reverse().Concat(new byte[] { 0 }).ToArray());
            }

            public BigNumber(BigInteger value)
            {
                Value = value;
            }

            public BigInteger Value { get; }

            public byte[] GetBytes()
            {
                var bytes = Value.ToByteArray().Reverse().SkipWhile(b => b == 0).ToArray();
                return bytes.Length == 0 ? new byte[] { 0 } : bytes;
            }
        }

        private static XmlNodeType MoveToContent(XmlReader reader) => reader.MoveToContent();

        private static object GetElementName(XmlReader reader) => reader.LocalName;

        private static bool TryReadElement(XmlReader reader, string name, string expected, ref BigNumber target)
        {
            if (name != expected)
            {
                return false;
            }
            target = new BigNumber(Convert.FromBase64String(reader.ReadElementContentAsString()));
            return true;
        }

        private static void ReadNext(XmlReader reader) => reader.Read();

        private static void ReadEndElement(XmlReader reader) => reader.ReadEndElement();

        private static bool IsGreaterOrEqual(BigNumber first, BigNumber second) => first.Value >= second.Value;

        private static object ModPow(BigNumber value, BigNumber exponent, BigNumber modulus) => new BigNumber(BigInteger.ModPow(value.Value, exponent.Value, modulus.Value));

        private static byte[] PadToLength(byte[] data, int length)
        {
            var result = new byte[length];
            Array.Copy(data, 0, result, length - data.Length, data.Length);
            return result;
        }

        private static bool CompareBytes(byte[] first, int firstOffset, byte[] second, int secondOffset, int count)
        {
            for (int i = 0; i < count; i++)
            {
                if (first[firstOffset + i] != second[secondOffset + i])
                {
                    return false;
                }
            }
            return true;
        }

        #endregion

        #region Ini reader, CSV writer, ordered dictionary

        internal enum TokenKind
        {
            Empty,
            Section,
            Key
        }

        internal enum ReaderState
        {
            Initial,
            Interactive,
            EndOfFile,
            Closed
        }

        internal enum WriterState
        {
            Initial,
            Preamble,
            Section,
            Closed
        }

        internal partial class IniReader
        {
            private int linesRead;

            /// <summary>
            /// Reads the next line (blank ones skipped when asked): "[section]", "key = value" or a comment after ';' (outside quotes).
            /// </summary>
            private bool ReadLine()
            {
                while (true)
                {
                    FlushBuffers();
                    string line = reader.ReadLine();
                    if (line == null)
                    {
                        endOfFile = true;
                        state = ReaderState.EndOfFile;
                        return false;
                    }
                    if (linesRead++ > 0)
                    {
                        lineNumber++;
                    }
                    int comment = -1;
                    quoteOpen = false;
                    for (int i = 0; i < line.Length && comment < 0; i++)
                    {
                        if (line[i] == '"')
                        {
                            quoteOpen = !quoteOpen;
                        }
                        else if (!quoteOpen && Array.IndexOf(commentDelimiters, line[i]) >= 0)
                        {
                            comment = i; // a ';' inside quotes is part of the value
                        }
                    }
                    if (comment >= 0)
                    {
                        hasComment = true;
                        commentBuilder.Append(line.Substring(comment + 1).Trim());
                        line = line.Substring(0, comment);
                    }
                    line = line.Trim();
                    if (line.StartsWith("[") && line.EndsWith("]"))
                    {
                        kind = TokenKind.Section;
                        nameBuilder.Append(line.Substring(1, line.Length - 2).Trim());
                    }
                    else if (line.IndexOfAny(pairSeparators) > 0)
                    {
                        int separator = line.IndexOfAny(pairSeparators);
                        kind = TokenKind.Key;
                        nameBuilder.Append(line.Substring(0, separator).Trim());
                        valueBuilder.Append(line.Substring(separator + 1).Trim().Trim('"'));
                    }
                    else if (line.Length > 0)
                    {
                        kind = TokenKind.Key;
                        nameBuilder.Append(line);
                    }
                    if (kind != TokenKind.Empty || hasComment || !skipBlankLines)
                    {
                        return true;
                    }
                }
            }
        }

        internal partial class CsvWriter
        {
            private char separator, keyValueSeparator;
            private string lineTerminator;
            private StringBuilder buffer;
            private TextWriter writer;
            private Stream baseStream;
            private WriterState state = WriterState.Initial;
            private bool disposed, quoteValues;
        }

        private static int GetOrderCount(ArrayList order) => order.Count;

        private static object GetOrderedEntry(ArrayList order, int index) => order[index];

        private static void SetHashtableItem(Hashtable table, object key, object value) => table[key] = value;

        private static void AddToOrder(ArrayList order, object entry) => order.Add(entry);

        private static void AddToHashtable(Hashtable table, object key, object value) => table.Add(key, value);

        private static void ClearOrder(ArrayList order) => order.Clear();

        internal sealed partial class InsertionOrderedDictionary
        {
            public InsertionOrderedDictionary()
            {
                hashIndex = new Hashtable();
                order = new ArrayList();
            }

            public bool Contains(object key) => hashIndex.Contains(key);

            public void Remove(object key)
            {
                int index = IndexOfKey(key);
                if (index >= 0)
                {
                    hashIndex.Remove(key);
                    order.RemoveAt(index);
                }
            }

            public int IndexOfKey(object key)
            {
                for (int i = 0; i < order.Count; i++)
                {
                    if (Equals(((DictionaryEntry)order[i]).Key, key))
                    {
                        return i;
                    }
                }
                return -1;
            }

            public void CopyTo(Array array, int index) => order.CopyTo(array, index);

            public IDictionaryEnumerator GetEnumerator() => new OrderEnumerator(order.GetEnumerator());

            IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

            private sealed class OrderEnumerator : IDictionaryEnumerator
            {
                private readonly IEnumerator entries;

                public OrderEnumerator(IEnumerator entries)
                {
                    this.entries = entries;
                }

                public DictionaryEntry Entry => (DictionaryEntry)entries.Current;

                public object Key => Entry.Key;

                public object Value => Entry.Value;

                public object Current => Entry;

                public bool MoveNext() => entries.MoveNext();

                public void Reset() => entries.Reset();
            }
        }

        #endregion
    }
}
