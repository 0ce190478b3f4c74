/*
 * Code-behind for a modal window that shows a missing file's path and lets the user browse for a
 * replacement. The caller sets MissingFile, and optionally InitialDirectory, before showing it.
 * Browsing picks a file filter from the missing file's extension, and choosing a path that exists
 * enables OK. After the window closes with DialogResult true, the caller reads the replacement
 * from RelocatedFile.
 */
using System;
using System.IO;
using Microsoft.Win32;
using System.Windows;

namespace Autodesk.TeldeVan.Excalibur
{
  public partial class RelocateMissingFileDialog : Window
  {
    public RelocateMissingFileDialog()
    {
      InitializeComponent();
      // Applies the current UI theme to this window's resources right after the XAML is loaded.
      Themes.Instance.SetTheme(Resources, Autodesk.Revit.UI.UIThemeManager.CurrentTheme);
    }

    public string InitialDirectory
    {
      get
      {
        return (m_InitialDirectory);
      }
      set
      {
        m_InitialDirectory = value;
      }
    }

    public string MissingFile
    {
      get
      {
        return (missingFileTextBox.Text);
      }
      set
      {
        missingFileTextBox.Text = value;
      }
    }

    public string RelocatedFile
    {
      get
      {
        return (relocatedFileTextBox.Text);
      }
      set
      {
        relocatedFileTextBox.Text = value;

        // This setter only ever enables OK, so assigning a path that does not exist leaves the
        // button in its previous state.
        if (new FileInfo(value).Exists)
        {
          okButton.IsEnabled = true;
        }
      }
    }

    void okButton_Click(object sender, RoutedEventArgs e)
    {
      DialogResult = true;
      Close();
    }

    void browseButton_Click(object sender, RoutedEventArgs e)
    {
      string missingFileExtension = Path.GetExtension(MissingFile).ToLowerInvariant();

      string filter;

      // Matches on a substring of the lower-cased extension. Anything that matches neither "prf"
      // nor "pxf", including no extension at all, falls through to the RCMR filter.
      if (missingFileExtension.Contains("prf"))
      {
        filter = FileDialogFilters.PRF_Filter;
      }
      else if (missingFileExtension.Contains("pxf"))
      {
        filter = FileDialogFilters.PXF_Filter;
      }
      else // "rcmr"
      {
        filter = FileDialogFilters.RCMR_Filter;
      }

      OpenFileDialog fileDialog = new OpenFileDialog();
      fileDialog.Filter = filter;
      fileDialog.Title = Autodesk.TeldeVan.Excalibur.Resources.Localization.RelocateMissingFileDialog_FileDialog_Title;

      if (m_InitialDirectory != null)
      {
        // A directory string that DirectoryInfo rejects is ignored, and the dialog opens at its
        // default location.
        try
        {
          if (new DirectoryInfo(m_InitialDirectory).Exists)
          {
            fileDialog.InitialDirectory = m_InitialDirectory;
          }
        }
        catch (Exception)
        {
        }
      }

      // ShowDialog returns a nullable bool, so comparing with true treats both cancel and null as
      // no selection.
      if (fileDialog.ShowDialog() == true)
      {
        RelocatedFile = fileDialog.FileName;
      }
    }

    #region private

    private string m_InitialDirectory;

		#endregion
	}
}
