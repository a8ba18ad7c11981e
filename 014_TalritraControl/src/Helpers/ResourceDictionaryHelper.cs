namespace Talritra.Control.Helpers {
	/// <summary>
	/// Looks resources up in the application's resources, merged dictionaries included.
	/// </summary>
	public static class ResourceDictionaryHelper {
		
		/// <summary>
		/// The resource under the key when it is a T; default when missing, of another type or with
		/// no running application.
		/// </summary>
		public static T GetResource<T>(string key) {
			return System.Windows.Application.Current?.TryFindResource(key) is T resource ? resource : default(T);
		}
	}
}
