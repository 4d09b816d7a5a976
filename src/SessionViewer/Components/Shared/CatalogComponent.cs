using SessionViewer.Sessions;

namespace SessionViewer.Components.Shared;

/// <summary>Redraws the component whenever the background scan lands a fresh pass.</summary>
public abstract class CatalogComponent : ComponentBase, IDisposable
{
    [Inject]
    protected SessionCatalog Catalog { get; set; } = default!;

    protected override void OnInitialized()
    {
        // Paired with the unsubscribe in Dispose; without it the catalog would keep a disposed
        // component alive and keep redrawing it.
        Catalog.Changed += OnCatalogChanged;
    }

    /// <summary>Override to pull whatever local data depends on the current snapshot.</summary>
    protected virtual void OnRefreshed()
    {
        StateHasChanged();
    }

    private void OnCatalogChanged()
    {
        // The scan runs off the render thread; InvokeAsync marshals the redraw onto it.
        _ = InvokeAsync(OnRefreshed);
    }

    public void Dispose()
    {
        Catalog.Changed -= OnCatalogChanged;
        GC.SuppressFinalize(this);
    }
}
