/*
 * Loads fonts, textures and audio samples once at startup into shared static dictionaries that
 * other code reads by name. Initialize must run first, because it creates the dictionaries that
 * LoadContent fills. LoadContent then stores the ContentManager used by LoadFont and LoadTexture,
 * and builds each sample from a file under Audio/Standard. Every asset goes in through an Add
 * method that ignores a name already present, so the first asset stored under a name wins. Samples
 * are also filed into groups, which are created on first use and whose names are kept in the order
 * they were first seen.
 */
namespace SequencerAndroid
{
    #region - references -

    using Android.Content.Res;

    using System;
    using System.Collections.Generic;

    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using Microsoft.Xna.Framework.Media;
    using Microsoft.Xna.Framework.Input;
    using Microsoft.Xna.Framework.Content;

    #endregion

    //  SequencerAssets is a container class to hold all assets to be loaded at the start and referenced throughout.  This is meant
    //  to avoid loading assets on a per screen basis.
    public static class SequencerAssets
    {
        #region - static variables -

        /// <summary>
        /// Separate flags let Initialize and LoadContent each run their body once, however many
        /// times they are called.
        /// </summary>
        private static bool _initialized = false;
        private static bool _loadedContent = false;

        /// <summary>
        /// LoadContent sets this before any font or texture load, and LoadFont and LoadTexture read
        /// it, so they work only after LoadContent has stored a manager.
        /// </summary>
        private static ContentManager _contentManager;

        #endregion - static variables -

        #region - public static properties -

        /// <summary>
        /// Not assigned in this class; LoadContent tracks its own completion through
        /// _loadedContent.
        /// </summary>
        public static bool Loaded { get; set; }
        public static AssetManager AssetManager { get; set; }

        //  Sample Bank
        public static List<string> SoundSampleGroupNames { get; set; }

        //  Assets
        public static Dictionary<string, SpriteFont> Fonts { get; set; }
        /// <summary>
        /// Filled only through AddSound, and its keys compare exactly, unlike the sample
        /// dictionaries.
        /// </summary>
        public static Dictionary<string, Song> Sounds { get; set; }

        //  Samples
        public static Dictionary<string, SoundSample> SoundSamples { get; set; }
        /// <summary>
        /// Case-insensitive like SoundSamples. Its keys match SoundSampleGroupNames, which keeps
        /// first-seen order: Drum Kit, then Instruments.
        /// </summary>
        public static Dictionary<string, SoundSampleGroup> SoundSampleGroups { get; set; }

        //  Textures
        public static Dictionary<string, Texture2D> Textures { get; set; }

        #endregion - public static properties -

        #region - public static methods -

