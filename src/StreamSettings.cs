/*
 * Holds audio stream format and buffer sizes as plain properties; nothing here derives or checks
 * them, so callers keep related values consistent.
 */
namespace SequencerAndroid
{
    public class StreamSettings
    {
        public short BitDepth { get; set; }

        public short ChannelCount { get; set; }

        public int BufferByteCount { get; set; }

        public int BufferSize { get; set; }

        public int ByteRate { get; set; }

        public int SampleCount { get; set; }

        public int SampleRate { get; set; }

        public int WriteBufferSize { get; set; }

        public double BytesPerMillisecond { get; set; }
    }
}
