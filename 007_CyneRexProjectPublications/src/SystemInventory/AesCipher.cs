using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Management;
using System.Security.Cryptography;
using System.Text;
using System.Xml;

namespace SystemInventory
{
    internal sealed partial class AesCipher
    {
        internal partial class InvokeHelpers
        {
            internal static object ConvertStringViaHelper(object value)
            {
                return HashBytes((string) value);
            }

            internal static object TransformString(object value)
            {
                return ByteConverter.Transform((string) value);
            }

            internal static object ConcatStrings(object values)
            {
                return string.Concat((string[]) values);
            }

            internal static object CombineFlagsPrimary(bool first, bool second, bool third, bool fourth)
            {
                return BuildFlaggedTextC(first, second, third, fourth);
            }

            internal static object CombineFlagsAlternate(bool first, bool second, bool third, bool fourth)
            {
                return BuildFlaggedTextA(first, second, third, fourth);
            }

            internal static object CombineFlagsTertiary(bool first, bool second, bool third, bool fourth)
            {
                return BuildFlaggedTextB(first, second, third, fourth);
            }

            internal static void RunStartupTasks()
            {
                Bootstrapper.StartupTasks.Touch();
            }

            internal static object ConcatThreeStrings(object first, object second, object third)
            {
                return string.Concat((string) first, (string) second, (string) third);
            }

            internal static byte ParseByte(object value)
            {
                return Convert.ToByte((string) value);
            }

            internal static Color CreateColorFromRgb(int red, int green, int blue)
            {
                return Color.FromArgb(red, green, blue);
            }

            internal static void DrawIconOnGraphics(object graphics, object icon, int x, int y)
            {
                ((Graphics) graphics).DrawIcon((Icon) icon, x, y);
            }

            internal static object ToUpperText(object value)
            {
                return ((string) value).ToUpper();
            }

            internal static object TrimText(object value)
            {
                return ((string) value).Trim();
            }

            internal static int TextLength(object value)
            {
                return ((string) value).Length;
            }

            internal static void RunLocalInitialization()
            {
                CollectHardwareIds();
            }

            internal static bool StringMatches(object first, object second)
            {
                return (string) first != (string) second;
            }

            internal static bool ListContainsItem(object list, object item)
            {
                return ((ArrayList) list).Contains(item);
            }

            internal static object GetUnicodeEncoding()
            {
                return Encoding.Unicode;
            }

            internal static object GetPlatformContext()
            {
                return GetSystemUuid();
            }

            internal static object EncodeStringBytes(object encoding, object value)
            {
                return ((Encoding) encoding).GetBytes((string) value);
            }

            internal static object ComputeByteDigest(object data)
            {
                return DataTransformer.ByteProcessor.ComputeDigest((byte[]) data);
            }

            internal static object GetDefaultSource()
            {
                return BuildCompositeKey();
            }

            internal static object GetContextInfo()
            {
                return GetMacAddress();
            }

            internal static int AddToList(object list, object item)
            {
                return ((ArrayList) list).Add(item);
            }

            internal static object GetCollectionEnumerator(object collection)
            {
                return ((ManagementObjectCollection) collection).GetEnumerator();
            }

            internal static object GetCurrentObject(object enumerator)
            {
                return ((ManagementObjectCollection.ManagementObjectEnumerator) enumerator).Current;
            }

            internal static object GetPropertyValue(object managementObject, object propertyName)
            {
                return ((ManagementBaseObject) managementObject)[(string) propertyName];
            }

            internal static object ReplaceText(object value, object oldValue, object newValue)
            {
                return ((string) value).Replace((string) oldValue, (string) newValue);
            }

            internal static bool MoveNextObject(object enumerator)
            {
                return ((ManagementObjectCollection.ManagementObjectEnumerator) enumerator).MoveNext();
            }

            internal static void DisposeObject(object disposable)
            {
                ((IDisposable) disposable).Dispose();
            }

            internal static object GetSecondaryContext()
            {
                return GetSecondaryIdentifier();
            }

            internal static object GetTertiaryContext()
            {
                return GetTertiaryIdentifier();
            }

            internal static object GetFallbackContext()
            {
                return GetProcessorId();
            }

            internal static object SearcherGet(object searcher)
            {
                return ((ManagementObjectSearcher) searcher).Get();
            }

            internal static bool StringEquals(object first, object second)
            {
                return (string) first == (string) second;
            }

            internal static char GetChar(int value)
            {
                return Convert.ToChar(value);
            }

            internal static char CharAt(object value, int index)
            {
                return ((string) value)[index];
            }

            internal static void RunMaintenance()
            {
                Maintenance.Scheduler.Run();
            }
        }

        internal partial class ManagedRsa : RSA
        {
            private static byte[] digestInfoPrefix;

            private int modulusLength;
            private BigNumber modulus;

            private BigNumber exponent;

            private BigNumber primeP;

            private BigNumber primeQ;

            private BigNumber exponentP;

            private BigNumber exponentQ;

            private BigNumber coefficient;
            private BigNumber privateExponent;

            public ManagedRsa()
            {
                modulusLength = 128;
            }

