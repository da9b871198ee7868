namespace SequencerAndroid
{
    /// <summary>
    /// A named pitch, such as A4 at 440 Hz.
    /// </summary>
    public class Note
    {
        #region Properties

        public string Name { get; set; }

        public double Frequency { get; set; }

        #endregion

        public Note(string name, double frequency)
        {
            Name = name;
            Frequency = frequency;
        }
    }
}
