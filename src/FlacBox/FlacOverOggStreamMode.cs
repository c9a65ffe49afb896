namespace FlacBox
{
    /// <summary>
    /// Indicates whether it tries to encode or decode a FLAC stream.
    ///
    /// </summary>
    public enum FlacOverOggStreamMode
    {
        /// <summary>
        /// Decode is 0, so an unset field of this type means decoding.
        /// </summary>
        Decode,
        Encode,
    }
}
