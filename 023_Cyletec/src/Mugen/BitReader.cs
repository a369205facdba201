/*
 * Reads a stream one bit at a time, most significant bit first, with the current byte and a 0–7
 * bit position shared between calls. ReadBits builds an integer from successive ReadBit calls, so
 * the two methods can be mixed freely on the same reader. Disposing the reader also disposes the
 * wrapped stream.
 */
using System;
using System.IO;

namespace Cyletec.Mugen{

  public class BitReader : IDisposable {
    private Stream stream;
    private int bit;
    private byte currentByte;

    public BitReader(Stream stream) {
      this.stream = stream;
      this.bit = 0;
    }

    public byte? ReadBit() {
      // A new byte is fetched only when the position is back at 0, so each byte is read once and
      // then used for eight calls.
      if(this.bit == 0) { // next byte
        int read = this.stream.ReadByte();
        if(read == -1) {
          return null;
        }
        this.currentByte = (byte) read;
      }

      // Position 0 selects the top bit: for currentByte 0xA0 (10100000), position 0 yields 1 and
      // position 1 yields 0.
      byte bit = (byte)((this.currentByte >> (7-this.bit)) & 1);
      
      // next bit
      if(this.bit == 7) { // next byte
        this.bit = 0;
      } else {
        ++this.bit;
      }

      return bit;
    
    }

    public int? ReadBits(int bits) {
      if(bits > 32 || bits < 1) {
        throw new System.ArgumentOutOfRangeException();
      }
      int res = 0;
      for(int i = 0; i < bits; i++) {
        byte? bit = this.ReadBit();
        if(bit == null) {
          // When the stream ends after some bits were read, the partial value is returned
          // unpadded, so asking for 8 bits with 3 left returns a 3-bit value.
          if(i > 0) {
            return res;
          }
          return null;
        }
        res <<= 1;
        res |= bit.Value;
      }
      return res;
    }

    public void Dispose() {
      if(this.stream != null) {
        this.stream.Dispose();
      }
    }
  }

}
