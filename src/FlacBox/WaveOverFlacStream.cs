/*
 * Gathers the WAV header bytes written into it until the data chunk starts, then writes STREAMINFO
 * and splits the remaining bytes into per-channel sample arrays. Write carries its state across
 * calls: header stays non-null until the data chunk is found, and sample, sampleBytes, channel and
 * blockFill keep a partly built sample and block. WriteFrame picks, for each channel, the cheapest
 * of verbatim and fixed orders 0 to 4 by estimated bits. It writes through one FlacBitStreamWriter
 * whose CRCs restart at each frame.
 */
using System;
using System.IO;
using System.Text;

namespace FlacBox
{
    /// <summary>
    /// Encodes the RIFF/WAVE PCM stream written into it as FLAC onto the base stream: STREAMINFO,
    /// then one frame of BlockSize samples per block, each channel coded on its own. Closing it
    /// writes the last, shorter block and closes the base stream.
    /// </summary>
    public class WaveOverFlacStream : Stream
    {
        private const int BlockSize = 4096;

        private Stream baseStream;
        private readonly FlacBitStreamWriter writer;
        /// <summary>
        /// Holds every byte written until ReadHeader finds the data chunk; being null marks that
        /// samples are now being taken.
        /// </summary>
        private MemoryStream header = new MemoryStream();
        private int channels;
        private int sampleRate;
        private int bitsPerSample;
        private long totalSamples;
        /// <summary>
        /// Indexed by channel, then by position in the block; allocated by WriteStreamInfo.
        /// </summary>
        private int[][] samples;
        private int blockFill;
        private int channel;
        /// <summary>
        /// sample gathers one sample's little-endian bytes and sampleBytes counts them; both carry
        /// over between Write calls, so a sample may be split across two writes.
        /// </summary>
        private int sampleBytes;
        private int sample;
        private long frameNumber;

        public WaveOverFlacStream(Stream baseStream, WaveOverFlacStreamMode mode)
        {
            if (mode != WaveOverFlacStreamMode.Encode)
                throw new NotSupportedException("Only encoding is supported.");
            this.baseStream = baseStream;
            this.writer = new FlacBitStreamWriter(baseStream);
        }

        public override bool CanRead
        {
            get { return false; }
        }

        public override bool CanSeek
        {
            get { return false; }
        }

        public override bool CanWrite
        {
            get { return true; }
        }

        public override long Length
        {
            get { throw new NotSupportedException(); }
        }

        public override long Position
        {
            get { throw new NotSupportedException(); }
            set { throw new NotSupportedException(); }
        }

        public override void Flush()
        {
            // Bits the writer holds short of a byte are not flushed, but between frames there are
            // none: each frame ends byte-aligned and STREAMINFO is a whole 42 bytes.
            baseStream.Flush();
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            throw new NotSupportedException();
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotSupportedException();
        }

