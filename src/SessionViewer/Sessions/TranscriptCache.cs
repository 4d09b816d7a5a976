using System.Collections.Immutable;
using System.IO;
using System.Text;
using System.Threading;

namespace SessionViewer.Sessions;

/// <summary>
/// Reads a transcript incrementally instead of re-reading the whole file every time the page polls it.
/// A transcript only grows while a session runs, so it reads the new tail alone. The page polls once a
/// second; re-reading a 50 MB transcript each time is what makes a busy session feel unable to catch up.
/// </summary>
public sealed class TranscriptCache
{
    /// <summary>Reads one session's transcript state, folding in whatever was appended since last time.</summary>
    public T Read<T>(string path, Func<TranscriptState, T> read)
    {
        // One lock covers every entry and the read callback, so two polls never fold the same tail
        // twice or race on an offset, and the callback sees a state no other thread is changing.
        using var _ = _gate.EnterScope();
        return read(Update(path));
    }

    /// <summary>Brings one session's state up to date by reading only what was appended since we last looked.</summary>
    private TranscriptState Update(string path)
    {
        if (!_entries.TryGetValue(path, out var entry))
        {
            entry = new Entry();
            _entries[path] = entry;
        }

        // A missing file keeps whatever was already read, and the entry keeps its offset.
        if (!File.Exists(path))
        {
            return entry.State;
        }

        using var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
        if (stream.Length < entry.Offset)
        {
            // The transcript was rewritten or truncated. Start it over rather than mix two files.
            entry = new Entry();
            _entries[path] = entry;
        }
        if (stream.Length == entry.Offset)
        {
            return entry.State;
        }

        stream.Seek(entry.Offset, SeekOrigin.Begin);
        // Only the bytes up to the length seen now are read; anything appended after that waits
        // for the next poll.
        var tail = new byte[stream.Length - entry.Offset];
        stream.ReadExactly(tail);

        // Claude may still be writing a line, so read only the lines that are complete. Whatever is left
        // over stays in the file and is read next time the page asks, once the line is finished.
        var complete = Array.LastIndexOf(tail, (byte)'\n');
        // No newline in the tail means no finished line yet, so the offset stays put.
        if (complete < 0)
        {
            return entry.State;
        }

        // Cutting at a '\n' byte never splits a UTF-8 character, since that byte never occurs
        // inside a multibyte sequence.
        foreach (var line in Encoding.UTF8.GetString(tail, 0, complete).Split('\n'))
        {
            TranscriptParser.Apply(entry.State, line);
        }
        // The +1 steps past the newline itself: with a tail "ab\ncd", complete is 2, the offset
        // moves 3 and "cd" waits.
        entry.Offset += complete + 1;
        return entry.State;
    }

    /// <summary>One session's accumulated state and how far into its transcript we have read.</summary>
    private sealed class Entry
    {
        public long Offset { get; set; }

        public TranscriptState State { get; } = new();
    }

    private readonly Dictionary<string, Entry> _entries = [];

    private readonly Lock _gate = new();
}
