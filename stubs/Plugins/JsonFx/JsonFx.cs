// Stand-in for the JsonFx copy bundled with the A* Pathfinding Project
// (Pathfinding.Serialization.JsonFx): JsonReader and JsonWriter hand the work on to Newtonsoft.Json.
using Newtonsoft.Json;

namespace Pathfinding.Serialization.JsonFx {
	public static class JsonReader {
		public static T Deserialize<T>( string value ) {
			return JsonConvert.DeserializeObject<T>( value );
		}
	}

	public static class JsonWriter {
		public static string Serialize( object value ) {
			return JsonConvert.SerializeObject( value );
		}
	}
}
