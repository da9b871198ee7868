/*
 * Groups sound samples under a name, keyed case-insensitively by current culture rules, so "Kick"
 * and "kick" are one entry.
 */
using System;
using System.Collections.Generic;

namespace SequencerAndroid
{
    public class SoundSampleGroup
    {
        public string Name { get; set; }

        public Dictionary<string, SoundSample> SoundSamples { get; set; }

        public SoundSampleGroup()
        {
            SoundSamples = new Dictionary<string, SoundSample>(StringComparer.CurrentCultureIgnoreCase);
        }
    }
}
