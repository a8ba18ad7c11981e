/*
 * Holds a player volume kept in the range 0 to 1, starting at 0.5.
 */
using System;
using System.Xml.Serialization;

namespace Most.Game.Model.Raw
{
    public class MediaPlayer
    {
        [XmlAttribute]
        public double Volume
        {
            get { return _volume; }
            // Clamps every assignment, including values read from XML: 1.7 becomes 1 and -0.2
            // becomes 0.
            set { _volume = Math.Max(Math.Min(value, 1), 0); }
        }

        private double _volume = 0.5;
    }
}