        public override void SetLength(long value)
        {
            throw new NotSupportedException();
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            if (header != null)
            {
                header.Write(buffer, offset, count);
                int dataStart = ReadHeader();
                if (dataStart < 0)
                    return;
                // The header buffer already holds this call's bytes, so samples are read from it,
                // starting at the data chunk's body, which also covers bytes that arrived in
                // earlier calls.
                buffer = header.ToArray();
                offset = dataStart;
                count = buffer.Length - dataStart;
                header = null;
                // STREAMINFO must come before every frame, and this call also allocates samples
                // before the loop fills them.
                WriteStreamInfo();
            }
            int bytesPerSample = bitsPerSample / 8;
            for (int i = offset; i < offset + count; i++)
            {
                // Samples are little-endian; 8-bit ones are unsigned, wider ones signed.
                sample |= buffer[i] << (8 * sampleBytes);
                if (++sampleBytes < bytesPerSample)
                    continue;
                // Example at 24 bits: bytes 00 00 80 give 0x800000; shifted left by 8 and back
                // arithmetically, this becomes -8388608. At 8 bits, byte 0 gives -128.
                samples[channel][blockFill] = bitsPerSample == 8 ? sample - 128 : (sample << (32 - bitsPerSample)) >> (32 - bitsPerSample);
                sample = 0;
                sampleBytes = 0;
                if (++channel < channels)
                    continue;
                channel = 0;
                if (++blockFill == BlockSize)
                {
                    WriteFrame();
                    blockFill = 0;
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && baseStream != null)
            {
                Stream stream = baseStream;
                // Cleared first, so a second Dispose does nothing; the using block closes the base
                // stream even when the check below throws.
                baseStream = null;
                using (stream)
                {
                    if (header != null)
                        throw new InvalidDataException("The input ended before the WAV data chunk.");
                    if (blockFill > 0)
                    {
                        // Shortened so that WriteFrame, which takes the block length from
                        // samples[0].Length, codes only the samples that were filled.
                        for (int i = 0; i < channels; i++)
                            Array.Resize(ref samples[i], blockFill);
                        WriteFrame();
                    }
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Returns where the samples start in the header bytes, or -1 while more bytes are needed.
        /// </summary>
        private int ReadHeader()
        {
            // GetBuffer can be longer than what was written, so only the first header.Length bytes
            // are parsed.
            byte[] bytes = header.GetBuffer();
            int length = (int)header.Length;
            if (length < 12)
                return -1;
            if (Encoding.ASCII.GetString(bytes, 0, 4) != "RIFF" || Encoding.ASCII.GetString(bytes, 8, 4) != "WAVE")
                throw new InvalidDataException("The input is not a RIFF/WAVE stream.");
            int position = 12;
            while (position + 8 <= length)
            {
                string id = Encoding.ASCII.GetString(bytes, position, 4);
                int size = BitConverter.ToInt32(bytes, position + 4);
                position += 8;
                if (id == "data")
                {
                    if (channels == 0)
                        throw new InvalidDataException("The WAV data chunk comes before the fmt chunk.");
                    // Example: 16-bit stereo with a data size of 176400 gives 176400 / 4 = 44100
                    // samples per channel; the uint cast reads a size with its top bit set as
                    // positive.
                    totalSamples = (uint)size / (channels * bitsPerSample / 8);
                    return position;
                }
                // A chunk other than data that is not yet complete leaves the header waiting for
                // more bytes.
                if (position + size > length)
                    return -1;
                if (id == "fmt ")
                {
                    channels = BitConverter.ToInt16(bytes, position + 2);
                    sampleRate = BitConverter.ToInt32(bytes, position + 4);
                    bitsPerSample = BitConverter.ToInt16(bytes, position + 14);
                    if (BitConverter.ToInt16(bytes, position) != 1 || (bitsPerSample != 8 && bitsPerSample != 16 && bitsPerSample != 24))
                        throw new InvalidDataException("Only 8, 16 and 24-bit PCM WAV is supported.");
                }
                // Chunks are padded to an even size, so a size of 3 skips 4 bytes.
                position += size + (size & 1);
            }
            return -1;
        }

        private void WriteStreamInfo()
        {
            samples = new int[channels][];
            for (int i = 0; i < channels; i++)
                samples[i] = new int[BlockSize];
            writer.WriteUnsigned(0x664C6143, 32); // "fLaC"
            writer.WriteUnsigned(0x80 | (int)FlacMetadataBlockType.Streaminfo, 8); // the last metadata block
            // The body that follows is 34 bytes: 16+16+24+24+20+3+5+36+128 bits.
            writer.WriteUnsigned(34, 24);
            writer.WriteUnsigned(BlockSize, 16);
            writer.WriteUnsigned(BlockSize, 16);
            writer.WriteUnsigned(0, 48); // minimum and maximum frame size unknown
            writer.WriteUnsigned(sampleRate, 20);
            writer.WriteUnsigned(channels - 1, 3);
            writer.WriteUnsigned(bitsPerSample - 1, 5);
            writer.WriteUnsigned(totalSamples, 36);
            for (int i = 0; i < 4; i++)
                writer.WriteUnsigned(0, 32); // no MD5
        }

        private void WriteFrame()
        {
            // The CRCs restart here, so Crc8 below covers the header from the sync code, and Crc16
            // at the end covers the whole frame, including the CRC-8 byte.
            writer.ResetCrc();
            writer.WriteUnsigned(0xFFF8, 16); // sync code, fixed block size
            writer.WriteUnsigned(0x70, 8); // block size in 16 bits after the frame number, sample rate from STREAMINFO
            writer.WriteUnsigned((channels - 1) << 4, 8); // independent channels, sample size from STREAMINFO
            writer.WriteUtf8(frameNumber++);
            // Block size minus one: 4095 for a full block, and less for the last block resized in
            // Dispose.
            writer.WriteUnsigned(samples[0].Length - 1, 16);
            writer.WriteUnsigned(writer.Crc8, 8);
            for (int i = 0; i < channels; i++)
            {
                int[] data = samples[i];
                FlacMethod best = new FlacVerbatimMethod(bitsPerSample, data.Length);
                // order < data.Length keeps the warm-up samples inside the block, so a 3-sample
                // last block tries only orders 0 to 2.
                for (int order = 0; order <= 4 && order < data.Length; order++)
                {
                    IPredictor predictor = PredictorFactory.CreateFixedPredictor(order, data);
                    int[] residual = new int[data.Length - order];
                    for (int j = order; j < data.Length; j++)
                        residual[j - order] = predictor.Next(data[j]);
                    FlacMethod method = new FlacFixedMethod(bitsPerSample, order, new FlacResidualCoefficeints(residual, order));
                    if (method.EstimatedSize < best.EstimatedSize)
                        best = method;
                }
                // Shifting by one puts the 6-bit type code above the wasted-bits flag and leaves
                // the top bit zero.
                writer.WriteUnsigned(best.SubframeTypeCode << 1, 8); // zero bit, type, no wasted bits
                best.WriteData(writer, bitsPerSample, data);
            }
            writer.AlignToByte();
            writer.WriteUnsigned(writer.Crc16, 16);
        }
    }
}
