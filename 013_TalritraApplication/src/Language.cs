/*
 * Tracks the available UI languages and the active one, swapping that language's
 * ResourceDictionary into the application's merged dictionaries and setting the thread's UI
 * culture. Assigning Languages sets Names and detects the current language, without raising
 * events: it takes the first language whose resource path is already merged. Assigning Current or
 * Name afterwards replaces the merged dictionary at the same position and raises the change events
 * in a fixed order.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Talritra.Control.Helpers;
using Properties = Talritra.Application.Properties;

namespace Talritra.Application
{
  public static class Language
  {
    // control
    static ResourceDictionary currentResourceDictionary = null;
    static ResourceDictionary CurrentResourceDictionary
    {
      get => currentResourceDictionary;
      set
      {
        // The new dictionary is inserted at the old one's index before the old one is removed,
        // which keeps its position among the merged dictionaries, where later entries override
        // earlier keys. When no dictionary was recorded before, the value is only recorded and
        // nothing is merged.
        if (currentResourceDictionary != null && currentResourceDictionary != value)
        {
          var index = System.Windows.Application.Current.Resources.MergedDictionaries.IndexOf(currentResourceDictionary);
          System.Windows.Application.Current.Resources.MergedDictionaries.Insert(index, value);
          System.Windows.Application.Current.Resources.MergedDictionaries.Remove(currentResourceDictionary);
        }

        currentResourceDictionary = value;
      }
    }

    public static IEnumerable<string> Names { get; set; }

    static IEnumerable<Model.Language> languages = null;
    public static IEnumerable<Model.Language> Languages 
    { 
      get => languages; 
      set 
      {
        languages = value;
        Names = languages.Select(language => language.Name);
        current = Detect(value);
        // Sets the field, not the property, because the detected dictionary is already merged and
        // only needs to be recorded.
        currentResourceDictionary = current.Resource;
      }
    }

    static Model.Language current = null;
    public static Model.Language Current 
    { 
      get { return current; } 
      set 
      {
        // Null or the language that is already current is ignored, so assigning the same language
        // again raises no events.
        if (value != null && current != value)
        {
          current = value;

          CurrentResourceDictionary = value.Resource;
          // value.Name must be a valid IETF tag such as "ru-RU", or
          // GetCultureInfoByIetfLanguageTag throws after the dictionary has already been swapped.
          System.Threading.Thread.CurrentThread.CurrentUICulture = CultureInfo.GetCultureInfoByIetfLanguageTag(value.Name);
          // The events fire in this order, each with the Languages collection as the sender.
          CurrentChanged?.Invoke(Languages, value);
          NameChanged?.Invoke(Languages, value.Name);
          DisplayNameChanged?.Invoke(Languages, value.DisplayName);
          CultureChanged?.Invoke(Languages, value.Culture);
        }
      } 
    }
    public static event EventHandler<Model.Language> CurrentChanged;
    public static string Name 
    { 
      get => Current?.Name; 
      // An unknown name makes FirstOrDefault return null, which the Current setter ignores, so the
      // active language stays unchanged.
      set => Current = languages.Where(language => language.Name == value).FirstOrDefault(); 
    }
    public static event EventHandler<string> NameChanged;
    public static string DisplayName => Current?.DisplayName;
    public static event EventHandler<string> DisplayNameChanged;
    /// <summary>
    /// Falls back to the thread's current culture while no language is selected.
    /// </summary>
    public static CultureInfo Culture => Current?.Culture ?? CultureInfo.CurrentCulture;
    public static event EventHandler<CultureInfo> CultureChanged;

    /// <summary>
    /// Returns the first language, in enumeration order, whose resource Source path matches a
    /// merged dictionary, or null if none matches.
    /// </summary>
    public static Model.Language Detect(IEnumerable<Model.Language> languages)
    {
      foreach (var language in languages)
      {
        if (Find(language.Resource.Source.OriginalString) != null)
        {
          return language;
        }
      }

      return null;
    }

    /// <summary>
    /// Compares Source.OriginalString exactly, so the path has to match character for character,
    /// with no normalization.
    /// </summary>
    public static ResourceDictionary Find(string path)
    {
      return System.Windows.Application.Current.Resources.MergedDictionaries.Where(resourceDictionary => resourceDictionary != null && resourceDictionary.Source?.OriginalString == path).FirstOrDefault();
    }

    /// <summary>
    /// Flag images keyed by culture name, for LanguageImageConverter to look up; both are loaded
    /// when the class is first used.
    /// </summary>
    public static Dictionary<string, ImageSource> LanguageImages = new Dictionary<string, ImageSource>
    { 
      { "ru-RU", ImageItemHelper.Load(Properties.Resources.ru_RU_NormalUri) },
      { "be-BY", ImageItemHelper.Load(Properties.Resources.by_BY_NormalUri) },
    };
  }
}
