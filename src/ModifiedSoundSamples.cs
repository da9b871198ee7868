using System.Collections.Concurrent;
using System.Collections.Generic;

namespace SequencerAndroid
{
    /// <summary>
    /// The pitch-shifted copies of samples that shifted steps play. The mixing thread and the
    /// screen's thread both read and fill the table, so it is a concurrent dictionary.
    /// </summary>
    public static class ModifiedSoundSamples
    {
        #region Properties

        public static ConcurrentDictionary<string, ModifiedSoundSample> Samples { get; private set; }

        #endregion

        public static void Initialize()
        {
            if (Samples == null)
            {
                Samples = new ConcurrentDictionary<string, ModifiedSoundSample>();
            }
        }

        /// <summary>
        /// Resamples the named sample by the semitone's frequency ratio: +12 reads the base data
        /// twice as fast into half as many samples, -12 half as fast into twice as many.
        /// </summary>
        public static void LoadSampleSemitone(string key, string sampleName, int semitone)
        {
            short[] source = SequencerAssets.SoundSamples[sampleName].BaseAudioData;
            double ratio = AudioReference.SemiTones[semitone];
            short[] shifted = new short[(int)(source.Length / ratio)];

            for (int i = 0; i < shifted.Length; i++)
            {
                double position = i * ratio;
                int index = (int)position;
                double next = index + 1 < source.Length ? source[index + 1] : source[index];
                shifted[i] = (short)(source[index] + (next - source[index]) * (position - index));
            }

            Samples[key] = new ModifiedSoundSample() { Key = key, AudioData = shifted };
        }

        public static void LoadSampleSet(List<SampleData> samples)
        {
            foreach (SampleData sample in samples)
            {
                LoadSampleSemitone(sample.Key, sample.Name, sample.Semitone);
            }
        }
    }
}
