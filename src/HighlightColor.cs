/*
 * Highlight colour choices; SequencerGame.ActiveHighlight maps each to RGB, Cyan by default.
 */
namespace SequencerAndroid
{
    public enum HighlightColor
    {
        Cyan,
        BrightGreen,
        Magenta,
        Orange,
        Red
    }
}
