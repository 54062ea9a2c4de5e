using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Xml.Serialization;
using Microsoft.Xna.Framework.Media;

namespace MusicGameTest
{
    /// <summary>
    /// The songs that the games pick from: the phone's whole library, or the songs of the playlist chosen as a
    /// filter.
    /// </summary>
    public class MusicPresenter
    {
        private static MusicPresenter current;

        /// <summary>
        /// The presenter that the pages share, made on first use.
        /// </summary>
        public static MusicPresenter Current
        {
            get
            {
                if (current == null)
                {
                    current = new MusicPresenter();
                }
                return current;
            }
        }

        public List<Song> AllSongs { get; private set; }

        /// <summary>
        /// A new presenter applies the playlist that SelectModePagePaid saved in playlistFilterFile, if there is one.
        /// </summary>
        public MusicPresenter()
        {
            RefreshAllSongs();
            using (IsolatedStorageFile isf = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (isf.FileExists(GameSettings.playlistFilterFile))
                {
                    using (IsolatedStorageFileStream stream = isf.OpenFile(GameSettings.playlistFilterFile, FileMode.Open, FileAccess.Read))
                    {
                        XmlSerializer reader = new XmlSerializer(typeof(String));
                        FilterAllSongsByPlaylist((String)reader.Deserialize(stream));
                    }
                }
            }
        }

        public void RefreshAllSongs()
        {
            AllSongs = new MediaLibrary().Songs.ToList();
        }

        /// <summary>
        /// Keeps only the songs of the named playlist. A playlist that is no longer on the phone changes nothing.
        /// </summary>
        public void FilterAllSongsByPlaylist(String playlistName)
        {
            Playlist playlist = new MediaLibrary().Playlists.FirstOrDefault(p => p.Name == playlistName);
            if (playlist != null)
            {
                AllSongs = playlist.Songs.ToList();
            }
        }
    }
}
