/*
 * Decodes a compressed 16-bit sample stream into raw PCM and wraps PCM bytes in a WAV header.
 * Expand fills the output in 4096-byte blocks and passes shared input and output cursors to
 * Expand16BitFrame, so each block picks up in the input where the one before it stopped.
 * GenerateWAV copies a fixed 44-byte header template, writes size and format fields from the sound
 * header into it, and appends the sample bytes.
 */
using System;
using System.IO;

namespace Valvilio
{
    public static class WVSM
    {
        /// <summary>
        /// A new array is built on every access, so patching it in GenerateWAV never changes the
        /// template.
        /// </summary>
        static byte[] WAVHeader
        {
            get
            {
                return new byte[]
                {
                    0x52,0x49,0x46,0x46,//RIFF
                    0x00,0x00,0x00,0x00,//size+36 - filled
                    0x57,0x41,0x56,0x45,//WAVE
                    0x66,0x6D,0x74,0x20,//fmt + space
                    0x10,0x00,0x00,0x00,//16 size
                    0x01,0x00,//not compressed
                    0x02,0x00,//channels - FILLED
                    0x22,0x56,0x00,0x00,//bitrate - FILLED
                    0x88,0x58,0x01,0x00,//bitrate*(16/8)*2 - just re-use bitrate - FILLED
                    0x04,0x00,//(16/8)*2 - FILLED
                    0x10,0x00,//16 - FILLED
                    0x64,0x61,0x74,0x61,//data
                    0x00,0x00,0x00,0x00 //size -36 - FILLED
                };
            }
        }


        static unsafe void Expand16BitFrame(byte* inBuffer, byte* outBuffer, ref int inPos, ref int outPos, int outSize)
        {
            Expand16BitFrame(inBuffer, int.MaxValue, outBuffer, ref inPos, ref outPos, outSize);
        }

        /// <summary>
        /// Decodes one block. After skipping two bytes it reads a byte whose high nibble is the
        /// shift for the first sample of each pair and whose low nibble is the shift for the
        /// second. Each following signed byte is shifted left by its nibble, while -128 means the
        /// next two bytes hold the sample, and on a little-endian machine the first of them becomes
        /// the high byte. Returns false when the input runs out.
        /// </summary>
        static unsafe bool Expand16BitFrame(byte* inBuffer, int inSize, byte* outBuffer, ref int inPos, ref int outPos, int outSize)
        {
            //One of the most confusing things you'll have ever seen.
            outSize = outSize / 2; //inplace size, need pairs
            int hsize = 0; //number of 2 byte updates

            // A zero-length tail block reads no input and succeeds.
            if (outSize <= 0) {
                return true;
            }

            // At least the two skipped bytes and the shift byte must remain.
            if (inPos < 0 || inSize - inPos < 3)
            {
                return false;
            }

            inPos += 2; //skip a start offset
            byte c = inBuffer[inPos++]; //4 bit shifts, and the extra byte is encoded in these bits
            byte h = (byte)(c & 0xF);
            byte i = (byte)(c >> 4);

            while (hsize < outSize)
            {
                for (int ci = 0; ci < 2; ci++) //2 subframes
                {
                    if (inPos >= inSize)
                    {
                        return false;
                    }

                    short v = (sbyte)inBuffer[inPos++];

                    //out of range, grab the 2 bytes following
                    if (v == -128)
                    {
                        if (inSize - inPos < 2)
                        {
                            return false;
                        }
                        *((byte*)&v + 1) = inBuffer[inPos++];
                        *((byte*)&v) = inBuffer[inPos++];
                    }

                    else //2bit extra info is stored in the bit shift
                    {
                        // For example, byte 0x05 with a shift of 3 gives 40.
                        v = (short)((int)v << ((ci == 0) ? i : h));
                    }

                    *((short*)(outBuffer + outPos)) = v; //copy data
                    outPos += 2; //advance output buffer by 2 bytes

                    //handle odd sizes
                    if ((ci == 0) && (hsize + 1 == outSize))
                    {
                        return true;
                    }

                    hsize++;
                }
            }

            return true;
        }

        public static unsafe bool Expand(byte[] inBuffer, byte[] outBuffer)
        {
            int iOutPos = (int)0U;
            int iInPos = (int)0U;
            int outSize = (int)outBuffer.Length;
            fixed (byte* pInBuff = inBuffer)
            {
                fixed (byte* pOutBuff = outBuffer)
                {
                    // outSize >> 12 is the number of full 4096-byte blocks; 10000 bytes gives 2
                    // blocks and then a 1808-byte tail.
                    for (int s = 0; s < outSize >> 12; s++)
                    {
                        if (!Expand16BitFrame(pInBuff, inBuffer.Length, pOutBuff, ref iInPos, ref iOutPos, 4096))
                            return false;
                    }
                     if (!Expand16BitFrame(pInBuff, inBuffer.Length, pOutBuff, ref iInPos, ref iOutPos, outSize % 4096))
                         return false;
                }
            }
            return true;
        }

        public static unsafe byte[] GenerateWAV(JKL.CNDSoundHeader snd, byte[] buffer)
        {

            int size = buffer.Length + 36;
            // Holds bytes per frame (channels times bytes per sample), so stereo 16-bit gives 4,
            // and with snd.bitrate 44100 the derived bitrate is 176400 bytes per second.
            int bytesPerSecond = snd.channels * (snd.bitspersample / 8);
            int bitrate = snd.bitrate * bytesPerSecond;

            var headerBytes = WAVHeader;
            // Offset 4 gets the data length plus 36 and offset 40 the data length itself; offsets
            // 22, 24, 28, 32 and 34 get channels, snd.bitrate, the derived rate, the frame size
            // and bits per sample.
            fixed (byte* pHeader = &headerBytes[0])
            {
                *((int*)(pHeader + 4)) = (int)size;
                *((short*)(pHeader + 22)) = (short)snd.channels;
                *((int*)(pHeader + 24)) = (int)snd.bitrate;
                *((int*)(pHeader + 28)) = (int)bitrate;
                *((short*)(pHeader + 32)) = (short)bytesPerSecond;
                *((short*)(pHeader + 34)) = (short)snd.bitspersample;
                size -= 36;
                *((int*)(pHeader + 40)) = (int)size;
            }

            using (MemoryStream ms = new MemoryStream())
            {
                BinaryWriter bw = new BinaryWriter(ms);
                bw.Write(headerBytes);
                bw.Write(buffer);
                bw.Flush();

                var final = new byte[ms.Length];
                // GetBuffer can return a larger backing array, so only ms.Length bytes are copied.
                Array.Copy(ms.GetBuffer(), final, ms.Length);
                return final;
            }
        }
    }
}
