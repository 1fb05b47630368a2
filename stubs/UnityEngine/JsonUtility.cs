// Stand-in for the Unity engine's JsonUtility and ISerializationCallbackReceiver: Newtonsoft.Json does the work,
// held to Unity's rules: fields only (public ones and private ones marked [SerializeField]; not static, readonly
// or [NonSerialized]) of the types Unity serializes, and each object's serialization callbacks called.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine {
	public interface ISerializationCallbackReceiver {
		void OnBeforeSerialize();
		void OnAfterDeserialize();
	}

	public static class JsonUtility {
		static readonly JsonSerializerSettings settings = new JsonSerializerSettings {
			ContractResolver = new UnityFields(),
			NullValueHandling = NullValueHandling.Ignore,  // a null in the text leaves the field as it was; ToJson leaves nulls out
			ObjectCreationHandling = ObjectCreationHandling.Replace,
			DateParseHandling = DateParseHandling.None,
			ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor,
		};

		public static string ToJson(object obj) { return obj == null ? "" : JsonConvert.SerializeObject(obj, settings); }

		// Fields missing from the text keep their defaults; malformed text throws.
		public static T FromJson<T>(string json) { return JsonConvert.DeserializeObject<T>(json, settings); }

		class UnityFields : DefaultContractResolver {
			protected override List<MemberInfo> GetSerializableMembers(Type type) {
				var members = new List<MemberInfo>();
				for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
					members.InsertRange(0, t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
						.Where(f => (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && !f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute), false) && Serializable(f.FieldType)));
				return members;
			}

			protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization) {
				JsonProperty p = base.CreateProperty(member, memberSerialization);
				p.Readable = p.Writable = true;
				return p;
			}

			protected override JsonObjectContract CreateObjectContract(Type objectType) {
				JsonObjectContract c = base.CreateObjectContract(objectType);
				if (typeof(ISerializationCallbackReceiver).IsAssignableFrom(objectType)) {
					c.OnSerializingCallbacks.Add((o, ctx) => ((ISerializationCallbackReceiver)o).OnBeforeSerialize());
					c.OnDeserializedCallbacks.Add((o, ctx) => ((ISerializationCallbackReceiver)o).OnAfterDeserialize());
				}
				return c;
			}

			// Primitives, strings, enums, vectors and colours, the game's own [Serializable] classes and structs, and one-level
			// arrays or lists of those.
			static bool Serializable(Type t) {
				if (t.IsArray) return t.GetArrayRank() == 1 && Element(t.GetElementType());
				if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Element(t.GetGenericArguments()[0]);
				return Element(t);
			}

			static bool Element(Type t) {
				if (t.IsPrimitive || t.IsEnum || t == typeof(string)) return true;
				if (t == typeof(Vector2) || t == typeof(Vector3) || t == typeof(Color)) return true;
				return t.IsDefined(typeof(SerializableAttribute), false) && !t.IsAbstract && !t.IsGenericType && t.Assembly != typeof(object).Assembly;
			}
		}
	}
}
