using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Media.Imaging;

namespace Autodesk.TeldeVan.Excalibur
{
  /// <summary>
  /// An item of a check-box tree. Checking an item checks its whole subtree; a parent whose
  /// children differ reads null (indeterminate).
  /// </summary>
  internal abstract class TreeItem : INotifyPropertyChanged
  {
    public event PropertyChangedEventHandler PropertyChanged;

    private TreeItem m_Parent;
    private List<TreeItem> m_Children = new List<TreeItem>();
    private bool m_IsEnabled = true;
    private BitmapImage m_Icon;
    protected bool? m_IsChecked = false;

    public abstract string Name { get; }

    public List<TreeItem> Children
    {
      get
      {
        return m_Children;
      }
    }

    public bool IsEnabled
    {
      get
      {
        return m_IsEnabled;
      }
      set
      {
        m_IsEnabled = value;
        OnPropertyChanged("IsEnabled");
      }
    }

    public BitmapImage Icon
    {
      get
      {
        return m_Icon;
      }
      set
      {
        m_Icon = value;
        OnPropertyChanged("Icon");
      }
    }

    public bool? IsChecked
    {
      get
      {
        return m_IsChecked;
      }
      set
      {
        setIsChecked(value, true, true);
      }
    }

    protected void AddChild(TreeItem child)
    {
      child.m_Parent = this;
      m_Children.Add(child);
    }

    /// <summary>
    /// Called after this item's check state has changed, whether by the user or by propagation.
    /// </summary>
    protected virtual void OnIsCheckedChanged()
    {
    }

    protected void OnPropertyChanged(string propertyName)
    {
      if (PropertyChanged != null)
        PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
    }

    private void setIsChecked(bool? value, bool updateChildren, bool updateParent)
    {
      if (m_IsChecked == value)
        return;

      m_IsChecked = value;
      // Only a definite state goes down; the indeterminate state comes from the children.
      if (updateChildren && value != null)
      {
        foreach (TreeItem child in m_Children)
        {
          child.setIsChecked(value, true, false);
        }
      }
      OnIsCheckedChanged();
      OnPropertyChanged("IsChecked");
      if (updateParent && m_Parent != null)
      {
        m_Parent.updateFromChildren();
      }
    }

    private void updateFromChildren()
    {
      bool? state = m_Children.Count > 0 ? m_Children[0].IsChecked : m_IsChecked;
      foreach (TreeItem child in m_Children)
      {
        if (child.IsChecked != state)
        {
          state = null;
          break;
        }
      }
      setIsChecked(state, false, true);
    }
  }
}