        /// <summary>
        /// Creates every dictionary and the group-name list in one pass. It must run before
        /// LoadContent or any Add method, which use these collections. A second call keeps the
        /// existing collections and their contents.
        /// </summary>
        public static void Initialize()
        {
            if (!_initialized)
            {
                Fonts = new Dictionary<string, SpriteFont>();
                Sounds = new Dictionary<string, Song>();
                // Sample keys compare case-insensitively under the current culture, so Kick 1 and
                // kick 1 are the same key; fonts, textures and sounds compare exactly.
                SoundSamples = new Dictionary<string, SoundSample>(StringComparer.CurrentCultureIgnoreCase);
                SoundSampleGroupNames = new List<string>();
                SoundSampleGroups = new Dictionary<string, SoundSampleGroup>(StringComparer.CurrentCultureIgnoreCase);
                Textures = new Dictionary<string, Texture2D>();

                LoadDarkBackground();
                LoadLightBackground();

                _initialized = true;
            }
        }
        /// <summary>
        /// The flag is set only after the last sample loads. If a load throws partway, a later call
        /// runs the whole list again, and the Add methods skip every asset already stored by the
        /// first attempt.
        /// </summary>
        public static void LoadContent(ContentManager manager)
        {
            if (!_loadedContent)
            {
                // Stored before the loads below because LoadFont and LoadTexture read this field
                // instead of taking the manager as an argument.
                _contentManager = manager;

                #region - font -

                // Each font's content name is also its key in Fonts.
                LoadFont("ChannelNameFont");
                LoadFont("ChannelStatusFont");
                LoadFont("PopupFont");
                LoadFont("PopupHeadingFont");
                LoadFont("PopupSmallFont");
                LoadFont("SequenceBlockFont");
                LoadFont("StepFont");
                LoadFont("TempoFont");
                LoadFont("TempoHeadingFont");

                #endregion - font -

                #region - textures -

                // Texture names are both content paths and keys in Textures, so other code must
                // look textures up by exactly these strings.
                LoadTexture("bar");
                LoadTexture("bar-off");
                LoadTexture("bar-off-rotate");
                LoadTexture("bar-rotate");
                LoadTexture("blank-background");
                LoadTexture("connection-point");
                LoadTexture("dark-heading-background");
                LoadTexture("diagonal-background");
                LoadTexture("edit-active");
                LoadTexture("edit-inactive");
                LoadTexture("edit-sample-slider");
                LoadTexture("gray-background");
                LoadTexture("heading-background");
                LoadTexture("horizontal-line");
                LoadTexture("help-active");
                LoadTexture("help-inactive");
                LoadTexture("load-active");
                LoadTexture("load-inactive");
                LoadTexture("lock-small-active");
                LoadTexture("lock-small-inactive");
                LoadTexture("medium-gray-background");
                LoadTexture("pause-active");
                LoadTexture("pause-inactive");
                LoadTexture("play-active");
                LoadTexture("play-inactive");
                LoadTexture("popup-down");
                LoadTexture("popup-up");
                LoadTexture("reset-active");
                LoadTexture("reset-inactive");
                LoadTexture("save-active");
                LoadTexture("save-inactive");
                LoadTexture("settings-active");
                LoadTexture("settings-inactive");
                LoadTexture("step-box");
                LoadTexture("step-editing");
                LoadTexture("tempo-down");
                LoadTexture("tempo-up");
                LoadTexture("timing-bar");
                LoadTexture("timing-bar-rotate");
                LoadTexture("vertical-line");
                LoadTexture("wave-display-small");
                LoadTexture("wave-log-small");
                LoadTexture("wave-pulse-small");
                LoadTexture("wave-sample-and-hold-small");
                LoadTexture("wave-sawtooth-double-inverted-decreasing-small");
                LoadTexture("wave-sawtooth-small");
                LoadTexture("wave-saw-square-small");
                LoadTexture("wave-sine-bitcrushed-small");
                LoadTexture("wave-sine-double-inverted-center-small");
                LoadTexture("wave-sine-distorted-small");
                LoadTexture("wave-sine-half-delayed-small");
                LoadTexture("wave-sine-harmonics-small");
                LoadTexture("wave-sine-inverted-center-small");
                LoadTexture("wave-sine-inverted-distorted-small");
                LoadTexture("wave-sine-plus-double-sine-small");
                LoadTexture("wave-sine-small");
                LoadTexture("wave-sine-tremolo-decay-small");
                LoadTexture("wave-square-small");
                LoadTexture("wave-square-sine-saw-small");
                LoadTexture("wave-square-double-sloped-small");
                LoadTexture("wave-third-log-small");
                LoadTexture("wave-three-sine-small");
                LoadTexture("wave-triangular-small");
                LoadTexture("wave-two-sine-increasing-small");
                LoadTexture("wave-two-sine-tanh-small");

                #endregion - textures -

                #region - samples -

                #region - drum kit -

                // Arguments are display name, group, file name under Audio/Standard and scale-down
                // factor; the group string decides which SoundSampleGroup the sample joins.
                LoadSoundSample("Clap 1", "Drum Kit", "clap-1.wav", 0.1f);
                LoadSoundSample("Clap 2", "Drum Kit", "clap-2.wav", 0.1f);
                LoadSoundSample("Clap 3", "Drum Kit", "clap-3.wav", 0.1f);
                LoadSoundSample("Clap 4", "Drum Kit", "clap-4.wav", 0.1f);
                LoadSoundSample("Clap 5", "Drum Kit", "clap-5.wav", 0.1f);

                LoadSoundSample("Closed 1", "Drum Kit", "closed-1.wav", 0.1f);
                LoadSoundSample("Closed 2", "Drum Kit", "closed-2.wav", 0.1f);
                LoadSoundSample("Closed 3", "Drum Kit", "closed-3.wav", 0.1f);
                LoadSoundSample("Closed 4", "Drum Kit", "closed-4.wav", 0.1f);
                LoadSoundSample("Closed 5", "Drum Kit", "closed-5.wav", 0.1f);

                LoadSoundSample("Kick 1", "Drum Kit", "kick-1.wav", 0.25f);
                LoadSoundSample("Kick 2", "Drum Kit", "kick-2.wav", 0.25f);
                // Kick 3 and Tom 3 pass their own factors, 0.38 and 0.3. The other kicks and toms
                // use 0.25, and every remaining sample uses 0.1, the same as the parameter
                // default.
                LoadSoundSample("Kick 3", "Drum Kit", "kick-3.wav", 0.38f);
                LoadSoundSample("Kick 4", "Drum Kit", "kick-4.wav", 0.25f);
                LoadSoundSample("Kick 5", "Drum Kit", "kick-5.wav", 0.25f);

                LoadSoundSample("Open 1", "Drum Kit", "open-1.wav", 0.1f);
                LoadSoundSample("Open 2", "Drum Kit", "open-2.wav", 0.1f);
                LoadSoundSample("Open 3", "Drum Kit", "open-3.wav", 0.1f);
                LoadSoundSample("Open 4", "Drum Kit", "open-4.wav", 0.1f);
                LoadSoundSample("Open 5", "Drum Kit", "open-5.wav", 0.1f);

                LoadSoundSample("Rim 1", "Drum Kit", "rim-1.wav", 0.1f);
                LoadSoundSample("Rim 2", "Drum Kit", "rim-2.wav", 0.1f);
                LoadSoundSample("Rim 3", "Drum Kit", "rim-3.wav", 0.1f);
                LoadSoundSample("Rim 4", "Drum Kit", "rim-4.wav", 0.1f);
                LoadSoundSample("Rim 5", "Drum Kit", "rim-5.wav", 0.1f);

                LoadSoundSample("Snare 1", "Drum Kit", "snare-1.wav", 0.1f);
                LoadSoundSample("Snare 2", "Drum Kit", "snare-2.wav", 0.1f);
                LoadSoundSample("Snare 3", "Drum Kit", "snare-3.wav", 0.1f);
                LoadSoundSample("Snare 4", "Drum Kit", "snare-4.wav", 0.1f);
                LoadSoundSample("Snare 5", "Drum Kit", "snare-5.wav", 0.1f);

                LoadSoundSample("Tom 1", "Drum Kit", "tom-1.wav", 0.25f);
                LoadSoundSample("Tom 2", "Drum Kit", "tom-2.wav", 0.25f);
                LoadSoundSample("Tom 3", "Drum Kit", "tom-3.wav", 0.3f);
                LoadSoundSample("Tom 4", "Drum Kit", "tom-4.wav", 0.25f);
                LoadSoundSample("Tom 5", "Drum Kit", "tom-5.wav", 0.25f);

                #endregion - drum kit -

                #region - instruments -

                // The first Instruments sample creates that group and appends it after Drum Kit in
                // SoundSampleGroupNames.
                LoadSoundSample("Accord 1", "Instruments", "accord-1.wav", 0.1f);
                LoadSoundSample("Accord 2", "Instruments", "accord-2.wav", 0.1f);
                LoadSoundSample("Bass 1", "Instruments", "bass-1.wav", 0.1f);
                LoadSoundSample("Bongo 1", "Instruments", "bongo-1.wav", 0.1f);
                LoadSoundSample("Chime 1", "Instruments", "chime-1.wav", 0.1f);
                LoadSoundSample("Clari 1", "Instruments", "clari-1.wav", 0.1f);
                LoadSoundSample("Clavi 1", "Instruments", "clavi-1.wav", 0.1f);
                LoadSoundSample("EPiano 1", "Instruments", "epiano-1.wav", 0.1f);
                LoadSoundSample("FCymbal 1", "Instruments", "fcymbal-1.wav", 0.1f);
                LoadSoundSample("Guitar 1", "Instruments", "guitar-1.wav", 0.1f);
                LoadSoundSample("Guitar 2", "Instruments", "guitar-2.wav", 0.1f);
                LoadSoundSample("Guitar 3", "Instruments", "guitar-3.wav", 0.1f);
                LoadSoundSample("Guitar 4", "Instruments", "guitar-4.wav", 0.1f);
                LoadSoundSample("Harp 1", "Instruments", "harp-1.wav", 0.1f);
                LoadSoundSample("MHarp 1", "Instruments", "mharp-1.wav", 0.1f);
                LoadSoundSample("Ocarina 1", "Instruments", "ocarina-1.wav", 0.1f);
                LoadSoundSample("Organ 1", "Instruments", "organ-1.wav", 0.1f);
                LoadSoundSample("Piano 1", "Instruments", "piano-1.wav", 0.1f);
                LoadSoundSample("Piano 2", "Instruments", "piano-2.wav", 0.1f);
                LoadSoundSample("Piano 3", "Instruments", "piano-3.wav", 0.1f);
                LoadSoundSample("Sax 1", "Instruments", "sax-1.wav", 0.1f);
                LoadSoundSample("Sax 2", "Instruments", "sax-2.wav", 0.1f);
                LoadSoundSample("Sax 3", "Instruments", "sax-3.wav", 0.1f);
                LoadSoundSample("SDrum 1", "Instruments", "sdrum-1.wav", 0.1f);
                LoadSoundSample("Synth 1", "Instruments", "synth-1.wav", 0.1f);
                LoadSoundSample("Synth 2", "Instruments", "synth-2.wav", 0.1f);
                LoadSoundSample("Synth 3", "Instruments", "synth-3.wav", 0.1f);
                LoadSoundSample("Synth 4", "Instruments", "synth-4.wav", 0.1f);
                LoadSoundSample("Synth 5", "Instruments", "synth-5.wav", 0.1f);
                LoadSoundSample("Trumpet 1", "Instruments", "trumpet-1.wav", 0.1f);
                LoadSoundSample("Ukulele 1", "Instruments", "ukulele-1.wav", 0.1f);
                LoadSoundSample("Violin 1", "Instruments", "violin-1.wav", 0.1f);
                LoadSoundSample("Violin 2", "Instruments", "violin-2.wav", 0.1f);
                LoadSoundSample("Violin 3", "Instruments", "violin-3.wav", 0.1f);
                LoadSoundSample("Xylo 1", "Instruments", "xylo-1.wav", 0.1f);

                #endregion - instruments -

                #endregion

                _loadedContent = true;
            }
        }

