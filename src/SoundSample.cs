/*
 * Loads a named sound's 16-bit sample data from an app asset, choosing the loader by file
 * extension. Loaded reports whether data was read, and BaseAudioData holds the result.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SequencerAndroid
{
    public partial class SoundSample
    {
        private bool _loaded;
        private string _resourcePath;
        private short[] _baseAudioData;

        public bool Loaded 
        {
            get { return _loaded; }
        }

        public float BaseFrequency { get; set; }

        public float ScaleDownFactor { get; set; }

        public string GroupName { get; set; }

        public string Name { get; set; }

        public string ResourcePath 
        {
            get { return _resourcePath; }
        }

        public short[] BaseAudioData
        {
            get { return _baseAudioData; }
            set { _baseAudioData = value; }
        }

        /// <summary>
        /// The partial path in the cotent directory to a resource file for a sound in the group.
        /// </summary>
        /// <param name="resourcePath"></param>
        public SoundSample(string resourcePath)
        {
            _loaded = false;
            _resourcePath = resourcePath;
        }

        public void LoadAudioData()
        {
            // A path ending in neither exactly .wav nor .mp3 loads nothing and leaves Loaded
            // false.
            if (_resourcePath.EndsWith(".wav"))
            {
                LoadWavData();
            }
            else if (_resourcePath.EndsWith(".mp3"))
            {
                LoadMp3Data();
            }
        }

        private void LoadWavData()
        {
            // The header is skipped by size, not parsed, so the file is read as if its header were
            // always 44 bytes.
            int WAV_HEADER_SIZE = 44;
            string assetKey = "Content/" + _resourcePath;

            // Open sits outside the try, so an exception from it reaches the caller instead of
            // setting Loaded false.
            using (Stream s = SequencerAssets.AssetManager.Open(assetKey))
            {
                // Read the header from the file.
                byte[] header = new byte[WAV_HEADER_SIZE];

                try
                {
                    MemoryStream ms = new MemoryStream();
                    s.CopyTo(ms);
                    ms.Seek(0, SeekOrigin.Begin);

                    // A file of 44 bytes or fewer leaves Loaded false and BaseAudioData unchanged.
                    if (ms.Length > WAV_HEADER_SIZE)
                    {
                        byte[] buffer = new byte[ms.Length - WAV_HEADER_SIZE];
                        ms.Read(header, 0, WAV_HEADER_SIZE);
                        ms.Read(buffer, 0, buffer.Length);
                        // Two bytes per short: an 88,244-byte file gives 88,200 data bytes and
                        // 44,100 samples, and an odd trailing byte is dropped.
                        _baseAudioData = new short[buffer.Length / 2];
                        Buffer.BlockCopy(buffer, 0, _baseAudioData, 0, _baseAudioData.Length * 2);

                        _loaded = true;
                    }
                }
                catch (Exception)
                {
                    // A failure while copying or reading leaves Loaded false.
                    _loaded = false;
                }
            }
        }
    }
}
