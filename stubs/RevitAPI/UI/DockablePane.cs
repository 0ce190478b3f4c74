// Stand-in for the CAD host's API (Autodesk.Revit.*): plain, with real behaviour only where the plug-in's logic runs through it.
using System;
using System.Windows;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.UI
{
    public class DockablePaneId : GuidEnum
    {
        public DockablePaneId(Guid guid) : base(guid) { }

        public static bool operator ==(DockablePaneId left, DockablePaneId right)
        {
            return ReferenceEquals(left, null) ? ReferenceEquals(right, null) : left.Equals(right);
        }

        public static bool operator !=(DockablePaneId left, DockablePaneId right) { return !(left == right); }

        public override bool Equals(object obj) { return base.Equals(obj); }
        public override int GetHashCode() { return base.GetHashCode(); }
    }

    public interface IDockablePaneProvider
    {
        void SetupDockablePane(DockablePaneProviderData data);
    }

    /// <summary>What the provider fills in when its pane is registered.</summary>
    public class DockablePaneProviderData
    {
        public FrameworkElement FrameworkElement { get; set; }
        public bool VisibleByDefault { get; set; } = true;
    }

    /// <summary>A registered pane; Show and Hide keep the state.</summary>
    public class DockablePane
    {
        private bool m_Shown;

        internal DockablePane(DockablePaneId id, string title, DockablePaneProviderData data)
        {
            Id = id;
            m_Shown = data.VisibleByDefault;
        }

        public DockablePaneId Id { get; }
        public bool IsValidObject { get { return true; } }

        public void Show() { m_Shown = true; }
        public void Hide() { m_Shown = false; }
        public bool IsShown() { return m_Shown; }
    }
}
