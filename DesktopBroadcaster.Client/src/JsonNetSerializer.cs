/*
 * Adapts Json.NET to RestSharp's IRestSerializer. It deserializes raw response content and
 * serializes parameter values or objects with Json.NET's default settings.
 */
using RestSharp;
using RestSharp.Serialization;

namespace DesktopBroadcaster.Client
{
	public class JsonNetSerializer : IRestSerializer
	{
		/// <summary>
		/// "*+json" lets vendor JSON media types, such as ones ending in "+json", use this
		/// serializer.
		/// </summary>
		public string[] SupportedContentTypes { get; }  = {
			"application/json",
			"text/json",
			"text/x-json",
			"text/javascript",
			"*+json"
		};

		public string ContentType { get; set; } = "application/json";

		public DataFormat DataFormat { get; }

		public T Deserialize<T>(IRestResponse response)
		{
			return Newtonsoft.Json.JsonConvert.DeserializeObject<T>(response.Content);
		}

		public string Serialize(Parameter parameter)
		{
			return Newtonsoft.Json.JsonConvert.SerializeObject(parameter.Value);
		}

		public string Serialize(object obj)
		{
			return Newtonsoft.Json.JsonConvert.SerializeObject(obj);
		}
	}
}
