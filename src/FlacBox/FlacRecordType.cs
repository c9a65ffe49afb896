namespace FlacBox
{
    /// <summary>
    /// Represents type of current record in FLAC stream.
    /// </summary>
    public enum FlacRecordType
    {
        /// <summary>
        /// Nothing has been read from the stream yet.
        /// </summary>
        None,

        /// <summary>
        /// EOF has been reached.
        /// </summary>
        Eof,

        /// <summary>
        /// Stream metadata (apply to whole stream).
        /// </summary>
        Stream,

        /// <summary>
        /// Block (marker for metadat apply to certain stream block).
        /// </summary>
        MetadataBlock,

        /// <summary>
        /// Main FLAC stream section.
        /// Frames will be presented as:
        /// - Frame Header
        /// - Subframes
        /// - Frame Footer
        /// </summary>
        Frame,

        /// <summary>
        /// Frame footer.
        /// </summary>
        FrameFooter,

        /// <summary>
        /// A subframe from the subframes section.
        /// </summary>
        Subframe,

        /// <summary>
        /// Synchronization after error occured.
        /// </summary>
        Sync,

        /// <summary>
        /// An unrecoverable error occured.
        /// </summary>
        Error,
    }
}
