using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using SystemInventory;
using Xunit;

namespace CyneRex.Tests
{
    public class LicenceRuntimeTests
    {
        private static AesCipher.ConfigNode Node(string xml) => new AesCipher.ConfigNode(new MemoryStream(Encoding.UTF8.GetBytes(xml)));

        private const string Licence = "<License hasExpiry=\"1\" created=\"20260315\" cache=\"c1\" commercial=\"true\" enableCache=\"true\" allowRetry=\"0\" " +
            "allowOffline=\"false\" checksum=\"false\" dirty=\"1\" kind=\"Full\" copies=\"3\" floating=\"1\" grid=\"0\" signature=\"AQID\" strict=\"1\" " +
            "marginBottom=\"7\" graceDays=\"9\" key=\"K-1\" layout=\"060097047062\" attributes=\"a&amp;pipe;b|x&amp;#x0D;&amp;#x0A;y|k2|v2\"/>";

        [Fact]
        public void ConfigData_ReadFromFile_RefusesEveryLicenceAndLoadsNothing()
        {
            var garbage = Path.GetTempFileName();
            File.WriteAllBytes(garbage, Enumerable.Range(0, 64).Select(i => (byte)i).ToArray());
            var config = new AesCipher.ConfigData();
            Assert.ThrowsAny<CryptographicException>(() => config.ReadFromFile(garbage));

            // a well-formed licence for this machine's key, without the product's signature
            byte[] encrypted;
            using (var aes = Aes.Create())
            using (var encryptor = aes.CreateEncryptor(new AesCipher.KeyDeriver().DeriveKey(), aes.IV))
            {
                var plain = Encoding.UTF8.GetBytes(Licence);
                encrypted = aes.IV.Concat(encryptor.TransformFinalBlock(plain, 0, plain.Length)).ToArray();
            }
            File.WriteAllBytes(garbage, encrypted);
            Assert.Equal("The licence file is not valid", Assert.Throws<CryptographicException>(() => config.ReadFromFile(garbage)).Message);
            Assert.Throws<CryptographicException>(() => config.WriteEncryptedPayload(encrypted));
            Assert.Equal((0, false, null, 0), (config.Copies, config.IsCommercial, config.Signature, config.Attributes.Count));
            File.Delete(garbage);
        }

        [Fact]
        public void ConfigData_Load_ReadsEveryFieldOrItsDefault()
        {
            var full = new AesCipher.ConfigData();
            full.Load(Node(Licence));
            Assert.Equal((true, new DateTime(2026, 3, 15), "c1", true, true, false, false, false, true),
                (full.HasExpiry, full.CreatedOn, full.Cache.Value, full.IsCommercial, full.EnableCache, full.AllowRetry, full.AllowOffline, full.EnableChecksum, full.IsDirty));
            Assert.Equal((AesCipher.LicenseTypes.LicenseKind.Full, 3, true, false, true, 7, 9, "K-1"),
                (full.Format2, full.Copies, full.IsFloating, full.IsGridEnabled, full.IsStrict, full.MarginBottom, full.GraceDays, full.NGOx7bCOCI));
            Assert.Equal(new byte[] { 1, 2, 3 }, full.Signature);
            Assert.NotNull(full.Layout.GetRoot().GetElement("a"));
            Assert.Equal(new object[] { "a|b", "k2" }, full.Attributes.Keys.Cast<object>());
            Assert.Equal(new object[] { "x\r\ny", "v2" }, full.Attributes.Values.Cast<object>());

            var empty = new AesCipher.ConfigData();
            empty.Load(Node("<License/>"));
            Assert.Equal((false, default(DateTime), false, false, true, true, true, false),
                (empty.HasExpiry, empty.CreatedOn, empty.IsCommercial, empty.EnableCache, empty.AllowRetry, empty.AllowOffline, empty.EnableChecksum, empty.IsDirty));
            Assert.Equal((AesCipher.LicenseTypes.LicenseKind.Trial_Days, 1, false, true, false, 1, 5, null, null),
                (empty.Format2, empty.Copies, empty.IsFloating, empty.IsGridEnabled, empty.IsStrict, empty.MarginBottom, empty.GraceDays, empty.NGOx7bCOCI, empty.Layout));
            Assert.Equal(new AesCipher.KeyDeriver().DeriveKey(), empty.Signature);
        }