            public override void FromXmlString(string xmlString)
            {
                StringReader stringReader = new StringReader(xmlString);
                XmlTextReader reader = new XmlTextReader(stringReader);
                reader.DtdProcessing = DtdProcessing.Prohibit;
                modulus = null;
                exponent = null;
                primeP = null;
                primeQ = null;
                exponentP = null;
                exponentQ = null;
                coefficient = null;
                privateExponent = null;

                while (true)
                {
                    XmlNodeType nodeType = MoveToContent(reader);
                    if (nodeType == XmlNodeType.None)
                    {
                        return;
                    }

                    if (nodeType == XmlNodeType.Element)
                    {
                        string name = (string) GetElementName(reader);
                        if (!TryReadElement(reader, name, DataTransformer.ByteProcessor.GetString(1790), ref modulus)
                            && !TryReadElement(reader, name, DataTransformer.ByteProcessor.GetString(1808), ref exponent)
                            && !TryReadElement(reader, name, DataTransformer.ByteProcessor.GetString(1828), ref primeP)
                            && !TryReadElement(reader, name, DataTransformer.ByteProcessor.GetString(1834), ref primeQ)
                            && !TryReadElement(reader, name, DataTransformer.ByteProcessor.GetString(1840), ref exponentP)
                            && !TryReadElement(reader, name, DataTransformer.ByteProcessor.GetString(1848), ref exponentQ)
                            && !TryReadElement(reader, name, DataTransformer.ByteProcessor.GetString(1856), ref coefficient)
                            && !TryReadElement(reader, name, DataTransformer.ByteProcessor.GetString(1876), ref privateExponent))
                        {
                            ReadNext(reader);
                        }
                    }
                    else if (nodeType == XmlNodeType.EndElement)
                    {
                        ReadEndElement(reader);
                    }
                    else
                    {
                        throw new ArgumentException();
                    }
                }
            }

            public override void ImportParameters(RSAParameters parameters)
            {
                modulus = new BigNumber(parameters.Modulus);
                exponent = new BigNumber(parameters.Exponent);
                primeP = parameters.P != null ? new BigNumber(parameters.P) : null;
                primeQ = parameters.Q != null ? new BigNumber(parameters.Q) : null;
                exponentP = parameters.DP != null ? new BigNumber(parameters.DP) : null;
                exponentQ = parameters.DQ != null ? new BigNumber(parameters.DQ) : null;
                coefficient = parameters.InverseQ != null ? new BigNumber(parameters.InverseQ) : null;
                privateExponent = parameters.D != null ? new BigNumber(parameters.D) : null;
            }

            public override RSAParameters ExportParameters(bool includePrivateParameters)
            {
                RSAParameters parameters = default(RSAParameters);
                parameters.Modulus = modulus.GetBytes();
                parameters.Exponent = exponent.GetBytes();
                if (includePrivateParameters)
                {
                    parameters.P = primeP.GetBytes();
                    parameters.Q = primeQ.GetBytes();
                    parameters.DP = exponentP.GetBytes();
                    parameters.DQ = exponentQ.GetBytes();
                    parameters.InverseQ = coefficient.GetBytes();
                    parameters.D = privateExponent.GetBytes();
                }

                return parameters;
            }

            public byte[] RawEncrypt(byte[] data)
            {
                if (data.Length != modulusLength)
                {
                    throw new ArgumentException(DataTransformer.ByteProcessor.GetString(1882));
                }

                if (ReferenceEquals(modulus, null))
                {
                    throw new ArgumentException(DataTransformer.ByteProcessor.GetString(1954));
                }

                BigNumber value = new BigNumber(data);
                if (IsGreaterOrEqual(value, modulus))
                {
                    throw new ArgumentException(DataTransformer.ByteProcessor.GetString(1980));
                }

                value = (BigNumber) ModPow(value, exponent, modulus);
                byte[] result = value.GetBytes();
                return PadToLength(result, modulusLength);
            }

            public byte[] RawDecrypt(byte[] data)
            {
                if (data.Length != modulusLength)
                {
                    throw new ArgumentException(DataTransformer.ByteProcessor.GetString(1882));
                }

                if (ReferenceEquals(privateExponent, null))
                {
                    throw new ArgumentException(DataTransformer.ByteProcessor.GetString(2026));
                }

                BigNumber value = new BigNumber(data);
                if (IsGreaterOrEqual(value, modulus))
                {
                    throw new ArgumentException(DataTransformer.ByteProcessor.GetString(1980));
                }

                value = (BigNumber) ModPow(value, privateExponent, modulus);
                byte[] result = value.GetBytes();
                return PadToLength(result, modulusLength);
            }

            public bool VerifyHashSignature(byte[] hash, byte[] signature)
            {
                if (signature.Length != modulusLength)
                {
                    return false;
                }

                byte[] decoded = RawEncrypt(signature);
                if (decoded[0] != 0)
                {
                    return false;
                }

                if (decoded[1] != 1)
                {
                    return false;
                }

                int length = decoded.Length;
                int index = 2;
                while (index < length - 1)
                {
                    byte current = decoded[index];
                    if (current == 0)
                    {
                        index++;
                        int remaining = length - index;
                        if (remaining != 34)
                        {
                            return false;
                        }

                        if (decoded[index + 13] != 5)
                        {
                            return false;
                        }

                        decoded[index + 13] = 0;
                        if (!CompareBytes(decoded, index, digestInfoPrefix, 0, 18))
                        {
                            return false;
                        }

                        return CompareBytes(decoded, index + 18, hash, 0, 16);
                    }

                    if (current != 255)
                    {
                        return false;
                    }

                    index++;
                }

                return false;
            }
        }
    }
}
