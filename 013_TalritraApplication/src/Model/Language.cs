/*
 * Describes one UI language by its culture tag, display name, culture and resource dictionary,
 * with name and title constants for Belarusian and Russian.
 */
using System.Globalization;
using System.Windows;

namespace Talritra.Application.Model
{
    public class Language
    {
        public Language(string name, ResourceDictionary resource)
        {
            Name = name;
            // The display name comes from the culture looked up by IETF tag, so an unknown tag
            // throws; Culture stays null with this constructor.
            DisplayName = CultureInfo.GetCultureInfoByIetfLanguageTag(name).DisplayName;
            Resource = resource;
        }

        public Language(string name, string displayName, ResourceDictionary resource)
        {
            Name = name;
            DisplayName = displayName;
            // Here the display name is taken as given, while Culture is built from the name.
            Culture = new CultureInfo(name);
            Resource = resource;
        }

        public string Name { get; protected set; }
        public string DisplayName { get; protected set; }
        public CultureInfo Culture { get; protected set; }
        public ResourceDictionary Resource { get; protected set; }

        public static class Belorussian
        {
            public const string Name = "be-BY";
            public const string Title = "Беларускі";
        }
        public static class Russian
        {
            public const string Name = "ru-RU";
            public const string Title = "Русский";
        }
    }
}
