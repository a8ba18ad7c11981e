/*
 * Maps a group name to its icon geometry from the application resources. Icons builds a fresh
 * dictionary on every read, fetching each geometry by resource key, and Convert hands that
 * dictionary and the value to ImageItemHelper.SelectGeometry. Null or unset input returns null
 * before any resource lookup.
 */
using Talritra.Control.Helpers;
using Talritra.Helpers;

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace Most.UI.Converters
{
    public class GroupIconConverter : IValueConverter
    {
        /// <summary>
        /// The dictionary keys are the group names callers pass in, and some differ from the
        /// resource keys: "UI" maps to "UInterfaceIcon" and "HudLib" to "HudIcon".
        /// </summary>
        public static Dictionary<string, Geometry> Icons
        {
            get
            {
                var renameKeyName = new Dictionary<string, Geometry>()
                {
                    { "Crosshair", ResourceDictionaryHelper.GetResource<Geometry>("CrosshairIcon") },
                    { "HudLib", ResourceDictionaryHelper.GetResource<Geometry>("HudIcon") },
                    { "ShipIcons", ResourceDictionaryHelper.GetResource<Geometry>("ShipIconsIcon") },
                    { "ShipShell", ResourceDictionaryHelper.GetResource<Geometry>("ShipShellIcon") },
                    { "UI", ResourceDictionaryHelper.GetResource<Geometry>("UInterfaceIcon") },
                    { "Port", ResourceDictionaryHelper.GetResource<Geometry>("PortIcon") },
                    { "Sound", ResourceDictionaryHelper.GetResource<Geometry>("SoundIcon") },
                    { "Other", ResourceDictionaryHelper.GetResource<Geometry>("OtherIcon") },
                };

                return renameKeyName;
            }
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is null || value == DependencyProperty.UnsetValue)
            {
                return null;
            }

            // A value that is not a string reaches the lookup as null through the as cast.
            return ImageItemHelper.SelectGeometry(Icons, value as string);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotImplementedException();
    }
}
