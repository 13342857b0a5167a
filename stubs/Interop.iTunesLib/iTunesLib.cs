// Stand-in for the iTunes COM type library (iTunesLib), written from its callers (030 iTunesHelper.cs). iTunes
// is a host program that does not run here: creating iTunesAppClass fails the way it does on a Windows machine
// without iTunes (class not registered), and the callers' own error paths take over.
using System;
using System.Collections;
using System.Runtime.InteropServices;

namespace iTunesLib
{
    public enum ITTrackKind
    {
        ITTrackKindUnknown = 0,
        ITTrackKindFile = 1
    }

    public interface IITTrack
    {
        ITTrackKind Kind { get; }
    }

    public interface IITFileOrCDTrack : IITTrack
    {
        string Location { get; }
    }

    public interface IITTrackCollection
    {
        int Count { get; }
        /// <summary>Tracks are numbered from 1.</summary>
        IITTrack this[int index] { get; }
    }

    public interface IITPlaylist
    {
        string Name { get; }
        int playlistID { get; }
        IITTrackCollection Tracks { get; }
    }

    public interface IITPlaylistCollection : IEnumerable
    {
    }

    public interface IITSource
    {
        IITPlaylistCollection Playlists { get; }
    }

    public interface iTunesApp
    {
        string LibraryXMLPath { get; }
        IITSource LibrarySource { get; }
        IITPlaylist LibraryPlaylist { get; }
    }

    public class iTunesAppClass : iTunesApp
    {
        private const int REGDB_E_CLASSNOTREG = unchecked((int)0x80040154);

        public iTunesAppClass()
        {
            throw new COMException("iTunes is not installed on this machine.", REGDB_E_CLASSNOTREG);
        }

        public string LibraryXMLPath { get { return null; } }
        public IITSource LibrarySource { get { return null; } }
        public IITPlaylist LibraryPlaylist { get { return null; } }
    }
}
