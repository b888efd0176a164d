using System.Collections.ObjectModel;

namespace De.Lantavo.Client.XamlTools.ViewModels
{
    /// <summary>A view model that may hold unsaved changes (dirty issues) and can drop them.</summary>
    public interface ILantavoDirtyIssuesProvider
    {
        string GetDirtyIssuesHeader();
        Collection<string> GetDirtyIssues();
        void ResetDirtyIssues();
    }

    /// <summary>A window (or its view model) that asks its providers for unsaved changes before it closes.</summary>
    public interface ILantavoDirtyIssuesHandler
    {
        void RegisterDirtyIssuesProvider(ILantavoDirtyIssuesProvider dirtyIssuesProvider);
    }

    /// <summary>A view model whose items may be dragged and dropped.</summary>
    public interface ILantavoAllowDragDrop
    {
        bool AllowDragDrop { get; }
    }
}
