/*
 * Relays the global language state through the ILanguage interface. On each change of the current
 * language it raises NameChanged and then DisplayNameChanged, with the values read from the static
 * Language class. Dispose must be called to unsubscribe from that static event.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Talritra.Application.Model;

namespace Talritra.Application.Watcher
{
  public class Language : ILanguage, IDisposable
  {
    #region constructor

    public Language()
    {
      Talritra.Application.Language.CurrentChanged += OnLanguageChanged;
    }

    public void Dispose()
    {
      Talritra.Application.Language.CurrentChanged -= OnLanguageChanged;
    }

    #endregion

    #region ILanguage

    public static IEnumerable<string> Names => Talritra.Application.Language.Names;

    public string Name => Talritra.Application.Language.Name;
    public event EventHandler<string> NameChanged;

    public string DisplayName => Talritra.Application.Language.DisplayName;
    public event EventHandler<string> DisplayNameChanged;

    #endregion

    void OnLanguageChanged(object sender, Model.Language e)
    {
      NameChanged?.Invoke(this, Name);
      DisplayNameChanged?.Invoke(this, DisplayName);
    }
  }
}
