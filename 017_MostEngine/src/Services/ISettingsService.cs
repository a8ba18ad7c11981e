using Talritra.Factory;
using Talritra.Storage;
using System;
using System.Xml.Serialization;
using Most.Configuration.Model;

namespace Most.Engine.Services
{
  public interface ISettingsService 
  {
    Model.Settings CurrentSettings { get; }

    /// <summary>
    /// The folder the settings file is kept in.
    /// </summary>
    string SettingsDirectory { get; }

    /// <summary>
    /// When specificClient is null, the settings presumably apply to all clients.
    /// </summary>
    void SaveSettings(Model.Settings settings, Model.Client specificClient = null);
    
    void LoadSettings();

    event EventHandler<Model.Settings> SettingsChanged;

    void UpdateClientsSettings(Model.Settings settings, Model.Client specificClient = null);

    /// <summary>
    /// Removes the embedded browser's data folder (cookies of the site sessions) unless a user is
    /// signed in.
    /// </summary>
    void DeleteUserDataFolder(bool isUserAuthenticated);

    /// <summary>
    /// The environment every embedded browser is started with, so they share one data folder.
    /// </summary>
    Microsoft.Web.WebView2.Core.CoreWebView2Environment WebViewSettingsEnvironment { get; }
  }
}
