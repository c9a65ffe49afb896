namespace FlacBox
{
    /// <summary>
    /// Indicates a type of subframe encoding.
    /// </summary>
    public enum SubframeType
    {
        /// <summary>
        /// Reserved, currently unused
        /// </summary>
        Reserved,

        /// <summary>
        /// The subframe consists of single sample value repeated a number of times.
        /// </summary>
        SubframeConstant,

        /// <summary>
        /// The subframe simply contains non-compressed samples.
        /// </summary>
        SubframeVerbatim,

        /// <summary>
        /// The encoder tried to find a linear predictor, not just a constant, but none was good enough (for example, the prediction error is too big).
        /// </summary>
        SubframeFixed,

        /// <summary>
        /// The encoder found a linear predictor for the signal and used it.
        /// </summary>
        SubframeLpc,
    }
}
