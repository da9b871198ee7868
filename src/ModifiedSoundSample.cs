namespace SequencerAndroid
{
    /// <summary>
    /// A sample's audio resampled to another pitch, kept under the key GenerateKey gives.
    /// </summary>
    public class ModifiedSoundSample
    {
        #region Properties

        public string Key { get; set; }

        public short[] AudioData { get; set; }

        #endregion

        /// <summary>
        /// One key per sample name and semitone shift, for example "Snare 2|7".
        /// </summary>
        public static string GenerateKey(string sampleName, int shift)
        {
            return sampleName + "|" + shift.ToString();
        }
    }
}
