// Stand-in for the phone's XNA media library and player. The music collection is a folder that the device names:
// each file is a song, each .m3u file a playlist of the folder's songs. The player makes no sound and keeps
// its position on the dispatcher's virtual clock.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows.Threading;

namespace Microsoft.Xna.Framework
{
    public static class FrameworkDispatcher
    {
        // No XNA event queue here: nothing to pump.
        public static void Update() { }
    }
}

namespace Microsoft.Xna.Framework.Media
{
    public enum MediaState { Stopped, Playing, Paused }

    public class Song : IEquatable<Song>
    {
        internal readonly string File;
        public string Name { get; }

        internal Song(string file)
        {
            File = file;
            Name = Path.GetFileNameWithoutExtension(file);
        }

        public bool Equals(Song other) { return other != null && other.File == File; }
        public override bool Equals(object obj) { return Equals(obj as Song); }
        public override int GetHashCode() { return File.GetHashCode(); }
    }

    public class SongCollection : ReadOnlyCollection<Song>
    {
        internal SongCollection(IList<Song> songs) : base(songs) { }
    }

    public class Playlist
    {
        public string Name { get; }
        public SongCollection Songs { get; }
        internal Playlist(string name, SongCollection songs) { Name = name; Songs = songs; }
    }

    public class PlaylistCollection : ReadOnlyCollection<Playlist>
    {
        internal PlaylistCollection(IList<Playlist> playlists) : base(playlists) { }
    }

    public class MediaLibrary
    {
        internal static string Folder;

        public SongCollection Songs { get; }
        public PlaylistCollection Playlists { get; }

        public MediaLibrary()
        {
            string[] files = Directory.GetFiles(Folder).OrderBy(file => file, StringComparer.Ordinal).ToArray();
            Func<string, bool> isPlaylist = file => file.EndsWith(".m3u", StringComparison.OrdinalIgnoreCase);
            List<Song> songs = files.Where(file => !isPlaylist(file)).Select(file => new Song(file)).ToList();
            Songs = new SongCollection(songs);
            Playlists = new PlaylistCollection(files.Where(isPlaylist).Select(file => new Playlist(
                Path.GetFileNameWithoutExtension(file),
                new SongCollection(File.ReadAllLines(file).Select(line => line.Trim())
                    .Where(line => line.Length > 0 && !line.StartsWith("#"))
                    .Select(line => songs.FirstOrDefault(song => Path.GetFileName(song.File) == Path.GetFileName(line)))
                    .Where(song => song != null).ToList()))).ToList());
        }
    }

    public static class MediaPlayer
    {
        static TimeSpan started, pausedAt;
        internal static Song Song;

        public static MediaState State { get; private set; }

        public static TimeSpan PlayPosition
        {
            get
            {
                if (State == MediaState.Playing) return Dispatcher.Current.Now - started;
                return State == MediaState.Paused ? pausedAt - started : TimeSpan.Zero;
            }
        }

        /// <summary>
        /// No song ends in this stub: State stays Playing however far the clock runs, whereas the
        /// phone's player moves on or stops when the song is over.
        /// </summary>
        public static void Play(Song song)
        {
            Song = song;
            started = Dispatcher.Current.Now;
            State = MediaState.Playing;
        }

        public static void Pause()
        {
            if (State != MediaState.Playing) return;
            pausedAt = Dispatcher.Current.Now;
            State = MediaState.Paused;
        }

        public static void Resume()
        {
            if (State != MediaState.Paused) return;
            started += Dispatcher.Current.Now - pausedAt;
            State = MediaState.Playing;
        }

        public static void Stop() { State = MediaState.Stopped; }

        /// <summary>The phone's player as the app finds it at its start: playing something of the user's, or stopped.</summary>
        internal static void Reset(bool playing)
        {
            Song = null;
            started = Dispatcher.Current.Now;
            State = playing ? MediaState.Playing : MediaState.Stopped;
        }
    }
}
