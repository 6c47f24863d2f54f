/*
 * Checks the shared helpers in ImmortalSword.Common with plain xUnit facts and no scene: suffixed
 * number formatting, lowercase MD5 hex, a byte-for-byte network cipher round trip, and the
 * project's layer numbers and masks.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using ImmortalSword.Common;
using Xunit;

namespace ImmortalSword.Tests
{
    public class CommonTests
    {
        [Fact]
        public void LargeNumber_UsesKAndMSuffixes()
        {
            // Number formatting follows the current culture, so the invariant culture pins '.' as
            // the decimal mark; the finally block puts the old culture back for later tests on
            // this thread.
            var old = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            try
            {
                Assert.Equal("999", LargeNumber.Format(999));
                Assert.Equal("1.00K", LargeNumber.Format(1000));
                Assert.Equal("1.50K", LargeNumber.Format(1500));
                Assert.Equal("1.00M", LargeNumber.Format(1000000));
                Assert.Equal("2.50M", LargeNumber.Format(2500000));
            }
            finally
            {
                CultureInfo.CurrentCulture = old;
            }
        }

        [Fact]
        public void Md5_EncryptBase16IsLowerHexOfUtf8()
        {
            var md5 = new Md5Encoding(256);
            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", md5.EncryptBase16("abc"));
            const string text = "héllo 世界";
            // The expected digest comes from the .NET MD5 over UTF-8 bytes, so the non-ASCII text
            // checks both the byte encoding and lowercase hex.
            var expected = Convert.ToHexStringLower(MD5.HashData(Encoding.UTF8.GetBytes(text)));
            Assert.Equal(expected, md5.EncryptBase16(text));
            // A second call on the same instance must give the same digest.
            Assert.Equal(expected, md5.EncryptBase16(text));
        }

        [Fact]
        public void NetworkEncrypt_RoundTripsLongText()
        {
            // 300 single-byte 'a's plus 40 pieces of two 3-byte characters and an index (10
            // one-digit, 30 two-digit) make 300 + 240 + 70 = 610 bytes, which spans more than two
            // 256-byte blocks.
            var text = new string('a', 300) + string.Concat(Enumerable.Range(0, 40).Select(i => "文字" + i));
            var plain = Encoding.UTF8.GetBytes(text);
            Assert.True(plain.Length > 512);
            var crypt = new NetworkEncrypt();
            var encrypted = crypt.Encrypt(text);
            // Equal lengths mean no padding or header is added.
            Assert.Equal(plain.Length, encrypted.Length);
            Assert.NotEqual(plain, encrypted);
            // Same plain bytes one block apart get a different second keystream byte.
            Assert.NotEqual(encrypted[0], encrypted[256]);
            Assert.Equal(text, crypt.Decrypt(encrypted));
        }

        [Fact]
        public void CustomLayerReadsTheProjectLayers()
        {
            Assert.Equal(8, CustomLayer.Wall);
            Assert.Equal(13, CustomLayer.Recycle);
            // Layers 8 and 10 give 256 + 1024 = 1280.
            Assert.Equal((1 << 8) | (1 << 10), CustomLayer.ReflectMask);
            Assert.Equal(CustomLayer.ReflectMask | (1 << 13) | (1 << 11), CustomLayer.HitMask);
        }
    }
}
