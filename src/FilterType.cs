/*
 * Lists two filter kinds as enum values: chorus and phaser.
 */
namespace SequencerAndroid
{
    public enum FilterType
    {
        Chorus,
        Phaser
    }
}
