/*
 * Checks TranscriptCache.Read on one temp file: a final line with no newline is held back until it
 * is finished, and a file rewritten shorter is parsed again from its start.
 */
using SessionViewer.Sessions;
using static SessionViewer.Tests.SampleProfile;

namespace SessionViewer.Tests;

public sealed class TranscriptCacheTests : IDisposable
{
    private readonly string _path = Path.GetTempFileName();
    private readonly TranscriptCache _cache = new();

    public void Dispose() => File.Delete(_path);

    private IEnumerable<string> Steps() => _cache.Read(_path, state => state.Steps).Select(step => step.Summary);

    [Fact]
    public void AnUnfinishedLastLineWaitsForItsNewlineThenIsReadOnce()
    {
        // "second" has no newline yet, so only "first" counts; the third read checks that "second"
        // is not added twice.
        File.WriteAllText(_path, Prompt("first") + "\n" + Prompt("second"));
        Assert.Equal(["first"], Steps());

        File.AppendAllText(_path, "\n");
        Assert.Equal(["first", "second"], Steps());
        Assert.Equal(["first", "second"], Steps());
    }

    [Fact]
    public void ATranscriptThatShrinksIsReadAgainFromTheStart()
    {
        File.WriteAllLines(_path, [Prompt("one"), Prompt("two")]);
        Assert.Equal(["one", "two"], Steps());

        // The new content is shorter than what was read before, and the expected result holds only
        // "new", with none of the old steps.
        File.WriteAllLines(_path, [Prompt("new")]);
        Assert.Equal(["new"], Steps());
    }
}
