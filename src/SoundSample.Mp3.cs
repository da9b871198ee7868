/*
 * Fills SoundSample's _baseAudioData from the packaged asset that _resourcePath names under
 * Content/, and sets _loaded to whether any samples came out. An exception while opening or
 * decoding only sets _loaded to false, leaving _baseAudioData as it was.
 */
using System;
using System.IO;

namespace SequencerAndroid
{
    public partial class SoundSample
    {
        /// <summary>
        /// Decodes an MP3 asset with NLayer into 16-bit samples, first channel only, as
        /// LoadWavData does for WAV files.
        /// </summary>
        private void LoadMp3Data()
        {
            string assetKey = "Content/" + _resourcePath;

            try
            {
                using (Stream s = SequencerAssets.AssetManager.Open(assetKey))
                using (var mpeg = new NLayer.MpegFile(s))
                {
                    float[] buffer = new float[mpeg.SampleRate * mpeg.Channels];
                    var samples = new System.Collections.Generic.List<short>();
                    int read;

                    while ((read = mpeg.ReadSamples(buffer, 0, buffer.Length)) > 0)
                    {
                        for (int i = 0; i < read; i += mpeg.Channels)
                        {
                            // Samples are clamped to -1..1, scaled and truncated toward zero, so
                            // 1.0 gives 32767, -1.0 gives -32767 and 0.5 gives 16383.
                            samples.Add((short)(Math.Clamp(buffer[i], -1f, 1f) * short.MaxValue));
                        }
                    }

                    _baseAudioData = samples.ToArray();
                    _loaded = _baseAudioData.Length > 0;
                }
            }
            catch (Exception)
            {
                _loaded = false;
            }
        }
    }
}
