namespace FlacBox
{
    /// <summary>
    /// Indicates how a channel's samples are assigned.
    /// </summary>
    public enum SoundChannelAssignment
    {
        /// <summary>
        /// Left to BackRight follow FLAC channel order; Average and Difference hold mid and side
        /// channels.
        /// </summary>
        Left = 0,
        Right = 1,
        Center = 2,
        LFE = 3,
        BackLeft = 4,
        BackRight = 5,
        Average = 6,
        Difference = 7,
        Unknown = 8,
    }
}
