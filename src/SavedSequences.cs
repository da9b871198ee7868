using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.IO.IsolatedStorage;
using System.Xml;
using System.Xml.Linq;


namespace SequencerAndroid
{
    /// <summary>
    /// A saved sequence is different from an instance in that it doesn't
    /// keep track of playing position or play event per beat
    /// </summary>
    public static class SavedSequences
    {
        #region Member Variables

        private const string SAVED_SEQUENCES_PATH = "saved-sequences.xml";
        private const string ACTIVE_SEQUENCE_PATH = "active-sequence.xml";
        private static bool _initialized = false;
        private static Dictionary<string, string> _sequencesSaveData; 

        #endregion

        #region Properties
        
        public static bool Initialized
        {
            get { return _initialized; }
        }

        /// <summary>
        /// Currently active or open sequence if applicable.
        /// </summary>
        public static Sequence ActiveSequence { get; set; }
        public static SequenceStream ActiveStream { get; set; }

        /// <summary>
        /// Key = sequence name
        /// Value = Save load data (stream of data) for a sequence
        /// </summary>
        public static Dictionary<string, string> SequencesSaveData
        {
            get { return _sequencesSaveData; }
            set { _sequencesSaveData = value; }
        }
        
        #endregion

        /// <summary>
        /// Initialize saved sequence settings/assets
        /// </summary>
        public static void Initialize()
        {
            // Must run before SaveSequence or RemoveSequence, because until then the cache is null
            // and both calls would throw.
            if (!_initialized)
            {
                // init hash
                _sequencesSaveData = new Dictionary<string, string>(StringComparer.CurrentCultureIgnoreCase);

                // Load sequence save data
                Load();

                // finished
                _initialized = true;
            }
        }