        [Fact]
        public void ManagedRsa_RawOperationsAndSignatureCheck()
        {
            using (var testKey = new RSACryptoServiceProvider(1024))
            {
                var rsa = new AesCipher.ManagedRsa();
                rsa.FromXmlString(testKey.ToXmlString(true));
                var exported = rsa.ExportParameters(false);
                Assert.Equal(testKey.ExportParameters(false).Modulus, exported.Modulus);

                var message = new byte[128];
                new Random(1).NextBytes(message);
                message[0] = 0;
                Assert.Equal(message, rsa.RawDecrypt(rsa.RawEncrypt(message)));
                Assert.Equal("Data length must equal key length", Assert.Throws<ArgumentException>(() => rsa.RawEncrypt(new byte[127])).Message);
                Assert.Equal("Value exceeds modulus", Assert.Throws<ArgumentException>(() => rsa.RawEncrypt(Enumerable.Repeat((byte)255, 128).ToArray())).Message);

                var hash = MD5.Create().ComputeHash(Encoding.UTF8.GetBytes("licence"));
                var signature = testKey.SignHash(hash, CryptoConfig.MapNameToOID("MD5"));
                var publicOnly = new AesCipher.ManagedRsa();
                publicOnly.ImportParameters(testKey.ExportParameters(false));
                Assert.True(publicOnly.VerifyHashSignature(hash, signature));
                hash[0] ^= 1;
                Assert.False(publicOnly.VerifyHashSignature(hash, signature));
                hash[0] ^= 1;
                signature[5] ^= 1;
                Assert.False(publicOnly.VerifyHashSignature(hash, signature));
                Assert.Equal("No private key", Assert.Throws<ArgumentException>(() => publicOnly.RawDecrypt(message)).Message);
            }
        }

        [Fact]
        public void HardwareIdentifiers_FallBackWithoutThrowingAndAreCached()
        {
            var cipher = typeof(AesCipher);
            string Call(string name) => (string)cipher.GetMethod(name, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
            foreach (var name in new[] { "GetProcessorId", "GetBaseBoardSerial", "GetSystemUuid", "GetDiskSerial2", "GetMacAddress" })
                Assert.Equal("", Call(name));
            Assert.Equal("None", Call("GetSystemSerial"));
            Assert.True((bool)cipher.GetField("decodedReady04", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null));
            Assert.Equal(MD5.Create().ComputeHash(Encoding.Unicode.GetBytes("None")), new AesCipher.KeyDeriver().DeriveKey());
        }

        [Fact]
        public void IniReader_CsvWriter_OrderedDictionary()
        {
            var ini = new AesCipher.IniReader(new StringReader("; head\n[main]\n\nname = \"demo\" ; the name\nflag=1\npattern = \"a;b\"\n"));
            var read = new System.Collections.Generic.List<string>();
            while (ini.ReadEntry())
                read.Add($"{ini.GetLineNumber()}:{ini.GetKind()}:{ini.Name}={ini.GetValue()};{ini.GetComment()}");
            Assert.Equal(new[] { "1:Empty:=;head", "2:Section:main=;", "4:Key:name=demo;the name", "5:Key:flag=1;", "6:Key:pattern=a;b;" }, read);

            var text = new StringWriter();
            var csv = new AesCipher.CsvWriter(text);
            Assert.Equal("No section written yet", Assert.Throws<InvalidOperationException>(() => csv.WriteEntry("k", "v")).Message);
            csv.WriteSection("main");
            csv.WriteEntry("key", "va\nlue");
            csv.WriteRecord("id", "7", "int");
            csv.WriteKeyValue("s", "x");
            Assert.Equal("[main]\r\nkey = value\r\nid = 7 ; int\r\n[s] ; x\r\n", text.ToString());
            csv.Close2();
            Assert.Equal("The writer is closed", Assert.Throws<InvalidOperationException>(() => csv.WriteSection("x")).Message);

            var dictionary = new AesCipher.InsertionOrderedDictionary { { "z", 1 }, { "a", 2 }, { "m", 3 } };
            dictionary["a"] = 20;
            dictionary.Remove("z");
            dictionary["b"] = 4;
            Assert.Equal(new object[] { "a", "m", "b" }, dictionary.Keys.Cast<object>());
            Assert.Equal(new object[] { 20, 3, 4 }, dictionary.Values.Cast<object>());
            Assert.Equal(new object[] { "a", "m", "b" }, dictionary.Cast<DictionaryEntry>().Select(e => e.Key));
            Assert.Throws<ArgumentOutOfRangeException>(() => dictionary.SetEntryValue(3, 0));
        }
    }
}
