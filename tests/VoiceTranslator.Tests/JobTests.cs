/*
 * Drives the VoiceTranslator app through PhoneHost's Gestures with text commands such as "tap",
 * "hold", "type", "appbar N" and "mic file", then checks its page controls, its isolated store and
 * the media URLs it logs. The constructor gives each test an emptied store and a silent
 * microphone. Boot starts the app, Do runs gestures, and Until polls on the UI thread; Do and
 * Until fail with the captured log as the message. Speech and silence WAVs are made with espeak-ng
 * and sox, a recorded FLAC is decoded with flac, and spoken text is read back from the q parameter
 * of each played URL.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using Microsoft.Phone.Shell;
using PhoneHost;
using WindowsPhone;
using Xunit;

namespace VoiceTranslator.Tests
{
    /// <summary>
    /// Each job of the app, driven as the start drives it, with the stand-in servers behind the
    /// proxy setting.
    /// </summary>
    public class JobTests : IDisposable
    {
        /// <summary>
        /// Label recordButton shows when the app is idle; tests compare against it to tell that a
        /// job has finished.
        /// </summary>
        private const string Idle = "点击并按住说话";
        /// <summary>
        /// Path of the generated speech WAV, kept static so espeak-ng and sox run once per test
        /// process.
        /// </summary>
        private static string speech;

        /// <summary>
        /// Collects everything the booted phone logs; Played parses it, and failing assertions
        /// print it.
        /// </summary>
        private readonly StringWriter output = new StringWriter();
        /// <summary>
        /// Set by Boot and closed by Dispose; LaunchNotes closes each of its phones itself and then
        /// sets this to null, so Dispose has nothing left to close.
        /// </summary>
        private Gestures phone;

        public JobTests()
        {
            // xUnit builds a new instance for each test, so every test starts with no settings, no
            // stored files, no queued message box answer, no music playing and the microphone fed
            // silence.
            Phones.EmptyStore();
            Phone.NextMessageBoxResult = null;
            Devices.MusicPlaying = false;
            Devices.FeedMicrophone(Silence());
            Microsoft.Xna.Framework.Audio.Microphone.Default.Stop();
        }

        public void Dispose()
        {
            if (phone != null)
                phone.Close();
        }

        /// <summary>
        /// Boots the app with English to Spanish chosen.
        /// </summary>
        private void Boot(bool shutter = false)
        {
            // Settings are written before Phones.Boot, so the app starts with these choices.
            AppSettings settings = new AppSettings();
            settings.SrcLangIndexSetting = 15;
            settings.DstLangIndexSetting = 53;
            settings.ShutterButtonSetting = shutter;
            phone = Phones.Boot(output);
        }

        private void Do(params string[] gestures)
        {
            foreach (string gesture in gestures)
                Assert.True(phone.Run(gesture), output.ToString());
        }

        private void Until(Func<bool> condition)
        {
            // Phones.Until evaluates the condition on the UI dispatcher every 50 ms for up to 30
            // seconds.
            Assert.True(Phones.Until(phone.Dispatcher, condition), output.ToString());
        }

        private T Named<T>(string name) where T : class
        {
            // The as cast yields null when no element has that name or the element is not a T.
            return phone.Page.FindName(name) as T;
        }

        private string Text(string name)
        {
            TextBox box = Named<TextBox>(name);
            // A TextBox gives its Text; any other named element is read as a ContentControl, and
            // Convert.ToString turns null content into an empty string.
            return box != null ? box.Text : Convert.ToString(Named<ContentControl>(name).Content);
        }

        private string[] Played()
        {
            // Returns each URL logged as "MediaElement plays URL", in the order played.
            return Regex.Matches(output.ToString(), @"MediaElement plays (\S+)").Select(m => m.Groups[1].Value).ToArray();
        }

        private static string Spoken(string url)
        {
            string q = Regex.Match(url, @"q=([^&]*)").Groups[1].Value;
            // This expects every byte of q to be written as %XX: "%68%69" splits into 68 and 69
            // and decodes to "hi".
            return Encoding.UTF8.GetString(q.Split('%', StringSplitOptions.RemoveEmptyEntries).Select(h => Convert.ToByte(h, 16)).ToArray());
        }

        /// <summary>
        /// espeak-ng's "hello world", 16 kHz mono 16-bit as the microphone gives it.
        /// </summary>
        private static string Speech()
        {
            // The speech file is generated lazily on the first call and reused afterwards.
            if (speech == null)
            {
                string said = Path.Combine(Path.GetTempPath(), "said.wav");
                speech = Path.Combine(Path.GetTempPath(), "speech.wav");
                Phones.Run("espeak-ng", "-w " + said + " \"hello world\"");
                // Resamples to 16 kHz mono 16-bit and pads 0.5 s of silence before the speech and
                // 1 s after it.
                Phones.Run("sox", said + " -r 16000 -c 1 -b 16 " + speech + " pad 0.5 1");
            }
            return speech;
        }

        private static string Silence()
        {
            string silence = Path.Combine(Path.GetTempPath(), "silence.wav");
            if (!File.Exists(silence))
                Phones.Run("sox", "-n -r 16000 -c 1 -b 16 " + silence + " trim 0 0.1");
            return silence;
        }

        private static bool Stored(string path)
        {
            // Each call opens the app's store, checks and disposes it, so checks can run while the
            // app also uses the store.
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
                return store.FileExists(path);
        }

        private static byte[] ReadStored(string path)
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            using (Stream file = store.OpenFile(path, FileMode.Open))
            using (MemoryStream bytes = new MemoryStream())
            {
                file.CopyTo(bytes);
                return bytes.ToArray();
            }
        }

        [Fact]
        public void SpeakToTranslate()
        {
            Boot();
            Do("mic " + Speech(), "hold recordButton 3");
            // Waits until something has played and the record button has returned to idle.
            Until(() => Played().Length > 0 && Text("recordButton") == Idle);

            string flac = Path.Combine(Path.GetTempPath(), "temp.flac");
            File.WriteAllBytes(flac, ReadStored("temp.flac"));
            Phones.Run("flac", "-d -f -s --force-raw-format --endian=little --sign=signed -o " + flac + ".raw " + flac);
            byte[] decoded = File.ReadAllBytes(flac + ".raw");
            byte[] fed = File.ReadAllBytes(Speech());
            // Drops the 44-byte WAV header so that fed holds only sample bytes, matching flac's
            // raw output.
            fed = fed.Skip(44).ToArray();
            // The recording is whole buffers of 16000 bytes; WriteFlac keeps every other sample
            // after the first 5000 bytes.
            Assert.Equal(0, (decoded.Length * 2 + 5000) % 16000);
            for (int i = 0; i < decoded.Length; i += 2)
            {
                // Decoded byte i belongs to sample i/2, which came from fed sample 2500 + i, at
                // byte 5000 + 2i; for i = 2 that is byte 5004.
                int at = 5000 + 2 * i;
                // Bytes past the end of the fed speech must be zero.
                Assert.Equal(at < fed.Length ? fed[at] : 0, decoded[i]);
                Assert.Equal(at < fed.Length ? fed[at + 1] : 0, decoded[i + 1]);
            }

            Assert.NotEqual("", Text("recText"));
            Assert.NotEqual("", Text("transText"));
            Assert.Equal(Text("transText"), Spoken(Played()[0]));

            // A recognition request that fails returns the app to idle.
            Phones.StopServers();
            Do("mic " + Speech(), "type recText ", "hold recordButton 3");
            // Idle is reached only once the wait indicator has also collapsed, and recText stays
            // empty.
            Until(() => Text("recordButton") == Idle && Named<UIElement>("waitIndicator1").Visibility == Visibility.Collapsed);
            Assert.Equal("", Text("recText"));
        }

        [Fact]
        public void TypeToTranslate()
        {
            Boot();
            // The second app bar button translates the typed text, and the translation is then
            // spoken.
            Do("type recText hello world", "appbar 2");
            Until(() => Played().Length == 1 && Text("recordButton") == Idle);
            Assert.Equal("hola Mundo", Text("transText"));
            Assert.Equal("hola Mundo", Spoken(Played()[0]));

            // Pressing Enter in recText starts a translation as well, and it is played as the
            // second URL.
            Do("type recText good morning", "enter recText");
            Until(() => Played().Length == 2 && Text("recordButton") == Idle);
            Assert.Equal(Text("transText"), Spoken(Played()[1]));
            Assert.NotEqual("hola Mundo", Text("transText"));
        }

        [Fact]
        public void ChooseTheLanguages()
        {
            Boot();
            Do("tap fromLanguage");
            Assert.Equal(Visibility.Visible, Named<UIElement>("langList").Visibility);
            // While the language list is open, the app bar is hidden.
            Assert.False(phone.Page.ApplicationBar.IsVisible);

            Do("pick Swedish");
            Assert.Equal(Visibility.Collapsed, Named<UIElement>("langList").Visibility);
            Assert.True(phone.Page.ApplicationBar.IsVisible);
            Assert.Equal("Swedish", Text("fromLanguage"));
            // The choice is saved, since a fresh AppSettings reads Swedish back.
            Assert.Equal("Swedish", new AppSettings().FromLanguage.Name);

            // Back while the list is open only closes the list; the app stays on MainPage, does
            // not end, and keeps Spanish.
            Do("tap toLanguage", "back");
            Assert.Equal(Visibility.Collapsed, Named<UIElement>("langList").Visibility);
            Assert.IsType<VoiceTranslator.MainPage>(phone.Page);
            Assert.False(phone.Ended);
            Assert.Equal("Spanish", Text("toLanguage"));
        }

        [Fact]
        public void SwapTheLanguagesAndTexts()
        {
            Boot();
            // The first app bar button swaps the two languages and the two texts together.
            Do("type recText hello", "type transText hola", "appbar 1");
            Assert.Equal("Spanish", Text("fromLanguage"));
            Assert.Equal("English", Text("toLanguage"));
            Assert.Equal("hola", Text("recText"));
            Assert.Equal("hello", Text("transText"));
        }

        [Fact]
        public void PlayTheLastSpeechAgain()
        {
            Boot();
            ApplicationBarIconButton play = (ApplicationBarIconButton)phone.Page.ApplicationBar.Buttons[2];
            // Play stays disabled until something has been spoken.
            Until(() => !play.IsEnabled);
            Do("type recText hello world", "appbar 2");
            Until(() => Played().Length == 1 && Text("recordButton") == Idle && play.IsEnabled);

            // The third app bar button replays the last speech, and the same URL is logged again.
            Do("appbar 3");
            Until(() => Played().Length == 2);
            Assert.Equal(Played()[0], Played()[1]);
        }

        [Fact]
        public void MuteAndUnmute()
        {
            Boot();
            MediaElement media = Named<MediaElement>("mediaElement1");
            VoiceTranslator.ImageButton mute = Named<VoiceTranslator.ImageButton>("muteButton");

            Do("tap muteButton");
            Assert.True(media.IsMuted);
            Assert.Equal("icons/MB_0015_sound_mute.png", ((BitmapImage)mute.Image).UriSource.OriginalString);

            Do("tap muteButton");
            Assert.False(media.IsMuted);
            Assert.Equal("icons/MB_0015_sound.png", ((BitmapImage)mute.Image).UriSource.OriginalString);

            // Under the light theme, which the phone tells in its resources, the button shows the
            // inverted icons.
            phone.Dispatcher.Invoke(() => Application.Current.Resources["PhoneLightThemeVisibility"] = Visibility.Visible);
            Do("tap muteButton");
            // Reads the image through the dependency property rather than the Image accessor.
            Assert.Equal("icons/MB_0015_sound_mute_inv.png", ((BitmapImage)mute.GetValue(VoiceTranslator.ImageButton.ImageProperty)).UriSource.OriginalString);
        }

        [Fact]
        public void CancelARunningTranslation()
        {
            Boot();
            Do("type recText hello world", "appbar 2");
            Assert.NotEqual(Idle, Text("recordButton"));
            Do("tap recordButton");
            // Tapping the record button during a translation returns it to idle at once, and 2 s
            // later no result has been shown or played.
            Assert.Equal(Idle, Text("recordButton"));
            Do("wait 2");
            Assert.Equal("", Text("transText"));
            Assert.Empty(Played());
        }

        [Fact]
        public void PinThePairAndOpenIt()
        {
            Boot();
            Do("menu 1");
            byte[] png = ReadStored("/Shared/ShellContent/en_es.png");
            // These are the first four bytes of the PNG signature.
            Assert.Equal(new byte[] { 0x89, 0x50, 0x4E, 0x47 }, png.Take(4));
            // In a PNG, width and height are big-endian at bytes 16–19 and 20–23, so these two
            // checks test their low bytes.
            Assert.Equal(173, png[19]);
            Assert.Equal(173, png[23]);
            Assert.Contains("English-Spanish", output.ToString());
            Assert.Contains(ShellTile.ActiveTiles, t => t.NavigationUri.OriginalString == "/MainPage.xaml?srcLang=en&dstLang=es");

            // Swapping first leaves Spanish to English chosen; opening the tile's URI must restore
            // English to Spanish and save it.
            Do("appbar 1", "open /MainPage.xaml?srcLang=en&dstLang=es");
            Assert.Equal("English", Text("fromLanguage"));
            Assert.Equal("Spanish", Text("toLanguage"));
            Assert.Equal("English", new AppSettings().FromLanguage.Name);
        }

        [Fact]
        public void SettingsAndAbout()
        {
            Boot();
            Do("appbar 4");
            Assert.IsType<SettingsAbout>(phone.Page);
            // Each button launches a platform task, which the host writes to the output.
            Do("tap supportButton", "tap voteButton", "tap otherButton");
            Assert.Contains("WebBrowserTask http://support.example/showthread.php?t=1", output.ToString());
            Assert.Contains("MarketplaceReviewTask", output.ToString());
            Assert.Contains("MarketplaceSearchTask", output.ToString());
            Do("back");
            Assert.IsType<VoiceTranslator.MainPage>(phone.Page);
        }

        [Fact]
        public void LaunchNotes()
        {
            // Eleven launches with OK answering every message box; each note and the review
            // request must appear exactly once, with the second note before the review task.
            for (int launch = 1; launch <= 11; launch++)
            {
                Phone.NextMessageBoxResult = MessageBoxResult.OK;
                phone = Phones.Boot(output);
                phone.Close();
                phone = null;
            }
            string said = output.ToString();
            Assert.Single(Regex.Matches(said, "Update information"));
            Assert.Single(Regex.Matches(said, "开发者的话"));
            Assert.Single(Regex.Matches(said, "MarketplaceReviewTask"));
            Assert.True(said.IndexOf("开发者的话") < said.IndexOf("MarketplaceReviewTask"));
        }

        [Fact]
        public void History()
        {
            AppSettings.history = new SortableObservableCollection<HistoryItem>();
            AppSettings.history.Add(new HistoryItem("en", "es", "good night", "buenas noches", DateTime.Now));
            AppSettings.SaveHistory();
            // Dropping the in-memory history makes the app load it from the store at boot, and
            // Until waits for that load.
            AppSettings.history = null;

            Boot();
            Until(() => AppSettings.history != null);
            Do("open /HistoryViewer.xaml", "screen");
            Assert.IsType<HistoryViewer>(phone.Page);
            // After the screen gesture, the saved entry must appear in the output.
            Assert.Contains("good night buenas noches", output.ToString());
        }

        [Fact]
        public void ShutterMode()
        {
            Boot(true);
            Assert.Equal(Visibility.Collapsed, Named<UIElement>("recordButton").Visibility);
            // In shutter mode, the record button is hidden and both text boxes grow to 230.
            Assert.Equal(230, Named<TextBox>("recText").Height);
            Assert.Equal(230, Named<TextBox>("transText").Height);

            // The hardware shutter replaces the record button: 3 s held with speech on the
            // microphone, then released.
            Do("mic " + Speech(), "shutter press", "wait 3", "shutter release");
            Until(() => Played().Length > 0);
            Assert.NotEqual("", Text("recText"));
        }

        [Fact]
        public void AShortOrSilentRecordingSendsNothing()
        {
            Boot();
            WaitIndicator.WaitIndicator indicator = Named<WaitIndicator.WaitIndicator>("waitIndicator1");
            // A 0.5 s hold is too short, and 2 s of silence is silent, so neither one leaves
            // temp.flac in the store.
            Do("mic " + Speech(), "hold recordButton 0.5");
            Until(() => indicator.Visibility == Visibility.Collapsed);
            Do("mic " + Silence(), "hold recordButton 2");
            Until(() => indicator.Visibility == Visibility.Collapsed);
            Assert.False(Stored("temp.flac"));
            Assert.Equal(Idle, Text("recordButton"));
        }

        [Fact]
        public void AnAnswerWithNoUtteranceLeavesTheAppBusy()
        {
            Boot();
            // The source language is changed after boot; the recording is still stored, but the
            // app then stays busy, with the indicator shown and no recognized text.
            new AppSettings().SrcLangIndexSetting = 49;
            Do("mic " + Speech(), "hold recordButton 3");
            Until(() => Stored("temp.flac"));
            Do("wait 3");
            Assert.NotEqual(Idle, Text("recordButton"));
            Assert.Equal(Visibility.Visible, Named<UIElement>("waitIndicator1").Visibility);
            Assert.Equal("", Text("recText"));
        }

        [Fact]
        public void ARefusedTranslationReturnsToIdle()
        {
            Boot();
            // With this destination index, the translation yields no text, nothing is played, and
            // the app returns to idle.
            new AppSettings().DstLangIndexSetting = 49;
            Do("type recText hello world", "appbar 2");
            Until(() => Text("recordButton") == Idle);
            Assert.Equal("", Text("transText"));
            Assert.Empty(Played());
        }

        [Fact]
        public void ALongTranslationIsSpokenInChunks()
        {
            Boot();
            // Eight copies of the 41-character sentence joined by spaces make 335 characters, too
            // long for one spoken request.
            Do("type recText " + string.Join(" ", Enumerable.Repeat("the house is big and the garden is green.", 8)), "appbar 2");
            Until(() => Played().Length > 1 && Text("recordButton") == Idle);
            string[] chunks = Played().Select(Spoken).ToArray();
            Assert.Equal(Text("transText"), string.Concat(chunks));
            Assert.All(chunks, c => Assert.True(c.Length <= 200));
            // Together these checks require that the chunks rebuild the whole translation, that
            // each holds at most 200 characters, and that every chunk after the first starts with
            // a non-letter.
            Assert.All(chunks.Skip(1), c => Assert.False(char.IsLetter(c[0])));
        }

        [Fact]
        public void TheWaveformFollowsTheMicrophone()
        {
            Boot();
            // The Waveform polyline is found inside the wait indicator's own name scope.
            Polyline waveform = (Polyline)Named<WaitIndicator.WaitIndicator>("waitIndicator1").FindName("Waveform");
            Do("mic " + Speech());
            phone.Dispatcher.Invoke(() => Phone.Press(Named<UIElement>("recordButton")));
            // With the button still pressed, the waveform must reach 400 points with more than 10
            // distinct heights, showing it follows live input before the release.
            Until(() => waveform.Points.Count == 400 && waveform.Points.Select(p => p.Y).Distinct().Count() > 10);
            phone.Dispatcher.Invoke(() => Phone.Release(Named<UIElement>("recordButton")));
        }
    }
}
