namespace VoiceTranslator
{
    /// <summary>
    /// One entry of the language list: the name shown, the flag icon and the language code sent
    /// to the servers.
    /// </summary>
    public class Language
    {
        public string Name { get; private set; }

        public string Icon { get; private set; }

        public string Code { get; private set; }

        /// <summary>
        /// The first letter of the name, by which the language list is grouped.
        /// </summary>
        public string FirstChar
        {
            get { return Name.Substring(0, 1); }
        }

        public Language(string name, string icon, string code)
        {
            Name = name;
            Icon = icon;
            Code = code;
        }
    }
}
