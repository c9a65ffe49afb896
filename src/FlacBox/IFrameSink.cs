namespace FlacBox
{
    /// <summary>
    /// Implementers of this interface can record start/end positions of each FLAC
    /// frame within a parent FLAC stream.
    /// </summary>
    internal interface IFrameSink
    {
        /// <summary>
        /// Positions and sample numbers are long so streams past 2^31 bytes or samples fit.
        /// </summary>
        void StartFrame(long streamPosition, long startSample);

        void EndFrame(long streamPosition, long endSample);
    }
}
