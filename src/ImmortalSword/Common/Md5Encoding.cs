/*
 * Computes the MD5 digest of a string's UTF-8 bytes and returns it as 32 lowercase hex characters.
 * One MD5 instance, byte buffer and StringBuilder are reused across calls, so calls on one
 * instance must not overlap.
 */
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;


namespace ImmortalSword.Common
{
    /// <summary>
    /// MD5 加密, 线程不安全, 
    /// </summary>
    public class Md5Encoding
    {
        /// <summary>
        /// bufferSize caps the UTF-8 length of the input; content that encodes to more bytes makes
        /// Encoding.GetBytes throw.
        /// </summary>
        public Md5Encoding(int bufferSize)
        {
            _md5 = MD5.Create();
            _builder = new StringBuilder();
            _buffer = new byte[bufferSize];
        }

        private string ToBase16(IReadOnlyList<byte> bytes)
        {
            var count = bytes.Count;
            for (var i = 0; i < count; i++)
            {
                var b = bytes[i];
                // Writes the high nibble first, e.g. byte 0xA7 gives high 10 and low 7, so "a7".
                var lowByte = b & 0x0f;
                var highByte = b >> 4;
                _builder.Append(Base16Lookup[highByte]);
                _builder.Append(Base16Lookup[lowByte]);
            }

            // The builder is cleared after reading so the next call starts empty.
            var result = _builder.ToString();
            _builder.Clear();
            return result;
        }

        /// <summary>
        /// MD5一般指的是128位结果，但是也有如下可能：
        /// 32 位 小写16进制 加密(常用)
        /// 32 位 大写16进制 加密
        /// 16 位 小写16进制 加密(即32位加密结果取中间16位)
        /// 16 位 大写16进制 加密
        /// </summary>
        public string EncryptBase16(string content)
        {
            // The byte count limits the hash to the freshly encoded prefix, ignoring leftover
            // bytes from earlier, longer inputs.
            var count = Encoding.UTF8.GetByteCount(content);
            Encoding.UTF8.GetBytes(content, 0, content.Length, _buffer, 0);
            var bytes = _md5.ComputeHash(_buffer, 0, count);
            return ToBase16(bytes);
        }

        // Base16 使用 0x00 -> 0x0f 来表示 4位 二进制数
        private const string Base16Lookup = "0123456789abcdef";
        private readonly MD5 _md5;
        private readonly StringBuilder _builder;
        private readonly byte[] _buffer;
    }

}
