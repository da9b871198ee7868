namespace SequencerAndroid
{
    /// <summary>
    /// How SequenceStream weighs channel and step volumes when it mixes.
    /// </summary>
    public class MixingOptions
    {
        public VolumeAdjustmentMode VolumeAdjustmentMode { get; set; }
    }
}
