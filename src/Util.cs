/*
 * Shared helpers for the scenarios: lenient JSON deserialisation, checks that a named parameter is
 * present in a NameValue array or a dictionary, and a text dump of dictionary parameters.
 */
using Common;
using Newtonsoft.Json;
using ServiceUtilities;
using System.Collections.Generic;
using System.Text;

namespace Scenarios
{
	public static class Util
	{
		/// <summary>
		/// Builds fresh settings on each call. The literal null gives default(T), and malformed
		/// JSON or a shape that cannot fit T throws a Json.NET exception to the caller.
		/// </summary>
		public static T DeserialiseObject<T>(string jsonResponse)
		{
			var settings = new JsonSerializerSettings();
			settings.Converters.Add(new Newtonsoft.Json.Converters.IsoDateTimeConverter());
			settings.DefaultValueHandling = DefaultValueHandling.Ignore;    // skip default values
			settings.NullValueHandling = NullValueHandling.Ignore;          // skip nulls
			settings.MissingMemberHandling = MissingMemberHandling.Ignore;  // ignore missing members

			// try deserialising to T object
			return JsonConvert.DeserializeObject<T>(jsonResponse, settings);
		}

		/// <summary>
		/// Returns false when the collection is null or lacks the name. The message is appended
		/// only when required, so a caller can check several names into one StringBuilder and
		/// report every missing one together. For example, two missing names give two lines.
		/// </summary>
		public static bool CheckParameters(string paramName, NameValue[] parameters, StringBuilder sb, bool required = true)
		{
			if (parameters == null || parameters.ContainsKey(paramName) == false)
			{
				if (required)
					sb.AppendFormat("Parameter '{0}' is missing\n", paramName);

				return false;
			}
			else
			{
				return true;
			}
		}

		public static bool CheckParameters(string paramName, Dictionary<string, string> parameters, StringBuilder sb, bool required = true)
		{
			if (parameters == null || parameters.ContainsKey(paramName) == false)
			{
				if (required)
					sb.AppendFormat("Parameter '{0}' is missing\n", paramName);

				return false;
			}
			else
			{
				return true;
			}
		}

		/// <summary>
		/// Same test without collecting a message, for callers that only branch on presence.
		/// </summary>
		public static bool CheckParameters(string paramName, NameValue[] parameters)
		{
			if (parameters == null || parameters.ContainsKey(paramName) == false)
				return false;
			else
				return true;
		}

		public static bool CheckParameters(string paramName, Dictionary<string, string> parameters)
		{
			if (parameters == null || parameters.ContainsKey(paramName) == false)
				return false;
			else
				return true;
		}

		/// <summary>
		/// Writes a header and then one "key=value" line per entry in dictionary order. For
		/// example, signOn "A" with {x: "1"} gives "A: Parameters follow:\r\nx=1\r\n". A null
		/// dictionary throws.
		/// </summary>
		public static string DocumentParameters(string signOn, Dictionary<string, string> parameters)
		{
			StringBuilder sb = new StringBuilder(signOn + ": Parameters follow:\r\n");

			foreach (var p in parameters)
				sb.AppendFormat("{0}={1}\r\n", p.Key, p.Value);

			return sb.ToString();
		}
	}
}
