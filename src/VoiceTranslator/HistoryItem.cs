/*
 * Holds one translation record, set in the constructor and read-only after that; Time, OSample and
 * TSample only re-expose Date as text, Source and Translation.
 */
using System;

namespace VoiceTranslator
{
    /// <summary>
    /// One saved translation. Time, OSample and TSample are what the history page shows.
    /// </summary>
    public class HistoryItem
    {
        public string SourceLang { get; private set; }

        public string DestLang { get; private set; }

        public string Source { get; private set; }

        public string Translation { get; private set; }

        public DateTime Date { get; private set; }

        public string Time
        {
            // ToString with no format uses the current culture's short date and long time pattern,
            // so the text shown follows the phone's region settings.
            get { return Date.ToString(); }
        }

        public string OSample
        {
            get { return Source; }
        }

        public string TSample
        {
            get { return Translation; }
        }

        public HistoryItem(string sourceLang, string destLang, string source, string translation, DateTime date)
        {
            SourceLang = sourceLang;
            DestLang = destLang;
            Source = source;
            Translation = translation;
            Date = date;
        }
    }
}
