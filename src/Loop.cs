namespace SequencerAndroid
{
    /// <summary>
    /// A run of flat step indexes, both ends inclusive, that playback repeats while Active.
    /// </summary>
    public class Loop
    {
        #region Properties

        public bool Active { get; set; }

        public int StartStepIndex { get; set; }

        public int EndStepIndex { get; set; }

        #endregion

        public Loop Copy()
        {
            return new Loop() { Active = Active, StartStepIndex = StartStepIndex, EndStepIndex = EndStepIndex };
        }
    }
}
