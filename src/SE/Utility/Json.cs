/*
 * Static helpers that convert objects to and from JSON text. Serialize goes through the JsonFx
 * writer while Deserialize goes through Unity's JsonUtility, so the two do not use the same
 * library; the library-specific methods let callers pick one explicitly.
 */
namespace SE.Utility
{
    public class Json
    {
        // Convert a data object to a Json string.
        public static string Serialize(object value)
        {
            return JsonFXSerialize(value);
        }

        // Convert a string of Json to an object.
        public static T Deserialize<T>(string jsonStr)
        {
            return JsonUnityDeserialize<T>(jsonStr);
        }

        public static void Dump(string jsonStr)
        {}

        public static string JsonFXSerialize(object value)
        {
            return Pathfinding.Serialization.JsonFx.JsonWriter.Serialize(value);
        }

        public static T JsonFXDeserialize<T>(string jsonStr)
        {
            return Pathfinding.Serialization.JsonFx.JsonReader.Deserialize<T>(jsonStr);
        }

        public static string JsonUnitySerialize(object value)
        {
            return UnityEngine.JsonUtility.ToJson(value);
        }

        public static T JsonUnityDeserialize<T>(string jsonStr)
        {
            try
            {
                // Any parse exception is logged and swallowed, so callers get default(T), which is
                // null for reference types, instead of an exception.
                return UnityEngine.JsonUtility.FromJson<T>(jsonStr);
            }
            catch (System.Exception e)
            {
                UnityEngine.Debug.Log ("error:" + e);
                return default(T);
            }
        }
    }
}
