using System.IO;

namespace FlacBox
{
    /// <summary>
    /// Writes FLAC's big-endian bit fields to a stream and keeps the CRC-8 (poly 0x07) and CRC-16
    /// (poly 0x8005) of the bytes written since the last ResetCrc.
    /// </summary>
    internal sealed class FlacBitStreamWriter
    {
        private readonly Stream stream;
        private ulong buffer;
        private int bufferedBits;
        private int crc8;
        private int crc16;

        internal FlacBitStreamWriter(Stream stream)
        {
            this.stream = stream;
        }

        /// <summary>
        /// Both CRCs are only complete at a byte boundary.
        /// </summary>
        internal int Crc8
        {
            get { return crc8; }
        }

        internal int Crc16
        {
            get { return crc16; }
        }

        internal void ResetCrc()
        {
            crc8 = 0;
            crc16 = 0;
        }

        /// <summary>
        /// Writes the low bits of value, at most 56 of them, most significant first.
        /// </summary>
        internal void WriteUnsigned(long value, int bits)
        {
            buffer = (buffer << bits) | ((ulong)value & ((1UL << bits) - 1));
            bufferedBits += bits;
            while (bufferedBits >= 8)
            {
                bufferedBits -= 8;
                WriteByte((int)(buffer >> bufferedBits) & 0xFF);
            }
        }

        internal void WriteSigned(int value, int bits)
        {
            WriteUnsigned(value, bits);
        }

        /// <summary>
        /// Writes value zeros followed by a one.
        /// </summary>
        internal void WriteUnary(int value)
        {
            for (; value > 32; value -= 32)
                WriteUnsigned(0, 32);
            WriteUnsigned(1, value + 1);
        }

        /// <summary>
        /// Folds the sign into the lowest bit (0, -1, 1, -2 become 0, 1, 2, 3), then writes the
        /// quotient in unary and the low parameter bits as they are.
        /// </summary>
        internal void WriteRice(int value, int parameter)
        {
            uint folded = (uint)((value << 1) ^ (value >> 31));
            WriteUnary((int)(folded >> parameter));
            WriteUnsigned(folded, parameter);
        }

        /// <summary>
        /// The frame number in FLAC's extended UTF-8 coding: 1 byte below 0x80, else a lead byte
        /// with one 1 bit per byte and continuation bytes of 6 bits each.
        /// </summary>
        internal void WriteUtf8(long value)
        {
            if (value < 0x80)
            {
                WriteUnsigned(value, 8);
                return;
            }
            int count = 2;
            while (value >= (1L << (5 * count + 1)))
                count++;
            WriteUnsigned(((0xFF00L >> count) & 0xFF) | (value >> (6 * (count - 1))), 8);
            for (int i = count - 2; i >= 0; i--)
                WriteUnsigned(0x80 | ((value >> (6 * i)) & 0x3F), 8);
        }

        internal void AlignToByte()
        {
            if (bufferedBits > 0)
                WriteUnsigned(0, 8 - bufferedBits);
        }

        private void WriteByte(int value)
        {
            stream.WriteByte((byte)value);
            crc8 ^= value;
            crc16 ^= value << 8;
            for (int i = 0; i < 8; i++)
            {
                crc8 = ((crc8 & 0x80) != 0 ? (crc8 << 1) ^ 0x07 : crc8 << 1) & 0xFF;
                crc16 = ((crc16 & 0x8000) != 0 ? (crc16 << 1) ^ 0x8005 : crc16 << 1) & 0xFFFF;
            }
        }
    }
}
