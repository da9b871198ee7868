/*
 * Holds app-wide sequencer settings as static properties. Initialize fills in defaults and then
 * overlays values read from an XML file in isolated storage. SaveSettings writes back only the
 * highlight color, volume adjustment mode, step edit mode and selected channel index. BarCount,
 * StepCount, Tempo and TimingBarMode are never read from or written to the file.
 */
using System;
using System.Linq;
using System.Text;
using System.Xml;
using System.IO.IsolatedStorage;
using System.IO;
using System.Xml.Linq;

namespace SequencerAndroid
{
    public static class SequencerSettings
    {
        private const int DEFAULT_BAR_COUNT = 4;
        private const int DEFAULT_STEP_COUNT = 4;
        private const int DEFAULT_TEMPO = 120;
        private const string SEQUENCER_SETTINGS_PATH = @"sequencer-settings.xml";

        private static bool _initialized;

        public static int BarCount { get; set; }

        public static int StepCount { get; set; }

        public static int Tempo { get; set; }

        public static int SelectedChannelIndex { get; set; }

        public static HighlightColor HighlightColor { get; set; }

        public static StepEditMode StepEditMode { get; set; }

        public static TimingBarMode TimingBarMode { get; set; }

        public static VolumeAdjustmentMode VolumeAdjustmentMode { get; set; }

        /// <summary>
        /// Runs once; later calls do nothing, so defaults set here cannot overwrite values changed
        /// after the first call.
        /// </summary>
        public static void Initialize()
        {
            if (!_initialized)
            {
                BarCount = DEFAULT_BAR_COUNT;
                StepCount = DEFAULT_STEP_COUNT;
                Tempo = DEFAULT_TEMPO;
                HighlightColor = HighlightColor.Cyan;
                StepEditMode = StepEditMode.Piano;
                TimingBarMode = TimingBarMode.Step;
                VolumeAdjustmentMode = VolumeAdjustmentMode.Auto;

                LoadSettings();
                _initialized = true;
            }
        }


        /// <summary>
        /// Any exception, including a missing file element or bad XML, is swallowed, leaving
        /// whatever defaults and values had already been assigned.
        /// </summary>
        private static void LoadSettings()
        {
            try
            {
                using (IsolatedStorageFile isoStore = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    if (isoStore.FileExists(SEQUENCER_SETTINGS_PATH))
                    {
                        using (IsolatedStorageFileStream isoStream = isoStore.OpenFile(SEQUENCER_SETTINGS_PATH, FileMode.Open))
                        {
                            XmlReader reader = XmlReader.Create(isoStream);

                            XDocument doc = XDocument.Load(reader);
                            XElement rootElement = doc.Element("settings");

                            // Both required values are parsed before either is assigned, so if
                            // either element is missing neither one changes. Enum.ToObject accepts
                            // any integer, including one with no named member.
                            int highlightColor = GetInt(rootElement.Element("highlight-color").Value, 0);
                            int volumeAdjustmentMode = GetInt(rootElement.Element("volume-adjustment-mode").Value, 0);

                            HighlightColor = (HighlightColor)Enum.ToObject(typeof(HighlightColor), highlightColor);
                            VolumeAdjustmentMode = (VolumeAdjustmentMode)Enum.ToObject(typeof(VolumeAdjustmentMode), volumeAdjustmentMode);

                            // These elements are optional; if step-edit-mode is absent the default
                            // stays, and an absent selected-channel-index leaves the value
                            // unchanged.
                            if (rootElement.Element("step-edit-mode") != null)
                            {
                                int stepEditMode = GetInt(rootElement.Element("step-edit-mode").Value, 0);
                                StepEditMode = (StepEditMode)Enum.ToObject(typeof(StepEditMode), stepEditMode);
                            }

                            if (rootElement.Element("selected-channel-index") != null)
                            {
                                // An unparsable index falls back to −1.
                                SelectedChannelIndex = GetInt(rootElement.Element("selected-channel-index").Value, -1);
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                // throw away
            }
        }

        /// <summary>
        /// Builds the XML by string concatenation and replaces the file by deleting it and then
        /// creating a new one. Exceptions here are not caught; the store is still disposed.
        /// </summary>
        public static void SaveSettings()
        {
            StringBuilder settingsOutput = new StringBuilder();
            settingsOutput.Append("<settings>");
            settingsOutput.Append("<highlight-color>" + ((int)HighlightColor).ToString() + "</highlight-color>");
            settingsOutput.Append("<volume-adjustment-mode>" + ((int)VolumeAdjustmentMode).ToString() + "</volume-adjustment-mode>");
            settingsOutput.Append("<step-edit-mode>" + ((int)StepEditMode).ToString() + "</step-edit-mode>");
            settingsOutput.Append("<selected-channel-index>" + SelectedChannelIndex.ToString() + "</selected-channel-index>");
            settingsOutput.Append("</settings>");

            IsolatedStorageFile isoStore = IsolatedStorageFile.GetUserStoreForApplication();
            try
            {
                // deleting old version
                if (isoStore.FileExists(SEQUENCER_SETTINGS_PATH))
                {
                    isoStore.DeleteFile(SEQUENCER_SETTINGS_PATH);
                }

                // writing new version
                using (IsolatedStorageFileStream isoFile = isoStore.OpenFile(SEQUENCER_SETTINGS_PATH, FileMode.Create))
                {
                    // Written as UTF-16, which XmlReader detects when LoadSettings reads the file.
                    StreamWriter writer = new StreamWriter(isoFile, Encoding.Unicode);
                    writer.Write(settingsOutput.ToString());
                    writer.Close();
                }
            }
            finally
            {
                isoStore.Dispose();
            }
        }

        /// <summary>
        /// Returns defaultValue when the text is null or not a valid Int32.
        /// </summary>
        private static int GetInt(string value, int defaultValue)
        {
            int toReturn = 0;
            if (!Int32.TryParse(value, out toReturn))
            {
                toReturn = defaultValue;
            }

            return toReturn;
        }
    }
}
