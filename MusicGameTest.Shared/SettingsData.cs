/*
 * Holds the game's configuration. SettingsData is an XML-serializable set of round settings, and
 * GameSettings keeps one lazily loaded static instance of it, backed by a file in isolated
 * storage. GameSettings also holds static flags and file names shared across pages. getInstance
 * loads the file on first use or falls back to defaults, and saveSettings rewrites the file from
 * that instance.
 */
using System;
using System.IO.IsolatedStorage;
using System.IO;
using System.Xml.Serialization;
using System.Windows;

namespace MusicGameTest
{
    /// <summary>
    /// Public read/write properties and the implicit parameterless constructor let XmlSerializer
    /// round-trip this class. Elements missing from a stored file keep the defaults set by the
    /// field initialisers.
    /// </summary>
    public class SettingsData
    {
        private bool roundsEnabled = true;
        public bool RoundsEnabled
        {
            get { return roundsEnabled; }
            set { roundsEnabled = value; }
        }

        private int songsPerRound = 10;
        public int SongsPerRound
        {
            get { return songsPerRound; }
            set { songsPerRound = value; }
        }

        private double maxMultChoiceLength = 30;
        public Double MaxMultChoiceLength
        {
            get { return maxMultChoiceLength; }
            set { maxMultChoiceLength = value; }
        }

        private double maxKeyEntryLength = 60;
        public Double MaxKeyEntryLength
        {
            get { return maxKeyEntryLength; }
            set { maxKeyEntryLength = value; }
        }
    }



    public class GameSettings
    {
        /// <summary>
        /// Home reads this to choose between free and paid pages and layouts.
        /// </summary>
        public static bool FreeVersion = true;
        /// <summary>
        /// RoundCompletedPage raises this when leaving, and Home clears it on arrival.
        /// </summary>
        public static bool backToStart = false;
        /// <summary>
        /// This is set after Home first loads, so the library and upgrade notices appear once per
        /// process.
        /// </summary>
        public static bool showedWarnings = false;
        public static int minSongsToPlay = 10;

        public static String settingsfilename = "gamesettings.dat";
        public static String settingsUpdateFile = "updatedSettings.dat";
        public static String freefilename = "freeorpaid.dat";
        public static String playlistFilterFile = "playlistFilterData.dat";

        private static SettingsData instance;

        private GameSettings()
        {
        }

        /// <summary>
        /// The file is read only on the first call, and a missing file yields defaults.
        /// Deserialization errors propagate to the caller and leave instance null.
        /// </summary>
        public static SettingsData getInstance()
        {
            if (instance == null)
            {
                instance = loadSettingsFromFile();
                if (instance == null)
                {
                    instance = new SettingsData();
                }
            }
            return instance;
        }

        /// <summary>
        /// Returns false without touching storage if getInstance was never called. Otherwise the
        /// old file is deleted and written again from the cached instance.
        /// </summary>
        public static Boolean saveSettings()
        {
            if (instance == null)
            {
                return false;
            }

            using (IsolatedStorageFile isf = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (isf.FileExists(settingsfilename))
                {
                    isf.DeleteFile(settingsfilename);
                }
                using (IsolatedStorageFileStream stream = isf.CreateFile(settingsfilename))
                {
                    XmlSerializer writer = new XmlSerializer(instance.GetType());
                    writer.Serialize(stream, instance);
                }
            }
            return true;
        }

        /// <summary>
        /// Returns null when no file exists, which getInstance treats as a signal to use defaults.
        /// It does not update the cached instance.
        /// </summary>
        public static SettingsData loadSettingsFromFile()
        {
            SettingsData theData = null;

            using (IsolatedStorageFile isf = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (isf.FileExists(settingsfilename))
                {
                    using (IsolatedStorageFileStream stream = isf.OpenFile(settingsfilename, FileMode.Open, FileAccess.Read))
                    {
                        XmlSerializer reader = new XmlSerializer(typeof(SettingsData));
                        theData = (SettingsData)reader.Deserialize(stream);
                    }
                }
                else
                {
                    theData = null;
                }
            }
            return theData;
        }



        public static Boolean IsDarkTheme()
        {
            // True when the platform resource PhoneDarkThemeVisibility is Visible, which is how
            // the dark theme is detected.
            return Visibility.Visible == (Visibility)Application.Current.Resources["PhoneDarkThemeVisibility"];
        }


    }
}
