/*
 * Keeps the app's preferences and translation history in isolated storage. Constructing an
 * AppSettings binds the shared application settings store and fills the static language list once
 * from the embedded option markup. If history is still null, the constructor also starts a
 * background load of history.dat and hooks a handler that rewrites the whole file on every
 * collection change. Each setting property reads through GetValueOrDefault and writes through
 * AddOrUpdateValue, and both use the static store. Before any instance has been constructed, reads
 * fall back to defaults. FromLanguage and ToLanguage look up the language list with the stored
 * indices.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.IsolatedStorage;
using System.Reflection;
 

namespace VoiceTranslator
{
    public class AppSettings
    {
        /// <summary>
        /// User-facing prompt texts; each \r\n sequence is a line break in the shown message.
        /// </summary>
        internal const string NetworkWarning = "\r\nVoiceTranslator+ requires network access...\r\n\r\nPlease, turn on WiFi or cellular connection!";
        internal const string VoteRequest = "\r\nFurther development of this free program totally depends on your impressions.\r\n\r\nWould you like to rate and review VoiceTranslator+ now?\r\n\r\nThank you!";
        internal const string MediaPlayerWarning = "Phone is playing music now.\r\nTTS feature requires access to media player.\r\n\r\nWould you like to pause music and listen translation?";
        internal const string DevelopersNote = "New in version 1.5:\r\n\r\n- you may pin current languages pair to the Start menu now;\r\n- now you are able to mute translation by clicking icon;\r\n\r\nDEVELOPERS NOTE:\r\n\r\nAdvertising revenue from Microsoft pubCenter dramatically decreased last months :(\r\nCould you please support future development of VoiceTranslator by buying 'Plus' version, just for 99¢?\r\n\r\nThank you!";
        /// <summary>
        /// Each entry gives a language code in its value attribute followed by the display name.
        /// The constructor splits this text into alternating code/name tokens, so entries must keep
        /// that shape. Line breaks, even the one inside the Lithuanian entry, are removed by the
        /// split.
        /// </summary>
        internal const string languages = "<option value=af>Afrikaans</option><option value=sq>Albanian</option><option value=ar>Arabic</option><option value=hy>Armenian</option>\r\n<option value=az>Azerbaijani</option><option value=eu>Basque</option><option value=be>Belarusian</option><option value=bn>Bengali</option>\r\n<option value=bg>Bulgarian</option><option value=ca>Catalan</option><option value=zh-CN>Chinese</option><option value=hr>Croatian</option>\r\n<option value=cs>Czech</option><option value=da>Danish</option><option value=nl>Dutch</option><option value=en>English</option>\r\n<option value=eo>Esperanto</option><option value=et>Estonian</option><option value=tl>Filipino</option><option value=fi>Finnish</option>\r\n<option value=fr>French</option><option value=gl>Galician</option><option value=ka>Georgian</option><option value=de>German</option>\r\n<option value=el>Greek</option><option value=gu>Gujarati</option><option value=ht>Haitian Creole</option><option value=iw>Hebrew</option>\r\n<option value=hi>Hindi</option><option value=hu>Hungarian</option><option value=is>Icelandic</option><option value=id>Indonesian</option>\r\n<option value=ga>Irish</option><option value=it>Italian</option><option value=ja>Japanese</option><option value=kn>Kannada</option>\r\n<option value=ko>Korean</option><option value=lo>Lao</option><option value=la>Latin</option><option value=lv>Latvian</option><option value=lt>\r\nLithuanian</option><option value=mk>Macedonian</option><option value=ms>Malay</option><option value=mt>Maltese</option><option value=no>Norwegian</option>\r\n<option value=fa>Persian</option><option value=pl>Polish</option><option value=pt>Portuguese</option><option value=ro>Romanian</option>\r\n<option value=ru>Russian</option><option value=sr>Serbian</option><option value=sk>Slovak</option><option value=sl>Slovenian</option>\r\n<option value=es>Spanish</option><option value=sw>Swahili</option><option value=sv>Swedish</option><option value=ta>Tamil</option>\r\n<option value=te>Telugu</option><option value=th>Thai</option><option value=tr>Turkish</option><option value=uk>Ukrainian</option>\r\n<option value=ur>Urdu</option><option value=vi>Vietnamese</option><option value=cy>Welsh</option><option value=yi>Yiddish</option>";

        
        public static string AppVersion
        {
            get
            {
                Assembly asm = Assembly.GetExecutingAssembly();
                string version = "1.0";

                if (asm.FullName != null)
                {
                    // FullName has the form "Name, Version=a.b.c.d, Culture=..., ...". The second
                    // comma-separated part is " Version=a.b.c.d". The text after '=' is split on
                    // dots, and the first two pieces give "a.b". A null FullName keeps the "1.0"
                    // fallback.
                    string[] split = asm.FullName.Split(new char[] { ',' });
                    string[] ver = split[1].Substring(split[1].IndexOf('=') + 1).Split(new char[] { '.' });
                    version = ver[0] + '.' + ver[1];
                }

                return "VoiceTranslator v " + version;
            }
        }

        /// <summary>
        /// This list is shared by all instances and filled only once. The stored source and
        /// destination indices point into it, so its order is effectively part of the persisted
        /// settings.
        /// </summary>
        private static List<Language> googleLangSource = new List<Language>();
        
        /// <summary>
        /// Stays null until the constructor's background load finishes, and is then assigned from
        /// the worker thread.
        /// </summary>
        public static SortableObservableCollection<HistoryItem> history;

        public static List<Language> LangSource { get { return googleLangSource; } }

        /// <summary>
        /// The list indexer throws ArgumentOutOfRangeException if the stored index is outside the
        /// list, for example while the list is still empty.
        /// </summary>
        public Language FromLanguage
        {
            get
            {
                return googleLangSource[SrcLangIndexSetting];
            }
        }

        public Language ToLanguage
        {
            get
            {
                return googleLangSource[DstLangIndexSetting];
            }
        }

        /// <summary>
        /// Bound by the first constructor call. Until then, the Contains call in GetValueOrDefault
        /// throws, and the catch returns the default.
        /// </summary>
        private static IsolatedStorageSettings isfSettings = null;

        public AppSettings()
        {
            // Exceptions during setup are swallowed, so constructing an instance never throws.
            try
            {
                isfSettings = IsolatedStorageSettings.ApplicationSettings;
                // This guard keeps later instances from appending the languages a second time.
                if (googleLangSource.Count == 0)
                {
                    // Splitting "<option value=af>Afrikaans</option>" yields "af" then
                    // "Afrikaans", so even positions hold codes and odd positions hold names. For
                    // i = 0, that entry is passed as name "Afrikaans", icon path "icons/af.png"
                    // and code "af". The integer division drops an unpaired trailing token.
                    string[] values = languages.Split(new string[] { "<option value=", ">", "</option>", "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
                    for (int i = 0; i < values.Length / 2; i++)
                        googleLangSource.Add(new Language(
                            values[i * 2 + 1],
                            "icons/" + values[i * 2] + ".png",
                            values[i * 2]));
                }
                if (history == null)
                {
                    BackgroundWorker worker = new BackgroundWorker();

                    // LoadHistory fills its own collection before history is assigned, and the
                    // CollectionChanged handler is attached only afterwards. Adding the loaded
                    // items therefore never triggers SaveHistory; only later changes rewrite the
                    // file.
                    worker.DoWork += (_, __) =>
                    {
                        history = LoadHistory();
                        history.CollectionChanged += (___, _____) => { SaveHistory(); };
                    };

                    worker.RunWorkerAsync();
                   
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Adds a missing key or replaces the existing value, then calls Save so every write is
        /// persisted at once. It returns whether a change was recorded. If anything throws, the
        /// value is assigned through the indexer without saving, and the method reports a change.
        /// </summary>
        static bool AddOrUpdateValue(string Key, Object value)
        {
            bool valueChanged = false;
            try
            {
                if (isfSettings.Contains(Key))
                {
                    if (isfSettings[Key] != value)
                    {
                        isfSettings[Key] = value;
                        valueChanged = true;
                    }
                }
                else
                {
                    isfSettings.Add(Key, value);
                    valueChanged = true;
                }
                isfSettings.Save();
            }

            catch
            {
                isfSettings[Key] = value;
                valueChanged = true;
            }
            return valueChanged;
        }
        /// <summary>
        /// Returns the stored value cast to valueType. It falls back to defaultValue when the key
        /// is absent or when any exception occurs, such as an InvalidCastException for a value of
        /// another type or an unbound store.
        /// </summary>
        static valueType GetValueOrDefault<valueType>(string Key, valueType defaultValue)
        {
            try
            {
                if (isfSettings.Contains(Key))
                {
                    return (valueType)isfSettings[Key];
                }
                return defaultValue;
            }
            catch
            {
                return defaultValue;
            }
        }

        const string SrcLangSettingKeyName = "SrcLangIdx";
        /// <summary>
        /// The default indices select entries of the parsed language list: 49 counts to "ru"
        /// (Russian), and DstLangSettingDefault 15 counts to "en" (English).
        /// </summary>
        const int SrcLangSettingDefault = 49;

        /// <summary>
        /// These static copies are refreshed from the store on every get and updated on every set.
        /// The getter itself always returns the stored value, not the cached one.
        /// </summary>
        static int sIdx = SrcLangSettingDefault;
        public int SrcLangIndexSetting
        {
            get
            {
                sIdx = GetValueOrDefault<int>(SrcLangSettingKeyName, SrcLangSettingDefault);
                return sIdx;
            }
            set
            {
                sIdx = value;
                AddOrUpdateValue(SrcLangSettingKeyName, value);

            }
        }

        const string DstLangSettingKeyName = "DstLangIdx";
        const int DstLangSettingDefault = 15;

        static int dIdx = DstLangSettingDefault;
        public int DstLangIndexSetting
        {
            get
            {
                dIdx = GetValueOrDefault<int>(DstLangSettingKeyName, DstLangSettingDefault);
                return dIdx;
            }
            set
            {
                dIdx = value;
                AddOrUpdateValue(DstLangSettingKeyName, value);
            }
        }

        const string SrcTextSettingKeyName = "SrcText";
        const string SrcTextSettingDefault = "";

        public string SrcTextSetting
        {
            get
            {
                return GetValueOrDefault<string>(SrcTextSettingKeyName, SrcTextSettingDefault);
            }
            set
            {
                AddOrUpdateValue(SrcTextSettingKeyName, value);
            }

        }

        const string DstTextSettingKeyName = "DstText";
        const string DstTextSettingDefault = "";

        public string DstTextSetting
        {
            get
            {
                return GetValueOrDefault<string>(DstTextSettingKeyName, DstTextSettingDefault);
            }
            set
            {
                AddOrUpdateValue(DstTextSettingKeyName, value);
            }
        }

        const string MediaElementSourceSettingKeyName = "";
        const string MediaElementSourceSettingDefault = "";

        public string MediaElementSource
        {
            get
            {
                return GetValueOrDefault<string>(MediaElementSourceSettingKeyName, MediaElementSourceSettingDefault);
            }
            set
            {
                AddOrUpdateValue(MediaElementSourceSettingKeyName, value);
            }
        }

        const string SoundEffectSettingKeyName = "KeySound";
        const bool SoundEffectSettingDefault = true;

        public bool SoundEffectSetting
        {
            get
            {
                return GetValueOrDefault<bool>(SoundEffectSettingKeyName, SoundEffectSettingDefault);
            }
            set
            {
                AddOrUpdateValue(SoundEffectSettingKeyName, value);
            }
        }

        const string PauseMusicSettingKeyName = "PauseOnTTS";
        const bool PauseMusicSettingDefault = true;

        public bool PauseMusicSetting
        {
            get
            {
                return GetValueOrDefault<bool>(PauseMusicSettingKeyName, PauseMusicSettingDefault);
            }
            set
            {
                AddOrUpdateValue(PauseMusicSettingKeyName, value);
            }
        }

        const string VolumeSettingKeyName = "Volume";
        const double VolumeSettingDefault = 90.0;

        public double VolumeSetting
        {
            get
            {
                double volume = GetValueOrDefault<double>(VolumeSettingKeyName, VolumeSettingDefault);
                // Stored values below 10 read back as 10, so a stored 5 returns 10.0. The setter
                // stores the value unclamped.
                return volume < 10.0 ? 10.0 : volume;
            }
            set
            {
                AddOrUpdateValue(VolumeSettingKeyName, value);
            }
        }

        const string VoteSettingKeyName = "Vote";
        const int VoteSettingDefault = 0;

        public int VoteSetting
        {
            get
            {
                return GetValueOrDefault<int>(VoteSettingKeyName, VoteSettingDefault);
            }
            set
            {
                AddOrUpdateValue(VoteSettingKeyName, value);
            }
        }

        const string ShutterButtonSettingKeyName = "UseShutter";
        const bool ShutterButtonSettingDefault = false;

        public bool ShutterButtonSetting
        {
            get
            {
                return GetValueOrDefault<bool>(ShutterButtonSettingKeyName, ShutterButtonSettingDefault);
            }
            set
            {
                AddOrUpdateValue(ShutterButtonSettingKeyName, value);
            }
        }

        const string HistorySettingKeyName = "SaveHistory";
        const bool HistorySettingDefault = false;

        public bool HistorySetting
        {
            get
            {
                return GetValueOrDefault<bool>(HistorySettingKeyName, HistorySettingDefault);
            }
            set
            {
                AddOrUpdateValue(HistorySettingKeyName, value);
            }
        }

        const string IsMutedSettingKeyName = "Mute";
        const bool IsMutedSettingDefault = false;

        public bool IsMutedSetting
        {
            get
            {
                return GetValueOrDefault<bool>(IsMutedSettingKeyName, IsMutedSettingDefault);
            }
            set
            {
                AddOrUpdateValue(IsMutedSettingKeyName, value);
            }

        }
        const string FirstRunSettingKeyName = "FirstRun";
        const bool FirstRunSettingDefault = true;

        public bool FirstRunSetting
        {
            get
            {
                return GetValueOrDefault<bool>(FirstRunSettingKeyName, FirstRunSettingDefault);
            }
            set
            {
                AddOrUpdateValue(FirstRunSettingKeyName, value);
            }

        }


        const string historyFileName = "history.dat";

        /// <summary>
        /// Each record is four length-prefixed strings followed by an Int64 tick count, the layout
        /// SaveHistory writes. Records are read until the stream position reaches its length. The
        /// result is never null: a missing file gives an empty collection, and an error while
        /// opening or reading gives whatever was read before it.
        /// </summary>
        public static SortableObservableCollection<HistoryItem> LoadHistory()
        {
            SortableObservableCollection<HistoryItem> loaded = new SortableObservableCollection<HistoryItem>();
            using (IsolatedStorageFile appStorage = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (appStorage.FileExists(historyFileName))
                {
                    try
                    {
                        using (IsolatedStorageFileStream fileStream = new IsolatedStorageFileStream(historyFileName, FileMode.Open, appStorage))
                        {
                            System.IO.BinaryReader reader = new System.IO.BinaryReader(fileStream);
                            while (fileStream.Position < fileStream.Length)
                            {
                                try
                                {
                                    loaded.Add(new HistoryItem(
                                        reader.ReadString(),
                                        reader.ReadString(),
                                        reader.ReadString(),
                                        reader.ReadString(),
                                        new DateTime(reader.ReadInt64())
                                        ));


                                }
                                catch
                                {
                                    // A truncated or malformed record ends reading, and the
                                    // records before it are kept.
                                    break;
                                }
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }

            return loaded;
        }

        /// <summary>
        /// Does nothing while history is still null. FileMode.Create truncates the file, so each
        /// call rewrites every item in collection order rather than appending. Any exception is
        /// swallowed, leaving the file as far as it got.
        /// </summary>
        public static void SaveHistory()
        {
            if (history != null)
            {
                using (IsolatedStorageFile appStorage = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    try
                    {
                        using (IsolatedStorageFileStream fileStream = new IsolatedStorageFileStream(historyFileName, FileMode.Create, appStorage))
                        {
                            System.IO.BinaryWriter writer = new System.IO.BinaryWriter(fileStream);
                            foreach (var item in history)
                            {
                                writer.Write(item.SourceLang);
                                writer.Write(item.DestLang);
                                writer.Write(item.Source);
                                writer.Write(item.Translation);
                                writer.Write(item.Date.Ticks);
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }
    }
}