        #endregion - public static methods -

        #region - private static methods -

        /// <summary>
        /// Uses the name as both the content path and the Fonts key. A name already in Fonts is
        /// still read through the manager, but AddFont then ignores it.
        /// </summary>
        static void LoadFont(string name)
        {
            AddFont(name, _contentManager.Load<SpriteFont>(name));
        }
        static void LoadTexture(string name)
        {
            AddTexture(name, _contentManager.Load<Texture2D>(name));
        }
        /// <summary>
        /// Builds the full path from the file name, so kick-3.wav becomes
        /// Audio/Standard/kick-3.wav. Name, group and factor are set before LoadAudioData runs, and
        /// the sample is added only after its data has loaded, so a load that throws adds nothing.
        /// </summary>
        static void LoadSoundSample(string name, string group, string resourceName, float scaleDownFactor = 0.1F)
        {
            var resourcePath = "Audio/Standard/" + resourceName;
            var soundSample = new SoundSample(resourcePath);
            soundSample.Name = name;
            soundSample.GroupName = group;
            soundSample.ScaleDownFactor = scaleDownFactor;
            soundSample.LoadAudioData();
            AddSoundSample(soundSample.Name, soundSample);
        }

        static void LoadLightBackground()
        {
        }
        static void LoadDarkBackground()
        {
        }

