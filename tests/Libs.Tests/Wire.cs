/*
 * Builds terminal message bytes in call order. The header is one type byte, the 4-byte posNo, a
 * constant byte 1 and the 8-byte current Ticks. Payload fields follow through chained calls that
 * each return this. Numbers come from BitConverter, so they use the machine's byte order.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Libs;

namespace Libs.Tests
{
    /// <summary>Builds terminal messages byte by byte: header, then payload fields.</summary>
    public class Wire
    {
        private readonly List<byte> bytes = new List<byte>();

        public Wire(GCMsgType type, int posNo)
        {
            bytes.Add((byte)type);
            Int(posNo);
            bytes.Add(1);
            bytes.AddRange(BitConverter.GetBytes(DateTime.Now.Ticks));
        }

        public Wire Int(int v) { bytes.AddRange(BitConverter.GetBytes(v)); return this; }
        public Wire Float(float v) { bytes.AddRange(BitConverter.GetBytes(v)); return this; }
        public Wire Double(double v) { bytes.AddRange(BitConverter.GetBytes(v)); return this; }
        public Wire Long(long v) { bytes.AddRange(BitConverter.GetBytes(v)); return this; }
        public Wire Bytes(params byte[] v) { bytes.AddRange(v); return this; }

        /// <summary>A NUL-padded text field of the given width.</summary>
        public Wire Text(string s, int width)
        {
            // Shorter text leaves zero bytes in the rest of the field. Text whose bytes exceed
            // width makes CopyTo throw. The bytes depend on the platform's Encoding.Default.
            byte[] field = new byte[width];
            Encoding.Default.GetBytes(s).CopyTo(field, 0);
            bytes.AddRange(field);
            return this;
        }

        public byte[] ToArray() { return bytes.ToArray(); }
    }
}
