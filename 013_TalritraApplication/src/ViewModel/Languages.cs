/*
 * Binds the list of language view models and exposes the active one as Selected, along with an
 * expanded state. Selected is computed on each read, so OnSelectedChanged must be called after the
 * language changes to refresh any bindings.
 */
using Talritra.Application.Model;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace Talritra.Application.ViewModel
{
  public class Languages : ObservableCollection<Language>
  {
    public Languages(IEnumerable<Language> collection) : base(collection)
    {
    }

    public Language Selected
    {
      get
      {
        // Returns the first active item, or null when no item matches the current language name.
        foreach (var language in this)
        {
          if (language.IsActive)
          {
            return language;
          }
        }

        return null;
      }
    }

    public void OnSelectedChanged()
    {
      OnPropertyChanged(new PropertyChangedEventArgs(nameof(Selected)));
    }

    #region IExpandable

    public bool IsExpandable => true;
    
    private bool isExpanded = false;
    public bool IsExpanded
    {
      get
      {
        return isExpanded;
      }
      set
      {
        if (isExpanded != value)
        {
          isExpanded = value;
          OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsExpanded)));
        }
      }
    }
    #endregion
  }
}
