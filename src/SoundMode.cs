/*
 * Two sound modes, Sample and Synth, numbered 0 and 1 by default.
 */
namespace SequencerAndroid
{
    public enum SoundMode
    {
        Sample,
        Synth
    }
}
