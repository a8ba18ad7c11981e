/*
 * Main-window placement stored through XmlSerializer as attributes: position, size, maximized
 * flag, last exit time and small-screen mode. Minimum sizes stay out of the XML.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Xml.Serialization;

namespace Talritra.Application.Model
{
    public class MainWindowOptions
    {
        public const double RecommendedMinWidth = 1525;
        public const double RecommendedMinHeight = 800;
        public const double DefaultMinWidth = 1275;
        public const double DefaultMinHeight = 660;

        private const string lastExitTimeStringFormat = "dd.MM.yyyy HH:mm:ss";

        public MainWindowOptions()
        {
            Width = RecommendedMinWidth;
            Height = RecommendedMinHeight;
            MinWidth = DefaultMinWidth;
            MinHeight = DefaultMinHeight;
            // Centers the window on the primary screen. At 1920×1080, Left is (1920−1525)/2 =
            // 197.5 and Top is (1080−800)/2 = 140.
            Left = (SystemParameters.PrimaryScreenWidth - Width) / 2;
            Top = (SystemParameters.PrimaryScreenHeight - Height) / 2;
            IsMaximized = false;
        }

        [XmlAttribute]
        public double Left { get; set; }

        [XmlAttribute]
        public double Top { get; set; }

        [XmlAttribute]
        public double Width { get; set; }

        [XmlIgnore]
        public double MinWidth { get; set; }

        [XmlAttribute]
        public double Height { get; set; }

        [XmlIgnore]
        public double MinHeight { get; set; }

        [XmlAttribute]
        public bool IsMaximized { get; set; }

        /// <summary>
        /// Write-only; it copies a rectangle's position and size into the four stored fields.
        /// </summary>
        [XmlIgnore]
        public Rect RestoreBounds
        {
            set
            {
                Left = value.Left;
                Top = value.Top;
                Width = value.Width;
                Height = value.Height;
            }
        }

        [XmlIgnore]
        public DateTime LastExitTime { get; set; }

        /// <summary>
        /// LastExitTime reaches the XML through this text in day.month.year hours:minutes:seconds
        /// layout. Reading a string in any other layout makes ParseExact throw FormatException.
        /// </summary>
        [XmlAttribute]
        public string LastExitTimeString
        {
            get => LastExitTime.ToString(lastExitTimeStringFormat);
            set => LastExitTime = DateTime.ParseExact(
                value, lastExitTimeStringFormat, CultureInfo.InvariantCulture);
        }

        [XmlAttribute]
        public bool IsSmallScreenMode { get; set; }
    }
}
