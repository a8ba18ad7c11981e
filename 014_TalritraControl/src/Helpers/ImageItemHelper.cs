using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Talritra.Control.Helpers {
	/// <summary>
	/// Loads item images and picks them by key. A relative path names a resource of the calling
	/// assembly ("info/flag.xaml" → "/Caller;component/info/flag.xaml"); an absolute URI is used as
	/// it is.
	/// </summary>
	public static class ImageItemHelper {
		
		private const string Component = ";component/";


		/// <summary>
		/// A .xaml path is loaded as a compiled component whose root is an ImageSource (for example a
		/// DrawingImage); any other path as a bitmap. Null or empty gives null.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static ImageSource Load(string path) {
			return Load(path, Assembly.GetCallingAssembly());
		}

		internal static ImageSource Load(string path, Assembly assembly) {
			if (string.IsNullOrEmpty(path)) {
				return null;
			}
			if (path.EndsWith(".xaml", StringComparison.OrdinalIgnoreCase)) {
				ImageSource image = System.Windows.Application.LoadComponent(ComponentUri(path, assembly)) as ImageSource;
				if (image != null && image.CanFreeze) {
					image.Freeze();
				}
				return image;
			}
			return LoadBitmap(path, assembly);
		}

		internal static BitmapImage LoadBitmap(string path, Assembly assembly) {
			if (string.IsNullOrEmpty(path)) {
				return null;
			}
			BitmapImage image = new BitmapImage();
			image.BeginInit();
			image.UriSource = PackUri(path, assembly);
			image.CacheOption = BitmapCacheOption.OnLoad;
			image.EndInit();
			// Frozen images can be shared between the splash and the main UI threads.
			if (image.CanFreeze) {
				image.Freeze();
			}
			return image;
		}

		/// <summary>
		/// The image stored under the value's text (for example a culture name), or null.
		/// </summary>
		public static ImageSource Select(Dictionary<string, ImageSource> images, object value) {
			string key = value?.ToString();
			if (images != null && key != null && images.TryGetValue(key, out ImageSource image)) {
				return image;
			}
			return null;
		}

		/// <summary>
		/// The geometry stored under the key, or null for an unknown or null key.
		/// </summary>
		public static Geometry SelectGeometry(Dictionary<string, Geometry> geometries, string key) {
			if (geometries != null && key != null && geometries.TryGetValue(key, out Geometry geometry)) {
				return geometry;
			}
			return null;
		}


		/// <summary>
		/// Relative URI in the form Application.LoadComponent takes: "/Assembly;component/path".
		/// </summary>
		internal static Uri ComponentUri(string path, Assembly assembly) {
			if (Uri.TryCreate(path, UriKind.Absolute, out Uri absolute) && absolute.Scheme == "pack") {
				return new Uri(absolute.AbsolutePath, UriKind.Relative);
			}
			return new Uri(ComponentPath(path, assembly), UriKind.Relative);
		}

		/// <summary>
		/// Absolute URI for a bitmap: absolute URIs and drive paths stay, relative paths become
		/// "pack://application:,,,/Assembly;component/path".
		/// </summary>
		internal static Uri PackUri(string path, Assembly assembly) {
			// "/x" is an absolute file URI on Linux only; here it is a resource path.
			if (!path.StartsWith("/") && Uri.TryCreate(path, UriKind.Absolute, out Uri absolute)) {
				return absolute;
			}
			return new Uri("pack://application:,,," + ComponentPath(path, assembly), UriKind.Absolute);
		}

		private static string ComponentPath(string path, Assembly assembly) {
			string relative = path.Replace('\\', '/').TrimStart('/');
			if (relative.Contains(Component)) {
				return "/" + relative;
			}
			return "/" + assembly.GetName().Name + Component + relative;
		}
	}
}
