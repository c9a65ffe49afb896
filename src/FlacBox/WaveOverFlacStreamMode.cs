namespace FlacBox
{
    /// <summary>
    /// Indicates whether is is a decoding or encoding stream.
    ///
    /// </summary>
    public enum WaveOverFlacStreamMode
    {
        /// <summary>
        /// Decode is 0, so an unset field of this type means decoding.
        /// </summary>
        Decode,
        Encode,
    }
}
