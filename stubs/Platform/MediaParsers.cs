// Stand-in for MediaParsers.WaveFormatExtensible, the outside helper library's wave format
// description that SequenceStream fills and asks for buffer durations.
namespace MediaParsers
{
    public class WaveFormatExtensible
    {
        public short FormatTag { get; set; }
        public short Channels { get; set; }
        public int SamplesPerSec { get; set; }
        public int AverageBytesPerSecond { get; set; }
        public short BlockAlign { get; set; }
        public short BitsPerSample { get; set; }

        /// <summary>How long a buffer of this many bytes plays, in 100 ns ticks.</summary>
        public long AudioDurationFromBufferSize(uint audioDataSize)
        {
            if (AverageBytesPerSecond == 0)
            {
                return 0;
            }
            return audioDataSize * 10000000L / AverageBytesPerSecond;
        }
    }
}
