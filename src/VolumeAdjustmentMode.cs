namespace SequencerAndroid
{
    /// <summary>
    /// Auto mixes each step at its channel's volume; Step also scales it by the step's own volume.
    /// </summary>
    public enum VolumeAdjustmentMode
    {
        Auto,
        Step
    }
}
