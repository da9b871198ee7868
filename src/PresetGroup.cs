/*
 * A named set of presets, stored by name for lookup.
 */
using System;
using System.Collections.Generic;

namespace SequencerAndroid
{
    public class PresetGroup
    {
        #region Properties

        public string Name { get; set; }

        public Dictionary<string, Preset> Presets { get; set; }
        
        #endregion

        public PresetGroup()
        {
            // Names that differ only by case map to one entry.
            Presets = new Dictionary<string, Preset>(StringComparer.CurrentCultureIgnoreCase);
        }
    }
}
