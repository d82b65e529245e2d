// Stand-in for Unity's Hash128: a 128-bit value written as 32 hex digits; Compute hashes a string (MD5).
using System;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
    [Serializable]
    public struct Hash128 : IEquatable<Hash128>
    {
        readonly ulong m_U64_0;
        readonly ulong m_U64_1;

        public Hash128(ulong u64_0, ulong u64_1)
        {
            m_U64_0 = u64_0;
            m_U64_1 = u64_1;
        }

        public bool isValid { get { return m_U64_0 != 0 || m_U64_1 != 0; } }

        static Hash128 FromBytes(byte[] b)
        {
            return new Hash128(BitConverter.ToUInt64(b, 0), BitConverter.ToUInt64(b, 8));
        }

        public static Hash128 Parse(string hashString)
        {
            byte[] b = new byte[16];
            if (hashString != null)
            {
                for (int i = 0; i < 16 && 2 * i + 1 < hashString.Length; i++)
                {
                    int hi = HexValue(hashString[2 * i]), lo = HexValue(hashString[2 * i + 1]);
                    if (hi < 0 || lo < 0) return default(Hash128);
                    b[i] = (byte)(hi * 16 + lo);
                }
            }
            return FromBytes(b);
        }

        static int HexValue(char c)
        {
            if (c >= '0' && c <= '9') return c - '0';
            if (c >= 'a' && c <= 'f') return c - 'a' + 10;
            if (c >= 'A' && c <= 'F') return c - 'A' + 10;
            return -1;
        }

        public static Hash128 Compute(string data)
        {
            // For the same string, the value computed here differs from what Unity's
            // Hash128.Compute gives, since Unity does not use MD5.
            return FromBytes(MD5.HashData(Encoding.UTF8.GetBytes(data ?? "")));
        }

        public override string ToString()
        {
            byte[] b = new byte[16];
            BitConverter.GetBytes(m_U64_0).CopyTo(b, 0);
            BitConverter.GetBytes(m_U64_1).CopyTo(b, 8);
            StringBuilder sb = new StringBuilder(32);
            foreach (byte x in b) sb.Append(x.ToString("x2"));
            return sb.ToString();
        }

        public bool Equals(Hash128 other) { return m_U64_0 == other.m_U64_0 && m_U64_1 == other.m_U64_1; }

        public override bool Equals(object obj) { return obj is Hash128 && Equals((Hash128)obj); }

        public override int GetHashCode() { return m_U64_0.GetHashCode() ^ m_U64_1.GetHashCode(); }

        public static bool operator ==(Hash128 a, Hash128 b) { return a.Equals(b); }

        public static bool operator !=(Hash128 a, Hash128 b) { return !a.Equals(b); }
    }
}
