// Stand-in for the JsonFx serializer bundled with the pathfinding plug-in; the work is handed to
// System.Text.Json (see JsonValues).
namespace Pathfinding.Serialization.JsonFx
{
	public static class JsonWriter
	{
		public static string Serialize(object value)
		{
			return StandIns.JsonValues.Write(value);
		}
	}

	public static class JsonReader
	{
		public static object Deserialize(string json)
		{
			return StandIns.JsonValues.Read(json);
		}
	}
}
