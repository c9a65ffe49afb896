// Stand-in for the phone's devices: the bridge through which the host feeds the microphone, the GPS, the camera key and the music player.
using System;
using System.IO;
using System.Device.Location;
using Microsoft.Devices;
using Microsoft.Xna.Framework.Audio;

namespace WindowsPhone
{
    public static class Devices
    {
        public static bool MusicPlaying;
        public static string AppFolder = AppContext.BaseDirectory;

        public static void FeedMicrophone(string wavPath)
        {
            using (Stream stream = File.OpenRead(wavPath))
            {
                Microphone.Default.Feed(ReadWav(stream));
            }
        }

        public static void ReportPosition(double latitude, double longitude)
        {
            GeoCoordinateWatcher.Report(new GeoCoordinate(latitude, longitude));
        }

        public static void PressShutter()
        {
            CameraButtons.RaisePressed();
        }

        public static void ReleaseShutter()
        {
            CameraButtons.RaiseReleased();
        }

        internal static string AppFile(string path)
        {
            return Path.Combine(AppFolder, path.TrimStart('/'));
        }

        // The samples of a PCM WAV: the bytes of its data chunk.
        internal static byte[] ReadWav(Stream stream)
        {
            BinaryReader reader = new BinaryReader(stream);
            reader.ReadBytes(12);
            while (true)
            {
                string id = new string(reader.ReadChars(4));
                int size = reader.ReadInt32();
                if (id == "data")
                {
                    return reader.ReadBytes(size);
                }
                reader.ReadBytes(size + (size & 1));
            }
        }
    }
}
