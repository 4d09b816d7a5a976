/*
 * Pairs an immutable list of sessions with the time that list was refreshed.
 */
using System;
using System.Collections.Generic;

namespace SessionViewer.Sessions;

/// <summary>
/// Immutable catalog snapshot.
/// </summary>
public sealed record CatalogSnapshot(IReadOnlyList<Session> Sessions, DateTimeOffset RefreshedAt)
{
    /// <summary>
    /// Empty holds no sessions and the earliest representable time.
    /// </summary>
    public static readonly CatalogSnapshot Empty = new(Array.Empty<Session>(), DateTimeOffset.MinValue);
}
