/*
 * Renders pages and shared components with bUnit against a real SessionCatalog over a temporary
 * SampleProfile. The constructor registers the cache, the record and thread readers and the
 * catalog as singletons. Because of that, the catalog a test refreshes through Refresh is the same
 * instance every rendered component resolves. Each test writes records, threads and transcripts,
 * calls Refresh, and only then renders and queries the markup, because the snapshot stays empty
 * until the first refresh.
 */
using Bunit;
using Microsoft.Extensions.DependencyInjection;
using SessionViewer.Components.Pages;
using SessionViewer.Components.Shared;
using SessionViewer.Sessions;
using static SessionViewer.Tests.SampleProfile;

namespace SessionViewer.Tests;

/// <summary>Each screen rendered against a real catalog, registered as Program.cs registers it.</summary>
public sealed class ScreenTests : BunitContext
{
    private readonly SampleProfile _profile = new();

    public ScreenTests()
    {
        Services.AddSingleton<TranscriptCache>();
        Services.AddSingleton(new AppSessionRecords(_profile.AppFolder));
        Services.AddSingleton(new ProjectThreads(_profile.ThreadsFolder));
        // A factory is used so the catalog gets the same cache and reader instances the container
        // hands out to anything else that asks for them.
        Services.AddSingleton(services => new SessionCatalog(
            _profile.ClaudeRoot,
            services.GetRequiredService<TranscriptCache>(),
            services.GetRequiredService<AppSessionRecords>(),
            services.GetRequiredService<ProjectThreads>()));
        // TranscriptView imports follow.js, which only a browser runs.
        JSInterop.Mode = JSRuntimeMode.Loose;
    }

    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);
        _profile.Dispose();
    }

    [Fact]
    public void OverviewShowsACardForEachOpenProjectThread()
    {
        // Session a belongs to the open thread, b to the resolved one, and c has no record at all,
        // so only a should yield a card, titled with its thread's title.
        _profile.Thread("open", "Open thread");
        _profile.Thread("closed", "Closed thread", resolved: true);
        _profile.Record("a", "local_a", thread: "open");
        _profile.Record("b", "local_b", thread: "closed");
        _profile.Transcript("a", Prompt("hi"));
        _profile.Transcript("b", Prompt("hi"));
        _profile.Transcript("c", Prompt("hi"));
        Refresh();

        var cards = Render<Home>().FindAll(".card-title");

        Assert.Equal(["Open thread"], cards.Select(card => card.TextContent));
        // The card links by session id, "session/a", not by thread id.
        Assert.Equal("session/a", cards[0].GetAttribute("href"));
    }

    [Fact]
    public void SidebarSortsLiveAndEndedSessionsAndLinksThem()
    {
        // The archived record makes "old" not live, so it belongs under "Not running", while
        // "live" belongs under a heading that contains "Live".
        _profile.Record("live", "local_live", title: "Live one");
        _profile.Record("old", "local_old", archived: true, title: "Old one");
        _profile.Transcript("live", Prompt("hi"));
        _profile.Transcript("old", Prompt("hi"));
        Refresh();

        var sidebar = Render<Sidebar>();

        var text = sidebar.Find("nav").TextContent;
        // IndexOf("Live") finds the first occurrence, and "Live one" counts as after it only if
        // some other "Live", the heading, comes earlier; "Live one" must also come before "Not
        // running".
        Assert.True(text.IndexOf("Live one") > text.IndexOf("Live") && text.IndexOf("Live one") < text.IndexOf("Not running"));
        Assert.True(text.IndexOf("Old one") > text.IndexOf("Not running"));
        // The first nav link has an empty href, which resolves to the base address, and the two
        // sessions follow in the order the sidebar lists them.
        Assert.Equal(
            ["", "session/live", "session/old"],
            sidebar.FindAll("a.nav-item").Select(link => link.GetAttribute("href")));
    }

    [Fact]
    public void SessionPageShowsCrumbsCountWorkersAndEarlierStepsOnRequest()
    {
        _profile.Record("s", "local_s", title: "Busy session");
        // 302 replies are two more than the 300 steps the page shows at first; the last one shown
        // must be step 302, and clicking .show-earlier must reveal the remaining two.
        _profile.Transcript("s", Enumerable.Range(1, 302).Select(i => Reply($"step {i}")).ToArray());
        // The worker's chip shows its meta description, and because the session is live and
        // nothing reports the worker finished, the chip is marked running.
        _profile.Worker("s", "w", new { description = "Find the tests" }, Prompt("look"));
        Refresh();

        var page = Render<SessionPage>(parameters => parameters.Add(page => page.SessionId, "s"));

        Assert.Equal("All sessions › Busy session", Words(page.Find(".crumbs").TextContent));
        Assert.Contains("302 steps", page.Find(".card-sub").TextContent);
        Assert.Equal("Find the tests", page.Find(".chip.running").TextContent);
        Assert.Equal(300, page.FindAll(".text").Count);
        Assert.Contains("step 302", page.FindAll(".text")[^1].TextContent);

        page.Find(".show-earlier").Click();

        Assert.Equal(302, page.FindAll(".text").Count);
    }

    [Fact]
    public void WorkerPageShowsTheWorkersOwnSteps()
    {
        _profile.Record("s", "local_s");
        _profile.Transcript("s", Reply("the session's own step"));
        _profile.Worker("s", "w", new { description = "Find the tests", agentType = "Explore" }, Reply("the worker's step"));
        Refresh();

        // With AgentId set the page reads the worker's transcript, so the heading is the worker's
        // description and only the worker's step appears, not the session's.
        var page = Render<SessionPage>(parameters => parameters.Add(page => page.SessionId, "s").Add(page => page.AgentId, "w"));

        Assert.Equal("Find the tests", page.Find("h1").TextContent);
        Assert.Equal(["the worker's step"], page.FindAll(".text").Select(step => step.LastChild!.TextContent));
    }

    [Fact]
    public void OpenInClaudeShowsOnlyForAnAppSession()
    {
        // Both records are live and differ only in host id, and the test expects the button only
        // for the one whose host id starts with "local_".
        _profile.Record("app", "local_app");
        _profile.Record("web", "session_web");
        _profile.Transcript("app", Prompt("hi"));
        _profile.Transcript("web", Prompt("hi"));
        Refresh();
        // The sessions come straight from the registered catalog's snapshot, so each component
        // receives the same Session objects the catalog built.
        var sessions = Services.GetRequiredService<SessionCatalog>().Snapshot.Sessions.ToDictionary(session => session.SessionId);

        Assert.Single(Render<OpenInClaude>(parameters => parameters.Add(button => button.Session, sessions["app"])).FindAll("button"));
        Assert.Empty(Render<OpenInClaude>(parameters => parameters.Add(button => button.Session, sessions["web"])).FindAll("button"));
    }

    /// <summary>
    /// Splitting on null splits at any whitespace, and dropping empty entries collapses runs, so
    /// "All sessions\n   ›  Busy session" becomes "All sessions › Busy session".
    /// </summary>
    private static string Words(string text) => string.Join(" ", text.Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries));

    /// <summary>
    /// Refreshes the singleton catalog that the rendered components resolve, not the separate
    /// catalog that SampleProfile builds.
    /// </summary>
    private void Refresh() => Services.GetRequiredService<SessionCatalog>().Refresh();
}
