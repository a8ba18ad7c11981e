using Talritra.Factory;
using Talritra.Security;
using Talritra.Storage;
using Talritra.Xml;
using System;
using System.Xml.Serialization;
using Most.Engine.Client;
using Most.Configuration.Model;

namespace Most.Engine.Services
{
  public interface ISettingsService 
  {
    Model.Settings CurrentSettings { get; }

    /// <summary>
    /// When specificClient is null, the settings presumably apply to all clients.
    /// </summary>
    void SaveSettings(Model.Settings settings, Model.Client specificClient = null);
    
    void LoadSettings();

    event EventHandler<Model.Settings> SettingsChanged;

    void UpdateClientsSettings(Model.Settings settings, Model.Client specificClient = null);
  }
}
