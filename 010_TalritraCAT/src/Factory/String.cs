/*
 * Serializes a registration to JSON text with one shared DataContractJsonSerializer, then decodes
 * the written bytes with the encoding that Encoder.Select picks for the argument, which may be
 * null. StringContent wraps that text as an HTTP body with the same encoding and the JSON content
 * type.
 */
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;
using Model = Talritra.CAT.Model;

namespace Talritra.CAT.Factory
{
	public static class String
	{
		private static readonly DataContractJsonSerializer Serializer = new DataContractJsonSerializer(typeof(Model.Registration));

		public static string Generate(Model.Registration model, Encoding encoding = null)
		{
			string content;
			using (var stream = new MemoryStream())
			{
				Serializer.WriteObject(stream, model);
				var encodedWrite = stream.ToArray();

				content = Encoder.Select(encoding).GetString(encodedWrite, 0, encodedWrite.Length);
			}

			return content;
		}
	}

	public static class StringContent
	{
		public static System.Net.Http.StringContent Generate(Model.Registration model, Encoding encoding = null)
		{
			var request = String.Generate(model, encoding);
			var content = new System.Net.Http.StringContent(request, Encoder.Select(encoding), Model.Json.ContentType);

			return content;
		}
	}
}
