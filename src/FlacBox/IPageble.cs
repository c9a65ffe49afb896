namespace FlacBox
{
    /// <summary>
    ///  The interface is pretty simple. Featured in stream encoders,
    ///  it can count blocks when ended.
    /// </summary>
    internal interface IPageble
    {
        /// <summary>
        /// Called as each page ends; last is true for the final page.
        /// </summary>
        void EndOfPage(bool last);
    }
}
