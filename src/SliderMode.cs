/*
 * Two slider modes, Step and Table, numbered 0 and 1 by default.
 */
namespace SequencerAndroid
{
    public enum SliderMode
    {
        Step,
        Table
    }
}
