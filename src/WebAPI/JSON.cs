using System;
using FullSerializer;

namespace WebAPI
{
	// Text form of the saved objects, through FullSerializer (which runs their ISerializable callbacks).
	public static class JSON
	{
		private static readonly fsSerializer serializer = new fsSerializer();

		public static string Serialize(Type type, object value)
		{
			fsData data;
			serializer.TrySerialize(type, value, out data).AssertSuccessWithoutWarnings();
			return fsJsonPrinter.CompressedJson(data);
		}

		public static object Deserialize(Type type, string json)
		{
			fsData data = fsJsonParser.Parse(json);
			object value = null;
			serializer.TryDeserialize(data, type, ref value).AssertSuccessWithoutWarnings();
			return value;
		}
	}
}
