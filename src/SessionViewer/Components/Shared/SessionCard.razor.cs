/*
 * Renders one session as a card with three parts: a title link with a state dot, a line giving
 * state, age and latest step, and up to six worker links. Each worker link carries its status
 * badge and latest step. Every link is relative, pointing at the session page or at one worker
 * within it.
 */
using SessionViewer.Sessions;

namespace SessionViewer.Components.Shared;

public class SessionCard : ComponentBase
{
    /// <summary>Workers shown before the list collapses. The rest are one click away.</summary>
    private const int MaxWorkers = 6;

    /// <summary>The session to render.</summary>
    [Parameter, EditorRequired]
    public Session Session { get; set; } = default!;

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "card");
        __builder.OpenElement(2, "a");
        __builder.AddAttribute(3, "class", "card-title");
        // SessionId is concatenated without escaping, so the id is used as a path segment exactly
        // as it stands.
        __builder.AddAttribute(4, "href", "session/" + Session.SessionId);
        __builder.OpenElement(5, "span");
        // The dot takes the lowercased state as a second class and the full label as its tooltip,
        // matching the text in card-sub below.
        __builder.AddAttribute(6, "class", "dot " + Format.StateClass(Session));
        __builder.AddAttribute(7, "title", Format.StateLabel(Session));
        __builder.CloseElement();
        __builder.AddContent(8, Session.Title);
        __builder.CloseElement();
        __builder.AddMarkupContent(9, "\n    ");
        __builder.OpenElement(10, "div");
        __builder.AddAttribute(11, "class", "card-sub");
        __builder.AddContent(12, Format.StateLabel(Session));
        __builder.AddMarkupContent(13, " · ");
        __builder.AddContent(14, Format.Ago(Session.LastActivity));
        __builder.AddMarkupContent(15, " · ");
        __builder.AddContent(16, Format.Latest(Session));
        __builder.CloseElement();
        // The workers container is emitted only when there is at least one worker, so a session
        // without workers has no empty block.
        if (Session.Workers.Count > 0)
        {
            __builder.OpenElement(17, "div");
            __builder.AddAttribute(18, "class", "workers");
            foreach (var worker in Session.Workers.Take(MaxWorkers))
            {
                __builder.OpenElement(19, "a");
                // The same status word serves as the link's CSS class, the badge class and the
                // badge text.
                __builder.AddAttribute(20, "class", "worker " + Format.Status(worker.Status));
                __builder.AddAttribute(21, "href", "session/" + Session.SessionId + "/worker/" + worker.AgentId);
                __builder.OpenElement(22, "span");
                __builder.AddAttribute(23, "class", "worker-head");
                __builder.OpenElement(24, "span");
                __builder.AddAttribute(25, "class", "worker-name");
                __builder.AddContent(26, worker.Description);
                __builder.CloseElement();
                __builder.AddMarkupContent(27, "\n                        ");
                __builder.OpenElement(28, "span");
                __builder.AddAttribute(29, "class", "badge " + Format.Status(worker.Status));
                __builder.AddContent(30, Format.Status(worker.Status));
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.AddMarkupContent(31, "\n                    ");
                __builder.OpenElement(32, "span");
                __builder.AddAttribute(33, "class", "worker-step");
                // A worker with no latest step gets an empty step line, because Format.Step
                // returns an empty string for null.
                __builder.AddContent(34, Format.Step(worker.LatestStep));
                __builder.CloseElement();
                __builder.CloseElement();
            }
            // For example, with 9 workers Take shows the first 6 in list order and this link reads
            // 3 older workers, leading to the full session page.
            if (Session.Workers.Count > MaxWorkers)
            {
                __builder.OpenElement(35, "a");
                __builder.AddAttribute(36, "class", "more");
                __builder.AddAttribute(37, "href", "session/" + Session.SessionId);
                __builder.AddContent(38, Session.Workers.Count - MaxWorkers);
                __builder.AddContent(39, " older workers");
                __builder.CloseElement();
            }
            __builder.CloseElement();
        }
        __builder.CloseElement();
    }
}
