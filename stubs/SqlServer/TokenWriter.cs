/*
 * Appends TDS response tokens to one in-memory buffer. Each public method writes one token and
 * returns the same writer so calls can chain, and ToArray returns everything written so far. Sized
 * builds a token body in a second writer first, so the body's length can be written ahead of it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace SqlServerStandIn
{
    /// <summary>The column types this server answers with, each with its TDS TYPE_INFO.</summary>
    public enum ColumnType { Int, BigInt, Bit, Float, DateTime, Decimal, NVarChar, VarBinary }

    /// <summary>Builds a TDS token stream: login tokens, result sets, DONE and ERROR.</summary>
    public class TokenWriter
    {
        public const ushort DoneMore = 0x01, DoneError = 0x02, DoneCount = 0x10, DoneAttention = 0x20;
        public const ushort CmdSelect = 0xC1, CmdInsert = 0xC3, CmdDelete = 0xC4, CmdUpdate = 0xC5;
        public const int DecimalScale = 4;

        // SQL_Latin1_General_CP1_CI_AS: LCID 0x0409, case and accent flags, sort id 52 (code page 1252).
        private static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
        private static readonly DateTime Epoch1900 = new DateTime(1900, 1, 1);
        private readonly MemoryStream ms = new MemoryStream();

        public byte[] ToArray() { return ms.ToArray(); }

        public TokenWriter Raw(byte[] b) { ms.Write(b, 0, b.Length); return this; }
        private void U8(int v) { ms.WriteByte((byte)v); }
        private void U16(int v) { U8(v); U8(v >> 8); }
        private void I32(int v) { Raw(BitConverter.GetBytes(v)); }
        private void I64(long v) { Raw(BitConverter.GetBytes(v)); }
        private void BVarChar(string s) { U8(s.Length); Raw(Encoding.Unicode.GetBytes(s)); }
        private void UsVarChar(string s) { U16(s.Length); Raw(Encoding.Unicode.GetBytes(s)); }

        /// <summary>Writes a token whose body starts with its USHORT length.</summary>
        private TokenWriter Sized(int token, Action<TokenWriter> body)
        {
            TokenWriter inner = new TokenWriter();
            body(inner);
            byte[] b = inner.ToArray();
            U8(token);
            U16(b.Length);
            return Raw(b);
        }

        public TokenWriter EnvChangeDatabase(string name)
        {
            return Sized(0xE3, w => { w.U8(1); w.BVarChar(name); w.BVarChar(""); });
        }

        public TokenWriter EnvChangeCollation()
        {
            return Sized(0xE3, w => { w.U8(7); w.U8(Collation.Length); w.Raw(Collation); w.U8(0); });
        }

        public TokenWriter EnvChangePacketSize(int size)
        {
            return Sized(0xE3, w => { w.U8(4); w.BVarChar(size.ToString()); w.BVarChar(size.ToString()); });
        }

        public TokenWriter LoginAck()
        {
            return Sized(0xAD, w =>
            {
                w.U8(1);
                w.Raw(new byte[] { 0x74, 0x00, 0x00, 0x04 });
                w.BVarChar("SqlServer stand-in");
                w.Raw(new byte[] { 16, 0, 0x03, 0xE8 });
            });
        }

        public TokenWriter Error(int number, int severity, string message)
        {
            return Sized(0xAA, w =>
            {
                w.I32(number);
                w.U8(1);
                w.U8(severity);
                w.UsVarChar(message.Length > 4000 ? message.Substring(0, 4000) : message);
                // Every error reports the fixed server name localhost and line number 1, whereas
                // SQL Server reports its own server name and the line of the batch that failed.
                w.BVarChar("localhost");
                w.BVarChar("");
                w.I32(1);
            });
        }

        public TokenWriter Done(ushort status, ushort command, long count, int token = 0xFD)
        {
            U8(token);
            U16(status);
            U16(command);
            I64(count);
            return this;
        }

        public TokenWriter ReturnStatus(int value)
        {
            U8(0x79);
            I32(value);
            return this;
        }

        public TokenWriter ColumnMetadata(IList<string> names, IList<ColumnType> types)
        {
            U8(0x81);
            U16(names.Count);
            for (int i = 0; i < names.Count; i++)
            {
                I32(0);
                U16(0x0009); // nullable, updatable unknown
                switch (types[i])
                {
                    case ColumnType.Int: U8(0x26); U8(4); break;
                    case ColumnType.BigInt: U8(0x26); U8(8); break;
                    case ColumnType.Bit: U8(0x68); U8(1); break;
                    case ColumnType.Float: U8(0x6D); U8(8); break;
                    case ColumnType.DateTime: U8(0x6F); U8(8); break;
                    // Every Decimal column is declared with precision 38 and the fixed scale of 4,
                    // and Row rounds values to that scale, whereas SQL Server sends each column's
                    // declared precision and scale.
                    case ColumnType.Decimal: U8(0x6A); U8(17); U8(38); U8(DecimalScale); break;
                    case ColumnType.NVarChar: U8(0xE7); U16(0xFFFF); Raw(Collation); break;
                    case ColumnType.VarBinary: U8(0xA5); U16(0xFFFF); break;
                }
                BVarChar(names[i]);
            }
            return this;
        }

        /// <summary>One ROW token; each value already converted to its column's .NET type or null.</summary>
        public TokenWriter Row(IList<object> values, IList<ColumnType> types)
        {
            U8(0xD1);
            for (int i = 0; i < values.Count; i++)
            {
                object v = values[i];
                ColumnType t = types[i];
                if (v == null)
                {
                    if (t == ColumnType.NVarChar || t == ColumnType.VarBinary)
                        I64(-1);
                    else
                        U8(0);
                    continue;
                }
                switch (t)
                {
                    case ColumnType.Int: U8(4); I32((int)v); break;
                    case ColumnType.BigInt: U8(8); I64((long)v); break;
                    case ColumnType.Bit: U8(1); U8((bool)v ? 1 : 0); break;
                    case ColumnType.Float: U8(8); Raw(BitConverter.GetBytes((double)v)); break;
                    case ColumnType.DateTime:
                        {
                            DateTime d = (DateTime)v;
                            U8(8);
                            I32((d.Date - Epoch1900).Days);
                            I32((int)Math.Round((d - d.Date).TotalMilliseconds * 3 / 10));
                            break;
                        }
                    case ColumnType.Decimal:
                        {
                            decimal d = Math.Round((decimal)v, DecimalScale);
                            decimal scaled = Math.Abs(d) * 10000m;
                            int[] bits = decimal.GetBits(decimal.Truncate(scaled));
                            U8(17);
                            U8(d < 0 ? 0 : 1);
                            I32(bits[0]); I32(bits[1]); I32(bits[2]); I32(0);
                            break;
                        }
                    case ColumnType.NVarChar: Plp(Encoding.Unicode.GetBytes((string)v)); break;
                    case ColumnType.VarBinary: Plp((byte[])v); break;
                }
            }
            return this;
        }

        private void Plp(byte[] b)
        {
            I64(b.Length);
            if (b.Length > 0)
            {
                I32(b.Length);
                Raw(b);
            }
            I32(0);
        }
    }
}
