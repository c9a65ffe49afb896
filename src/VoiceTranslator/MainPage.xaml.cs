/*
 * Runs a voice translator page that records speech, turns it into text, translates it and plays
 * the result aloud. Pressing the record button or camera shutter key fills a memory stream from
 * the microphone. Releasing it writes the audio as FLAC to isolated storage on a worker thread,
 * then posts it to a speech-recognition endpoint through chained async callbacks. The recognised
 * text goes to a translation page fetched by the shared WebClient, and the answer is split into
 * chunks that the media element plays one after another. The _workingNow flag, set through
 * UpdateRecordButton, marks a job in progress, and each callback checks it so that a cancel press
 * stops the chain. A 33 ms timer pumps the XNA dispatcher, stops recording when no press is held
 * and rotates an advertising image.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Microsoft.Xna.Framework.Audio;
using System.IO;
using System.IO.IsolatedStorage;
using System.Text;
using System.Windows.Threading;
using Microsoft.Xna.Framework.Media;
using System.Text.RegularExpressions;
using Microsoft.Advertising.Mobile.UI;
using Microsoft.Phone.Tasks;
using Microsoft.Xna.Framework;
using System.Windows.Media.Imaging;
using System.Device.Location;

namespace VoiceTranslator
{
    public partial class MainPage : PhoneApplicationPage
    {
        /// <summary>
        /// Created only when the shutter-button setting is on, and disposed when the page is left.
        /// </summary>
        private Microsoft.Devices.PhotoCamera _photoCam;
        private static IsolatedStorageFile _isf = IsolatedStorageFile.GetUserStoreForApplication();

        /// <summary>
        /// Holds one microphone buffer. It is resized on each recording start to the byte size of
        /// 500 ms of audio, and both BufferReady and the waveform preview read it.
        /// </summary>
        static byte[] _buffer;
        /// <summary>
        /// Collects every raw 16-bit PCM byte of the current recording. It is replaced at each
        /// recording start and read by IsSilent and WriteFlac.
        /// </summary>
        MemoryStream _memStream;

        /// <summary>
        /// True while a speech, translation or playback job is running. Async callbacks and the
        /// download handler drop their results once it is false.
        /// </summary>
        bool _workingNow;
        SoundEffect _startRecording;
        SoundEffect _stopRecording;
        /// <summary>
        /// Set only when this page paused the user's music, so it resumes only music it stopped
        /// itself.
        /// </summary>
        bool _musicPaused;

        string _srcLangID;
        string _dstLangID;

        /// <summary>
        /// Holds the remaining chunks of the translated text. MediaEnded dequeues the next chunk
        /// until the queue is empty.
        /// </summary>
        Queue<string> _speakingText;

        HttpWebRequest _webRequest;
        DateTime _startRecTime;
        /// <summary>
        /// Keeps the last speech URI, so the replay button still works after the media element's
        /// source has been cleared.
        /// </summary>
        Uri _savedSource;
        /// <summary>
        /// Counts timer ticks between advertising checks.
        /// </summary>
        int _adCount;
        GeoCoordinateWatcher _geoCoordWatcher;
        /// <summary>
        /// True while the hardware shutter key is held. It stands in for the on-screen button's
        /// pressed state.
        /// </summary>
        bool _isRecordingStarted;

        public MainPage()
        {
            // Fields declared further down (_microphone, _webClient, _settings) are initialised
            // before this constructor body runs, so they can be used below.
            InitializeComponent();
            
            // GPS/location initialization
            _geoCoordWatcher = new GeoCoordinateWatcher();
            // Stopped again in gcw_PositionChanged after the first fix, so only one position is
            // used.
            _geoCoordWatcher.Start();
            _geoCoordWatcher.PositionChanged += new EventHandler<GeoPositionChangedEventArgs<GeoCoordinate>>(gcw_PositionChanged);

            BuildApplicationBar();

            // Ticks about 30 times a second. XNA audio and MediaPlayer on this platform need
            // FrameworkDispatcher.Update to be called regularly.
            DispatcherTimer dt = new DispatcherTimer();
            dt.Interval = TimeSpan.FromMilliseconds(33);
            dt.Tick += new EventHandler(dt_Tick);
            dt.Start();

            fromLanguage.DataContext = _settings.FromLanguage;
            toLanguage.DataContext = _settings.ToLanguage;

            // Groups the language list by each language's FirstChar so the list can show one
            // header per group.
            langList.ItemsSource = (from n in (from lang in AppSettings.LangSource group lang by lang.FirstChar)
                                    select new GroupingLayer<string, Language>(n));

            _microphone.BufferReady += new EventHandler<EventArgs>(microphone_BufferReady);
            _webClient.DownloadStringCompleted += new DownloadStringCompletedEventHandler(webClient_DownloadStringCompleted);

            using (Stream stream = TitleContainer.OpenStream("sounds/rec_start.wav"))
                _startRecording = SoundEffect.FromStream(stream);

            using (Stream stream = TitleContainer.OpenStream("sounds/rec_stop.wav"))
                _stopRecording = SoundEffect.FromStream(stream);

            // The saved URI of the last spoken translation is restored so the replay button is
            // enabled at startup.
            if (_settings.MediaElementSource != "")
                _savedSource = new Uri(_settings.MediaElementSource);

            SoundEffect.MasterVolume = 1;

            // The mute icons follow the media element's current IsMuted state; muteButton_Click
            // swaps them the same way.
            muteButton.Image = new BitmapImage(new Uri(mediaElement1.IsMuted ? "icons/MB_0015_sound_mute.png" : "icons/MB_0015_sound.png", UriKind.RelativeOrAbsolute));
            muteButton.PressedImage = new BitmapImage(new Uri(mediaElement1.IsMuted ? "icons/MB_0015_sound_mute_inv.png" : "icons/MB_0015_sound_inv.png", UriKind.RelativeOrAbsolute));
        }

        /// <summary>
        /// Builds the application bar in code. The button order matters: dt_Tick reaches the replay
        /// button by index 2, after swap and translate.
        /// </summary>
        private void BuildApplicationBar()
        {
            // Set the page's ApplicationBar to a new instance of ApplicationBar.
            this.ApplicationBar = new ApplicationBar();
            ApplicationBar.IsVisible = true;
            ApplicationBar.Opacity = 1.0;
            ApplicationBar.IsMenuEnabled = true;

            ApplicationBarMenuItem menuItem = new ApplicationBarMenuItem("固定当前语言");

            menuItem.Click += new EventHandler(appBarMenuItem_Click);
            ApplicationBar.MenuItems.Add(menuItem);


            ApplicationBarIconButton swapButton = new ApplicationBarIconButton(new Uri("/icons/appbar.refresh.rest.png", UriKind.Relative));
            swapButton.Text = "互换";
            swapButton.Click += new EventHandler(SwapButton_Click);
            ApplicationBar.Buttons.Add(swapButton);

            ApplicationBarIconButton translateButton = new ApplicationBarIconButton(new Uri("/icons/appbar.translate.png", UriKind.Relative));
            translateButton.Text = "翻译";
            translateButton.Click += new EventHandler(TranslateButton_Click);
            ApplicationBar.Buttons.Add(translateButton);

            ApplicationBarIconButton playAgainButton = new ApplicationBarIconButton(new Uri("/icons/appbar.sound.lips.png", UriKind.Relative));
            playAgainButton.Text = "再次听取";
            playAgainButton.Click += new EventHandler(PlayAgainButton_Click);
            ApplicationBar.Buttons.Add(playAgainButton);

            ApplicationBarIconButton settingsButton = new ApplicationBarIconButton(new Uri("/icons/appbar.feature.settings.rest.png", UriKind.Relative));
            settingsButton.Text = "设置";
            settingsButton.Click += new EventHandler(SettingsButton_Click);
            ApplicationBar.Buttons.Add(settingsButton);
        }

        /// <summary>
        /// Hides or shows the on-screen record button to match the shutter-button setting, and
        /// shifts the text boxes by 70 pixels to fill or free its space. Each branch runs only when
        /// the visibility differs from the setting, so calling it on every navigation does not
        /// shift the layout twice.
        /// </summary>
        private void ReArrangeControls()
        {
            if (recordButton.Visibility == Visibility.Visible && _settings.ShutterButtonSetting == true)
            {
                recordButton.Visibility = Visibility.Collapsed;
                recText.Height += 70;
                textBlock4.Margin = new Thickness(textBlock4.Margin.Left, textBlock4.Margin.Top + 70, textBlock4.Margin.Right, textBlock4.Margin.Bottom + 70);
                transText.Height += 70;
                transText.Margin = new Thickness(transText.Margin.Left, transText.Margin.Top + 70, transText.Margin.Right, transText.Margin.Bottom);
            }
            else if (recordButton.Visibility == Visibility.Collapsed && _settings.ShutterButtonSetting == false)
            {
                recordButton.Visibility = Visibility.Visible;
                recText.Height -= 70;
                textBlock4.Margin = new Thickness(textBlock4.Margin.Left, textBlock4.Margin.Top - 70, textBlock4.Margin.Right, textBlock4.Margin.Bottom - 70);
                transText.Height -= 70;
                transText.Margin = new Thickness(transText.Margin.Left, transText.Margin.Top - 70, transText.Margin.Right, transText.Margin.Bottom);
            }
        }

        /// <summary>
        /// Runs before each display of the page: it applies the layout, hooks the camera when the
        /// shutter setting is on, and on a fresh navigation reads the language pair passed in the
        /// URI of a pinned tile.
        /// </summary>
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            ReArrangeControls();

            if (_settings.ShutterButtonSetting)
            {
                _photoCam = new Microsoft.Devices.PhotoCamera();
                // The viewfinder brush shows the camera preview; Speak and the replay paths point
                // it at the media element instead.
                viewfinderBrush.SetSource(_photoCam);

                Microsoft.Devices.CameraButtons.ShutterKeyPressed += OnButtonFullPress;
                Microsoft.Devices.CameraButtons.ShutterKeyReleased += OnButtonRelease;
            }

            // arguments from live tiles
            if (e.NavigationMode == NavigationMode.New)
            {
                // A missing srcLang or dstLang key, or a code not found in LangSource, throws and
                // is ignored, so a normal launch keeps the saved languages. If only dstLang fails,
                // the source index has already been changed.
                try
                {
                    _settings.SrcLangIndexSetting = GetLangIndex(NavigationContext.QueryString["srcLang"]);
                    _settings.DstLangIndexSetting = GetLangIndex(NavigationContext.QueryString["dstLang"]);
                    fromLanguage.DataContext = _settings.FromLanguage;
                    toLanguage.DataContext = _settings.ToLanguage;
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Releases the camera and unhooks the shutter handlers, so a later OnNavigatedTo does not
        /// add the handlers twice.
        /// </summary>
        protected override void OnNavigatingFrom(NavigatingCancelEventArgs e)
        {
            if (_photoCam != null)
                _photoCam.Dispose();

            Microsoft.Devices.CameraButtons.ShutterKeyPressed -= OnButtonFullPress;
            Microsoft.Devices.CameraButtons.ShutterKeyReleased -= OnButtonRelease;
        }

        /// <summary>
        /// The shutter key reuses the touch handlers. The flag is set first so that
        /// IsRecordingStarted is already true when the next timer tick checks it.
        /// </summary>
        void OnButtonFullPress(object sender, EventArgs e)
        {
            _isRecordingStarted = true;
            recordButton_MouseLeftButtonDown(sender, null);
        }

        void OnButtonRelease(object sender, EventArgs e)
        {
            _isRecordingStarted = false;
            recordButton_MouseLeftButtonUp(sender, null);
        }

        /// <summary>
        /// True while either the on-screen button is pressed or the shutter key is held.
        /// </summary>
        private bool IsRecordingStarted
        {
            get { return recordButton.IsPressed || _isRecordingStarted; }
        }

        /// <summary>
        /// Each tick pumps the XNA dispatcher, ends a recording whose press has been released, and
        /// enables the replay button only when there is a current or saved speech source.
        /// </summary>
        void dt_Tick(object sender, EventArgs e)
        {
            try
            {
                FrameworkDispatcher.Update();
            }
            catch
            {
            }
            // Stops a recording even when the release happened outside the button and the
            // button-up event was never raised.
            if (_microphone.State == MicrophoneState.Started && !IsRecordingStarted)
            {
                recordButton_MouseLeftButtonUp(this, null);
            }

            (ApplicationBar.Buttons[2] as ApplicationBarIconButton).IsEnabled = mediaElement1.Source != null || _savedSource != null;

            // With 33 ms ticks, 901 ticks pass between checks, which is about 30 seconds.
            if (_adCount++ > 900) 
            {
                _adCount = 0;
                ShowAdvertising();
            }
        }

        /// <summary>
        /// Switches the page between idle and busy. Passing false marks a job in progress and turns
        /// the record button into a cancel button; passing true clears the flag, restores the
        /// microphone icon and hides the wait indicator.
        /// </summary>
        private void UpdateRecordButton(bool RecEnabled)
        {
            lock (myLock)
            {
                _workingNow = !RecEnabled;

                recordButton.Content = RecEnabled ? "点击并按住说话" : "     点击可取消";
                recordButton.Image = new BitmapImage(new Uri(RecEnabled ? "icons/mic.png" : "icons/appbar.cancel.rest.png", UriKind.Relative));
                recordButton.PressedImage = new BitmapImage(new Uri(RecEnabled ? "icons/mic.png" : "icons/appbar.cancel.rest.png", UriKind.Relative));
                if (RecEnabled)
                    waitIndicator1.Hide();
            }
        }

        /// <summary>
        /// Enter in the source text box starts a translation of the typed text.
        /// </summary>
        private void recText_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Enter)
            {
                TranslateButton_Click(this, null);
            }
        }

        /// <summary>
        /// The microphone is shared by the whole app; its State decides whether a press starts or
        /// stops recording.
        /// </summary>
        readonly Microphone _microphone = Microphone.Default;
        readonly WebClient _webClient = new WebClient();
        readonly object myLock = new object();
        /// <summary>
        /// Stays true until the first Speak call, so MediaOpened can stop media that opens before
        /// anything has been spoken.
        /// </summary>
        bool _startup = true;
        AppSettings _settings = new AppSettings();
        Random _rnd = new Random(DateTime.Now.Second);

        /// <summary>
        /// Runs each time the microphone fills a 500 ms buffer. It appends the buffer to the
        /// recording and, while the indicator is visible, passes it a thinned copy for the
        /// waveform.
        /// </summary>
        private void microphone_BufferReady(object sender, EventArgs e)
        {
            _microphone.GetData(_buffer);
            _memStream.Write(_buffer, 0, _buffer.Length);

            if (waitIndicator1.Visibility == Visibility.Visible)
            {
                // Keeps one 16-bit sample per 40 bytes. For example, a 16000-byte buffer gives 400
                // samples, or 800 bytes, for the waveform.
                byte[] temp = new byte[_buffer.Length / 40 * 2];
                int j = 0;
                for (int i = 0; j < temp.Length; i+=40)
                {
                    temp[j] = _buffer[i];
                    temp[j + 1] = _buffer[i + 1]; 
                    j += 2;
                }
                waitIndicator1.UpdateWaveform(ref temp);
            }
        }

        /// <summary>
        /// Works as a toggle. While a job runs, the press cancels the web request, the download and
        /// playback. When idle and the microphone is stopped, it checks the network, prepares a
        /// fresh buffer and stream, and starts recording.
        /// </summary>
        private void recordButton_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (_workingNow)
            {
                try
                {
                    if (_webRequest != null)
                        _webRequest.Abort();
                    if(_webClient != null)
                        _webClient.CancelAsync();
                    mediaElement1.Stop();
                    mediaElement1.Source = null;
                }
                catch
                {
                }
                UpdateRecordButton(true);
            }
            else if (_microphone.State == MicrophoneState.Stopped)
            {
                // Recording is refused without a network, since every later step needs one.
                if (!System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable())
                {
                    MessageBox.Show("\r\nVoiceTranslator+需要网络接入...\r\n\r\n请打开WiFi或蜂窝连接!", "警告", MessageBoxButton.OK);
                    return;
                }

                // The language codes are fixed here, so later changes to the language choice do
                // not affect this recording's request.
                _srcLangID = GetLangID(_settings.SrcLangIndexSetting);
                _dstLangID = GetLangID(_settings.DstLangIndexSetting);

                _microphone.BufferDuration = TimeSpan.FromMilliseconds(500);
                // GetSampleSizeInBytes converts the 500 ms buffer duration into bytes for the
                // current sample rate.
                _buffer = new byte[_microphone.GetSampleSizeInBytes(_microphone.BufferDuration)];
                if(_memStream != null)
                {
                    _memStream.Dispose();
                    _memStream = null;
                }
                _memStream = new MemoryStream();
                _musicPaused = false;
                FrameworkDispatcher.Update();
                // The user's music is paused only when it is playing outside this app and the
                // pause-music setting is on.
                if (!MediaPlayer.GameHasControl && _settings.PauseMusicSetting)
                {
                    MediaPlayer.Pause();
                    _musicPaused = true;
                }
                // Dividing by 300 scales the volume setting. For example, a setting of 150 plays
                // the start sound at 0.5.
                if (_settings.SoundEffectSetting)
                    _startRecording.Play((float)_settings.VolumeSetting / 300, 0f, 0f);
                waitIndicator1.Show("录制中...", false);
                // Microphone.Start is queued on the dispatcher, so it runs after the current
                // handler returns and after the start sound has been started.
                base.Dispatcher.BeginInvoke(
                    delegate
                    {
                        _microphone.Start();
                    }
                );

                _startRecTime = DateTime.Now;
            }
        }

        /// <summary>
        /// Stops recording and, when the recording is worth sending, starts conversion and
        /// recognition on a background worker. Otherwise it just hides the indicator.
        /// </summary>
        private void recordButton_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (_microphone.State == MicrophoneState.Started)
            {
                _microphone.Stop();
                if (_musicPaused)
                {
                    FrameworkDispatcher.Update();
                    MediaPlayer.Resume();
                }
                if (_settings.SoundEffectSetting)
                    _stopRecording.Play((float)_settings.VolumeSetting / 300, 0f, 0f);

                // A recording is sent only if it holds data, lasted at least one second and is not
                // judged silent by IsSilent.
                if (_memStream.Length > 0 && DateTime.Now.Subtract(_startRecTime).TotalSeconds >= 1 && !IsSilent(_memStream))
                {
                    // Marks the job as running before the worker starts; the async callbacks check
                    // this flag before they do anything.
                    UpdateRecordButton(false);
                    waitIndicator1.Hide();
                    waitIndicator1.Show("正在将语音转换为文本...", true);
                    BackgroundWorker worker = new BackgroundWorker();
                    worker.DoWork +=
                    delegate
                    {
                        WriteFlac();
                        SpeechToText();
                    };
                    worker.RunWorkerAsync();
                }
                else
                {
                    waitIndicator1.Hide();
                }
            }
        }


        /// <summary>
        /// Builds a WAV image from the recording and encodes it into the temp.flac file in isolated
        /// storage. BeginRequest later reads that file back.
        /// </summary>
        private void WriteFlac()
        {
            MemoryStream outStr = new MemoryStream();
            // The header declares half the microphone rate, because the loop below keeps only
            // every other sample.
            WriteWavHeader(outStr, _microphone.SampleRate / 2);

            // Skips the first 5000 bytes of the recording; IsSilent starts at the same offset.
            if (_memStream.Length > 5000)
                _memStream.Seek(5000, SeekOrigin.Begin);
            byte[] temp = new byte[2];
            // Reads one 2-byte sample and then skips the next one. For example, input samples s0
            // s1 s2 s3 become s0 s2, which halves the rate.
            while (_memStream.Read(temp, 0, 2) > 0)
            {
                outStr.Write(temp, 0, 2);
                _memStream.Seek(2, SeekOrigin.Current);
            }

            // The size fields can only be filled in once all samples have been written.
            UpdateWavHeader(outStr);
            // The stream is rewound so that the copy into the encoder starts at the header.
            outStr.Seek(0, SeekOrigin.Begin);

            try
            {
                // FileMode.Create replaces the previous recording's file. Any encoding or storage
                // error is ignored and leaves no file or a partial one.
                using (IsolatedStorageFileStream flacStream = new IsolatedStorageFileStream("temp.flac", FileMode.Create, _isf))
                {
                    using (Stream encoder = new FlacBox.WaveOverFlacStream(flacStream, FlacBox.WaveOverFlacStreamMode.Encode))
                    {
                        // copy the Wave data stream to flac stream
                        CopyStreams(outStr, encoder);
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Copies in 4 KB chunks until Read returns 0.
        /// </summary>
        static int CopyStreams(Stream inStream, Stream outStream)
        {
            int total = 0;
            byte[] buffer = new byte[0x1000];
            int read = inStream.Read(buffer, 0, buffer.Length);
            while (read > 0)
            {
                outStream.Write(buffer, 0, read);
                read = inStream.Read(buffer, 0, buffer.Length);
                total += read;
            }
            return total;
        }

        /// <summary>
        /// Writes a 44-byte RIFF/WAVE header for 16-bit mono PCM: format 1, one channel, block
        /// align 2 and a byte rate of twice the sample rate. Both size fields are written as 0, so
        /// UpdateWavHeader must run after the data is written.
        /// </summary>
        public void WriteWavHeader(Stream stream, int sampleRate)
        {
            Encoding encoding = Encoding.UTF8;

            stream.Write(encoding.GetBytes("RIFF"), 0, 4);
            stream.Write(BitConverter.GetBytes(0), 0, 4);
            stream.Write(encoding.GetBytes("WAVE"), 0, 4);

            stream.Write(encoding.GetBytes("fmt "), 0, 4);
            stream.Write(BitConverter.GetBytes(16), 0, 4);
            stream.Write(BitConverter.GetBytes((Int16)1), 0, 2);
            stream.Write(BitConverter.GetBytes((Int16)1), 0, 2);
            stream.Write(BitConverter.GetBytes(sampleRate), 0, 4);
            stream.Write(BitConverter.GetBytes(sampleRate * 2), 0, 4);
            stream.Write(BitConverter.GetBytes((Int16)2), 0, 2);
            stream.Write(BitConverter.GetBytes((Int16)16), 0, 2);

            stream.Write(encoding.GetBytes("data"), 0, 4);
            stream.Write(BitConverter.GetBytes(0), 0, 4);
        }

        /// <summary>
        /// Fills in the two size fields of the header written by WriteWavHeader and restores the
        /// stream position. For example, a 1044-byte stream holding 1000 bytes of samples gets 1036
        /// at offset 4 and 1000 at offset 40.
        /// </summary>
        public void UpdateWavHeader(Stream stream)
        {
            long pos = stream.Position;

            stream.Seek(4, SeekOrigin.Begin);
            stream.Write(BitConverter.GetBytes((Int32)stream.Length - 8), 0, 4);
            stream.Seek(40, SeekOrigin.Begin);
            stream.Write(BitConverter.GetBytes((Int32)stream.Length - 44), 0, 4);

            stream.Seek(pos, SeekOrigin.Begin);
        }

        /// <summary>
        /// Starts the upload chain: this method opens a POST request; BeginRequest sends the FLAC
        /// file; BeginResponse reads the result. Each step resets the button on the UI thread if it
        /// throws.
        /// </summary>
        void SpeechToText()
        {
            try
            {
                _webRequest = WebRequest.Create("http://www.google.com/speech-api/v1/recognize?xjerr=1&client=chromium&lang=" + _srcLangID) as HttpWebRequest;
                _webRequest.Method = "POST";
                // The declared rate of 8000 matches the FLAC header only when the microphone
                // samples at 16000 Hz, since WriteFlac halves the rate.
                _webRequest.ContentType = "audio/x-flac; rate=8000";
                _webRequest.BeginGetRequestStream(new AsyncCallback(BeginRequest), _webRequest);
            }
            catch (Exception)
            {
                base.Dispatcher.BeginInvoke(() => UpdateRecordButton(true));
            }
        }

        /// <summary>
        /// Runs on a network thread once the request stream is ready. It returns at once if the job
        /// was cancelled in the meantime.
        /// </summary>
        void BeginRequest(IAsyncResult ar)
        {
            HttpWebRequest webRequest = ar.AsyncState as HttpWebRequest;
            if (null == webRequest || _workingNow == false)
                return;

            try
            {
                using (Stream stream = webRequest.EndGetRequestStream(ar))
                {
                    // Reads the file that WriteFlac wrote; a missing file throws and resets the
                    // button.
                    using (IsolatedStorageFileStream flacStream = new IsolatedStorageFileStream("temp.flac", FileMode.Open, _isf))
                    {
                        CopyStreams(flacStream, stream);
                    }
                }

                webRequest.BeginGetResponse(new AsyncCallback(BeginResponse), webRequest);
            }
            catch (Exception)
            {
                base.Dispatcher.BeginInvoke(() => UpdateRecordButton(true));
            }
        }

        /// <summary>
        /// Runs when the recognition response arrives. It takes the first recognised phrase and
        /// hands it to Translate on the UI thread.
        /// </summary>
        void BeginResponse(IAsyncResult ar)
        {
            HttpWebRequest webRequest = ar.AsyncState as HttpWebRequest;
            if (null == webRequest || _workingNow == false)
                return;

            try
            {
                HttpWebResponse httpWebResponse = webRequest.EndGetResponse(ar) as HttpWebResponse;
                if (null != httpWebResponse)
                {
                    Stream httpResponseStream = httpWebResponse.GetResponseStream();
                    if (null != httpResponseStream)
                    {
                        using (StreamReader streamReader = new System.IO.StreamReader(httpResponseStream))
                        {
                            string str = streamReader.ReadToEnd();

                            // Captures the value of the first "utterance" field. For example,
                            // {"utterance":"good morning","confidence":0.9} yields good morning.
                            string pattern = @"\{\""utterance\"":\""(((?!\"").)*?)\""";
                            var match = Regex.Match(str, pattern);
                            if (match.Success && match.Groups.Count > 1)
                            {
                                // Controls and Translate are only used on the UI thread, so the
                                // result is passed through the dispatcher.
                                base.Dispatcher.BeginInvoke(
                                    delegate
                                    {
                                        recText.Text = match.Groups[1].Value;
                                        Translate(recText.Text, _srcLangID, _dstLangID);
                                    }
                                );
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                base.Dispatcher.BeginInvoke(() => UpdateRecordButton(true));
            }

        }

        /// <summary>
        /// Returns the language code at the given index in LangSource, or an empty string for a
        /// negative index.
        /// </summary>
        private string GetLangID(int index)
        {
            if (index < 0)
                return "";

            return AppSettings.LangSource[index].Code;
        }

        private string GetLangName(int index)
        {
            if (index < 0)
                return "";

            return AppSettings.LangSource[index].Name;
        }

        /// <summary>
        /// Throws when no language has the given code, because First finds no match; OnNavigatedTo
        /// relies on that exception.
        /// </summary>
        private int GetLangIndex(string id)
        {
            return AppSettings.LangSource.IndexOf(AppSettings.LangSource.First(d => d.Code == id));
        }

        /// <summary>
        /// Sends the text to the translation page. The reply arrives in
        /// webClient_DownloadStringCompleted, which acts only while the job flag set here is still
        /// on.
        /// </summary>
        void Translate(string SrcText, string SrcLang, string DstLang)
        {
            // The busy state is set before the request, so a cancel press can clear it and make
            // the completion handler drop the reply.
            UpdateRecordButton(false);
            waitIndicator1.Show("正在翻译...", true);

            if (!System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable())
            {
                UpdateRecordButton(true);
                MessageBox.Show("\r\nVoiceTranslator+需要网络接入...\r\n\r\n请打开WiFi或蜂窝连接!", "警告", MessageBoxButton.OK);
                return;
            }

            // Only the text is escaped; the language codes are inserted unchanged.
            string src = string.Format("http://translate.google.com/m?hl=en&sl={0}&tl={1}&ie=UTF-8&oe=UTF-8&prev=_m&q={2}",
                    SrcLang, DstLang, Uri.EscapeDataString(SrcText));

            _webClient.Encoding = Encoding.UTF8;
            _webClient.DownloadStringAsync(new Uri(src));
        }

        /// <summary>
        /// Pulls the translated text out of the returned HTML, shows it and starts speaking it
        /// chunk by chunk. Every failure path returns the button to idle.
        /// </summary>
        private void webClient_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            if (e.Error == null && _workingNow) 
            {
                // Matches the content of the div whose class is t0, up to the next closing div
                // tag.
                string pattern = @"(?<=<div dir="".*"" class=""t0"">)(.*?)(?=</div>)";
                var match = Regex.Match(e.Result, pattern);
                if (match.Success)
                {
                    // Only the apostrophe entity is turned back into a character; other HTML
                    // entities stay as they are.
                    transText.Text = match.Value.Replace("&#39;", "\'");
                    // Chunks are kept to 200 characters or fewer for each speech request.
                    _speakingText = SplitString(transText.Text, 200);
                    if (_speakingText.Count > 0)
                        Speak(_speakingText.Dequeue(), _dstLangID);
                    else
                        UpdateRecordButton(true);
                }
                else
                    UpdateRecordButton(true);
            }
            else
                UpdateRecordButton(true);
        }

        /// <summary>
        /// Splits a string into pieces of at most numChars characters. A full-length piece is cut
        /// back before the trailing run of letters, so that words are not broken. An empty string
        /// gives an empty queue.
        /// </summary>
        private Queue<string> SplitString(string str, Int32 numChars = 200)
        {
            Queue<string> q = new Queue<string>();
            while (str.Length > 0)
            {
                string s = str.Substring(0, Math.Min(numChars, str.Length));
                int len = s.Length;
                if (len == numChars)
                {
                    // Walks back from the last character while it is a letter. For example, with
                    // numChars 5, "abc def" gives "abc" and then " def"; the space starts the next
                    // piece.
                    while (--len > 0 && Char.IsLetter(s[len]))
                    {
                    }
                    // When the whole piece is letters, len reaches 0 and the full piece is kept,
                    // so the loop still makes progress.
                    if (len > 0)
                        s = s.Substring(0, len);
                }
                str = str.Remove(0, s.Length);
                q.Enqueue(s);
            }
            return q;
        }

        /// <summary>
        /// Plays one chunk of translated text. It first settles the user's music, asking when the
        /// pause setting is off; declining stops the job. It then points the media element at a
        /// speech URI built from the text.
        /// </summary>
        void Speak(string Text, string LangID)
        {
            MessageBoxResult result = MessageBoxResult.OK;

            if (!System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable())
            {
                UpdateRecordButton(true);
                MessageBox.Show(AppSettings.NetworkWarning, "Warning", MessageBoxButton.OK);
                return;
            }

            _musicPaused = false;
            FrameworkDispatcher.Update();
            // If the user answers Cancel, nothing is played and the job is ended.
            if (!MediaPlayer.GameHasControl)
            {
                if (!_settings.PauseMusicSetting)
                    result = MessageBox.Show(AppSettings.MediaPlayerWarning, "Question", MessageBoxButton.OKCancel);
                if (result == MessageBoxResult.OK)
                {
                    MediaPlayer.Pause();
                    // do not resume music if it was paused by the user
                    _musicPaused = true;
                }
            }

            if (result == MessageBoxResult.OK)
            {
                // In shutter mode the viewfinder brush is switched to the media element;
                // MediaEnded and MediaFailed switch it back to the camera.
                if (_settings.ShutterButtonSetting)
                    viewfinderBrush.SetSource(mediaElement1);

                waitIndicator1.Show("正在接收翻译的语音...", true);

                // Percent-encodes every UTF-8 byte. For example, é has the bytes C3 A9, which
                // become "C3-A9" and then %C3%A9.
                var bytes = Encoding.UTF8.GetBytes(Text);
                var hex = BitConverter.ToString(bytes);
                var escaped = "%" + hex.Replace("-", "%");
                var src = "http://drarilin.example/tts/translate.mp3?q=" + escaped + "&tl=" + LangID + "&ie=UTF-8";
                // Cleared so that MediaOpened lets this playback run.
                _startup = false;
                mediaElement1.Source = _savedSource = new Uri(src);
                // Maps the volume setting on a log scale. For example, a setting of 100 gives 1.0,
                // 50 gives about 0.70 and 10 gives 0.
                mediaElement1.Volume = Math.Log10(_settings.VolumeSetting) - 1;
                // Saved in settings so the constructor can restore the replay source at the next
                // launch.
                _settings.MediaElementSource = src;
            }
            else
                UpdateRecordButton(true);
        }

        /// <summary>
        /// Stops the first media that opens before any Speak call has happened. Otherwise it hides
        /// the wait indicator and keeps the page busy, so the record button cancels playback.
        /// </summary>
        private void mediaElement_MediaOpened(object sender, RoutedEventArgs e)
        {
            if (_startup)
            {
                mediaElement1.Stop();
                _startup = false;
                return;
            }
            waitIndicator1.Hide();
            UpdateRecordButton(false);
        }

        /// <summary>
        /// Plays the next queued chunk. After the last one it resumes paused music, returns to idle
        /// and gives the viewfinder back to the camera.
        /// </summary>
        private void mediaElement_MediaEnded(object sender, RoutedEventArgs e)
        {
            if (_speakingText != null && _speakingText.Count > 0)
            {
                Speak(_speakingText.Dequeue(), _dstLangID);
            }
            else
            {
                if (_musicPaused)
                {
                    FrameworkDispatcher.Update();
                    MediaPlayer.Resume();
                }
                UpdateRecordButton(true);
                // The brush is only switched back when it currently shows the media element.
                // Errors from a disposed camera are ignored.
                if (_settings.ShutterButtonSetting && viewfinderBrush.SourceName == "mediaElement1")
                {
                    try
                    {
                        viewfinderBrush.SetSource(_photoCam);
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Ends the job the same way as the last MediaEnded does, so a failed download leaves no
        /// paused music or busy state behind.
        /// </summary>
        private void mediaElement_MediaFailed(object sender, ExceptionRoutedEventArgs e)
        {
            if (_musicPaused)
            {
                FrameworkDispatcher.Update();
                MediaPlayer.Resume();
            }
            UpdateRecordButton(true);
            if (_settings.ShutterButtonSetting && viewfinderBrush.SourceName == "mediaElement1")
            {
                try
                {
                    viewfinderBrush.SetSource(_photoCam);
                }
                catch
                {
                }
            }
        }

        // Menu: Swap 
        private void SwapButton_Click(object sender, EventArgs e)
        {
            // Swaps the language indices, then swaps the two text boxes so the last translation
            // becomes the new source text.
            int srcIndex = _settings.SrcLangIndexSetting;
            _settings.SrcLangIndexSetting = _settings.DstLangIndexSetting;
            _settings.DstLangIndexSetting = srcIndex;

            fromLanguage.DataContext = _settings.FromLanguage;
            toLanguage.DataContext = _settings.ToLanguage;

            string tmp = recText.Text;
            recText.Text = transText.Text;
            transText.Text = tmp;
            if (_settings.ShutterButtonSetting)
                viewfinderBrush.SetSource(mediaElement1);

            mediaElement1.Stop();
            // Clearing both sources disables replay on the next timer tick, because the old audio
            // no longer fits the swapped languages.
            mediaElement1.Source = _savedSource = null;
        }

        // Menu: Play
        private void PlayAgainButton_Click(object sender, EventArgs e)
        {
            // Replays the last translation. A cleared media source, for example after visiting
            // settings, is restored from _savedSource before Play is called.
            if (_settings.ShutterButtonSetting)
                viewfinderBrush.SetSource(mediaElement1);

            // True whenever either the current or the saved source exists.
            if (mediaElement1.Source != null || (mediaElement1.Source == null && _savedSource != null))
            {
                MessageBoxResult result = MessageBoxResult.OK;

                _musicPaused = false;
                FrameworkDispatcher.Update();
                if (!MediaPlayer.GameHasControl)
                {
                    if (!_settings.PauseMusicSetting)
                        result = MessageBox.Show(AppSettings.MediaPlayerWarning, "Question", MessageBoxButton.OKCancel);
                    if (result == MessageBoxResult.OK)
                    {
                        MediaPlayer.Pause();
                        _musicPaused = true;
                    }
                }
                if (result == MessageBoxResult.OK)
                {
                    if (mediaElement1.Source == null)
                        mediaElement1.Source = _savedSource;
                    mediaElement1.Volume = Math.Log10(_settings.VolumeSetting) - 1;
                    mediaElement1.Play();
                }
            }
        }

        // Menu: Translate
        private void TranslateButton_Click(object sender, EventArgs e)
        {
            // just to refresh text of all bindings
            this.Focus();

            // Typed text is translated only when the box is not empty and no job is running; the
            // language codes are read fresh from the settings.
            if (recText.Text != "" && _workingNow == false)
            {
                _srcLangID = GetLangID(_settings.SrcLangIndexSetting);
                _dstLangID = GetLangID(_settings.DstLangIndexSetting);
                Translate(recText.Text, _srcLangID, _dstLangID);
            }
        }

        // Menu: Settings
        private void SettingsButton_Click(object sender, EventArgs e)
        {
            // The source is stashed and cleared before leaving the page; PlayAgainButton_Click
            // restores it from _savedSource.
            _savedSource = mediaElement1.Source;
            mediaElement1.Source = null;
            this.NavigationService.Navigate(new Uri("/SettingsAbout.xaml", UriKind.Relative));
        }


        /// <summary>
        /// Selecting all the text on focus lets new input replace the old text.
        /// </summary>
        private void recText_GotFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                (sender as TextBox).SelectAll();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Shows a note on the first run. After that, each load increases a counter and asks for a
        /// review at every fifth count, for example 5, 10, 15. Accepting sets the counter to
        /// Int32.MaxValue, which stops both the counting and the prompts.
        /// </summary>
        private void PhoneApplicationPage_Loaded(object sender, RoutedEventArgs e)
        {
            // USED TO SOLVE AUTOLIST CLIPING PROBLEM AT THE FIRST BOOT
            if (langList.ItemsSource != null)
                langList.ApplyTemplate();

            if (_settings.FirstRunSetting == true)
            {
                MessageBox.Show(AppSettings.DevelopersNote, "Update information", MessageBoxButton.OK);
                _settings.FirstRunSetting = false;
            }
            else
            {
                if (_settings.VoteSetting < Int32.MaxValue)
                {
                    _settings.VoteSetting += 1;
                    if (_settings.VoteSetting % 5 == 0)
                        if (MessageBox.Show("\r\n这个免费程序的进一步发展完全依赖于你的印象.\r\n\r\n你想现在评价该应用吗?\r\n\r\n非常感谢!", "开发者的话", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                        {
                            _settings.VoteSetting = Int32.MaxValue;
                            try
                            {
                                new MarketplaceReviewTask().Show();
                            }
                            catch
                            {
                            }
                        }
                }
            }
        }

        /// <summary>
        /// While the language list is open, Back closes the list and restores the application bar
        /// instead of leaving the page.
        /// </summary>
        private void PhoneApplicationPage_BackKeyPress(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (this.langList.Visibility == Visibility.Visible)
            {
                this.langList.Visibility = Visibility.Collapsed;
                this.ApplicationBar.IsVisible = true;
                e.Cancel = true;
            }
        }

        private void PhoneApplicationPage_GotFocus(object sender, RoutedEventArgs e)
        {
            if (this.langList.Visibility == Visibility.Collapsed)
            {
                this.ApplicationBar.IsVisible = true;
            }

        }

        ImageButton selButton = null;

        /// <summary>
        /// Applies the tapped language to whichever button opened the list. It does nothing unless
        /// toLanguage_Click has set selButton first.
        /// </summary>
        private void LangList_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            if (selButton != null && this.langList.SelectedItem != null)
            {
                int index = AppSettings.LangSource.IndexOf((Language)(this.langList.SelectedItem));
                if (selButton == fromLanguage)
                    _settings.SrcLangIndexSetting = index;
                else
                    _settings.DstLangIndexSetting = index;
                // Reset so that a second tap does not apply the choice again.
                selButton = null;

                fromLanguage.DataContext = _settings.FromLanguage;
                toLanguage.DataContext = _settings.ToLanguage;

                this.ApplicationBar.IsVisible = true;
                this.langList.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Handles both language buttons: it remembers the sender, preselects and scrolls to its
        /// current language, and hides the bar while the list is open.
        /// </summary>
        private void toLanguage_Click(Object sender, RoutedEventArgs e)
        {
            ApplicationBar.IsVisible = false;
            selButton = (sender as ImageButton);
            Language lang = (selButton == fromLanguage) ? _settings.FromLanguage : _settings.ToLanguage;
            langList.SelectedItem = lang;
            this.langList.Visibility = Visibility.Visible;
            langList.ScrollTo(lang);
        }

        /// <summary>
        /// Judges a recording silent unless at least 1000 sample values reach 2000 or more, or at
        /// least 1000 reach -2000 or less. It reads the whole underlying buffer, starting at byte
        /// 5000.
        /// </summary>
        private bool IsSilent(MemoryStream stream)
        {
            byte[] buffer = stream.GetBuffer();
            Int16[] samples = new Int16[buffer.Length / 2];

            // Each non-zero sample is complemented and its low bit set, which about negates it.
            // For example, 3000 becomes -3001 and -2500 becomes 2499. Samples before byte 5000
            // stay 0.
            for (int i = 5000; i < buffer.Length; i += 2)
            {
                Int16 sample = BitConverter.ToInt16(buffer, i);
                if (sample != 0)
                    sample = Convert.ToInt16(~sample | 1);
                samples[i / 2] = sample;
            }

            // Because a value is only about negated, the two counts swap roles but test the same
            // thresholds.
            int high = (from s in samples where s >= 2000 select s).Count();
            int low = (from s in samples where s <= -2000 select s).Count();

            return high < 1000 && low < 1000;
        }

        /// <summary>
        /// When the image is hidden and the language list is closed, it fades in with a one-in-two
        /// chance. A fully shown image always fades out at the next check.
        /// </summary>
        private void ShowAdvertising()
        {
            if (_rnd.Next(2) == 1 && image1.Opacity <= 0.1 && langList.Visibility == Visibility.Collapsed)
                Ad1FadeIn.Begin();
            else if(image1.Opacity > 0.9)
                Ad1FadeOut.Begin();
        }

        /// <summary>
        /// Taps count only while the image is fully shown. Any failure to open the store page is
        /// ignored, and the image fades out either way.
        /// </summary>
        private void image1_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            if (image1.Opacity > 0.9)
            {
                try
                {
                    MarketplaceDetailTask marketplaceDetailTask = new MarketplaceDetailTask();

                    marketplaceDetailTask.ContentType = Microsoft.Phone.Tasks.MarketplaceContentType.Applications;
                    marketplaceDetailTask.ContentIdentifier = "00000000-0000-0000-0000-000000000000";

                    marketplaceDetailTask.Show();
                }
                catch
                {
                }
                Ad1FadeOut.Begin();
            }
        }

        /// <summary>
        /// Hides an ad control that reports an error. The change is made through the dispatcher,
        /// since the event may not arrive on the UI thread.
        /// </summary>
        private void adControl1_ErrorOccurred(object sender, Microsoft.Advertising.AdErrorEventArgs e)
        {
            try
            {
                AdControl ad = (AdControl)sender;

                this.Dispatcher.BeginInvoke(() =>
                {
                    ad.Visibility = Visibility.Collapsed;
                });
            }
            catch
            {
            }
        }

        /// <summary>
        /// Uses the first position fix to set the ad control's location, then stops the watcher.
        /// </summary>
        void gcw_PositionChanged(object sender, GeoPositionChangedEventArgs<GeoCoordinate> e)
        {
            try
            {
                _geoCoordWatcher.Stop();
                adControl1.Latitude = e.Position.Location.Latitude;
                adControl1.Longitude = e.Position.Location.Longitude;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Pins a start tile for the current language pair. It draws both flags onto a background
        /// image, saves it as a PNG and creates a tile whose URI carries the two codes that
        /// OnNavigatedTo reads.
        /// </summary>
        private void appBarMenuItem_Click(object sender, EventArgs e)
        {
            _srcLangID = GetLangID(_settings.SrcLangIndexSetting);
            _dstLangID = GetLangID(_settings.DstLangIndexSetting);

            // Tile background images from isolated storage must be under /Shared/ShellContent. The
            // file name holds both codes, so each pair has its own image.
            string fileName = string.Format("/Shared/ShellContent/{0}_{1}.png", _srcLangID, _dstLangID);

            //open and load the placeholder background image
            WriteableBitmap writeableBitmap = new WriteableBitmap(new BitmapImage(new Uri("/icons/SecondTile.png", UriKind.RelativeOrAbsolute)) { CreateOptions = BitmapCreateOptions.None });
            // CreateOptions.None loads the bitmaps at once, so their pixels are ready before the
            // blits below.
            WriteableBitmap srcImage = new WriteableBitmap(new BitmapImage(new Uri(AppSettings.LangSource[_settings.SrcLangIndexSetting].Icon, UriKind.RelativeOrAbsolute)) { CreateOptions = BitmapCreateOptions.None });
            WriteableBitmap dstImage = new WriteableBitmap(new BitmapImage(new Uri(AppSettings.LangSource[_settings.DstLangIndexSetting].Icon, UriKind.RelativeOrAbsolute)) { CreateOptions = BitmapCreateOptions.None });

            // Copies the 16x11 source region of the source flag into the 32x22 rectangle at
            // (60,90). The target flag is then copied into the 26x18 rectangle at (30,50).
            Rect src = new Rect(0, 0, 16, 11);
            Rect dst = new Rect(60, 90, 32, 22);
            writeableBitmap.Blit(dst, srcImage, src);

            dst = new Rect(30, 50, 26, 18);
            writeableBitmap.Blit(dst, dstImage, src);
            writeableBitmap.Invalidate();

            // CreateFile overwrites an image left by an earlier pin of the same pair.
            using (var file = _isf.CreateFile(fileName))
            {
                writeableBitmap.WritePNG(file);
            }

            // Pin to start...
            string title = string.Format("{0}-{1}", GetLangName(_settings.SrcLangIndexSetting), GetLangName(_settings.DstLangIndexSetting));
            ShellTileData tileData = new StandardTileData
            {
                Title = title,
                Count = null,
                BackgroundImage = new Uri("isostore:" + fileName, UriKind.Absolute),
            };

            try
            {
                // Any exception from ShellTile.Create, such as one raised when this pair is
                // already pinned, is ignored.
                ShellTile.Create(new Uri(string.Format("/MainPage.xaml?srcLang={0}&dstLang={1}", _srcLangID, _dstLangID), UriKind.Relative), tileData);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Toggles mute on the media element and swaps both button images to match, the same way as
        /// in the constructor.
        /// </summary>
        private void muteButton_Click(object sender, RoutedEventArgs e)
        {
            mediaElement1.IsMuted = !mediaElement1.IsMuted;
            muteButton.Image = new BitmapImage(new Uri(mediaElement1.IsMuted ? "icons/MB_0015_sound_mute.png" : "icons/MB_0015_sound.png", UriKind.RelativeOrAbsolute));
            muteButton.PressedImage = new BitmapImage(new Uri(mediaElement1.IsMuted ? "icons/MB_0015_sound_mute_inv.png" : "icons/MB_0015_sound_inv.png", UriKind.RelativeOrAbsolute));
        }
    }


    /// <summary>
    /// A list of the values in one group, together with the group's key in FirstChar, used as the
    /// item source of the grouped language list.
    /// </summary>
    public class GroupingLayer<TKey, TValue> : List<TValue>
    {
        public TKey FirstChar { get; set; }
        public GroupingLayer(IGrouping<TKey, TValue> grouping)
        {
            FirstChar = grouping.Key;
            AddRange(grouping);
        }
    }

}
