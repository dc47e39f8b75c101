/*
 * Computes the MD5 digest of Value's UTF-8 bytes in managed code and gives it as 32 uppercase hex
 * digits. The static constructor fills the 64 round constants once. Each read of FingerPrint pads
 * the message, runs four rounds of 16 steps over each 64-byte block, and adds each block's result
 * into four running words started from MD5InitializerConstant. A null Value is hashed as the empty
 * string.
 */
using System;
using System.Text;

namespace SLPhotos.Controls.Util
{
    /// <summary>
    /// MD5 digest of a string's UTF-8 bytes: set Value, then read FingerPrint as hex.
    /// </summary>
    public class MD5
    {
        private static readonly int[] Shifts = { 7, 12, 17, 22, 5, 9, 14, 20, 4, 11, 16, 23, 6, 10, 15, 21 };
        private static readonly uint[] Sines = new uint[64];

        static MD5()
        {
            for (int i = 0; i < 64; i++)
            {
                // Each constant is the integer part of the absolute sine of i+1 (in radians) times
                // 2^32.
                Sines[i] = (uint)Math.Floor(Math.Abs(Math.Sin(i + 1)) * 4294967296.0);
            }
        }

        public string Value { get; set; }

        public string FingerPrint
        {
            get
            {
                byte[] data = Encoding.UTF8.GetBytes(Value ?? "");
                // The message is padded with 0x80, zeros, and its bit length, to a multiple of 64
                // bytes.
                byte[] msg = new byte[((data.Length + 8) / 64 + 1) * 64];
                // For the buffer size above, 3 bytes give (3+8)/64+1 = 1 block. 56 bytes give
                // 64/64+1 = 2 blocks, because 56 + 1 + 8 bytes no longer fit in 64.
                Array.Copy(data, msg, data.Length);
                msg[data.Length] = 0x80;
                // The bit length goes in the last 8 bytes, low byte first, as MD5 requires.
                // BitConverter uses the machine's byte order, so this line and the word reads
                // below rely on a little-endian machine.
                BitConverter.GetBytes((ulong)data.Length * 8).CopyTo(msg, msg.Length - 8);

                uint a0 = (uint)MD5InitializerConstant.A, b0 = (uint)MD5InitializerConstant.B;
                uint c0 = (uint)MD5InitializerConstant.C, d0 = (uint)MD5InitializerConstant.D;
                for (int block = 0; block < msg.Length; block += 64)
                {
                    uint a = a0, b = b0, c = c0, d = d0;
                    for (int i = 0; i < 64; i++)
                    {
                        uint f;
                        int g;
                        if (i < 16) { f = (b & c) | (~b & d); g = i; }
                        else if (i < 32) { f = (d & b) | (~d & c); g = (5 * i + 1) % 16; }
                        else if (i < 48) { f = b ^ c ^ d; g = (3 * i + 5) % 16; }
                        else { f = c ^ (b | ~d); g = (7 * i) % 16; }
                        f += a + Sines[i] + BitConverter.ToUInt32(msg, block + g * 4);
                        a = d;
                        d = c;
                        c = b;
                        // The shift is chosen by round and by step mod 4. For example, step 17
                        // uses Shifts[1*4 + 1] = Shifts[5] = 9.
                        int s = Shifts[(i / 16) * 4 + i % 4];
                        b += (f << s) | (f >> (32 - s));
                    }
                    a0 += a; b0 += b; c0 += c; d0 += d;
                }

                StringBuilder hex = new StringBuilder();
                foreach (uint word in new[] { a0, b0, c0, d0 })
                {
                    foreach (byte x in BitConverter.GetBytes(word))
                    {
                        // Each word is written low byte first, which is the byte order of an MD5
                        // digest.
                        hex.Append(x.ToString("X2"));
                    }
                }
                return hex.ToString();
            }
        }
    }
}
