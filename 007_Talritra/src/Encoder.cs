using System;
using System.Text;
using System.Xml.Linq;

namespace Talritra
{
	/// <summary>
	/// Picks text encodings by name; no name means UTF-8 without a byte order mark.
	/// </summary>
	public static class Encoder
	{
		public static readonly Encoding Default = new UTF8Encoding(false);

		static Encoder()
		{
			// Code pages such as windows-1251 are not built in.
			Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
		}

		public static Encoding Select(Encoding encoding) => encoding ?? Default;

		/// <summary>
		/// UTF-8 by any name is the one without a byte order mark.
		/// </summary>
		public static Encoding Select(String name)
		{
			if (String.IsNullOrEmpty(name)) return Default;

			Encoding encoding = Encoding.GetEncoding(name);
			return encoding.CodePage == Default.CodePage ? Default : encoding;
		}

		public static class Name
		{
			public static String Select(Encoding encoding) => encoding?.WebName;

			/// <summary>
			/// The encoding's standard name; null when none is given.
			/// </summary>
			public static String Select(String name) => String.IsNullOrEmpty(name) ? null : Encoder.Select(name).WebName;

			/// <summary>
			/// The encoding the document's declaration names.
			/// </summary>
			public static String Select(XDocument document) => Select(document?.Declaration?.Encoding);
		}
	}
}
