/*
 * Two step editing modes, Slider and Piano, numbered 0 and 1 by default.
 */
namespace SequencerAndroid
{
    public enum StepEditMode
    {
        Slider,
        Piano
    }
}
