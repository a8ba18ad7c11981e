/*
 * Supplies a launcher logo to a WPF multi-binding, choosing from a static table of images keyed by
 * launcher name.
 */
using Talritra.Control.Converters;
using Talritra.Properties;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media.Imaging;

namespace Talritra
{
	public class LogoImageConverter : IMultiValueConverter
	{
		#region Images

		/// <summary>
		/// Keys are launcher names; "Launcher" must match Game.Launcher.Name for that logo to be
		/// found.
		/// </summary>
		public static Dictionary<String, List<BitmapImage>> Images = new Dictionary<String, List<BitmapImage>>()
		{
			{ "Launcher", new List<BitmapImage>() { ImageItemConverter.Load(Properties.Resources.wows_logo) } },
			{ TalritraGameCenter.Name, new List<BitmapImage>() { ImageItemConverter.Load(Properties.Resources.lgc_logo) } },
			{ "Steam", new List<BitmapImage>() { ImageItemConverter.Load(Properties.Resources.steam_logo) } }
		};

		#endregion

		#region IMultiValueConverter

		/// <summary>
		/// Picking an image from the bound values is left to ImageItemConverter.Select over the
		/// shared Images table, so a new launcher only needs a new entry there.
		/// </summary>
		public Object Convert(Object[] values, Type type, Object parameter, CultureInfo culture) => ImageItemConverter.Select(Images, values);

		/// <summary>
		/// Only one-way bindings are supported; converting back always throws.
		/// </summary>
		public Object[] ConvertBack(Object value, Type[] targetTypes, Object parameter, CultureInfo culture) => throw new NotSupportedException();

		#endregion
	}
}
