/*
 * Encodes 16-bit mono 8 kHz samples through WaveOverFlacStream into a temporary FLAC file and
 * checks the result with the external flac tool. The file must pass flac's own test, decode back
 * to exactly the same samples, shrink silence far below its WAV size, and reject input that is not
 * a WAV with InvalidDataException. Encode builds a 44-byte PCM WAV header and the sample data in
 * memory, then feeds them to the stream in 7-byte pieces.
 */
using System;
using System.IO;
using System.Text;
using FlacBox;
using Xunit;

namespace VoiceTranslator.Tests
{
    public class FlacBoxTests
    {
        [Fact]
        public void SamplesComeBackExactly()
        {
            // Three full blocks of 4096 samples and a short last one.
            short[] silence = new short[3 * 4096 + 1000];
            // A 440 Hz sine sampled at 8000 Hz; its amplitude of 12000 stays well inside the short
            // range.
            short[] tone = new short[silence.Length];
            short[] noise = new short[silence.Length];
            Random random = new Random(1);
            for (int i = 0; i < silence.Length; i++)
            {
                tone[i] = (short)(12000 * Math.Sin(2 * Math.PI * 440 * i / 8000));
                // Random.Next excludes its upper bound, so the +1 lets 32767 be drawn and the
                // noise covers the whole short range.
                noise[i] = (short)random.Next(short.MinValue, short.MaxValue + 1);
            }
            foreach (short[] samples in new short[][] { silence, tone, noise })
            {
                string flac = Encode(samples);
                string raw = flac + ".raw";
                // The -t option makes flac test the file's integrity; Run fails the test when flac
                // exits nonzero.
                Phones.Run("flac", "-t -s " + flac);
                Phones.Run("flac", "-d -f -s --force-raw-format --endian=little --sign=signed -o " + raw + " " + flac);
                byte[] bytes = File.ReadAllBytes(raw);
                // The file is decoded as raw little-endian signed 16-bit data, so Buffer.BlockCopy
                // turns each byte pair straight into one short on a little-endian host.
                short[] decoded = new short[bytes.Length / 2];
                Buffer.BlockCopy(bytes, 0, decoded, 0, bytes.Length);
                Assert.Equal(samples, decoded);
                File.Delete(flac);
                File.Delete(raw);
            }
        }

        [Fact]
        public void SilenceIsFarSmallerThanItsWav()
        {
            short[] silence = new short[5 * 8000];
            string flac = Encode(silence);
            // A WAV of these samples would be 44 header bytes plus 2 per sample: 44 + 80000 =
            // 80044, so the FLAC must be under 8004.4 bytes.
            Assert.True(new FileInfo(flac).Length * 10 < 44 + 2 * silence.Length);
            File.Delete(flac);
        }

        [Fact]
        public void InputThatIsNotAWavIsRefused()
        {
            byte[] text = Encoding.ASCII.GetBytes("This is plain text, not a RIFF/WAVE stream.");
            Assert.Throws<InvalidDataException>(delegate
            {
                using (Stream stream = new WaveOverFlacStream(new MemoryStream(), WaveOverFlacStreamMode.Encode))
                    stream.Write(text, 0, text.Length);
            });
        }

        static string Encode(short[] samples)
        {
            MemoryStream wav = new MemoryStream();
            BinaryWriter w = new BinaryWriter(wav);
            w.Write(Encoding.ASCII.GetBytes("RIFF"));
            // The RIFF size counts everything after its own field: the 36 remaining header bytes
            // plus the 2 bytes of each sample.
            w.Write(36 + 2 * samples.Length);
            w.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
            w.Write(16);
            w.Write((short)1);
            w.Write((short)1);
            w.Write(8000);
            // Byte rate is 8000 samples per second times 2 bytes, and the next two fields are a
            // block align of 2 and 16 bits per sample.
            w.Write(16000);
            w.Write((short)2);
            w.Write((short)16);
            w.Write(Encoding.ASCII.GetBytes("data"));
            w.Write(2 * samples.Length);
            foreach (short sample in samples)
                w.Write(sample);
            byte[] bytes = wav.ToArray();
            string path = Path.GetTempFileName() + ".flac";
            // Odd-sized writes split the header and the samples.
            using (Stream stream = new WaveOverFlacStream(File.Create(path), WaveOverFlacStreamMode.Encode))
            {
                // Because 7 does not divide 44, one write carries both the last header bytes and
                // the first sample bytes, and many samples are split across two writes.
                for (int i = 0; i < bytes.Length; i += 7)
                    stream.Write(bytes, i, Math.Min(7, bytes.Length - i));
            }
            return path;
        }
    }
}
