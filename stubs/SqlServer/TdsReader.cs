using System;
using System.Text;

namespace SqlServerStandIn
{
    /// <summary>Reads the little-endian fields and typed parameter values of a TDS message.</summary>
    public class TdsReader
    {
        private static readonly DateTime Epoch1900 = new DateTime(1900, 1, 1);
        private readonly byte[] data;
        private int pos;

        public TdsReader(byte[] data, int pos)
        {
            this.data = data;
            this.pos = pos;
        }

        public bool AtEnd { get { return pos >= data.Length; } }
        public byte Peek() { return data[pos]; }
        public byte Byte() { return data[pos++]; }
        public ushort UShort() { ushort v = BitConverter.ToUInt16(data, pos); pos += 2; return v; }
        public int Int() { int v = BitConverter.ToInt32(data, pos); pos += 4; return v; }
        public byte[] Bytes(int n) { byte[] b = new byte[n]; Buffer.BlockCopy(data, pos, b, 0, n); pos += n; return b; }
        public string Chars(int n) { string s = Encoding.Unicode.GetString(data, pos, n * 2); pos += n * 2; return s; }

        /// <summary>A TYPE_INFO followed by its value, as a .NET value (null for NULL).</summary>
        public object TypedValue()
        {
            byte type = Byte();
            switch (type)
            {
                case 0x26:                                                     // INTN
                    {
                        Byte();
                        int n = Byte();
                        byte[] b = Bytes(n);
                        if (n == 0) return null;
                        return n == 1 ? b[0] : n == 2 ? BitConverter.ToInt16(b, 0) : n == 4 ? BitConverter.ToInt32(b, 0) : BitConverter.ToInt64(b, 0);
                    }
                case 0x68:                                                     // BITN
                    {
                        Byte();
                        int n = Byte();
                        return n == 0 ? null : (object)(Byte() != 0);
                    }
                case 0x6F:                                                     // DATETIMN
                    {
                        Byte();
                        int n = Byte();
                        if (n == 0) return null;
                        if (n == 4)
                            return Epoch1900.AddDays(UShort()).AddMinutes(UShort());
                        int days = Int();
                        uint ticks = (uint)Int();
                        return Epoch1900.AddDays(days).AddMilliseconds(Math.Round(ticks * 10 / 3.0));
                    }
                case 0x6A:                                                     // DECIMALN
                case 0x6C:                                                     // NUMERICN
                    {
                        Byte();
                        Byte();
                        int scale = Byte();
                        int n = Byte();
                        if (n == 0) return null;
                        bool positive = Byte() == 1;
                        byte[] b = Bytes(n - 1);
                        byte[] full = new byte[16];
                        // Only the first 12 magnitude bytes are kept, the 96 bits a .NET decimal
                        // holds, while SQL Server's numeric carries up to 16 bytes for 38 digits.
                        Buffer.BlockCopy(b, 0, full, 0, Math.Min(12, b.Length));
                        decimal d = new decimal(BitConverter.ToInt32(full, 0), BitConverter.ToInt32(full, 4), BitConverter.ToInt32(full, 8), !positive, (byte)scale);
                        return d;
                    }
                case 0xE7:                                                     // NVARCHAR
                case 0xEF:                                                     // NCHAR
                case 0xA7:                                                     // VARCHAR
                case 0xAF:                                                     // CHAR
                    {
                        ushort max = UShort();
                        Bytes(5);
                        byte[] b = max == 0xFFFF ? Plp() : ShortLenBytes();
                        if (b == null) return null;
                        // The 5-byte collation skipped above is ignored, and non-Unicode text is
                        // always decoded as code page 1252, where SQL Server uses the collation's
                        // code page.
                        return type == 0xE7 || type == 0xEF ? Encoding.Unicode.GetString(b) : Encoding.GetEncoding(1252).GetString(b);
                    }
                case 0x22:                                                     // IMAGE
                    {
                        Int();
                        int n = Int();
                        return n == -1 ? null : Bytes(n);
                    }
                default:
                    // Only the types above are read, while SQL Server accepts many other parameter
                    // types.
                    throw new SqlError(8016, "The parameter type 0x" + type.ToString("X2") + " is not supported here.");
            }
        }

        private byte[] ShortLenBytes()
        {
            ushort n = UShort();
            return n == 0xFFFF ? null : Bytes(n);
        }

        /// <summary>A partially length-prefixed value: total length, then chunks up to a zero one.</summary>
        private byte[] Plp()
        {
            ulong total = BitConverter.ToUInt64(Bytes(8), 0);
            if (total == ulong.MaxValue) return null;
            System.IO.MemoryStream ms = new System.IO.MemoryStream();
            int chunk;
            while ((chunk = Int()) != 0)
                ms.Write(Bytes(chunk), 0, chunk);
            return ms.ToArray();
        }
    }
}
