/*
 * Exercises the JSON file cache through the Read methods of AppSessionRecords and ProjectThreads
 * on a temporary profile folder. The tests cover a reread after a rewrite, an empty result once
 * the folder is gone, files that are not JSON or have the wrong shape, duplicate ids, and which
 * JSON values count as true. Each test gets a fresh SampleProfile, and Dispose deletes it.
 */
using SessionViewer.Sessions;

namespace SessionViewer.Tests;

/// <summary>The JSON file cache, through the app's records and the Project threads that read through it.</summary>
public sealed class JsonFileCacheTests : IDisposable
{
    private readonly SampleProfile _profile = new();
    private readonly AppSessionRecords _records;
    private readonly ProjectThreads _threads;

    public JsonFileCacheTests()
    {
        _records = new AppSessionRecords(_profile.AppFolder);
        _threads = new ProjectThreads(_profile.ThreadsFolder);
    }

    public void Dispose() => _profile.Dispose();

    [Fact]
    public void ARewrittenFileIsReadAgainAndAFolderThatGoesAwayEmptiesTheList()
    {
        _profile.Record("s", "local_s", title: "Before");
        Assert.Equal("Before", _records.Read()["s"].Title);

        _profile.Record("s", "local_s", title: "After");
        // The write time is pushed a minute ahead so the rewritten file carries a later write time
        // than the one the first read saw.
        File.SetLastWriteTimeUtc(Path.Combine(_profile.AppFolder, "local_s.json"), DateTime.UtcNow.AddMinutes(1));
        Assert.Equal("After", _records.Read()["s"].Title);

        Directory.Delete(_profile.AppFolder, recursive: true);
        // A folder that no longer exists must give an empty dictionary, not the entries read
        // before it went away.
        Assert.Empty(_records.Read());
    }

    [Fact]
    public void AFileThatIsNotJsonGivesNoEntryAndTwoFilesWithOneIdGiveOne()
    {
        _profile.Thread("t", "First");
        // The copy holds the same session_id under another file name, so "t" must appear once, and
        // broken.json must add nothing.
        File.Copy(Path.Combine(_profile.ThreadsFolder, "t.json"), Path.Combine(_profile.ThreadsFolder, "copy.json"));
        File.WriteAllText(Path.Combine(_profile.ThreadsFolder, "broken.json"), "{ not json");

        Assert.Equal(["t"], _threads.Read().Keys);
    }

    [Fact]
    public void AThreadFileOfTheWrongShapeGivesNoEntryOrAnEmptyTitle()
    {
        Directory.CreateDirectory(_profile.ThreadsFolder);
        // number.json has a numeric session_id and array.json a root that is not an object, so
        // both are dropped; t.json keeps its entry, with "" for the title because 3 is not a
        // string.
        File.WriteAllText(Path.Combine(_profile.ThreadsFolder, "number.json"), "{\"session_id\":5}");
        File.WriteAllText(Path.Combine(_profile.ThreadsFolder, "array.json"), "[\"t\"]");
        File.WriteAllText(Path.Combine(_profile.ThreadsFolder, "t.json"), "{\"session_id\":\"t\",\"title\":3}");

        Assert.Equal("", Assert.Single(_threads.Read()).Value.Title);
    }

    [Fact]
    public void OnlyJsonTrueMarksAThreadResolvedOrARecordArchived()
    {
        Directory.CreateDirectory(_profile.ThreadsFolder);
        Directory.CreateDirectory(_profile.AppFolder);
        // Each id writes a thread file and a record file with the same value: the literal true,
        // the string "true" and the number 1.
        foreach (var (id, value) in new[] { ("yes", "true"), ("text", "\"true\""), ("one", "1") })
        {
            File.WriteAllText(Path.Combine(_profile.ThreadsFolder, id + ".json"), $"{{\"session_id\":\"{id}\",\"resolved\":{value}}}");
            File.WriteAllText(Path.Combine(_profile.AppFolder, $"local_{id}.json"), $"{{\"cliSessionId\":\"{id}\",\"isArchived\":{value}}}");
        }

        Assert.Equal(["yes"], _threads.Read().Values.Where(thread => thread.IsResolved).Select(thread => thread.ThreadSessionId));
        // Records are keyed by cliSessionId, so the key is "yes" although the file is named
        // local_yes.json.
        Assert.Equal(["yes"], _records.Read().Where(record => record.Value.IsArchived).Select(record => record.Key));
    }
}
