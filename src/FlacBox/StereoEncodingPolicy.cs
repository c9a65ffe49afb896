namespace FlacBox
{
    /// <summary>
    /// Indicates whether to consider subset of 4 stereo encodings while encoding stream.
    /// For stereo streams with 2 channels encoding as sub-independent and difference 
    /// might provide better compression ratio.
    ///
    /// </summary>
    public enum StereoEncodingPolicy
    {
        /// <summary>
        /// Each later value considers more stereo encodings than the one before it.
        /// </summary>
        AsIs,

        TrySides,

        TrySidesAndAverage,
    }
}
