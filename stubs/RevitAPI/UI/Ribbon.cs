// Stand-in for the CAD host's API (Autodesk.Revit.*): plain, with real behaviour only where the plug-in's logic runs through it.
using System.Collections.Generic;
using System.Windows.Media;

namespace Autodesk.Revit.UI
{
    /// <summary>A ribbon panel; keeps the items added to it.</summary>
    public class RibbonPanel
    {
        private readonly List<RibbonItem> m_Items = new List<RibbonItem>();

        internal RibbonPanel(string name) { Name = name; }

        public string Name { get; }
        public bool Enabled { get; set; } = true;
        public bool Visible { get; set; } = true;

        public RibbonItem AddItem(RibbonItemData itemData)
        {
            PushButtonData data = itemData as PushButtonData;
            RibbonItem item = data != null
                ? new PushButton(data.Name, data.Text)
                : new RibbonItem(itemData.Name, null);
            m_Items.Add(item);
            return item;
        }

        /// <summary>
        /// Does nothing in this stub; Revit adds a separator to the panel.
        /// </summary>
        public void AddSeparator() { }

        public IList<RibbonItem> GetItems() { return new List<RibbonItem>(m_Items); }
    }

    public class RibbonItemData
    {
        internal RibbonItemData(string name) { Name = name; }

        public string Name { get; }
    }

    public class ButtonData : RibbonItemData
    {
        internal ButtonData(string name, string text) : base(name) { Text = text; }

        public string Text { get; set; }
    }

    public class PushButtonData : ButtonData
    {
        /// <summary>
        /// The assembly and class names are dropped here; Revit keeps them as AssemblyName and
        /// ClassName to load the command the button runs.
        /// </summary>
        public PushButtonData(string name, string text, string assemblyName, string className) : base(name, text) { }
    }

    public class RibbonItem
    {
        private ContextualHelp m_ContextualHelp;

        internal RibbonItem(string name, string itemText)
        {
            Name = name;
            ItemText = itemText;
        }

        public string Name { get; }
        public bool Enabled { get; set; } = true;
        public bool Visible { get; set; } = true;
        public string ToolTip { get; set; }
        public string ItemText { get; set; }

        public void SetContextualHelp(ContextualHelp contextualHelp) { m_ContextualHelp = contextualHelp; }

        public ContextualHelp GetContextualHelp() { return m_ContextualHelp; }
    }

    public class RibbonButton : RibbonItem
    {
        internal RibbonButton(string name, string itemText) : base(name, itemText) { }

        public ImageSource LargeImage { get; set; }
        public ImageSource Image { get; set; }
    }

    public class PushButton : RibbonButton
    {
        internal PushButton(string name, string itemText) : base(name, itemText) { }

        public string AvailabilityClassName { get; set; }
    }

    public enum ContextualHelpType
    {
        Url
    }

    /// <summary>Launch opens nothing.</summary>
    public class ContextualHelp
    {
        /// <summary>
        /// Both arguments are dropped here; Revit keeps the help type and path for Launch to use.
        /// </summary>
        public ContextualHelp(ContextualHelpType helpType, string helpPath) { }

        public void Launch() { }
    }

    public enum TaskDialogResult
    {
        Close
    }

    /// <summary>Show never blocks: the dialogs are kept in Shown.</summary>
    public class TaskDialog
    {
        public static List<KeyValuePair<string, string>> Shown { get; } = new List<KeyValuePair<string, string>>();

        public static TaskDialogResult Show(string title, string mainInstruction)
        {
            Shown.Add(new KeyValuePair<string, string>(title, mainInstruction));
            return TaskDialogResult.Close;
        }
    }
}