        /// <summary>
        /// Load ACTIVE_SEQUENCE_PATH and _sequencesSaveData
        /// </summary>
        private static void Load()
        {
            // Any read or parse failure is swallowed. A failed active sequence or saved entry is
            // left out, and the rest still load, so the next save keeps them.
            try
            {
                // reference to appication storage
                using (IsolatedStorageFile myIsolatedStorage = IsolatedStorageFile.GetUserStoreForApplication())
                {


                    // ACTIVE_SEQUENCE
                    try
                    {
                        if (myIsolatedStorage.FileExists(ACTIVE_SEQUENCE_PATH))
                        {
                            using (IsolatedStorageFileStream stream = myIsolatedStorage.OpenFile (ACTIVE_SEQUENCE_PATH, FileMode.Open))
                            {
                                // read the file
                                XmlReader reader = XmlReader.Create(stream);
                                XDocument data = XDocument.Load(reader);
                                // Element returns null when the root is not "sequence", so the
                                // ToString call throws and is caught here.
                                XElement sequence = data.Element("sequence");

                                // load sequence
                                Sequence savedSequence = Sequence.LoadXml(sequence.ToString());

                                // copy to active sequence
                                if (savedSequence != null)
                                {
                                    // A null result leaves any existing ActiveSequence untouched.
                                    ActiveSequence = savedSequence;
                                }
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }

                    // SAVED_SEQUENCES
                    if (myIsolatedStorage.FileExists(SAVED_SEQUENCES_PATH))
                    {
                        using (IsolatedStorageFileStream stream = myIsolatedStorage.OpenFile(SAVED_SEQUENCES_PATH, FileMode.Open))
                        {
                            // read the file
                            XmlReader reader = XmlReader.Create(stream);
                            XDocument data = XDocument.Load(reader);
                            // The file is the concatenation written by SaveSequences, so each
                            // child element is one whole saved sequence.
                            IEnumerable<XElement> sequenceList = data.Element("sequences").Elements("sequence");
                            
                            // Xml to string
                            string sequenceXml;
                            string sequenceName;

                            // process save data which is xml too, hidden within
                            foreach (XElement sequence in sequenceList)
                            {
                                try
                                {
                                    sequenceXml= sequence.ToString();
                                    sequenceName = Sequence.GetSequenceNameFromXml(sequenceXml);

                                    // NOTE: trapped XML errors to prevent failed save files from breaking the program
                                    if (!string.IsNullOrEmpty(sequenceName))
                                    {
                                        // The name comparer ignores case, so a second entry with the
                                        // same name makes Add throw; only that entry is left out.
                                        _sequencesSaveData.Add(sequenceName, sequence.ToString());
                                    }
                                }
                                catch (Exception)
                                {
                                }
                            }

                        }
                    }
                }

            }
            catch (Exception)
            {

            }

        }

        public static void SaveSequence(string sequenceName, string sequenceXml)
        {
            // Empty or null xml leaves the cache unchanged, but the file is still rewritten below.
            if (!string.IsNullOrEmpty(sequenceXml))
            {
                // store save sequence data which is xml in _cache
                if (_sequencesSaveData.ContainsKey(sequenceName))
                {
                    _sequencesSaveData[sequenceName] = sequenceXml;
                }
                else
                {
                    _sequencesSaveData.Add(sequenceName, sequenceXml);
                }
            }

            // save to disk
            SaveSequences();
        }

        /// <summary>
        /// Save all saved sequences to SAVED_SEQUENCES_PATH
        /// </summary>
        private static void SaveSequences()
        {
            // data to save to disk
            StringBuilder sb = new StringBuilder();
            sb.Append("<sequences>");

            // Values are appended as raw text, so each one must be a single well-formed element
            // for the file to parse on the next load.
            foreach (string key in _sequencesSaveData.Keys)
            {
                sb.Append(_sequencesSaveData[key]);
            }

            sb.Append("</sequences>");

            // save to disk
            using (IsolatedStorageFile myIsolatedStorage = IsolatedStorageFile.GetUserStoreForApplication())
            {
                // The old file is deleted before the new one is written, so a failure while
                // writing leaves no saved sequences on disk.
                if (myIsolatedStorage.FileExists(SAVED_SEQUENCES_PATH))
                {
                    myIsolatedStorage.DeleteFile(SAVED_SEQUENCES_PATH);
                }

                using (IsolatedStorageFileStream stream = myIsolatedStorage.OpenFile (SAVED_SEQUENCES_PATH, FileMode.Create))
                {
                    // UTF-16 with a byte order mark; XmlReader detects this encoding on load.
                    StreamWriter writer = new StreamWriter(stream, Encoding.Unicode);
                    writer.Write(sb.ToString());
                    writer.Close();
                }

            }
        }

        public static void SaveActiveSequence()
        {
            // With no active sequence the file on disk is kept as it was.
            if (ActiveSequence != null)
            {
                using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    // if active is null then this function won't get called but we need to trap for file save errors
                    string xml = "";

                    // Failures converting or writing are swallowed, so a failed save only shows up
                    // as stale or missing data on the next load.
                    try
                    {
                        // convert sequence to xml
                        xml = Sequence.GetXml(ActiveSequence);

                        // save to disk
                        if (store.FileExists(ACTIVE_SEQUENCE_PATH))
                        {
                            store.DeleteFile(ACTIVE_SEQUENCE_PATH);
                        }

                        using (IsolatedStorageFileStream stream = store.OpenFile (ACTIVE_SEQUENCE_PATH, FileMode.Create))
                        {
                            StreamWriter sw = new StreamWriter(stream, Encoding.Unicode);
                            sw.Write(xml);
                            sw.Close();
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// A name that is not in the cache still triggers a full rewrite of the file.
        /// </summary>
        public static void RemoveSequence(string sequenceName)
        {
            // modify cache
            if (_sequencesSaveData.ContainsKey(sequenceName))
            {
                _sequencesSaveData.Remove(sequenceName);
            }

            // save to disk
            SaveSequences();
        }
    }
}
