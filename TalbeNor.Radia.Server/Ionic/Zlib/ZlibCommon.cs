namespace Ionic.Zlib
{
    #region Enumerations
    /// <summary>
    ///   Describes how to flush the current deflate operation.
    /// </summary>
    /// <remarks>
    ///   The different FlushType values are useful when using a Deflate in a streaming application.
    /// </remarks>
    public enum FlushType
    {
        /// <summary>No flush at all.</summary>
        None,

        /// <summary>Closes the current block, but doesn't flush it to
        ///   the output. Used internally only in hypothetical
        ///   scenarios.  This was supposed to be removed by Zlib, but it is
        ///   still in use in some edge cases.
        /// </summary>
        Partial,

        /// <summary>
        ///   Use this during compression to specify that all pending output should be
        ///   flushed to the output buffer and the output should be aligned on a byte
        ///   boundary.  You might use this in a streaming communication scenario, so that
        ///   the decompressor can get all input data available so far.  When using this
        ///   with a ZlibCodec, <c>AvailableBytesIn</c> will be zero after the call if
        ///   enough output space has been provided before the call.  Flushing will
        ///   degrade compression and so it should be used only when necessary.
        /// </summary>
        Sync,

        /// <summary>
        ///   Use this during compression to specify that all output should be flushed, as
        ///   with <c>FlushType.Sync</c>, but also, the compression state should be reset
        ///   so that decompression can restart from this point if previous compressed
        ///   data has been damaged or if random access is desired.  Using
        ///   <c>FlushType.Full</c> too often can significantly degrade the compression.
        /// </summary>
        Full,

        /// <summary>Signals the end of the compression/decompression stream.</summary>
        Finish,
    }

    /// <summary>
    ///   The compression level to be used when using a DeflateStream or ZlibStream with CompressionMode.Compress.
    /// </summary>
    public enum CompressionLevel
    {
        /// <summary>
        ///   None means that the data will be simply stored, with no change at all.
        ///   If you are producing ZIPs for archive purposes, this produces a file that
        ///   is larger than the uncompressed file.
        /// </summary>
        None = 0,

        /// <summary>
        /// Same as None.
        /// </summary>
        Level0 = 0,

        /// <summary>
        /// The fastest but least effective compression.
        /// </summary>
        BestSpeed = 1,

        /// <summary>
        /// A synonym for BestSpeed.
        /// </summary>
        Level1 = 1,


        /// <summary>
        /// A little slower, but better, than level 1.
        /// </summary>
        Level2 = 2,

        /// <summary>
        /// A little slower, but better, than level 2.
        /// </summary>
        Level3 = 3,

        /// <summary>
        /// A little slower than level 3, but with better compression.
        /// </summary>
        Level4 = 4,

        /// <summary>
        /// A little slower than level 4, but with better compression.
        /// </summary>
        Level5 = 5,

        /// <summary>
        /// The default compression level, with a good balance of speed and compression efficiency.
        /// </summary>
        Default = 6,
        /// <summary>
        /// A synonym for Default.
        /// </summary>
        Level6 = 6,

        /// <summary>
        /// Pretty good compression!
        /// </summary>
        Level7 = 7,

        /// <summary>
        /// Better compression than Level7!
        /// </summary>
        Level8 = 8,

        /// <summary>
        /// The "best" compression, where best means greatest reduction in size of the input data stream.
        /// This is also the slowest compression.
        /// </summary>
        BestCompression = 9,

        /// <summary>
        /// A synonym for BestCompression.
        /// </summary>
        Level9 = 9,
    }

    /// <summary>
    ///   The strategy to be used by the compressor.
    /// </summary>
    public enum CompressionStrategy
    {
        /// <summary>
        ///   The default strategy.
        /// </summary>
        Default = 0,

        /// <summary>
        ///   Strategy for data produced by a filter.
        /// </summary>
        Filtered = 1,

        /// <summary>
        ///   Uses Huffman coding only, without string matching.
        /// </summary>
        HuffmanOnly = 2,
    }

    /// <summary>
    ///   Create an instance of a ZlibCodec using the specified CompressionMode.
    /// </summary>
    public enum CompressionMode
    {
        /// <summary>
        ///   Used to specify that the stream should compress the data.
        /// </summary>
        Compress,

        /// <summary>
        ///   Used to specify that the stream should decompress the data.
        /// </summary>
        Decompress
    }
    #endregion

    /// <summary>
    ///   A bunch of constants used in the Zlib interface.
    /// </summary>
    public static class ZlibConstants
    {
        /// <summary>
        /// The maximum number of window bits for the Deflate algorithm.
        /// </summary>
        public const int WindowBitsMax = 15;

        /// <summary>
        /// The default number of window bits for the Deflate algorithm. 
        /// </summary>
        public const int WindowBitsDefault = 15;

        /// <summary> indicates everything is A-OK</summary>
        public const int Z_OK = 0;

        /// <summary> Indicates that the last operation reached the end of the stream.</summary>
        public const int Z_STREAM_END = 1;

        /// <summary>  The operation ended in need of a dictionary.</summary>
        public const int Z_NEED_DICT = 2;

        /// <summary>There was an error with the stream - not enough data, not open and readable, etc.</summary>
        public const int Z_STREAM_ERROR = -2;

        /// <summary>There was an error with the data - not enough data, bad data, etc.</summary>
        public const int Z_DATA_ERROR = -3;

        /// <summary>There was an error with the working buffer.</summary>
        public const int Z_BUF_ERROR = -5;

        /// <summary> The size of the working buffer used in the ZlibCodec class. Defaults to 16384 bytes.</summary>
        public const int WorkingBufferSizeDefault = 16384;

        /// <summary>The minimum size of the working buffer used in the ZlibCodec class.  Currently it is 1024 bytes.</summary>
        public const int WorkingBufferSizeMin = 1024;
    }

    /// <summary>
    /// Framing around the deflate data. ZLIB and GZIP wrap it in a header and trailer, while
    /// DEFLATE is the raw stream.
    /// </summary>
    internal enum ZlibStreamFlavor { ZLIB = 1950, DEFLATE = 1951, GZIP = 1952 }
    /// <summary>
    /// These take the implicit values 0, 1 and 2. Code that stores or compares them as ints depends
    /// on this order.
    /// </summary>
    internal enum DeflateFlavor { Store, Fast, Slow }

    /// <summary>
    /// Only FinishDone means the stream is complete. NeedMore asks the caller to supply more input
    /// or output space before calling again.
    /// </summary>
    internal enum BlockState
    {
        NeedMore,		// block not completed, need more input or more output
        BlockDone,		// block flush performed
        FinishStarted,	// finish started, need only more output at next deflate
        FinishDone		// finish done, accept no more input or output

    }
}
