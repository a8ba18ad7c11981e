using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Talritra.Application.ViewModel
{
  /// <summary>
  /// Base for bindable objects: raises PropertyChanged for a named property or, through Refresh,
  /// for all of them.
  /// </summary>
  public abstract class PropertyChangedBase : INotifyPropertyChanged
  {
    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Stores the value and raises PropertyChanged only when it differs from the field. Returns
    /// whether it changed.
    /// </summary>
    protected virtual bool SetAndNotify<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
    {
      if (EqualityComparer<T>.Default.Equals(field, value))
      {
        return false;
      }

      field = value;
      NotifyOfPropertyChange(propertyName);
      return true;
    }

    public virtual void NotifyOfPropertyChange([CallerMemberName] string propertyName = null)
    {
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// An empty property name tells bindings that every property may have changed.
    /// </summary>
    public void Refresh()
    {
      NotifyOfPropertyChange(string.Empty);
    }
  }
}
