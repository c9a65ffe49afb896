namespace FlacBox
{   
    /// <summary>
    /// In general, the metadata-block structure is 
    ///  [1 bit] "last metadata-block" flag
    ///  [7 bits] block type code, 
    ///  [3 bytes] length (size of following metadata fields, NOT including the 'last metadata-block' flag and the block type code).
    ///
    /// </summary>
    public enum FlacMetadataBlockType
    {
        /// <summary>
        /// This block type code indicates the metadata block is a STREAMINFO block. There may be only one such block per stream.
        /// </summary>
        Streaminfo = 0,

        /// <summary>
        /// This block type code indicates the metadata block is a PADDING block. PADDING blocks are used to reserve space for metadata manipulation at a later time. This saves rewriting the entire FLAC file when a small amount of metadata is being updated. Otherwise, with PADDING blocks, it is possible to update metadata by rewriting only the PADDING block and the metadata that changed.
        /// </summary>
        Padding = 1,

        /// <summary>
        /// This block type code indicates the metadata block is a APPLICATION block. The first four bytes of the metadata block contain an application ID to identify the client.
        /// </summary>
        Application = 2,

        /// <summary>
        /// This block type code indicates the metadata block is a SEEKTABLE block. A seek table is a list of points in the FLAC stream at regular intervals that tells the decoder approximately where sample 'X' is, allowing fast seeking in stream. There may be only one such block per stream.
        /// </summary>
        Seektable = 3,

        /// <summary>
        /// This block type code indicates the metadata block is a VORBIS_COMMENT block. A Vorbis comment contains a set of name=value pairs which can describe the contents of the FLAC file.
        /// </summary>
        VorbisComment = 4,

        /// <summary>
        /// This block type code indicates the metadata block is a CUESHEET block. A cue sheet lists information about the tracks and index points of an album stored in the FLAC file.
        /// </summary>
        Cuesheet = 5,

        /// <summary>
        /// This block type code indicates the metadata block is a PICTURE block. These blocks may contain picture data, like a booklet image. Multiple of these blocks may occur per stream.
        /// </summary>
        Picture = 6,

        /// <summary>
        /// This is an internal block type code. It is not actually stored in the stream, and only used internally.
        /// </summary>
        Invalid = 127,
    }
}
