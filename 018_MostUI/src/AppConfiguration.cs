/*
 * Plain data holder for window options, the client list and the media player settings.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Talritra.Application;
using Talritra.Application.Model;
using Most.Game.Model.Raw;

namespace Most.UI
{
    public class AppConfiguration
    {
        public MainWindowOptions Options;

        public List<Client> Clients;

        public MediaPlayer MediaPlayer;
    }
}
