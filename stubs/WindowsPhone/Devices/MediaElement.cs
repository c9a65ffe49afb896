// Stand-in for Silverlight's MediaElement and VideoBrush: the media is fetched over HTTP and its playback reported to the host.
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.Devices;

namespace System.Windows.Controls
{
    public class MediaElement : FrameworkElement
    {
        private static readonly HttpClient Client = new HttpClient();

        private Uri _source;
        private int _fetch;
        private int _play;
        private bool _opened;
        private bool _playPending;
        private int _length;

        public MediaElement()
        {
            AutoPlay = true;
            Volume = 0.5;
        }

        public event RoutedEventHandler MediaOpened;
        public event RoutedEventHandler MediaEnded;
        public event EventHandler<ExceptionRoutedEventArgs> MediaFailed;

        public bool AutoPlay { get; set; }
        public bool IsMuted { get; set; }
        public double Volume { get; set; }

        // Setting it abandons the previous fetch and starts a new one off the UI thread.
        public Uri Source
        {
            get
            {
                return _source;
            }
            set
            {
                _source = value;
                _fetch++;
                _play++;
                _opened = false;
                _playPending = false;
                if (value != null)
                {
                    int fetch = _fetch;
                    Task.Run(() => Fetch(value, fetch));
                }
            }
        }

        public void Play()
        {
            if (!_opened)
            {
                _playPending = true;
                return;
            }
            _playPending = false;
            int play = ++_play;
            WindowsPhone.Phone.Report("MediaElement plays " + _source.OriginalString + " (" + _length + " bytes, " + (IsMuted ? "muted" : "not muted") + ")");
            // MediaEnded comes on the next dispatcher turn here, with no time spent playing. In
            // Silverlight it comes after the media has played through.
            Dispatcher.BeginInvoke(() =>
            {
                if (play == _play && MediaEnded != null)
                {
                    MediaEnded(this, new RoutedEventArgs { OriginalSource = this });
                }
            });
        }

        public void Stop()
        {
            _playPending = false;
            _play++;
        }

        private async Task Fetch(Uri uri, int fetch)
        {
            byte[] data = null;
            Exception error = null;
            try
            {
                using (HttpResponseMessage response = await Client.GetAsync(uri))
                {
                    response.EnsureSuccessStatusCode();
                    data = await response.Content.ReadAsByteArrayAsync();
                }
            }
            catch (Exception e)
            {
                error = e;
            }
            Dispatcher.BeginInvoke(() => Opened(fetch, data, error));
        }

        private void Opened(int fetch, byte[] data, Exception error)
        {
            if (fetch != _fetch)
            {
                return;
            }
            if (error != null)
            {
                if (MediaFailed != null)
                {
                    MediaFailed(this, new ExceptionRoutedEventArgs { ErrorException = error, OriginalSource = this });
                }
                return;
            }
            _opened = true;
            _length = data.Length;
            _playPending = _playPending || AutoPlay;
            if (MediaOpened != null)
            {
                MediaOpened(this, new RoutedEventArgs { OriginalSource = this });
            }
            if (fetch == _fetch && _playPending)
            {
                Play();
            }
        }
    }
}

namespace System.Windows.Media
{
    public class VideoBrush : Brush
    {
        public string SourceName { get; set; }

        public void SetSource(System.Windows.Controls.MediaElement source)
        {
            SourceName = source.Name;
        }

        public void SetSource(PhotoCamera source)
        {
            // The camera is dropped here and SourceName is left null. Silverlight's VideoBrush
            // shows the camera's preview instead.
            SourceName = null;
        }
    }
}
