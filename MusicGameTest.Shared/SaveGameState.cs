using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Xml.Serialization;

namespace MusicGameTest
{
    /// <summary>
    /// A game left before its end. The serializer needs public read/write properties.
    /// </summary>
    public class MyGameState
    {
        public Difficulty DifficultyMode { get; set; }
        public int SongsLeft { get; set; }
        public String AnswerSong { get; set; }
        public int AnswerSongIndex { get; set; }

        /// <summary>
        /// Never null: MultipleChoiceMode adds the wrong choices to it in button order.
        /// </summary>
        public List<String> OtherAnswerChoices { get; set; } = new List<String>();
        public double TotalScore { get; set; }
        public String BestSong { get; set; }
        public double BestSongScore { get; set; }
        public int FirstTryCount { get; set; }
        public double TotalTime { get; set; }
        public bool ChoosingNewSong { get; set; }
    }

    /// <summary>
    /// Keeps one saved game as XML in isolated storage, the way GameSettings keeps its settings.
    /// </summary>
    public class SaveGameState
    {
        public static String savedGameFile = "savedgame.dat";

        public static void saveGame(MyGameState state)
        {
            using (IsolatedStorageFile isf = IsolatedStorageFile.GetUserStoreForApplication())
            {
                using (IsolatedStorageFileStream stream = isf.CreateFile(savedGameFile))
                {
                    XmlSerializer writer = new XmlSerializer(typeof(MyGameState));
                    writer.Serialize(stream, state);
                }
            }
        }

        /// <summary>
        /// Returns null when no game is saved.
        /// </summary>
        public static MyGameState loadGame()
        {
            using (IsolatedStorageFile isf = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (!isf.FileExists(savedGameFile))
                {
                    return null;
                }
                using (IsolatedStorageFileStream stream = isf.OpenFile(savedGameFile, FileMode.Open, FileAccess.Read))
                {
                    XmlSerializer reader = new XmlSerializer(typeof(MyGameState));
                    return (MyGameState)reader.Deserialize(stream);
                }
            }
        }

        public static Boolean gameIsSaved()
        {
            using (IsolatedStorageFile isf = IsolatedStorageFile.GetUserStoreForApplication())
            {
                return isf.FileExists(savedGameFile);
            }
        }

        public static void deleteSavedGame()
        {
            using (IsolatedStorageFile isf = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (isf.FileExists(savedGameFile))
                {
                    isf.DeleteFile(savedGameFile);
                }
            }
        }
    }
}
