using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Xml.Serialization;

namespace MusicGameTest
{
    /// <summary>
    /// What the games of one mode have recorded.
    /// </summary>
    public class ModeStats
    {
        public int SongsPlayed { get; set; }
        public int FirstTryCount { get; set; }
        public double TotalScore { get; set; }
        public double TotalTime { get; set; }
        public int BestRoundScore { get; set; }
        public int BestEndlessScore { get; set; }
    }

    /// <summary>
    /// The stats of both modes, kept as XML in isolated storage.
    /// </summary>
    public class StatData
    {
        public ModeStats MultipleChoice { get; set; } = new ModeStats();
        public ModeStats KeyEntry { get; set; } = new ModeStats();

        public ModeStats forMode(Difficulty difficulty)
        {
            return difficulty == Difficulty.MULTIPLE_CHOICE ? MultipleChoice : KeyEntry;
        }

        /// <summary>
        /// One song's result: its score, whether the first answer was right, and the seconds it played.
        /// </summary>
        public void addGame(Difficulty difficulty, int score, bool firstTry, double seconds)
        {
            ModeStats stats = forMode(difficulty);
            stats.SongsPlayed++;
            stats.FirstTryCount += firstTry ? 1 : 0;
            stats.TotalScore += score;
            stats.TotalTime += seconds;
        }

        /// <summary>
        /// The games call this at a round's end, and with rounds off with the running total after every win, so
        /// only the best total is kept, apart for rounds on and off.
        /// </summary>
        public void addRound(Difficulty difficulty, int score, bool roundsEnabled)
        {
            ModeStats stats = forMode(difficulty);
            if (roundsEnabled)
            {
                stats.BestRoundScore = Math.Max(stats.BestRoundScore, score);
            }
            else
            {
                stats.BestEndlessScore = Math.Max(stats.BestEndlessScore, score);
            }
        }

        public void saveData()
        {
            using (IsolatedStorageFile isf = IsolatedStorageFile.GetUserStoreForApplication())
            {
                using (IsolatedStorageFileStream stream = isf.CreateFile(StatManager.statsFile))
                {
                    XmlSerializer writer = new XmlSerializer(typeof(StatData));
                    writer.Serialize(stream, this);
                }
            }
        }
    }

    public class StatManager
    {
        /// <summary>
        /// A song's full score, which drains to 0 over the mode's length in seconds.
        /// </summary>
        public static int maxScore = 1000;
        public static String statsFile = "stats.dat";

        private static StatManager instance;
        public StatData statData;

        private StatManager()
        {
        }

        /// <summary>
        /// Loads the saved stats once; without a file the stats start empty.
        /// </summary>
        public static StatManager getInstance()
        {
            if (instance == null)
            {
                instance = new StatManager();
                instance.statData = new StatData();
                using (IsolatedStorageFile isf = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    if (isf.FileExists(statsFile))
                    {
                        using (IsolatedStorageFileStream stream = isf.OpenFile(statsFile, FileMode.Open, FileAccess.Read))
                        {
                            XmlSerializer reader = new XmlSerializer(typeof(StatData));
                            instance.statData = (StatData)reader.Deserialize(stream);
                        }
                    }
                }
            }
            return instance;
        }
    }
}
