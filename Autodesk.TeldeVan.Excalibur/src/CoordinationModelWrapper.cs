/*
 * Wraps a CoordinationModel for data binding, working on the object returned by Clone() and
 * keeping the path the model had at construction. Each setter stores its value and raises
 * PropertyChanged so bound views refresh. Setting FilePath also works out which of two status
 * elements is visible, based on whether a file exists at the new path. The icon, tooltip and
 * status text are set once in the constructor and change only through their setters.
 */
using System.Windows;
using System.IO;
using System.ComponentModel;
using System.Windows.Media.Imaging;

namespace Autodesk.TeldeVan.Excalibur
{
  public class CoordinationModelWrapper : INotifyPropertyChanged
  {
    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// The status starts as the warning icon and the not-found tooltip, for the current theme at 16
    /// px. FilePath is assigned last so the visibility pair is worked out from the starting path.
    /// </summary>
    public CoordinationModelWrapper(CoordinationModel coordinationModel, LoadedEnum loaded)
    {
      Autodesk.Revit.UI.UITheme theme = Autodesk.Revit.UI.UIThemeManager.CurrentTheme;

      // Read before cloning, so OriginalFilePath keeps this value even after FilePath is later
      // changed through the wrapper.
      m_OriginalFilePath = coordinationModel.FilePath;
      m_CoordinationModel = coordinationModel.Clone();

      // The icons follow the theme the application is using.
      IIconProvider iconProvider = IconProviderManager.Instance.GetIconProvider(theme, IconSizeEnum.IconSize_16);
      StatusIcon = iconProvider.WarningIcon;
      StatusToolTip = Autodesk.TeldeVan.Excalibur.Resources.Localization.CoordinationModelWrapper_NotFound_ToolTip;
      Status = loaded.GetDescription();

      FilePath = coordinationModel.FilePath;
    }

    public string OriginalFilePath
    {
      get
      {
        return m_OriginalFilePath;
      }
    }

    public string ModelName
    {
      get
      {
        // Only the last path segment is returned, e.g. "folder\\part.ext" gives "part.ext".
        return Path.GetFileName(m_CoordinationModel.FilePath);
      }
    }

    /// <summary>
    /// Checks the file system on every read instead of caching. It can therefore differ from the
    /// two visibilities, which reflect the check made when FilePath was last set.
    /// </summary>
    public bool FileExists
    {
      get
      {
        FileInfo fileInfo = new FileInfo(FilePath);
        return fileInfo.Exists;
      }
    }

    public string FilePath
    {
      get
      {
        return m_CoordinationModel.FilePath;
      }
      set
      {
        // The path and its change notification go out before FileInfo is built. A path that
        // FileInfo rejects throws after the value is already stored, leaving both visibilities as
        // they were.
        m_CoordinationModel.FilePath = value;
        OnPropertyChanged(new PropertyChangedEventArgs("FilePath"));

        FileInfo fileInfo = new FileInfo(value);
        // Exactly one of the two is Visible: an existing file shows the status text and hides the
        // button, and a missing file shows the button instead.
        StatusTextVisibility = fileInfo.Exists ? Visibility.Visible : Visibility.Collapsed;
        StatusButtonVisibility = fileInfo.Exists ? Visibility.Collapsed : Visibility.Visible;
      }
    }

    public PositioningEnum Positioning
    {
      get
      {
        return m_CoordinationModel.Positioning;
      }
      set
      {
        m_CoordinationModel.Positioning = value;
        OnPropertyChanged(new PropertyChangedEventArgs("Positioning"));
      }
    }

    /// <summary>
    /// Exposes the clone itself, so changes made directly on it raise none of this wrapper's
    /// PropertyChanged events.
    /// </summary>
    public CoordinationModel CoordinationModel
    {
      get
      {
        return m_CoordinationModel;
      }
    }

    public string Status
    {
      get
      {
        return m_Status;
      }
      set
      {
        m_Status = value;
        OnPropertyChanged(new PropertyChangedEventArgs("Status"));
      }
    }

    public BitmapImage StatusIcon
    {
      get
      {
        return m_StatusIcon;
      }
      set
      {
        m_StatusIcon = value;
        OnPropertyChanged(new PropertyChangedEventArgs("StatusIcon"));
      }
    }

    public string StatusToolTip
    {
      get
      {
        return m_StatusToolTip;
      }
      set
      {
        m_StatusToolTip = value;
        OnPropertyChanged(new PropertyChangedEventArgs("StatusToolTip"));
      }
    }

    public Visibility StatusButtonVisibility
    {
      get
      {
        return m_StatusButtonVisibility;
      }
      set
      {
        m_StatusButtonVisibility = value;
        OnPropertyChanged(new PropertyChangedEventArgs("StatusButtonVisibility"));
      }
    }

    public Visibility StatusTextVisibility
    {
      get
      {
        return m_StatusTextVisibility;
      }
      set
      {
        m_StatusTextVisibility = value;
        OnPropertyChanged(new PropertyChangedEventArgs("StatusTextVisibility"));
      }
    }

    public string RelativePath
    {
      get
      {
        return m_CoordinationModel.RelativePath;
      }
    }

    #region private implementation

    void OnPropertyChanged(PropertyChangedEventArgs e)
    {
      // A null check covers the case where nothing has subscribed yet, as during the constructor's
      // FilePath assignment.
      if (PropertyChanged != null)
        PropertyChanged(this, e);
    }

    /// <summary>
    /// Captured once at construction and never reassigned.
    /// </summary>
    private string m_OriginalFilePath;
    private CoordinationModel m_CoordinationModel;
    private Visibility m_StatusButtonVisibility;
    private Visibility m_StatusTextVisibility;
    private BitmapImage m_StatusIcon;
    private string m_StatusToolTip;
    private string m_Status;
		#endregion
	}
}
