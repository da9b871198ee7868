/*
 * Two modulation wave shapes as enum values: sine and triangle.
 */
namespace SequencerAndroid
{
    public enum ModulationType
    {
        Sine,
        Triangle
    }
}
