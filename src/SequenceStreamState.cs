namespace SequencerAndroid
{
    /// <summary>
    /// Paused comes first, so a new stream starts paused and its first Play acts.
    /// </summary>
    public enum SequenceStreamState
    {
        Paused,
        Playing
    }
}
