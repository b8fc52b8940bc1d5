// Stand-in for FullSerializer's fsData, fsResult, fsJsonParser and fsJsonPrinter (FullSerializer): JSON values held as Newtonsoft tokens.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace FullSerializer
{
	public sealed class fsData
	{
		internal readonly JToken token;

		internal fsData(JToken token) { this.token = token ?? JValue.CreateNull(); }

		public fsData() : this(JValue.CreateNull()) { }

		public static fsData Null => new fsData();

		public bool IsNull => token.Type == JTokenType.Null;
		public bool IsDictionary => token.Type == JTokenType.Object;

		public override string ToString() => fsJsonPrinter.CompressedJson(this);
	}

	public struct fsResult
	{
		List<string> messages;
		bool success;

		public static readonly fsResult Success = new fsResult { success = true };

		public static fsResult Fail(string message) => new fsResult { success = false, messages = new List<string> { message } };

		public bool Failed => !success;
		/// <summary>
		/// A failed result never reports warnings in this stub, though its message is kept;
		/// FullSerializer counts any message as a warning, whether or not the result failed.
		/// </summary>
		public bool HasWarnings => success && messages != null && messages.Count > 0;
		public IEnumerable<string> RawMessages => messages ?? Enumerable.Empty<string>();
		public string FormattedMessages => string.Join(",\n", RawMessages);
		public Exception AsException => new Exception("fsResult: " + FormattedMessages);

		public static fsResult operator +(fsResult a, fsResult b)
		{
			List<string> all = a.RawMessages.Concat(b.RawMessages).ToList();
			return new fsResult { success = a.success && b.success, messages = all };
		}

		public fsResult AssertSuccess()
		{
			if (Failed) throw AsException;
			return this;
		}

		public fsResult AssertSuccessWithoutWarnings()
		{
			if (Failed || HasWarnings) throw AsException;
			return this;
		}
	}

	public static class fsJsonParser
	{
		// Reads JSON text; strings that look like dates stay strings.
		public static fsResult Parse(string input, out fsData data)
		{
			if (string.IsNullOrEmpty(input))
			{
				data = null;
				return fsResult.Fail("No input");
			}
			try
			{
				using (JsonTextReader reader = new JsonTextReader(new StringReader(input)) { DateParseHandling = DateParseHandling.None, FloatParseHandling = FloatParseHandling.Double })
				{
					data = new fsData(JToken.ReadFrom(reader));
				}
				return fsResult.Success;
			}
			catch (JsonException e)
			{
				data = null;
				return fsResult.Fail(e.Message);
			}
		}

		public static fsData Parse(string input)
		{
			Parse(input, out fsData data).AssertSuccess();
			return data;
		}
	}

	public static class fsJsonPrinter
	{
		public static string CompressedJson(fsData data) => data.token.ToString(Formatting.None);
	}
}
