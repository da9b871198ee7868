/*
 * A single timing bar mode, Step, whose value 0 is the enum's default.
 */
namespace SequencerAndroid
{
    public enum TimingBarMode
    {
        Step
    }
}
