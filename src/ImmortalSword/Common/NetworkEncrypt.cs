/*
 * Masks a UTF-8 string by XOR-ing each byte with entries from two 256-byte tables that the
 * constructor fills deterministically, and unmasks by applying the same XOR again, since XOR with
 * the same key byte restores the input. Both directions walk the tables from offset zero for every
 * message, so a message must be decrypted as one whole array.
 */
using System.Text;

namespace ImmortalSword.Common
{
    /// <summary>
    /// 网络协议的编码和解码, 依靠加解密本身可逆的特性
    /// 线程不安全(需要同步使用)
    /// </summary>
    public class NetworkEncrypt
    {
        public NetworkEncrypt()
        {
            _encrypt1 = new byte[256];
            _encrypt2 = new byte[256];

            // 生成随机序列
            byte b = 0x29;
            // Each table is filled by a fixed recurrence from its starting byte, so every instance
            // builds the same tables.
            for(int i = 0; i < 256; i++)
            {
                _encrypt1[i] = b;
                int s = (15 * b) % 256;
                // Worked in int and reduced to 0..255 before the cast, so no intermediate
                // overflows a byte.
                b = (byte)((24 + s*b + 7*b)%256);
            }
            b = 8;
            for(int i = 0; i < 256; i++)
            {
                _encrypt2[i] = b;
                int s = (7 * b);
                b = (byte)(((11+s) *b + 90) & 0xff);
            }
        }
        
        /// <summary>
        /// 加密|编码
        /// 种子: 随机序列
        /// </summary>
        public byte[] Encrypt(string content)
        {
            // GetBytes returns a new array, which is masked in place and returned.
            var bytes = Encoding.UTF8.GetBytes(content);

            const int MAX_BUFF = 256;
            var length = bytes.Length;
            var offset1 = 0;
            var offset2 = 0;
            int i;
            for(i = 0; i < length; i++)
            {
                // For byte i the key is _encrypt1[i % 256] ^ _encrypt2[(i / 256) % 256], e.g. i =
                // 300 uses offsets 44 and 1; the pair repeats every 65536 bytes.
                var data = (int)bytes[i] ^ _encrypt1[offset1] ^ _encrypt2[offset2];
                bytes[i] = (byte)data;

                if(++offset1 >= MAX_BUFF)
                {
                    offset1 = 0;
                    if(++offset2 >= MAX_BUFF)
                    {
                        offset2 = 0;
                    }
                }
            }
            return bytes;
        }

        /// <summary>
        /// 解密|解码
        /// 种子: 随机序列
        /// </summary>
        public string Decrypt(byte[] data)
        {
            const int MAX_BUFF = 256;
            var dataLength = data.Length;
            var offset1 = 0;
            var offset2 = 0;
            int i;
            for(i = 0; i < dataLength; i++)
            {
                var tmpData = (int)data[i] ^ _encrypt1[offset1] ^ _encrypt2[offset2];
                // Overwrites the caller's array in place, so after the call it holds the unmasked
                // bytes.
                data[i] = (byte)tmpData;

                if(++offset1 >= MAX_BUFF)
                {
                    offset1 = 0;
                    if(++offset2 >= MAX_BUFF)
                    {
                        offset2 = 0;
                    }
                }
            }
            return Encoding.UTF8.GetString(data);
        }

        private readonly byte[] _encrypt1;
        private readonly byte[] _encrypt2;
    }
}
