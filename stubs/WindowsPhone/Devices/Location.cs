// Stand-in for the phone's location service (System.Device.Location): positions come from the host.
using System;
using System.Collections.Generic;
using System.Threading;

namespace System.Device.Location
{
    public class GeoCoordinate
    {
        /// <summary>
        /// The constructor takes any latitude and longitude here. System.Device.Location's
        /// GeoCoordinate throws ArgumentOutOfRangeException for a latitude outside -90 to 90 or a
        /// longitude outside -180 to 180.
        /// </summary>
        public GeoCoordinate(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }

    public class GeoPosition<T>
    {
        public GeoPosition(DateTimeOffset timestamp, T location)
        {
            Timestamp = timestamp;
            Location = location;
        }

        public DateTimeOffset Timestamp { get; set; }
        public T Location { get; set; }
    }

    public class GeoPositionChangedEventArgs<T> : EventArgs
    {
        public GeoPositionChangedEventArgs(GeoPosition<T> position)
        {
            Position = position;
        }

        public GeoPosition<T> Position { get; private set; }
    }

    public class GeoCoordinateWatcher
    {
        private static readonly List<GeoCoordinateWatcher> Started = new List<GeoCoordinateWatcher>();

        private readonly SynchronizationContext _context = SynchronizationContext.Current;

        public event EventHandler<GeoPositionChangedEventArgs<GeoCoordinate>> PositionChanged;

        public void Start()
        {
            lock (Started)
            {
                Started.Remove(this);
                Started.Add(this);
            }
        }

        public void Stop()
        {
            lock (Started)
            {
                Started.Remove(this);
            }
        }

        // Raises PositionChanged on every started watcher, on the thread that created it.
        internal static void Report(GeoCoordinate location)
        {
            GeoPosition<GeoCoordinate> position = new GeoPosition<GeoCoordinate>(DateTimeOffset.Now, location);
            GeoCoordinateWatcher[] watchers;
            lock (Started)
            {
                watchers = Started.ToArray();
            }
            foreach (GeoCoordinateWatcher watcher in watchers)
            {
                if (watcher._context != null)
                {
                    watcher._context.Post(state => watcher.Raise(position), null);
                }
                else
                {
                    watcher.Raise(position);
                }
            }
        }

        private void Raise(GeoPosition<GeoCoordinate> position)
        {
            lock (Started)
            {
                if (!Started.Contains(this))
                {
                    return;
                }
            }
            if (PositionChanged != null)
            {
                PositionChanged(this, new GeoPositionChangedEventArgs<GeoCoordinate>(position));
            }
        }
    }
}
