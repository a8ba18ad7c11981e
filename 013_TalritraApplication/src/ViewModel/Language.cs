/*
 * Wraps one language model for binding and reports IsActive as changed whenever the global
 * language name changes, so each item can show whether it is the selected one.
 */
using System.ComponentModel;
using System.Windows;

using Talritra.Application.Model;

namespace Talritra.Application.ViewModel
{
  public class Language : INotifyPropertyChanged
  {
    public Language(Model.Language model)
    {
      #region constructor
      Model = model;

      Application.Language.NameChanged += OnLanguageChanged;
      #endregion
    }

		public event PropertyChangedEventHandler PropertyChanged;

		#region content
		public Model.Language Model { get; set; }
    public string Name => Model?.Name;
    public string DisplayName => Model?.DisplayName;
    public ResourceDictionary Resource => Model?.Resource;
    #endregion

    /// <summary>
    /// Compares the names as strings, so a null Model gives a null Name, which matches only while
    /// no language is selected.
    /// </summary>
    public bool IsActive => Name == Application.Language.Name;

    void OnLanguageChanged(object sender, string e)
    {
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsActive)));
    }
  }
}
