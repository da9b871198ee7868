/*
 * Builds a fixed catalogue of synthesizer presets in static memory and sorts them into named
 * groups. Initialize allocates the shared collections, then alternates between
 * SetActivePresetGroup, which records the current group name and creates that group, and a long
 * run of per-preset methods. Each per-preset method fills one Preset through nested object
 * initializers and hands it to AddPreset. AddPreset stamps the preset with the current group name
 * and files it both in the flat name-keyed map and in that group's own map. A group switch has to
 * come before the presets meant for it, and the public collections stay null until Initialize has
 * run.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SequencerAndroid
{
    /// <summary>
    /// Every member is static, so all callers in the process read and write the same fields.
    /// Nothing here is usable until Initialize has completed at least once.
    /// </summary>
    public static class PresetDefinitions
    {
        /// <summary>
        /// Name of the group that AddPreset gives each newly accepted preset. Only
        /// SetActivePresetGroup writes it, and it stays null until the first such call, so every
        /// AddPreset has to follow one.
        /// </summary>
        private static string _presetGroup;
        /// <summary>
        /// Set to true only as the last step of Initialize. If a preset method throws part way
        /// through, the flag stays false, and a later Initialize call allocates fresh collections
        /// and builds everything again from the start.
        /// </summary>
        private static bool _initialized=false;
        /// <summary>
        /// Flat map of every preset across all groups, keyed by preset name. Because this is one
        /// map, a name can sit in only one group, and the first preset added under a name keeps it.
        /// </summary>
        private static Dictionary<string, Preset> _presets;
        /// <summary>
        /// Group name to PresetGroup. AddPreset puts the same Preset reference into a group's
        /// Presets map and into _presets, so a change made through one map is seen through the
        /// other.
        /// </summary>
        private static Dictionary<string, PresetGroup>
            _presetGroups;
        /// <summary>
        /// Group names in the order SetActivePresetGroup first saw them: after Initialize this is
        /// "Presets 1" and then "Presets 2". The setter is public, and nothing here keeps a
        /// replacement list in step with PresetGroups.
        /// </summary>
        public static List<string> PresetGroupNames { get; set; }
        /// <summary>
        /// Returns the field itself rather than a copy, so callers that add or remove entries
        /// change the catalogue directly. The value is null before Initialize runs.
        /// </summary>
        public static Dictionary<string, PresetGroup> PresetGroups
        {
            get { return _presetGroups; }
        }
        /// <summary>
        /// Like PresetGroups, this hands out the live name-keyed map, and it is null until
        /// Initialize has run.
        /// </summary>
        public static Dictionary<string, Preset> Presets
        {
            get { return _presets; }
        }
        /// <summary>
        /// Only the first call does any work. Later calls return at once because of _initialized,
        /// so calling Initialize again does not rebuild or reload the presets.
        /// </summary>
        public static void Initialize()
        {
            if(!_initialized)
            {
                // The three collections are created before any group or preset is added, because
                // SetActivePresetGroup and AddPreset index into them directly.
                _presets = new Dictionary<string, Preset>();
                _presetGroups = new Dictionary<string,PresetGroup>();
                PresetGroupNames = new List<string>();
                // The active group must be set before the first AddPreset. AddPreset copies
                // _presetGroup into each preset, and if it were still null, the Dictionary lookup
                // on that group name would throw ArgumentNullException.
                SetActivePresetGroup("Presets 1");
                // The 35 calls from here up to the next SetActivePresetGroup each build one preset
                // and file it under "Presets 1". The position of a call in this list decides a
                // preset's group, not where its method is written in the file.
                InitializePresetAccord1();
                InitializePresetAccord2();
                InitializePresetBass1();
                InitializePresetBass2();
                InitializePresetBass3();
                InitializePresetBass4();
                InitializePresetBeep1();
                InitializePresetBeep2();
                InitializePresetBell1();
                InitializePresetBell2();
                InitializePresetDoubleSaw();
                InitializePresetDrone1();
                InitializePresetDrone2();
                InitializePresetDrone3();
                InitializePresetDrone4();
                InitializePresetLead1();
                InitializePresetLead2();
                InitializePresetLead3();
                InitializePresetLead4();
                InitializePresetOrgan1();
                InitializePresetOrgan2();
                InitializePresetOrgan3();
                InitializePresetOrgan4();
                InitializePresetPluck1();
                InitializePresetPluck2();
                InitializePresetRetro1();
                InitializePresetRetro2();
                InitializePresetSine();
                InitializePresetTom1();
                InitializePresetTom2();
                InitializePresetTripleSaw();
                InitializePresetUnison1();
                InitializePresetUnison2();
                InitializePresetUnison3();
                InitializePresetWobble1();
                // From here on, every AddPreset in the next 35 calls stamps "Presets 2". Moving
                // one of those calls above this line would move that preset into the first group
                // instead.
                SetActivePresetGroup("Presets 2");
                InitializePresetBagpipe1();
                InitializePresetBagpipe2();
                InitializePresetBounce1();
                InitializePresetBounce2();
                InitializePresetBow1();
                InitializePresetChoir1();
                InitializePresetCrash1();
                InitializePresetCrash2();
                InitializePresetCroak1();
                InitializePresetCroak2();
                InitializePresetCroak3();
                InitializePresetDistort1();
                InitializePresetDistort2();
                InitializePresetDistort3();
                InitializePresetDistort4();
                InitializePresetGlitch1();
                InitializePresetGlitch2();
                InitializePresetHarp1();
                InitializePresetHorn1();
                InitializePresetHum1();
                InitializePresetKeys1();
                InitializePresetMallet1();
                InitializePresetMallet2();
                InitializePresetMetal1();
                InitializePresetPing1();
                InitializePresetRing1();
                InitializePresetRing2();
                InitializePresetScary1();
                InitializePresetScary2();
                InitializePresetScary3();
                InitializePresetString1();
                InitializePresetString2();
                InitializePresetTone1();
                InitializePresetTube1();
                InitializePresetViolin1();
                // Set last, so the flag only records a run that reached the end of every preset
                // call.
                _initialized = true;
            }
        }
        /// <summary>
        /// Calling this again with a known name only changes _presetGroup. Both the dictionary and
        /// the list check for the name first, so no second group object and no repeated list entry
        /// appear. For example, calling it twice with "Presets 1" leaves one group and one list
        /// entry, and later presets still go to "Presets 1".
        /// </summary>
        private static void SetActivePresetGroup(string groupName)
        {
            _presetGroup = groupName;
            if (!_presetGroups.ContainsKey(_presetGroup))
            {
                // The new group gets only its Name here, and it is keyed by that same string. Its
                // Presets map is filled later, one entry per AddPreset call.
                PresetGroup presetGroup = new PresetGroup();
                presetGroup.Name = _presetGroup;
                _presetGroups.Add(presetGroup.Name, presetGroup);
            }
            // The list check mirrors the dictionary check above, so the list and the group map
            // gain a name together the first time it is used.
            if (!PresetGroupNames.Contains(groupName))
                PresetGroupNames.Add(groupName);
        }
        /// <summary>
        /// One unison oscillator with detune -9 and a nonzero filter Distortion of 0.78. Attack
        /// plus Decay is 20 + 40 = 60, a quarter of the GateTime of 240.
        /// </summary>
        private static void InitializePresetBass1()
        {
            // Each "Oscillator1 = { ... }" form is a nested object initializer. It sets properties
            // on the object the Preset constructor already placed in that member instead of
            // assigning a new one, so those members must be non-null after construction. Any
            // property left out, such as Unison or Lfo1 in some presets below, keeps whatever
            // value that constructor gave it.
            Preset p = new Preset()
            {
                Name = "Bass 1",
                Oscillator1 = { Active = true, Unison = true, 
                    Frequency = 130.81, Detune = -9,
                    WaveType = WaveType.SineTremoloDecay },
                Lfo1 = { Active = false },
                Envelope =
                { Attack = 20, Decay = 40, Sustain = 0.74,
                    Release = 90, GateTime = 240 },
                Filter = { Cutoff = 88, Resonance = 0, Distortion = 0.78 }
            };
            // The preset name is the only key used for both maps, so if a preset called "Bass 1"
            // already exists, this call adds nothing.
            AddPreset(p);
        }
        /// <summary>
        /// Three oscillators share frequency 523.25, with detunes -8, -45 and -32, a spread of 37.
        /// Attack plus Decay is 70 + 40 = 110, exactly the GateTime. Scary 2, Horn 1 and Violin 1
        /// repeat this envelope and filter as separate literals, so editing one preset does not
        /// change the others.
        /// </summary>
        private static void InitializePresetScary1() {
            Preset p = new Preset() { Name = "Scary 1", 
                Oscillator1 = { Active = true, 
                    Unison = true, Frequency = 523.25, 
                    Detune = -8, WaveType = WaveType.SineBitcrushed},
                Oscillator2 = { Active = true, 
                    Unison = true, Frequency = 523.25, 
                    Detune = -45, WaveType = WaveType.ThreeSine },
                Oscillator3 = { Active = true, 
                    Unison = false, Frequency = 523.25, 
                    Detune = -32, WaveType = WaveType.ThreeSine },
                Lfo1 = { Active = false },
                Envelope={ Attack = 70, Decay = 40, Sustain = 0.52, 
                    Release = 180, GateTime = 110 },
                Filter = { Cutoff = 71.5, Resonance = 22, Distortion = 0 }
            };
            AddPreset(p);
        }
        /// <summary>
        /// Two unison SineHarmonics oscillators on 261.63 sit on opposite sides of zero detune, at
        /// -16 and 27, so they are 43 apart. Attack plus Decay is 60 + 130 = 190, equal to the
        /// GateTime.
        /// </summary>
        private static void InitializePresetTube1() {
            Preset p = new Preset() { 
                Name = "Tube 1", 
                Oscillator1 = { Active = true, 
                    Unison = true, Frequency = 261.63, Detune = -16, 
                    WaveType = WaveType.SineHarmonics},
                Oscillator2 = { Active = true, 
                    Unison = true, Frequency = 261.63, Detune = 27, 
                        WaveType = WaveType.SineHarmonics },
                Lfo1 = { Active = false },
                Envelope={ Attack = 60, Decay = 130, Sustain = 0.48, 
                        Release = 70, GateTime = 190 },
                Filter = { Cutoff = 64, Resonance = 10.5, Distortion = 0 }
            };
            AddPreset(p);
        }
        /// <summary>
        /// All three oscillators run at 523.25, but only the first has unison off. The envelope and
        /// filter values match Scary 1 exactly, so 70 + 40 again equals the GateTime of 110.
        /// </summary>
        private static void InitializePresetScary2() {
            Preset p = new Preset() { Name = "Scary 2", 
                Oscillator1 = { Active = true, 
                    Unison = false, Frequency = 523.25, Detune = 5, 
                    WaveType = WaveType.SineHalfDelayed },
                Oscillator2 = { Active = true, 
                    Unison = true, Frequency = 523.25, Detune = -22, 
                    WaveType = WaveType.SinePlusDoubleSine },
                Oscillator3 = { Active = true, 
                    Unison = true, Frequency = 523.25, Detune = -3, 
                    WaveType = WaveType.SineBitcrushed },
                Lfo1 = { Active = false },
                Envelope={ Attack = 70, Decay = 40, Sustain = 0.52, 
                    Release = 180, GateTime = 110 },
                Filter = { Cutoff = 71.5, Resonance = 22, Distortion = 0 }
            };
            AddPreset(p);
        }
        /// <summary>
        /// The second frequency is 98 / 65.41 ≈ 1.498 times the first. Crash 1 reuses these
        /// frequencies, detunes, unison flags and envelope, but uses ThreeSine waves, Cutoff 84 and
        /// Distortion 0.9 instead of Cutoff 57.
        /// </summary>
        private static void InitializePresetMallet2() {
            Preset p = new Preset() { 
                Name = "Mallet 2", 
                Oscillator1 = { Active = true, 
                    Unison = false, Frequency = 65.41, Detune = 15, 
                    WaveType = WaveType.SquareSineSaw},
                Oscillator2 = { Active = true, 
                    Unison = true, Frequency = 98, Detune = -26, 
                        WaveType = WaveType.TwoSineTanh },
                Lfo1 = { Active = false },
                Envelope={ Attack = 10, Decay = 30, Sustain = 0.72, 
                   Release = 190, GateTime = 160 },
                Filter = { Cutoff = 57, Resonance = 0, Distortion = 0 }
            };
            AddPreset(p);
        }
        /// <summary>
        /// Three oscillators at 523.25 with detunes 15, 8 and -13, a spread of 28. The envelope
        /// equals Mallet 2's, so Attack plus Decay is 40 against a GateTime of 160.
        /// </summary>
        private static void InitializePresetPing1() {
            Preset p = new Preset() { 
                Name = "Ping 1", 
                Oscillator1 = { Active = true, 
                    Unison = false, Frequency = 523.25, Detune = 15, 
                    WaveType = WaveType.SineBitcrushed},
                Oscillator2 = { Active = true, 
                    Unison = true, Frequency = 523.25, Detune = 8, 
                        WaveType = WaveType.SquareSineSaw },
                Oscillator3 = { Active = true, 
                    Unison = true, Frequency = 523.25, Detune = -13, 
                        WaveType = WaveType.SineHarmonics },
                Lfo1 = { Active = false },
                Envelope={ Attack = 10, Decay = 30, Sustain = 0.72, 
                   Release = 190, GateTime = 160 },
                Filter = { Cutoff = 60.5, Resonance = 0, Distortion = 0 }
            };
            AddPreset(p);
        }
        /// <summary>
        /// The second oscillator is 196 / 130.81 ≈ 1.498 times the first. Attack plus Decay is 40 +
        /// 120 = 160, which exceeds the GateTime of 120 by 40. Bass 3 repeats this second
        /// oscillator exactly.
        /// </summary>
        private static void InitializePresetBass2() {
            Preset p = new Preset() { 
                Name = "Bass 2",
                Oscillator1 = { Active = true, 
                    Unison = true, Frequency = 130.81, Detune = 15,
                    WaveType = WaveType.SineDistorted },
                Oscillator2 = { Active = true, 
                    Unison = true, Frequency = 196, Detune = 4, 
                        WaveType = WaveType.Sine },
                Lfo1 = { Active = false },
                Envelope = {  Attack = 40, Decay = 120, Sustain = 0.74, 
                    Release = 190, GateTime = 120 },
                Filter = { Cutoff = 60, Resonance = 0, Distortion = 0 }
            };
            AddPreset(p);
        }
        /// <summary>
        /// A single non-unison Sine. The Decay of 500 is the largest here, and Attack plus Decay,
        /// 20 + 500 = 520, equals the GateTime of 520, also the largest GateTime in the file.
        /// Resonance 40.5 ties Keys 1 for the highest value.
        /// </summary>
        private static void InitializePresetBell2() {
            Preset p = new Preset() { 
                Name = "Bell 2", 
                Oscillator1 = { Active = true, 
                    Unison = false, Frequency = 261.63, Detune = -6,
                    WaveType = WaveType.Sine },
                Lfo1 = { Active = false },
                Envelope = {  Attack = 20, Decay = 500, Sustain = 0.48, 
                    Release = 500, GateTime = 520 },
                Filter = { 
                    Cutoff = 64, Resonance = 40.5, Distortion = 0.88 }
            };
            AddPreset(p);
        }
        /// <summary>
        /// One non-unison oscillator with no detune. Sustain is 0.82 and Attack plus Decay is only
        /// 60, well inside the GateTime of 250.
        /// </summary>
        private static void InitializePresetOrgan1() {
            Preset p = new Preset() { 
                Name = "Organ 1", 
                Oscillator1 = { Active = true, 
                    Unison = false, Frequency = 261.63, Detune = 0,
                    WaveType = WaveType.SineHalfDelayed },
                Lfo1 = { Active = false },
                Envelope = {  Attack = 20, Decay = 40, Sustain = 0.82, 
                    Release = 150, GateTime = 250 },
                Filter = { 
                    Cutoff = 88, Resonance = 0, Distortion = 0 }
            };
            AddPreset(p);
        }
        /// <summary>
        /// Three non-unison SineDistorted oscillators. Against the 523.25 one, the others are
        /// 587.33 / 523.25 ≈ 1.1225 and 698.46 / 523.25 ≈ 1.335 times as high. Release 500 is over
        /// four times the GateTime of 120.
        /// </summary>
        private static void InitializePresetBell1() {
            Preset p = new Preset() { 
                Name = "Bell 1", 
                Oscillator1 = { Active = true, 
                    Unison = false, Frequency = 587.33, Detune = 1,
                    WaveType = WaveType.SineDistorted },
                Oscillator2 = { Active = true, 
                    Unison = false, Frequency = 523.25, Detune = -13,
                    WaveType = WaveType.SineDistorted },
                Oscillator3 = { Active = true, 
                    Unison = false, Frequency = 698.46, Detune = 0,
                    WaveType = WaveType.SineDistorted },
                Lfo1 = { Active = false },
                Envelope = { Attack = 30, Decay = 30, Sustain = 0.7, 
                    Release = 500, GateTime = 120 },
                Filter = { 
                    Cutoff = 82, Resonance = 10, Distortion = 0 }
            };
            AddPreset(p);
        }
        /// <summary>
        /// The frequencies step down by the same factor: 329.63 / 220 ≈ 1.498 and 220 / 146.83 ≈
        /// 1.498. All three are plain Sine, with detunes 8, 33 and 35.
        /// </summary>
        private static void InitializePresetDrone1() {
            Preset p = new Preset() { 
                Name = "Drone 1",
                Oscillator1 = { Active = true, 
                    Unison = false, Frequency = 329.63, Detune = 8,
                    WaveType = WaveType.Sine },
                Oscillator2 = { Active = true, 
                    Unison = false, Frequency = 220, Detune = 33,
                    WaveType = WaveType.Sine },
                Oscillator3 = { Active = true, 
                    Unison = false, Frequency = 146.83, Detune = 35,
                    WaveType = WaveType.Sine },
                Lfo1 = { Active = false },
                Envelope = { Attack = 20, Decay = 40, Sustain = 0.82, 
                    Release = 130, GateTime = 180 },
                Filter = { Cutoff = 71.5, Resonance = 0, Distortion = 0 }
            };
            AddPreset(p);
        }
        /// <summary>
        /// This is the only preset that sets Oscillator3 Active to false explicitly; the others
        /// that leave Oscillator3 out keep the constructor's value. The second frequency is 523.25
        /// / 130.81 ≈ 4.0 times the first, and Cutoff 100 is the highest value used.
        /// </summary>
        private static void InitializePresetDrone2() {
            Preset p = new Preset() { 
                Name = "Drone 2",
                Oscillator1 = { Active = true, 
                    Unison = true, Frequency = 130.81, Detune = -9,
                    WaveType = WaveType.Sine },
                Oscillator2 = { Active = true, 
                    Unison = true, Frequency = 523.25, Detune = 7,
                    WaveType = WaveType.Sine },
                Oscillator3 = { Active = false },
                Lfo1 = { Active = false },
                Envelope = { Attack = 50, Decay = 40, Sustain = 0.7, 
                    Release = 80, GateTime = 120 },
                Filter = { Cutoff = 100, Resonance = 0, Distortion = 0 }
            };
            AddPreset(p);
        }
        /// <summary>
        /// Three oscillators at 523.25, where only the middle Sawtooth is unison. The envelope
        /// values 80, 0, 1, 80, 360 are shared with Accord 1 and Unison 1, and Decay 0 is paired
        /// with Sustain 1 as in several other presets.
        /// </summary>
        private static void InitializePresetLead2() {
            Preset p = new Preset() { 
                Name = "Lead 2", 
                Oscillator1 = { Active = true, 
                    Unison = false, Frequency = 523.25, Detune = 9,
                    WaveType = WaveType.SineTremoloDecay },
                Oscillator2 = { Active = true, 
                    Unison = true, Frequency = 523.25, Detune = 23,
                    WaveType = WaveType.Sawtooth },
                Oscillator3 = { Active = true, 
                    Unison = false, Frequency = 523.25, Detune = 20,
                    WaveType = WaveType.SineTremoloDecay },
                Lfo1 = { Active = false },
                Envelope = { Attack = 80, Decay = 0, Sustain = 1, 
                    Release = 80, GateTime = 360 },
                Filter = { Cutoff = 86, Resonance = 23, Distortion = 0 }
            };
            AddPreset(p);
        }
        /// <summary>
        /// All three unison oscillators run at 65.41, with detunes -22, 11 and 13, a spread of 35.
        /// Filter Distortion is 0 here. Attack 110 with Decay 0 leaves 120 of the 230 GateTime.
        /// </summary>
        private static void InitializePresetDistort3() {
            Preset p = new Preset() { 
                Name = "Distort 3",
                Oscillator1 = { Active = true, 
                    Unison = true, Frequency = 65.41, Detune = -22,
                    WaveType = WaveType.Pulse },
                Oscillator2 = { Active = true, 
                    Unison = true, Frequency = 65.41, Detune = 11,
                    WaveType = WaveType.ThirdLog },
                Oscillator3 = { Active = true, 
                    Unison = true, Frequency = 65.41, Detune = 13,
                    WaveType = WaveType.ThirdLog },
                Lfo1 = { Active = false },
                Envelope={ Attack = 110, Decay = 0, Sustain = 1,
                    Release = 130, GateTime = 230 },
                Filter = { Cutoff = 79.5, 
                    Resonance = 0, Distortion = 0 }
            };
            AddPreset(p); 
        }
        /// <summary>
        /// Two SineHalfDelayed oscillators at 523.25 and one at 261.63, which is about half that
        /// frequency. The GateTime of 410 is second only to Bell 2's 520.
        /// </summary>
        private static void InitializePresetOrgan2() {
            Preset p = new Preset() {
                Name = "Organ 2", 
                Oscillator1 = { Active = true, 
                    Unison = false, Frequency = 523.25, Detune = -3,
                    WaveType = WaveType.SineHalfDelayed },
                Oscillator2 = { Active = true, 
                    Unison = false, Frequency = 523.25, Detune = 18,
                    WaveType = WaveType.SineHalfDelayed },
                Oscillator3 = { Active = true, 
                    Unison = false, Frequency = 261.63, Detune = 0,
                    WaveType = WaveType.SineHalfDelayed },
                Lfo1 = { Active = false },
                Envelope = { Attack = 30, Decay = 0, Sustain = 1, 
                    Release = 80, GateTime = 410 },
                Filter = {Cutoff = 95, Resonance = 0, 
                    Distortion = 0 }
            };
            AddPreset(p);
        }
        /// <summary>
        /// Against 261.63, the other frequencies are 329.63 / 261.63 ≈ 1.26 and 415.3 / 261.63 ≈
        /// 1.587 times as high. Detunes 14, 13 and 6 and the whole envelope match Unison 2.
        /// </summary>
        private static void InitializePresetOrgan3() {
            Preset p = new Preset() {
                Name = "Organ 3", 
                Oscillator1 = { Active = true, 
                    Unison = false, Frequency = 261.63, Detune = 14,
                    WaveType = WaveType.SineInvertedCenter },
                Oscillator2 = { Active = true, 
                    Unison = false, Frequency = 329.63, Detune = 13,
                    WaveType = WaveType.SineInvertedCenter },
                Oscillator3 = { Active = true, 
                    Unison = false, Frequency = 415.3, Detune = 6,
                    WaveType = WaveType.SineInvertedCenter },
                Lfo1 = { Active = false },
                Envelope = {  Attack = 30, Decay = 40, Sustain = 0.74, 
                    Release = 140, GateTime = 280 },
                Filter = { Cutoff = 82, Resonance = 0, Distortion = 0 }
            };
            AddPreset(p);
        }
        /// <summary>
        /// Same detunes and envelope as Organ 3, but with unison on, SineTremoloDecay waves, Cutoff
        /// 90, and a third frequency of 392, which is 392 / 261.63 ≈ 1.498 times the first.
        /// </summary>
        private static void InitializePresetUnison2() {
            Preset p = new Preset() { 
                Name = "Unison 2", 
                Oscillator1 = { Active = true, 
                    Unison = true, Frequency = 261.63, Detune = 14,
                    WaveType = WaveType.SineTremoloDecay },
                Oscillator2 = { Active = true,
                    Unison = true, Frequency = 329.63, Detune = 13,
                    WaveType = WaveType.SineTremoloDecay },
                Oscillator3 = { Active = true, 
                    Unison = true, Frequency = 392, Detune = 6,
                    WaveType = WaveType.SineTremoloDecay },
                Lfo1 = { Active = false },
                Envelope = {   Attack = 30, Decay = 40, Sustain = 0.74, 
                    Release = 140, GateTime = 280 },
                Filter = { Cutoff = 90, Resonance = 0, Distortion = 0 }
            };
            AddPreset(p); 
        }
        /// <summary>
        /// Three unison oscillators on 261.63 with detunes 26, -4 and 16, a spread of 30. Decay and
        /// Release are both 240, and Attack plus Decay, 260, is just under the GateTime of 280.
        /// </summary>
        private static void InitializePresetUnison3() {
            Preset p = new Preset() { 
                Name = "Unison 3", 
                Oscillator1 = { Active = true,
                    Unison = true, Frequency = 261.63, Detune = 26,
                    WaveType = WaveType.SawtoothDoubleInvertedIncreasing },
                Oscillator2 = { Active = true, 
                    Unison = true, Frequency = 261.63, Detune = -4,
                    WaveType = WaveType.SawtoothDoubleInvertedIncreasing },
                Oscillator3 = {Active = true,
                    Unison = true, Frequency = 261.63, Detune = 16,
                    WaveType = WaveType.SineDoubleInvertedCenter },
                Lfo1 = { Active = false },
                Envelope = {  Attack = 20, Decay = 240, Sustain = 0.74, 
                    Release = 240, GateTime = 280 },
                Filter = { Cutoff = 84, Resonance = 16, Distortion = 0 }
            };
            AddPreset(p);
        }
        /// <summary>
        /// The first and third oscillators share 130.81 and SineTremoloDecay, with detunes 15 and
        /// 0. The middle one is copied from Bass 2. Crash 2 uses the same envelope 10, 120, 0.74,
        /// 190, 160 and a close Distortion of 0.86.
        /// </summary>
        private static void InitializePresetBass3() {
            Preset p = new Preset() { 
                Name = "Bass 3",
                Oscillator1 = { Active = true, 
                    Unison = true, Frequency = 130.81, Detune = 15,
                    WaveType = WaveType.SineTremoloDecay },
                Oscillator2 = { Active = true, 
                    Unison = true, Frequency = 196, Detune = 4,
                    WaveType = WaveType.Sine },
                Oscillator3 = { Active = true, 
                    Unison = true, Frequency = 130.81, Detune = 0,
                    WaveType = WaveType.SineTremoloDecay },
                Lfo1 = { Active = false },
                Envelope = {  Attack = 10, Decay = 120, Sustain = 0.74,
                    Release = 190, GateTime = 160 },
                Filter = { Cutoff = 92, Resonance = 0, Distortion = 0.86 }
            };
            AddPreset(p);
        }
        /// <summary>
        /// One oscillator at 523.25 and two at 261.63, with detunes 8, 22 and 35. Attack plus Decay
        /// is 100 against a GateTime of 400.
        /// </summary>
        private static void InitializePresetOrgan4() {
            Preset p = new Preset() {
                Name = "Organ 4", 
                Oscillator1 = { Active = true, 
                    Unison = false, Frequency = 523.25, Detune = 8,
                    WaveType = WaveType.SineInvertedCenter },
                Oscillator2 = { Active = true, 
                    Unison = false, Frequency = 261.63, Detune = 22,
                    WaveType = WaveType.SineInvertedCenter },
                Oscillator3 = { Active = true, 
                    Unison = false, Frequency = 261.63, Detune = 35,
                    WaveType = WaveType.SineInvertedCenter },
                Lfo1 = { Active = false },
                Envelope = { Attack = 40, Decay = 60, Sustain = 0.7, 
                    Release = 120, GateTime = 400 },
                Filter = { Cutoff = 77.5, Resonance = 0, Distortion = 0 }
            };
            AddPreset(p);
        }
        /// <summary>
        /// Three non-unison oscillators on 261.63 with detunes 0, -19 and 6. Two use
        /// SawtoothDoubleInvertedIncreasing and one uses SineDoubleInvertedCenter. The envelope
        /// equals Lead 2's.
        /// </summary>
        private static void InitializePresetAccord1() {
            Preset p = new Preset() { 
                Name = "Accord 1", 
                Oscillator1 = { Active = true, 
                    Unison = false, Frequency = 261.63, Detune = 0,
                    WaveType = WaveType.SineDoubleInvertedCenter },
                Oscillator2 = { Active = true, 
                    Unison = false, Frequency = 261.63, Detune = -19,
                    WaveType = WaveType.SawtoothDoubleInvertedIncreasing },
                Oscillator3 = { Active = true, 
                    Unison = false, Frequency = 261.63, Detune = 6,
                    WaveType = WaveType.SawtoothDoubleInvertedIncreasing },
                Lfo1 = { Active = false },
                Envelope = {  Attack = 80, Decay = 0, Sustain = 1, 
                    Release = 80, GateTime = 360 },
                Filter = { Cutoff = 90, Resonance = 0, Distortion = 0 }
            };
            AddPreset(p);
        }
        /// <summary>
        /// Two unison oscillators on 261.63 and a third on 130.81, which is half that. Detunes -16,
        /// 7 and 0 give a spread of 23, and the envelope equals Lead 2's.
        /// </summary>
        private static void InitializePresetUnison1() {
            Preset p = new Preset() { 
                Name = "Unison 1", 
                Oscillator1 = { Active = true, 
                    Unison = true, Frequency = 261.63, Detune = -16,
                    WaveType = WaveType.SineInvertedCenter },
                Oscillator2 = { Active = true, 
                    Unison = true, Frequency = 261.63, Detune = 7,
                    WaveType = WaveType.SineInvertedCenter },
                Oscillator3 = { Active = true,
                    Unison = true, Frequency = 130.81, Detune = 0,
                    WaveType = WaveType.SineInvertedCenter },
                Lfo1 = { Active = false },
                Envelope = {  Attack = 80, Decay = 0, Sustain = 1, 
                    Release = 80, GateTime = 360 },
                Filter = { Cutoff = 80, Resonance = 0, Distortion = 0 }
            };
            AddPreset(p);
        }
        /// <summary>
        /// Two non-unison SineTremoloDecay oscillators on 261.63, detuned 18 and -19, nearly mirror
        /// images 37 apart. Release and GateTime are both 250.
        /// </summary>
        private static void InitializePresetLead1() {
            Preset p = new Preset() { 
                Name = "Lead 1", 
                Oscillator1 = { Active = true, 
                    Unison = false, Frequency = 261.63, Detune = 18,
                    WaveType = WaveType.SineTremoloDecay },
                Oscillator2 = { Active = true, 
                    Unison = false, Frequency = 261.63, Detune = -19,
                    WaveType = WaveType.SineTremoloDecay },
                Lfo1 = { Active = false },
                Envelope = { Attack = 50, Decay = 30, Sustain = 0.82, 
                    Release = 250, GateTime = 250 },
                Filter = { Cutoff = 91, Resonance = 0, Distortion = 0 }
            };
            AddPreset(p);
        }
        /// <summary>
        /// A non-unison oscillator on 261.63 over a unison one on 130.81, detuned -40. Only Scary 1
        /// and Horn 1 use a larger detune magnitude (-45). Attack plus Decay is 250 of the 380
        /// GateTime.
        /// </summary>
        private static void InitializePresetLead3() {
            Preset p = new Preset() { 
                Name = "Lead 3", 
                Oscillator1 = { Active = true, 
                    Unison = false, Frequency = 261.63, Detune = -3,
                    WaveType = WaveType.SineTremoloDecay },
                Oscillator2 = { Active = true, 
                    Unison = true, Frequency = 130.81, Detune = -40,
                    WaveType = WaveType.SineInvertedCenter },
                Lfo1 = { Active = false },
                Envelope = { Attack = 100, Decay = 150, Sustain = 0.48, 
                    Release = 220, GateTime = 380 },
                Filter = { Cutoff = 92, Resonance = 0, Distortion = 0 }
            };
            AddPreset(p);
        }
        /// <summary>
        /// One oscillator on 220 and two on 130.81, so 220 / 130.81 ≈ 1.682. Sustain 0.9, shared
        /// only with Pluck 1, is the highest level below 1.
        /// </summary>
        private static void InitializePresetBeep1() {
            Preset p = new Preset() { 
                Name = "Beep 1", 
                Oscillator1 = { Active = true, 
                    Unison = false, Frequency = 220, Detune = -31,
                    WaveType = WaveType.SineDistorted },
                Oscillator2 = { Active = true, 
                    Unison = false, Frequency = 130.81, Detune = 6,
                    WaveType = WaveType.SineDistorted },
                Oscillator3 = { Active = true, 
                    Unison = false, Frequency = 130.81, Detune = -23,
                    WaveType = WaveType.SineTremoloDecay },
                Lfo1 = { Active = false },
                Envelope = { Attack = 20, Decay = 40, Sustain = 0.9, 
                    Release = 90, GateTime = 280 },
                Filter = { Cutoff = 95, Resonance = 0, Distortion = 0 }
            };
            AddPreset(p);
        }
        /// <summary>
        /// Unison is not set, so it keeps the constructor's value. Wobble 1 reuses this exact
        /// envelope and filter (Attack and Release 200, Cutoff 100) and adds a pitch LFO.
        /// </summary>
        private static void InitializePresetSine() {
            Preset p = new Preset()
            {
                Name = "Sine",
                Oscillator1 = { Active = true, 
                    Frequency = 261.63, Detune = 0,
                    WaveType = WaveType.Sine },
                Lfo1 = { Active = false },
                Envelope = { Attack = 200, Decay = 0, Sustain = 1, 
                    Release = 200, GateTime = 300 },
                Filter = { Cutoff = 100, Resonance = 0, Distortion = 0 }
            };
            AddPreset(p);
        }
        /// <summary>
        /// Neither Unison nor Lfo1 is set, so both keep the values the Preset constructor gave
        /// them. The two Sawtooth oscillators on 261.63 are detuned 1 and 13.
        /// </summary>
        private static void InitializePresetDoubleSaw() {
            Preset p = new Preset() { 
                Name = "Double Saw", 
                Oscillator1 = { Active = true, 
                    Frequency = 261.63, Detune = 1,
                    WaveType = WaveType.Sawtooth },
                Oscillator2 = { Active = true, 
                    Frequency = 261.63, Detune = 13,
                    WaveType = WaveType.Sawtooth },
                Envelope = { Attack = 94, Decay = 0, Sustain = 1, 
                    Release = 80, GateTime = 360 },
                Filter = { 
                    Cutoff = 84, Resonance = 15, Distortion = 0 }
            };
            AddPreset(p); 
        }
        /// <summary>
        /// The second frequency is 110 / 329.63 ≈ 0.334 of the first. Bass 4 uses this envelope and
        /// filter verbatim (Distortion 0.77), and its oscillator differs from this first one only
        /// in frequency.
        /// </summary>
        private static void InitializePresetAccord2() {
            Preset p = new Preset() {
                Name = "Accord 2",
                Oscillator1 = { Active = true, 
                    Unison = false, Frequency = 329.63, Detune = -14,
                    WaveType = WaveType.SineDistorted },
                Oscillator2 = { Active = true, 
                    Unison = true, Frequency = 110, Detune = 16,
                    WaveType = WaveType.SineTremoloDecay },
                Lfo1 = { Active = false },
                Envelope = { Attack = 70, Decay = 70, Sustain = 0.52, 
                    Release = 120, GateTime = 280 },
                Filter = { Cutoff = 81, Resonance = 9, Distortion = 0.77 }
            };
            AddPreset(p);
        }
        /// <summary>
        /// Two Sawtooth oscillators on 146.83, detuned 10 and -13. GateTime 100 is the shortest in
        /// the file, and Attack plus Decay uses 30 of it.
        /// </summary>
        private static void InitializePresetPluck1() {
            Preset p = new Preset() { 
                Name = "Pluck 1", 
                Oscillator1 = { Active = true, 
                    Frequency = 146.83, Detune = 10,
                    WaveType = WaveType.Sawtooth },
                Oscillator2 = { Active = true, 
                    Frequency = 146.83, Detune = -13,
                    WaveType = WaveType.Sawtooth },
                Envelope = { Attack = 10, Decay = 20, Sustain = 0.9, 
                    Release = 60, GateTime = 100 },
                Filter = { 
                    Cutoff = 84, Resonance = 10, Distortion = 0 }
            };
            AddPreset(p);
        }
        /// <summary>
        /// The second frequency, 130.81, is twice the first, 65.41, and the detunes -3 and 3 mirror
        /// each other. Attack plus Decay is 210 of the 380 GateTime.
        /// </summary>
        private static void InitializePresetDrone3() {
            Preset p = new Preset() { 
                Name = "Drone 3", 
                Oscillator1 = { Active = true, 
                    Frequency = 65.41, Detune = -3,
                    WaveType = WaveType.SineDoubleInvertedCenter },
                Oscillator2 = { Active = true, 
                    Frequency = 130.81, Detune = 3,
                    WaveType = WaveType.SineDoubleInvertedCenter },
                Envelope = { Attack = 40, Decay = 170, Sustain = 0.56, 
                    Release = 110, GateTime = 380 },
                Filter = { 
                    Cutoff = 90, Resonance = 15, Distortion = 0 }
            };
            AddPreset(p);
        }
        /// <summary>
        /// Attack plus Decay is 10 + 150 = 160, which is 10 more than the GateTime of 150. Tom 2
        /// keeps the frequency and detunes but uses unison Square waves and a GateTime of 160.
        /// </summary>
        private static void InitializePresetTom1() {
            Preset p = new Preset() { 
                Name = "Tom 1", 
                Oscillator1 = { Active = true, 
                    Frequency = 130.81, Detune = 14,
                    WaveType = WaveType.SineDoubleInvertedCenter },
                Oscillator2 = { Active = true, 
                    Frequency = 130.81, Detune = -4,
                    WaveType = WaveType.SineDoubleInvertedCenter },
                Envelope = {
                Attack = 10, Decay = 150, Sustain = 0.5, 
                    Release = 150, GateTime = 150 },
                Filter = { 
                    Cutoff = 94, Resonance = 0, Distortion = 0 }
            };
            AddPreset(p); 
        }
        /// <summary>
        /// The frequencies 65.41 and 130.81 are a factor of 2 apart. Release 20 is the shortest
        /// here, shared only with Retro 2, which copies every value except the wave types.
        /// </summary>
        private static void InitializePresetRetro1() {
            Preset p = new Preset() { 
                Name = "Retro 1", 
                Oscillator1 = { Active = true, 
                    Frequency = 65.41, Detune = 2,
                    WaveType = WaveType.SquareDoubleSloped },
                Oscillator2 = { Active = true,
                    Frequency = 130.81, Detune = 10,
                    WaveType = WaveType.SquareDoubleSloped },
                Envelope = { Attack = 50, Decay = 0, Sustain = 1, 
                    Release = 20, GateTime = 200 },
                Filter = { 
                    Cutoff = 80, Resonance = 22, Distortion = 0 }
            };
            AddPreset(p); 
        }
        /// <summary>
        /// Two oscillators on 261.63 with one on 207.65, about 0.794 of it. All detunes are
        /// negative: -14, -13 and -6.
        /// </summary>
        private static void InitializePresetDrone4() {
            Preset p = new Preset() { 
                Name = "Drone 4", 
                Oscillator1 = { Active = true, 
                    Frequency = 261.63, Detune = -14,
                    WaveType = WaveType.Sine },
                Oscillator2 = { Active = true, 
                    Frequency = 207.65, Detune = -13,
                    WaveType = WaveType.Sine },
                Oscillator3 = { Active = true, 
                    Frequency = 261.63, Detune = -6,
                    WaveType = WaveType.Sine },
                Envelope = { Attack = 30, Decay = 100, Sustain = 0.5, 
                    Release = 150, GateTime = 180 },
                Filter = { 
                    Cutoff = 82, Resonance = 9, Distortion = 0 }
            };
            AddPreset(p); 
        }
        /// <summary>
        /// Lfo1 is not set. The frequencies 130.81 and 261.63 are a factor of 2 apart, and both
        /// oscillators use detune -12.
        /// </summary>
        private static void InitializePresetLead4() {
            Preset p = new Preset() { 
                Name = "Lead 4", 
                Oscillator1 = { Active = true, 
                    Unison = false, Frequency = 130.81, Detune = -12,
                    WaveType = WaveType.Sine },
                Oscillator2 = { Active = true, 
                    Unison = true, Frequency = 261.63, Detune = -12,
                    WaveType = WaveType.SineTremoloDecay },
                Envelope = { Attack = 30, Decay = 40, Sustain = 0.74, 
                    Release = 120, GateTime = 160 },
                Filter = { 
                    Cutoff = 97, Resonance = 0, Distortion = 0 }
            }; 
            AddPreset(p);
        }
        /// <summary>
        /// Frequencies, detunes, envelope and filter all equal Retro 1. Only the two wave types
        /// differ, so edits to the shared numbers have to be made in both methods.
        /// </summary>
        private static void InitializePresetRetro2() {
            Preset p = new Preset() { 
                Name = "Retro 2", 
                Oscillator1 = { Active = true, 
                    Frequency = 65.41, Detune = 2,
                    WaveType = WaveType.SineInvertedDistorted },
                Oscillator2 = { Active = true, 
                    Frequency = 130.81, Detune = 10,
                    WaveType = WaveType.SineTremoloDecay },
                Envelope = { Attack = 50, Decay = 0, Sustain = 1, 
                    Release = 20, GateTime = 200 },
                Filter = { 
                    Cutoff = 80, Resonance = 22, Distortion = 0 }
            };
            AddPreset(p); 
        }
        /// <summary>
        /// Three Sawtooth oscillators on 261.63, with detunes -16, -5 and 11, a span of 27. Unison
        /// is not set on any of them.
        /// </summary>
        private static void InitializePresetTripleSaw() {
            Preset p = new Preset() { 
                Name = "Triple Saw", 
                Oscillator1 = { Active = true,
                    Frequency = 261.63, Detune = -16,
                    WaveType = WaveType.Sawtooth },
                Oscillator2 = { Active = true,
                    Frequency = 261.63, Detune = -5,
                    WaveType = WaveType.Sawtooth },
                Oscillator3 = { Active = true,
                    Frequency = 261.63, Detune = 11,
                    WaveType = WaveType.Sawtooth },
                Envelope = { Attack = 50, Decay = 40, Sustain = 0.7, 
                    Release = 80, GateTime = 220 },
                Filter = { 
                    Cutoff = 85, Resonance = 0, Distortion = 0 }
            };
            AddPreset(p);
        }
        /// <summary>
        /// Tom 1's frequency and detunes with unison Square waves. Attack plus Decay, 160, equals
        /// the GateTime, and Croak 2 uses the same envelope.
        /// </summary>
        private static void InitializePresetTom2() {
            Preset p = new Preset() { 
                Name = "Tom 2", 
                Oscillator1 = { Active = true, 
                    Unison = true, Frequency = 130.81, Detune = 14,
                    WaveType = WaveType.Square },
                Oscillator2 = { Active = true,
                    Unison = true, Frequency = 130.81, Detune = -4,
                    WaveType = WaveType.Square},
                Envelope = {
                Attack = 10, Decay = 150, Sustain = 0.5, 
                    Release = 150, GateTime = 160 },
                Filter = { 
                    Cutoff = 58, Resonance = 19, Distortion = 0 }
            };
            AddPreset(p); 
        }
        /// <summary>
        /// In the first group, this is the only preset with an active LFO, aimed at pitch with
        /// Amount 0.2 and Rate 5. It is also the only one that sets the LFO Delay; the others keep
        /// the constructor's value.
        /// </summary>
        private static void InitializePresetWobble1() {
            Preset p = new Preset() { 
                Name = "Wobble 1", 
                Oscillator1 = { Active = true,
                    Frequency = 261.63, Detune = 0,
                    WaveType = WaveType.SineHalfDelayed },
                Lfo1 = { Active = true, Amount = 0.2, Rate = 5, 
                    Delay = 0, WaveType = WaveType.Square,
                    Target = LfoTarget.Pitch },
                Envelope = { Attack = 200, Decay = 0, Sustain = 1, 
                    Release = 200, GateTime = 300 },
                Filter = { 
                    Cutoff = 100, Resonance = 0, Distortion = 0 }
            };
            AddPreset(p); 
        }
        /// <summary>
        /// Two unison SineTremoloDecay oscillators on 261.63, both detuned downward, to -23 and
        /// -19, only 4 apart. Filter Distortion is 0.8.
        /// </summary>
        private static void InitializePresetPluck2() {
            Preset p = new Preset() { 
                Name = "Pluck 2", 
                Oscillator1 = { Active = true, 
                    Unison = true, Frequency = 261.63, Detune = -23,
                    WaveType = WaveType.SineTremoloDecay },
                Oscillator2 = { Active = true,
                    Unison = true, Frequency = 261.63, Detune = -19,
                    WaveType = WaveType.SineTremoloDecay },
                Lfo1 = { Active = false },
                Envelope = { Attack = 20, Decay = 30, Sustain = 0.5, 
                    Release = 50, GateTime = 250 },
                Filter = { 
                    Cutoff = 84, Resonance = 7, Distortion = 0.8 }
            };
            AddPreset(p);
        }
        /// <summary>
        /// Against 130.81, the other frequencies are 146.83 / 130.81 ≈ 1.1225 and 164.81 / 130.81 ≈
        /// 1.26 times as high. This is the only preset using the Triangular wave type.
        /// </summary>
        private static void InitializePresetBeep2() {
            Preset p = new Preset() { 
                Name = "Beep 2", 
                Oscillator1 = { Active = true, 
                    Unison = true, Frequency = 130.81, Detune = 11,
                    WaveType = WaveType.Triangular },
                Oscillator2 = { Active = true,
                    Unison = false, Frequency = 146.83, Detune = 12,
                    WaveType = WaveType.SawtoothDoubleInvertedIncreasing},
                Oscillator3 = { Active = true, 
                    Unison = false, Frequency = 164.81, Detune = -4,
                    WaveType = WaveType.SineInvertedDistorted},
                Lfo1 = { Active = false },
                Envelope = {
                Attack = 20, Decay = 80, Sustain = 0.64, 
                    Release = 140, GateTime = 190 },
                Filter = { 
                    Cutoff = 80, Resonance = 0, Distortion = 0 }
            };
            AddPreset(p); 
        }
        /// <summary>
        /// A single SineDistorted oscillator on 130.81 with detune -14. The envelope and filter
        /// repeat Accord 2's values.
        /// </summary>
        private static void InitializePresetBass4() {
            Preset p = new Preset()  {
                Name = "Bass 4",
                Oscillator1 = { Active = true, 
                    Unison = false, Frequency = 130.81,
                    Detune = -14, WaveType = WaveType.SineDistorted},
                Lfo1 = { Active = false },
                Envelope = { Attack = 70, Decay = 70, Sustain = 0.52,
                    Release = 120, GateTime = 280 },
                Filter = { Cutoff = 81, Resonance = 9,
                    Distortion = 0.77 }
            };
            AddPreset(p);
        }
        /// <summary>
        /// Initialize calls this first after switching groups, so it is the first preset filed
        /// under "Presets 2". Hum 1 and Distort 1 reuse its envelope 40, 110, 0.72, 80, 250, and
        /// Hum 1 also reuses its first oscillator.
        /// </summary>
        private static void InitializePresetBagpipe1() {
            Preset p = new Preset()  {
                Name = "Bagpipe 1",
                Oscillator1 = { Active = true, 
                    Unison = false, Frequency = 261.63,
                    Detune = 24, WaveType = WaveType.Pulse},
                Oscillator2 = { Active = true, 
                    Unison = false, Frequency = 261.63,
                    Detune = 28, WaveType = WaveType.SampleAndHold },
                Envelope = { Attack = 40, Decay = 110, Sustain = 0.72,
                    Release = 80, GateTime = 250 },
                Filter = { Cutoff = 81.5, Resonance = 9.5, 
                    Distortion = 0 }
            };
            AddPreset(p);
        }
        /// <summary>
        /// The second frequency, 523.25, is twice the first, 261.63. Decay 0 with Sustain 1 is
        /// used, and Resonance is only 0.5.
        /// </summary>
        private static void InitializePresetBagpipe2() {
            Preset p = new Preset()  {
                Name = "Bagpipe 2",
                Oscillator1 = { Active = true, 
                    Unison = false, Frequency = 261.63,
                    Detune = 8, WaveType = WaveType.SampleAndHold},
                Oscillator2 = { Active = true, 
                    Unison = false, Frequency = 523.25,
                    Detune = 1, WaveType = WaveType.Pulse },
                Envelope = { Attack = 90, Decay = 0, Sustain = 1,
                    Release = 80, GateTime = 360 },
                Filter = { Cutoff = 75.5, Resonance = 0.5, 
                    Distortion = 0 }
            };
            AddPreset(p);
        }
        /// <summary>
        /// Two SinePlusDoubleSine oscillators on 130.81, detuned -8 and 20. Croak 1 uses the same
        /// envelope, 20, 50, 0.82, 200, 140.
        /// </summary>
        private static void InitializePresetString1() {
            Preset p = new Preset()  {
                Name = "String 1",
                Oscillator1 = { Active = true, 
                    Unison = false, Frequency = 130.81,
                    Detune = -8, WaveType = WaveType.SinePlusDoubleSine},
                Oscillator2 = { Active = true, 
                    Unison = false, Frequency = 130.81,
                    Detune = 20, WaveType = WaveType.SinePlusDoubleSine},
                Envelope = { Attack = 20, Decay = 50, Sustain = 0.82,
                    Release = 200, GateTime = 140 },
                Filter = { Cutoff = 74, Resonance = 0, 
                    Distortion = 0 }
            };
            AddPreset(p);
        }
        /// <summary>
        /// Two ThirdLog oscillators on 261.63 with small negative detunes, -3 and -11. Attack plus
        /// Decay uses 160 of the 280 GateTime.
        /// </summary>
        private static void InitializePresetTone1() {
            Preset p = new Preset()  {
                Name = "Tone 1",
                Oscillator1 = { Active = true, 
                    Unison = false, Frequency = 261.63, Detune = -3,
                    WaveType = WaveType.ThirdLog},
                Oscillator2 = { Active = true, 
                    Unison = false, Frequency = 261.63, Detune = -11,
                    WaveType = WaveType.ThirdLog},
                Envelope = { Attack = 50, Decay = 110, Sustain = 0.78,
                    Release = 160, GateTime = 280 },
                Filter = { Cutoff = 78, Resonance = 7.5, 
                    Distortion = 0 }
            };
            AddPreset(p);
        }
        /// <summary>
        /// Three non-unison oscillators on 261.63 with detunes 7, 2 and 0, the narrowest
        /// three-oscillator spread here. Ring 1 and Ring 2 share this envelope, and its Sustain of
        /// 0.3 is the lowest used.
        /// </summary>
        private static void InitializePresetHarp1() {
            Preset p = new Preset()  {
                Name = "Harp 1",
                Oscillator1 = { Active = true, 
                    Unison = false, Frequency = 261.63,
                    Detune = 7, WaveType = WaveType.TwoSineTanh},
                Oscillator2 = { Active = true, 
                    Unison = false, Frequency = 261.63,
                    Detune = 2, WaveType = WaveType.SineBitcrushed},
                Oscillator3 = { Active = true, 
                    Unison = false, Frequency = 261.63,
                    Detune = 0, WaveType = WaveType.SampleAndHold},
                Envelope = { 
                    Attack = 20, Decay = 350, Sustain = 0.3,
                    Release = 500, GateTime = 390 },
                Filter = { Cutoff = 79, Resonance = 0, 
                    Distortion = 0 }
            };
            AddPreset(p);
        }
        /// <summary>
        /// Frequency, unison and the detunes -8 and -45 match Scary 1's first two oscillators, and
        /// the envelope and filter match too. Only the SquareSineSaw wave type and the missing
        /// third oscillator differ.
        /// </summary>
        private static void InitializePresetHorn1() {
            Preset p = new Preset()  {
                Name = "Horn 1",
                Oscillator1 = { Active = true, 
                    Unison = true, Frequency = 523.25, Detune = -8,
                    WaveType = WaveType.SquareSineSaw},
                Oscillator2 = { Active = true, 
                    Unison = true, Frequency = 523.25, Detune = -45,
                    WaveType = WaveType.SquareSineSaw},
                Envelope = { Attack = 70, Decay = 40, Sustain = 0.52,
                    Release = 180, GateTime = 110 },
                Filter = { Cutoff = 71.5, Resonance = 22, 
                    Distortion = 0 }
            };
            AddPreset(p);
        }
        /// <summary>
        /// Three unison oscillators on 261.63, 130.81 and 261.63. Filter Distortion 0.95 is the
        /// highest value in the file.
        /// </summary>
        private static void InitializePresetDistort1() {
            Preset p = new Preset()  {
                Name = "Distort 1",
                Oscillator1 = { Active = true, 
                    Unison = true, Frequency = 261.63, Detune = 24,
                    WaveType = WaveType.SampleAndHold},
                Oscillator2 = { Active = true, 
                    Unison = true, Frequency = 130.81, Detune = 28,
                    WaveType = WaveType.ThirdLog},
                Oscillator3 = { Active = true, 
                    Unison = true, Frequency = 261.63, Detune = 18,
                    WaveType = WaveType.Pulse},
                Envelope = { Attack = 40, Decay = 110, Sustain = 0.72,
                    Release = 80, GateTime = 250 },
                Filter = { Cutoff = 84.5, 
                    Resonance = 0.5, Distortion = 0.95 }
            };
            AddPreset(p);
        }
        /// <summary>
        /// The first oscillator equals Bagpipe 1's, and the second drops to 130.81, half of 261.63,
        /// with SineHarmonics. The envelope is Bagpipe 1's as well.
        /// </summary>
        private static void InitializePresetHum1() {
            Preset p = new Preset()  {
                Name = "Hum 1",
                Oscillator1 = { Active = true, 
                    Unison = false, Frequency = 261.63,
                    Detune = 24, WaveType = WaveType.Pulse},
                Oscillator2 = { Active = true, 
                    Unison = false, Frequency = 130.81,
                    Detune = 28, WaveType = WaveType.SineHarmonics},
                Envelope = { Attack = 40, Decay = 110, Sustain = 0.72,
                    Release = 80, GateTime = 250 },
                Filter = { Cutoff = 74.5, Resonance = 0, 
                    Distortion = 0 }
            };
            AddPreset(p);
        }
        /// <summary>
        /// The detunes -30 and 21 on the same 65.41 frequency are 51 apart, the widest spread among
        /// these presets. Attack plus Decay, 150, equals the GateTime.
        /// </summary>
        private static void InitializePresetBounce1() {
            Preset p = new Preset()  {
                Name = "Bounce 1",
                Oscillator1 = { Active = true, 
                    Unison = false, Frequency = 65.41, Detune = -30,
                    WaveType = WaveType.SampleAndHold},
                Oscillator2 = { Active = true, 
                    Unison = false, Frequency = 65.41, Detune = 21,
                    WaveType = WaveType.AlternatingSawSquare},
                Envelope = {Attack = 10, Decay = 140, 
                    Sustain = 0.56, Release = 240, GateTime = 150 },
                Filter = { Cutoff = 74.5, Resonance = 0, 
                    Distortion = 0 }
            };
            AddPreset(p); 
        }
        /// <summary>
        /// The single oscillator keeps Bounce 1's 65.41 frequency and -30 detune. Glitch 2 uses the
        /// same envelope, 10, 30, 0.52, 320, 160.
        /// </summary>
        private static void InitializePresetBounce2() {
            Preset p = new Preset() { 
                Name = "Bounce 2", 
                Oscillator1 = { Active = true, 
                    Unison = false, Frequency = 65.41, Detune = -30,
                    WaveType = WaveType.TwoSineTanh },
                Lfo1 = { Active = false },
                Envelope = {Attack = 10, Decay = 30, Sustain = 0.52, 
                    Release = 320, GateTime = 160 },
                Filter = { 
                    Cutoff = 93, Resonance = 0, Distortion = 0 }
            };
            AddPreset(p);
        }
        /// <summary>
        /// A single non-unison SampleAndHold oscillator on 65.41 with detune -16. Resonance is
        /// 26.5.
        /// </summary>
        private static void InitializePresetGlitch2() {
            Preset p = new Preset()  {
                Name = "Glitch 2",
                Oscillator1 = { Active = true, 
                    Unison = false, Frequency = 65.41, Detune = -16,
                    WaveType = WaveType.SampleAndHold},
                Envelope = { Attack = 10, Decay = 30,
                    Sustain = 0.52, Release = 320, GateTime = 160 },
                Filter = { Cutoff = 81.5, Resonance = 26.5, 
                    Distortion = 0 }
            };
            AddPreset(p);
        }
        /// <summary>
        /// A single TwoSineIncreasing oscillator on 130.81. Sustain 0.3 ties Harp 1 and the Ring
        /// presets for the lowest level.
        /// </summary>
        private static void InitializePresetCroak3() {
            Preset p = new Preset()  {
                Name = "Croak 3",
                Oscillator1 = { Active = true, 
                    Unison = false, Frequency = 130.81,
                    Detune = -16, WaveType = WaveType.TwoSineIncreasing},
                Envelope = { Attack = 10, Decay = 40,
                    Sustain = 0.3, Release = 150, GateTime = 250 },
                Filter = { Cutoff = 84, Resonance = 15, 
                    Distortion = 0 }
            };
            AddPreset(p);
        }
        /// <summary>
        /// Two oscillators on 261.63 around one on 65.41, a quarter of that frequency. Resonance is
        /// 19.5.
        /// </summary>
        private static void InitializePresetGlitch1() {
            Preset p = new Preset()  {
                Name = "Glitch 1",
                Oscillator1 = { Active = true, 
                    Unison = false, Frequency = 261.63, Detune = 9,
                    WaveType = WaveType.SinePlusDoubleSine},
                Oscillator2 = { Active = true, 
                    Unison = false, Frequency = 65.41, Detune = 6,
                    WaveType = WaveType.SampleAndHold},
                Oscillator3 = { Active = true, 
                    Unison = false, Frequency = 261.63, Detune = 16,
                    WaveType = WaveType.Sine},
                Envelope = { Attack = 20, Decay = 40,
                    Sustain = 0.64, Release = 90, GateTime = 190 },
                Filter = { Cutoff = 85, Resonance = 19.5, 
                    Distortion = 0 }
            };
            AddPreset(p);
        }
        /// <summary>
        /// Against 523.25, the others are 293.66 / 523.25 ≈ 0.561 and 130.81 / 523.25 = 0.25 times
        /// as high. Resonance 40.5 ties Bell 2 for the highest value.
        /// </summary>
        private static void InitializePresetKeys1() {
            Preset p = new Preset()  {
                Name = "Keys 1",
                Oscillator1 = { Active = true, 
                    Unison = true, Frequency = 523.25, Detune = -6,
                    WaveType = WaveType.SinePlusDoubleSine},
                Oscillator2 = { Active = true, 
                    Unison = true, Frequency = 293.66, Detune = 19,
                    WaveType = WaveType.SinePlusDoubleSine},
                Oscillator3 = { Active = true, 
                    Unison = false, Frequency = 130.81, Detune = 17,
                    WaveType = WaveType.Pulse},
                Envelope = {Attack = 40, Decay = 100, 
                    Sustain = 0.82, Release = 300, GateTime = 290 },
                Filter = { Cutoff = 67, Resonance = 40.5, 
                    Distortion = 0 }
            };
            AddPreset(p);
        }
        /// <summary>
        /// Two non-unison oscillators on 130.81, detuned -8 and -18. The envelope and filter repeat
        /// Scary 1's values.
        /// </summary>
        private static void InitializePresetViolin1() {
            Preset p = new Preset()  {
                Name = "Violin 1",
                Oscillator1 = {  Active = true, 
                    Unison = false, Frequency = 130.81, Detune = -8,
                    WaveType = WaveType.SampleAndHold },
                Oscillator2 = { Active = true, 
                    Unison = false, Frequency = 130.81, Detune = -18,
                    WaveType = WaveType.AlternatingSawSquare},
                Envelope = { Attack = 70, Decay = 40, Sustain = 0.52,
                Release = 180, GateTime = 110 },
                Filter = { Cutoff = 71.5, Resonance = 22, 
                    Distortion = 0 }
            };
            AddPreset(p);
        }
        /// <summary>
        /// Three unison SinePlusDoubleSine oscillators. Against 261.63, the others are 392 / 261.63
        /// ≈ 1.498 and 329.63 / 261.63 ≈ 1.26 times as high.
        /// </summary>
        private static void InitializePresetChoir1() {
            Preset p = new Preset()  {
                Name = "Choir 1",
                Oscillator1 = { Active = true, 
                    Unison = true, Frequency = 261.63, Detune = -31,
                    WaveType = WaveType.SinePlusDoubleSine},
                Oscillator2 = { Active = true, 
                    Unison = true, Frequency = 392, Detune = -8,
                    WaveType = WaveType.SinePlusDoubleSine},
                Oscillator3 = { Active = true, 
                    Unison = true, Frequency = 329.63, Detune = 5,
                    WaveType = WaveType.SinePlusDoubleSine},
                Envelope = { Attack = 110, Decay = 130, Sustain = 0.82,
                    Release = 200, GateTime = 300 },
                Filter = { Cutoff = 77.5, Resonance = 0, 
                    Distortion = 0 }
            };
            AddPreset(p);
        }
        private static void InitializePresetGlitch3() {
            Preset p = new Preset() { 
                Name = "Glitch 3", 
                Oscillator1 = { Active = true, 
                    Unison = false, Frequency = 261.63, Detune = 0,
                    WaveType = WaveType.Pulse },
                Lfo1 = { Active = true, 
                    Amount=0.02, Rate = 5,
                    WaveType = WaveType.Square,
                    Target = LfoTarget.Pitch },
                Envelope = { Attack = 200, Decay = 0, Sustain = 1, 
                    Release = 200, GateTime = 300 },
                Filter = { 
                    Cutoff = 68, Resonance = 38.5, Distortion = 0 }
            };
            AddPreset(p);
        }
        /// <summary>
        /// The first oscillator, envelope and filter equal those of Distort 4. The added second
        /// oscillator is on 130.81, twice 65.41, with SampleAndHold.
        /// </summary>
        private static void InitializePresetMetal1() {
            Preset p = new Preset() { 
                Name = "Metal 1", 
                Oscillator1 = { Active = true, 
                    Unison = true, Frequency = 65.41, Detune = -26,
                    WaveType = WaveType.AlternatingSawSquare },
                Oscillator2 = { Active = true, 
                    Unison = true, Frequency = 130.81, Detune = -25,
                    WaveType = WaveType.SampleAndHold },
                Lfo1 = { Active = false },
                Envelope = { Attack = 10, Decay = 30, Sustain = 0.72, 
                    Release = 190, GateTime = 160 },
                Filter = { 
                    Cutoff = 84, Resonance = 0, Distortion = 0.9 }
            };
            AddPreset(p);
        }
        /// <summary>
        /// A pitch LFO with a Sine shape, Amount 0.21 and Rate 1.15. Delay is not set, so it keeps
        /// the constructor's value.
        /// </summary>
        private static void InitializePresetBow1() {
            Preset p = new Preset() { 
                Name = "Bow 1", 
                Oscillator1 = { Active = true, 
                    Unison = false, Frequency = 65.41, Detune = -16,
                    WaveType = WaveType.SineHarmonics },
                Lfo1 = { Active = true, 
                    Amount=0.21, Rate = 1.15,
                    WaveType = WaveType.Sine,
                    Target = LfoTarget.Pitch },
                Envelope = { Attack = 40, Decay = 30, Sustain = 0.52, 
                    Release = 320, GateTime = 270 },
                Filter = { 
                    Cutoff = 84, Resonance = 0, Distortion = 0 }
            };
            AddPreset(p);
        }
        /// <summary>
        /// Among the presets with an active LFO, this one has the highest Amount, 0.45, and the
        /// lowest Rate, 0.48. Scary 3 reuses the envelope and filter, and Attack plus Decay equals
        /// the GateTime of 140.
        /// </summary>
        private static void InitializePresetString2() {
            Preset p = new Preset() { 
                Name = "String 2", 
                Oscillator1 = { Active = true, 
                    Unison = true, Frequency = 130.81, Detune = 8,
                    WaveType = WaveType.SinePlusDoubleSine },
                Lfo1 = { Active = true, 
                    Amount=0.45, Rate = 0.48,
                    WaveType = WaveType.Sine,
                    Target = LfoTarget.Pitch },
                Envelope = { Attack = 10, Decay = 130, Sustain = 0.48, 
                    Release = 160, GateTime = 140 },
                Filter = { 
                    Cutoff = 71, Resonance = 9.5, Distortion = 0 }
            };
            AddPreset(p);
        }
        /// <summary>
        /// The LFO takes its shape from the same WaveType enum as the oscillators, here
        /// SampleAndHold. It has Amount 0.08 and Rate 5 on pitch. The detunes are -16, 33 and 19.
        /// </summary>
        private static void InitializePresetScary3() {
            Preset p = new Preset() { 
                Name = "Scary 3", 
                Oscillator1 = { Active = true, 
                    Unison = true, Frequency = 261.63, Detune = -16,
                    WaveType = WaveType.SampleAndHold },
                Oscillator2 = { Active = true, 
                    Unison = true, Frequency = 261.63, Detune = 33,
                    WaveType = WaveType.TwoSineTanh },
                Oscillator3 = { Active = true, 
                    Unison = true, Frequency = 261.63, Detune = 19,
                    WaveType = WaveType.SawtoothDoubleInvertedIncreasing },
                Lfo1 = { Active = true, 
                    Amount=0.08, Rate = 5,
                    WaveType = WaveType.SampleAndHold,
                    Target = LfoTarget.Pitch },
                Envelope = { Attack = 10, Decay = 130, Sustain = 0.48, 
                    Release = 160, GateTime = 140 },
                Filter = { 
                    Cutoff = 71, Resonance = 9.5, Distortion = 0 }
            };
            AddPreset(p);
        }
        /// <summary>
        /// A single unison AlternatingSawSquare oscillator on 65.41 with detune -26. Metal 1 adds a
        /// second oscillator to this exact setup.
        /// </summary>
        private static void InitializePresetDistort4() {
            Preset p = new Preset() { 
                Name = "Distort 4", 
                Oscillator1 = { Active = true, 
                    Unison = true, Frequency = 65.41, Detune = -26,
                    WaveType = WaveType.AlternatingSawSquare },
                Lfo1 = { Active = false },
                Envelope = { Attack = 10, Decay = 30, Sustain = 0.72, 
                    Release = 190, GateTime = 160 },
                Filter = { 
                    Cutoff = 84, Resonance = 0, Distortion = 0.9 }
            };
            AddPreset(p);
        }
        /// <summary>
        /// The second frequency, 261.63, is four times the first, 65.41. Filter Distortion is 0.9.
        /// </summary>
        private static void InitializePresetDistort2() {
            Preset p = new Preset() { 
                Name = "Distort 2", 
                Oscillator1 = { Active = true, 
                    Unison = false, Frequency = 65.41, Detune = 15,
                    WaveType = WaveType.SinePlusDoubleSine },
                Oscillator2 = { Active = true, 
                    Unison = true, Frequency = 261.63, Detune = -26,
                    WaveType = WaveType.TwoSineIncreasing },
                Envelope = { Attack = 10, Decay = 30, Sustain = 0.72, 
                    Release = 190, GateTime = 160 },
                Filter = { 
                    Cutoff = 84, Resonance = 0, Distortion = 0.9 }
            };
            AddPreset(p);
        }
        /// <summary>
        /// A pitch LFO with a Sawtooth shape, Amount 0.07 and Rate 1.18, over one unison ThreeSine
        /// oscillator on 65.41. Cutoff is 60.
        /// </summary>
        private static void InitializePresetCroak1() {
            Preset p = new Preset() { 
                Name = "Croak 1", 
                Oscillator1 = { Active = true, 
                    Unison = true, Frequency = 65.41, Detune = -8,
                    WaveType = WaveType.ThreeSine },
                Lfo1 = { Active = true, 
                    Amount=0.07, Rate = 1.18,
                    WaveType = WaveType.Sawtooth,
                    Target = LfoTarget.Pitch },
                Envelope = { Attack = 20, Decay = 50, Sustain = 0.82, 
                    Release = 200, GateTime = 140 },
                Filter = { 
                    Cutoff = 60, Resonance = 15, Distortion = 0 }
            };
            AddPreset(p);
        }
        /// <summary>
        /// Two unison TwoSineIncreasing oscillators on 130.81, detuned 14 and -22. The envelope
        /// matches Tom 2, and the filter differs only in Cutoff, 60 against 58.
        /// </summary>
        private static void InitializePresetCroak2() {
            Preset p = new Preset() { 
                Name = "Croak 2", 
                Oscillator1 = { Active = true, 
                    Unison = true, Frequency = 130.81, Detune = 14,
                    WaveType = WaveType.TwoSineIncreasing },
                Oscillator2 = { Active = true, 
                    Unison = true, Frequency = 130.81, Detune = -22,
                    WaveType = WaveType.TwoSineIncreasing },
                Envelope = { Attack = 10, Decay = 150, Sustain = 0.5, 
                    Release = 150, GateTime = 160 },
                Filter = { 
                    Cutoff = 60, Resonance = 19, Distortion = 0 }
            };
            AddPreset(p);
        }
        /// <summary>
        /// Mallet 2's frequencies, detunes and envelope with ThreeSine waves. Cutoff 84 and
        /// Distortion 0.9 replace Mallet 2's Cutoff 57 and zero distortion.
        /// </summary>
        private static void InitializePresetCrash1() {
            Preset p = new Preset() { 
                Name = "Crash 1", 
                Oscillator1 = { Active = true, 
                    Unison = false, Frequency = 65.41, Detune = 15,
                    WaveType = WaveType.ThreeSine },
                Oscillator2 = { Active = true, 
                    Unison = true, Frequency = 98, Detune = -26,
                    WaveType = WaveType.ThreeSine },
                Envelope = { Attack = 10, Decay = 30, Sustain = 0.72, 
                    Release = 190, GateTime = 160 },
                Filter = { 
                    Cutoff = 84, Resonance = 0, Distortion = 0.9 }
            };
            AddPreset(p);
        }
        /// <summary>
        /// Close to Bass 3: the same envelope, the frequencies 130.81, 196 and 130.81, and detunes
        /// 15, 9 and 0. Distortion 0.86 matches, and the Cutoff is 86.5.
        /// </summary>
        private static void InitializePresetCrash2() {
            Preset p = new Preset() { 
                Name = "Crash 2", 
                Oscillator1 = { Active = true, 
                    Unison = true, Frequency = 130.81, Detune = 15,
                    WaveType = WaveType.ThreeSine },
                Oscillator2 = { Active = true, 
                    Unison = true, Frequency = 196, Detune = 9,
                    WaveType = WaveType.SquareSineSaw },
                Oscillator3 = { Active = true, 
                    Unison = true, Frequency = 130.81, Detune = 0,
                    WaveType = WaveType.ThreeSine },
                Envelope = { Attack = 10, Decay = 120, Sustain = 0.74, 
                    Release = 190, GateTime = 160 },
                Filter = { 
                    Cutoff = 86.5, Resonance = 0, Distortion = 0.86 }
            };
            AddPreset(p);
        }
        /// <summary>
        /// Two SinePlusDoubleSine oscillators on 261.63, detuned 7 and -22, a spread of 29. The
        /// envelope equals Harp 1's.
        /// </summary>
        private static void InitializePresetRing1() {
            Preset p = new Preset() { 
                Name = "Ring 1", 
                Oscillator1 = { Active = true, 
                    Unison = false, Frequency = 261.63, Detune = 7,
                    WaveType = WaveType.SinePlusDoubleSine },
                Oscillator2 = { Active = true, 
                    Unison = false, Frequency = 261.63, Detune = -22,
                    WaveType = WaveType.SinePlusDoubleSine },
                Envelope = { Attack = 20, Decay = 350, Sustain = 0.3,
                    Release = 500, GateTime = 390 },
                Filter = { 
                    Cutoff = 86.5, Resonance = 0, Distortion = 0 }
            };
            AddPreset(p);
        }
        /// <summary>
        /// This differs from Ring 1 only in the wave types, a second detune of 2 instead of -22,
        /// and a Resonance of 10.
        /// </summary>
        private static void InitializePresetRing2() {
            Preset p = new Preset() { 
                Name = "Ring 2", 
                Oscillator1 = { Active = true, 
                    Unison = false, Frequency = 261.63, Detune = 7,
                    WaveType = WaveType.TwoSineIncreasing },
                Oscillator2 = { Active = true, 
                    Unison = false, Frequency = 261.63, Detune = 2,
                    WaveType = WaveType.TwoSineTanh },
                Envelope = { Attack = 20, Decay = 350, Sustain = 0.3,
                    Release = 500, GateTime = 390 },
                Filter = { 
                    Cutoff = 86.5, Resonance = 10, Distortion = 0 }
            };
            AddPreset(p);
        }
        /// <summary>
        /// The second frequency, 32.7, is half of 65.41 and the lowest in the file. Both ThreeSine
        /// oscillators are unison, detuned 8 and -12.
        /// </summary>
        private static void InitializePresetMallet1() {
            Preset p = new Preset() { 
                Name = "Mallet 1", 
                Oscillator1 = { Active = true, 
                    Unison = true, Frequency = 65.41, Detune = 8,
                    WaveType = WaveType.ThreeSine },
                Oscillator2 = { Active = true, 
                    Unison = true, Frequency = 32.7, Detune = -12,
                    WaveType = WaveType.ThreeSine },
                Envelope = { Attack = 10, Decay = 30, Sustain = 0.72, 
                    Release = 190, GateTime = 160 },
                Filter = { 
                    Cutoff = 84, Resonance = 0, Distortion = 0 }
            };
            AddPreset(p);
        }
        /// <summary>
        /// Files a finished preset into both maps under the group set by the last
        /// SetActivePresetGroup call. For example, right after SetActivePresetGroup("Presets 2"),
        /// adding "Harp 1" makes its GroupName "Presets 2" and puts it in _presets and in that
        /// group's Presets map.
        /// </summary>
        private static void AddPreset(Preset preset)
        {
            // For a duplicate name the whole call is skipped, so the preset is neither stamped nor
            // filed. For example, a second "Bass 1" under "Presets 2" would leave the first one in
            // "Presets 1" unchanged.
            if (!_presets.ContainsKey(preset.Name))
            {
                // GroupName is written only for accepted presets, and it takes whatever group
                // SetActivePresetGroup set last.
                preset.GroupName = _presetGroup;
                _presets.Add(preset.Name, preset);
                // The group is present whenever SetActivePresetGroup ran with this name, as
                // Initialize ensures. The inner name check keeps Dictionary.Add from throwing
                // ArgumentException if the group map already holds this name.
                if (_presetGroups.ContainsKey(preset.GroupName) &&
                    !_presetGroups[preset.GroupName]
                    .Presets.ContainsKey(preset.Name))
                    _presetGroups[preset.GroupName]
                        .Presets.Add(preset.Name, preset);
            }
        }
    }
}
