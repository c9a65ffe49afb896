/*
 * Tests that AppSettings parses its language list with Russian and English as the default pair,
 * that settings written through one instance are read back by a new one, and that saved history
 * loads again while a record cut short at the end of history.dat is dropped. xUnit builds a fresh
 * instance of the class for each test, so the constructor calls Phones.EmptyStore before every
 * test.
 */
using System;
using System.IO.IsolatedStorage;
using System.Linq;
using VoiceTranslator;
using Xunit;

namespace VoiceTranslator.Tests
{
    public class AppSettingsTests
    {
        public AppSettingsTests()
        {
            Phones.EmptyStore();
        }

        [Fact]
        public void TheLanguageListIsParsedWithItsDefaults()
        {
            AppSettings settings = new AppSettings();

            // Each of the 65 entries must have its own code; a duplicate "lt" would also make the
            // Single lookup below throw.
            Assert.Equal(65, AppSettings.LangSource.Count);
            Assert.Equal(65, AppSettings.LangSource.Select(l => l.Code).Distinct().Count());
            Language lithuanian = AppSettings.LangSource.Single(l => l.Code == "lt");
            Assert.Equal("Lithuanian", lithuanian.Name);
            Assert.Equal("icons/lt.png", lithuanian.Icon);
            Assert.Equal("Russian", settings.FromLanguage.Name);
            Assert.Equal("English", settings.ToLanguage.Name);
        }

        [Fact]
        public void SettingsSurviveANewAppSettings()
        {
            AppSettings settings = new AppSettings();
            // A new AppSettings is expected to read this stored index back as the target language
            // Spanish.
            settings.DstLangIndexSetting = 53;
            settings.ShutterButtonSetting = true;
            settings.SrcTextSetting = "hello";
            settings.VolumeSetting = 5;

            AppSettings again = new AppSettings();
            Assert.Equal("Spanish", again.ToLanguage.Name);
            Assert.True(again.ShutterButtonSetting);
            Assert.Equal("hello", again.SrcTextSetting);
            Assert.Equal(10.0, again.VolumeSetting);
            // A change made through the second instance must show on the first, so the two read
            // the stored value rather than each keeping its own copy.
            again.VolumeSetting = 50;
            Assert.Equal(50.0, settings.VolumeSetting);
        }

        [Fact]
        public void HistorySurvivesAndATruncatedRecordIsDropped()
        {
            // history is static, so the test replaces it to control exactly the two records that
            // SaveHistory writes.
            AppSettings.history = new SortableObservableCollection<HistoryItem>();
            AppSettings.history.Add(new HistoryItem("en", "es", "hello", "hola", new DateTime(2012, 5, 1)));
            AppSettings.history.Add(new HistoryItem("en", "ru", "world", "мир", new DateTime(2012, 5, 2)));
            AppSettings.SaveHistory();

            SortableObservableCollection<HistoryItem> loaded = AppSettings.LoadHistory();
            Assert.Equal(new[] { "hola", "мир" }, loaded.Select(h => h.Translation));
            Assert.Equal(new DateTime(2012, 5, 2), loaded[1].Date);

            // Cutting the last 3 bytes off history.dat leaves the second record incomplete;
            // LoadHistory must then return only the first, intact record.
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            using (IsolatedStorageFileStream file = store.OpenFile("history.dat", System.IO.FileMode.Open))
                file.SetLength(file.Length - 3);
            Assert.Equal("hello", AppSettings.LoadHistory().Single().Source);
        }
    }
}
