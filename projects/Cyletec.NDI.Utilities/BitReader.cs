/*
 * Reads a stream bit by bit, most significant bit first. ReadBit fetches a new byte only when the
 * position is back at 0, and ReadBits builds an integer from successive ReadBit calls, so the two
 * share one position and can be mixed.
 */
using System;
using System.IO;

namespace Cyletec.NDI.Utilities
{
    public class BitReader : IDisposable
    {
        Stream stream;
        int bit;
        byte currentByte;

        public BitReader(Stream stream)
        {
            this.stream = stream;
            this.bit = 0;
        }

        public byte? ReadBit()
        {
            if (this.bit == 0)
            {
                int data = this.stream.ReadByte();

                if (data == -1)
                {
                    return null;
                }

                this.currentByte = (byte)data;
            }

            // Position 0 takes bit 7, so for byte 0xA0 (10100000) successive calls give 1, 0, 1,
            // 0.
            byte bit = (byte)((this.currentByte >> (7 - this.bit)) & 0x1);

            if (this.bit == 7)
            {
                this.bit = 0;
            }
            else
            {
                this.bit++;
            }

            return bit;
        }

        public int? ReadBits(int bits)
        {
            if (bits > 32 || bits < 1)
            {
                throw new ArgumentOutOfRangeException();
            }

            int acc = 0;
            for (int i = 0; i < bits; i++)
            {
                var bit = this.ReadBit();
                if (!bit.HasValue)
                {
                    // At end of stream the bits read so far are returned unpadded, so asking for 5
                    // bits with 2 left yields a 2-bit value; null comes back only if no bit was
                    // read.
                    if (i > 0)
                    {
                        return acc;
                    }

                    return default(int?);
                }

                acc <<= 1;
                acc |= bit.Value;
            }

            return acc;
        }

        public void Dispose()
        {
            if (this.stream != null)
            {
                this.stream.Dispose();
            }
        }
    }
}
