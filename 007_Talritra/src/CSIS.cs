using System;
using System.Xml;

namespace Talritra
{
	/// <summary>
	/// The game's cluster service (CSIS): an XML document &lt;cluster&gt;&lt;version&gt;x.y.z&lt;/version&gt;&lt;/cluster&gt;
	/// naming the version the realm's servers run.
	/// </summary>
	public static class CSIS
	{
		#region Address

		/// <summary>
		/// Setting: where the cluster document is read from (tests point it at 127.0.0.1).
		/// </summary>
		public static String Address { get; set; } = "https://csis.example/csis/wowsru/";

		public static class XPath
		{
			public const String Version = "/cluster/version";
		}

		#endregion

		#region Load

		/// <summary>
		/// Null when the document cannot be read; the failure is logged.
		/// </summary>
		public static Model.Raw.CSIS.Info Load(String realm)
		{
			try
			{
				XmlDocument xmlDocument = new XmlDocument();
				xmlDocument.Load(Address);

				Model.Raw.CSIS.Info info = new Model.Raw.CSIS.Info
				{
					Realm = realm,
					Version = xmlDocument.SelectSingleNode(XPath.Version)?.InnerText
				};
				Logger.Log($"[CSIS][{realm}] version='{info.Version}'");
				return info;
			}
			catch (System.Exception exception)
			{
				Logger.Log($"[CSIS][{realm}] {Address}", exception);
				return null;
			}
		}

		#endregion

		#region Realm

		public static class Realm
		{
			/// <summary>
			/// A realm is usable when one is named at all.
			/// </summary>
			public static Boolean IsValid(String realm) => !String.IsNullOrWhiteSpace(realm);
		}

		#endregion
	}
}
