/*
 * Parses JSON text into an XML document through the JSON reader factory. The string is first
 * encoded to bytes with the selected encoding, and the reader uses one shared set of default
 * quotas.
 */
using System.Runtime.Serialization.Json;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace Talritra.CAT.Factory
{
	public static class XDocument
	{
		private static readonly XmlDictionaryReaderQuotas ReaderQuotas = new XmlDictionaryReaderQuotas();

		public static System.Xml.Linq.XDocument Generate(string value, Encoding encoding = null)
		{
			using (var reader = JsonReaderWriterFactory.CreateJsonReader(Encoder.Select(encoding).GetBytes(value), ReaderQuotas))
			{
				return System.Xml.Linq.XDocument.Load(reader);
			}
		}
	}
}
