/*
 * Holds one sequencer step: whether it plays, its volume and sound sample, and a semitone shift
 * that sets Pitch and a key for the shifted sample's data.
 */
namespace SequencerAndroid
{
    public class Step
    {
        private short[] _modifiedAudioData;
        private int _shift;
        private string _sampleKey;
        private SoundSample _sample;

        public bool Active { get; set; }

        public bool EditMode { get; set; }

        public bool Modified { get { return GetModified(); } }

        public int Shift
        {
            get { return _shift; }
            set { SetShift(value); }
        }

        public float Pitch { get; set; }

        public float Volume { get; set; }

        public string SampleKey
        {
            get { return _sampleKey; }
        }

        public SoundSample Sample
        {
            get { return _sample; }
            set { SetSample(value); }
        }

        public short[] ModifiedAudioData
        {
            get { return _modifiedAudioData; }
            set { _modifiedAudioData = value; }
        }

        public Step()
        {
            Active = false;
            Pitch = 1f;
            Volume = 1f;
        }

        private bool GetModified()
        {
            // A Pitch set directly rather than through Shift also counts as modified.
            return (Pitch != 1f) ;
        }

        private void SetSample(SoundSample value)
        {
            _sample = value;
            // Re-runs the current shift so the key follows the new sample's name.
            SetShift(Shift);
        }

        private void SetShift(int value)
        {
            // A shift outside −12 to 12 is ignored, keeping the previous Shift, Pitch and key.
            if (value >= -12 && value <= 12)
            {
                this._shift = value;
                this.Pitch = AudioReference.SemiTones[_shift];

                // Only a shifted step with a sample gets a key, otherwise it is empty; before
                // Sample or Shift is first set, SampleKey is null.
                if (this.Sample != null && this._shift != 0)
                {
                    this._sampleKey = ModifiedSoundSample.GenerateKey(this.Sample.Name, this._shift);
                }
                else
                {
                    this._sampleKey = "";
                }
            }
        }
    }
}