        #endregion - private static methods -

        #region - public methods -

        /// <summary>
        /// The first add under a name wins, and a later font with the same name is discarded
        /// without error.
        /// </summary>
        public static void AddFont(string name, SpriteFont font)
        {
            if (!Fonts.ContainsKey(name)) { Fonts.Add(name, font); }
        }
        public static void AddSound(string name, Song sound)
        {
            if (!Sounds.ContainsKey(name)) { Sounds.Add(name, sound); }
        }
        /// <summary>
        /// Registers a sample in SoundSamples and in its group, creating the group and appending
        /// its name to SoundSampleGroupNames on first use. The name parameter keys SoundSamples,
        /// while the group entry is keyed by soundSample.Name, so the two can differ. If the name
        /// is already present, compared case-insensitively, the call does nothing, so the sample
        /// also stays out of its group.
        /// </summary>
        public static void AddSoundSample(string name, SoundSample soundSample)
        {
            if (!SoundSamples.ContainsKey(name))
            {
                SoundSamples.Add(name, soundSample);
                if (!SoundSampleGroups.ContainsKey(soundSample.GroupName))
                {
                    var group = new SoundSampleGroup();
                    group.Name = soundSample.GroupName;
                    SoundSampleGroups.Add(group.Name, group);
                    SoundSampleGroupNames.Add(group.Name);
                }
                // Guards the group's own dictionary, whose key comparison is decided where
                // SoundSampleGroup creates it, not here.
                if (!SoundSampleGroups[soundSample.GroupName].SoundSamples.ContainsKey(soundSample.Name))
                {
                    SoundSampleGroups[soundSample.GroupName].SoundSamples.Add(soundSample.Name, soundSample);
                }
            }
        }
        /// <summary>
        /// Same first-wins rule as AddFont.
        /// </summary>
        public static void AddTexture(string name, Texture2D texture)
        {
            if (!Textures.ContainsKey(name)) { Textures.Add(name, texture); }
        }
        
        #endregion - public methods -
    }
}
