/*
 * Three choices for what an LFO drives: none, pitch or volume.
 */
namespace SequencerAndroid
{
    public enum LfoTarget
    {
        None,
        Pitch,
        Volume
    }
}
