using System;

namespace SoundSynth
{
    /// <summary>
    /// Turns one block of mixed audio into the equalizer's 25 band levels.
    /// </summary>
    public static class PeakMeter
    {
        private const int BAND_COUNT = 25;
        private const double FLOOR_DECIBELS = -60.0;

        /// <summary>
        /// Takes the block's spectrum and returns, low bands first, the loudest bin of each band
        /// as 0 (at or below -60 dB of full scale) to 255 (full scale). Bands are spaced
        /// logarithmically over the bins, at least one bin each.
        /// </summary>
        public static byte[] CalculateFrequenciesMonoDouble(double[] samples, int sampleRate)
        {
            byte[] peaks = new byte[BAND_COUNT];
            int binCount = samples.Length / 2;
            if (binCount < BAND_COUNT)
            {
                return peaks;
            }

            int startBin = 1;
            for (int band = 0; band < BAND_COUNT; band++)
            {
                int endBin = (int)Math.Round(Math.Pow(binCount, (band + 1) / (double)BAND_COUNT));
                endBin = Math.Min(binCount, Math.Max(endBin, startBin + 1));
                if (band == BAND_COUNT - 1)
                {
                    endBin = binCount;
                }

                double loudest = 0;
                for (int bin = startBin; bin < endBin; bin++)
                {
                    loudest = Math.Max(loudest, BinAmplitude(samples, bin));
                }

                double decibels = 20.0 * Math.Log10(Math.Max(loudest, 1e-9));
                peaks[band] = (byte)Math.Clamp((decibels - FLOOR_DECIBELS) / -FLOOR_DECIBELS * 255.0, 0, 255);
                startBin = Math.Min(endBin, binCount - 1);
            }

            return peaks;
        }

        /// <summary>
        /// The amplitude of one DFT bin relative to a full-scale 16-bit sine, by rotating a unit
        /// phasor across the block.
        /// </summary>
        private static double BinAmplitude(double[] samples, int bin)
        {
            double angle = 2.0 * Math.PI * bin / samples.Length;
            double stepCos = Math.Cos(angle), stepSin = Math.Sin(angle);
            double cos = 1, sin = 0, real = 0, imaginary = 0;

            for (int i = 0; i < samples.Length; i++)
            {
                real += samples[i] * cos;
                imaginary -= samples[i] * sin;
                double nextCos = cos * stepCos - sin * stepSin;
                sin = sin * stepCos + cos * stepSin;
                cos = nextCos;
            }

            return Math.Sqrt(real * real + imaginary * imaginary) * 2.0 / samples.Length / 32768.0;
        }
    }
}
