/*
 * Implements a user control that lists coordination model files in a data grid backed by
 * m_CoordinationModelWrapperList and lets the user add, remove and relocate them. Assigning
 * CoordinationModelSet wraps each model with its load state from ReCapMeshRevitApp.IsLoaded and
 * binds the list to the grid. Reading it builds a new set from the current wrappers.
 * RelocatedFileMappings reports the wrappers whose path now differs from the original. Document
 * must be set before either relocate button is used, because relocation reads the document's cloud
 * flag and path. The position combo box is filled in enum order, so its selected index doubles as
 * the PositioningEnum value.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Autodesk.Revit.DB;
using Microsoft.Win32;

namespace Autodesk.TeldeVan.Excalibur
{
    public partial class CoordinationModelSelectionControl : UserControl
    {
        /// <summary>
        /// Folder used to open the add-model file dialog. It is updated to the folder of each added
        /// file, which the owning dialog can then persist.
        /// </summary>
        private string m_InitialDirectory;
        /// <summary>
        /// This same list instance becomes the grid's ItemsSource, so add, remove and relocate all
        /// act on it directly.
        /// </summary>
        private CoordinationModelWrapperList m_CoordinationModelWrapperList = new CoordinationModelWrapperList();

        private Document m_Document;

        public CoordinationModelSelectionControl()
        {
            InitializeComponent();

            // Apply color theme based on current UI theme.
            Themes.Instance.SetTheme(Resources, Autodesk.Revit.UI.UIThemeManager.CurrentTheme);

            // Items are added in the order Enum.GetValues returns, so index i matches the enum
            // value cast from i when the values run 0, 1, 2 and so on. The last entry is
            // preselected; with three values the index ends at 2.
            int index = -1;
            foreach (PositioningEnum p in Enum.GetValues(typeof(PositioningEnum)).Cast<PositioningEnum>())
            {
                string description = p.GetDescription();
                positionComboBox.Items.Add(description);
                ++index;
            }
            positionComboBox.SelectedIndex = index;

            SizeChanged += CoordinationModelSelectionControl_SizeChanged;

            m_dataGrid.PreviewMouseWheel += M_dataGrid_PreviewMouseWheel;
        }

        private void M_dataGrid_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // This handler works around the issue where mouse wheel events are not
            // forwarded to the ScrollViewer containing this control. Without this
            // handler the mouse wheel only scrolled when over a ScrollViewer in the
            // first column but not over one in the second.
            e.Handled = true;
            // The grid's wheel event is marked handled and a copy is raised on the enclosing
            // scroll viewer so that it does the scrolling.
            var args = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta);
            args.RoutedEvent = UIElement.MouseWheelEvent;
            m_scrollViewer.RaiseEvent(args);
        }

        private void CoordinationModelSelectionControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Keeps the scroll viewer 20 units narrower than the control and clamps at zero when
            // the control is narrower than that.
            double newWidth = ActualWidth - 20;
            if (newWidth < 0)
            {
                newWidth = 0;
            }
            m_scrollViewer.Width = newWidth;
        }

        public string InitialDirectory
        {
            get => m_InitialDirectory;
            set => m_InitialDirectory = value;
        }

        public PositioningEnum Positioning
        {
            // Relies on the combo box items having been added in enum order by the constructor.
            get => (PositioningEnum)positionComboBox.SelectedIndex;
            set => positionComboBox.SelectedIndex = (int)value;
        }

        public CoordinationModelSet CoordinationModelSet
        {
            get
            {
                var coordinationModelSet = new CoordinationModelSet();
                foreach (CoordinationModelWrapper wrapper in m_CoordinationModelWrapperList)
                {
                    coordinationModelSet.AddCoordinationModel(wrapper.CoordinationModel);
                }
                return coordinationModelSet;
            }
            set
            {
                // Replaces all entries and queries each model's load state by file path before
                // binding the list to the grid.
                m_CoordinationModelWrapperList.Clear();
                foreach (CoordinationModel coordinationModel in value)
                {
                    var loadedEnum = ReCapMeshRevitApp.IsLoaded(coordinationModel.FilePath);
                    var wrapper = new CoordinationModelWrapper(coordinationModel, loadedEnum);
                    m_CoordinationModelWrapperList.Add(wrapper);
                }
                m_dataGrid.ItemsSource = m_CoordinationModelWrapperList;
            }
        }

        /// <summary>
        /// Returns a dictionary that maps relocated file paths to their original file paths.
        /// </summary>
        public Dictionary<string, string> RelocatedFileMappings
        {
            get
            {
                var mappings = new Dictionary<string, string>();
                foreach (CoordinationModelWrapper wrapper in m_CoordinationModelWrapperList)
                {
                    // Maps the new path to the original path and omits entries that were never
                    // relocated, so an untouched list yields an empty dictionary.
                    if (wrapper.OriginalFilePath != wrapper.FilePath)
                    {
                        mappings.Add(wrapper.FilePath, wrapper.OriginalFilePath);
                    }
                }
                return mappings;
            }
        }

        public Document Document
        {
            set => m_Document = value;
        }

        private void OnAddModelButton_Click(object sender, RoutedEventArgs e)
        {
            var openFileDialog = new OpenFileDialog
            {
                Filter = FileDialogFilters.RCMR_Filter,
                Title = Autodesk.TeldeVan.Excalibur.Resources.Localization.CoordinationModelSelectionControl_FileDialog_Title
            };
            // Only the path root is checked, so a remembered folder on an existing drive is passed
            // to the dialog even if the folder itself is gone.
            if (m_InitialDirectory != null && Directory.Exists(Path.GetPathRoot(m_InitialDirectory)))
            {
                openFileDialog.InitialDirectory = m_InitialDirectory;
            }

            bool? result = openFileDialog.ShowDialog();
            if (result == true)
            {
                string filePath = openFileDialog.FileName;
                FileTypeEnum fileType = FileTypeEnum.Rcmr;
                // Picking a file that is already listed reuses its wrapper instead of adding a
                // duplicate; only its positioning is updated.
                CoordinationModelWrapper wrapper = m_CoordinationModelWrapperList.GetModel(filePath);
                if (wrapper == null)
                {
                    var coordinationModel = new CoordinationModel(filePath, fileType);
                    var loadedEnum = ReCapMeshRevitApp.IsLoaded(filePath);
                    wrapper = new CoordinationModelWrapper(coordinationModel, loadedEnum);
                    m_CoordinationModelWrapperList.Add(wrapper);
                }
                // Applies the positioning currently chosen in the combo box to the new or the
                // existing entry.
                wrapper.Positioning = Positioning;

                m_InitialDirectory = Path.GetDirectoryName(filePath);
            }
        }

        private void OnRemoveModelButton_Click(object sender, RoutedEventArgs e)
        {
            // Does nothing when no row is selected.
            if (m_dataGrid.SelectedItem is CoordinationModelWrapper wrapper)
            {
                m_CoordinationModelWrapperList.Remove(wrapper);
            }
        }

        private void OnDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var wrapper = m_dataGrid.SelectedItem as CoordinationModelWrapper;
            if (wrapper == null)
            {
                // With no selection the remove controls and reload button are disabled and the
                // name box is cleared.
                removeGroupBox.IsEnabled = false;
                reloadFromButton.IsEnabled = false;
                selectedItemTextBox.Text = "";
                return;
            }
            removeGroupBox.IsEnabled = true;
            // Reload is offered only for entries whose file is missing.
            reloadFromButton.IsEnabled = !wrapper.FileExists;
            selectedItemTextBox.Text = wrapper.ModelName;
        }

        private void OnRelocateFileButton_Click(object sender, RoutedEventArgs e)
        {
            var wrapper = m_dataGrid.SelectedItem as CoordinationModelWrapper;
            // The relocate button and the reload button both use the same relocation path.
            relocateFile(wrapper);
        }

        private void OnReloadFromButton_Click(object sender, RoutedEventArgs e)
        {
            var wrapper = m_dataGrid.SelectedItem as CoordinationModelWrapper;
            relocateFile(wrapper);
        }

        private void relocateFile(CoordinationModelWrapper wrapper)
        {
            if (wrapper == null)
            {
                return;
            }

            string filePath = wrapper.FilePath;
            var fi = new FileInfo(filePath);

            var relocateDialog = new RelocateMissingFileDialog();
            relocateDialog.MissingFile = filePath;
            var window = Window.GetWindow(this);
            if (window != null)
            {
                relocateDialog.Owner = window;
            }
            relocateDialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;

            // Determine likely starting paths
            if (!(m_Document.IsModelInCloud))
            {
                try
                {
                    var documentPath = m_Document.PathName;
                    if ((documentPath != null) && (documentPath.Length > 0))
                    {
                        var documentFi = new FileInfo(documentPath);
                        var searchPath = documentFi.DirectoryName;
                        // Defaults the dialog's start folder to the Revit document's folder,
                        // replaced by the probable file's folder when that file exists.
                        var selectPath = searchPath;

                        // Determine a probable path where the file might be
                        // located by combining the revit model file's parent
                        // directory and converting the Rcmr's relative path
                        // separators to whatever the OS uses.
                        var relativePath = wrapper.RelativePath;
                        if (relativePath != null)
                        {
                            var fileName = fi.Name;
                            // The separator is added only after the document folder, so
                            // relativePath must end with its own separator. For example, folder
                            // C:\Proj, relative path scans\ and file a.rcmr give
                            // C:\Proj\scans\a.rcmr.
                            var probablePath = searchPath + Path.DirectorySeparatorChar + relativePath + fileName;
                            var probableFi = new FileInfo(probablePath);
                            if (probableFi.Exists)
                            {
                                // An existing probable file is proposed directly as the relocated
                                // file.
                                relocateDialog.RelocatedFile = probableFi.FullName;
                                selectPath = probableFi.DirectoryName;
                            }
                        }

                        if (selectPath != null)
                        {
                            relocateDialog.InitialDirectory = selectPath;
                        }
                    }
                }
                catch (System.NotSupportedException)
                {
                    // ignore
                }
                catch (Exception)
                {
                    // ignore
                }
            }
            var result = relocateDialog.ShowDialog();
            if (result.HasValue && result.Value)
            {
                var relocatedFile = relocateDialog.RelocatedFile;
                // Relocating to a path another entry already uses is silently ignored, which keeps
                // file paths in the list distinct.
                var existingWrapper = m_CoordinationModelWrapperList.GetModel(relocatedFile);
                if (existingWrapper == null)
                {
                    // Updates the name box and reload state because the selection itself has not
                    // changed, so the selection handler will not refresh them.
                    wrapper.FilePath = relocatedFile;
                    selectedItemTextBox.Text = wrapper.ModelName;
                    reloadFromButton.IsEnabled = !wrapper.FileExists;
                }
            }
        }
    }
}
