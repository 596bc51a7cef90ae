// Stand-in for the JsonFx JSON readers (JsonFx.Json and the copy bundled with A* as Pathfinding.Serialization.JsonFx), handing on to System.Text.Json.
using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace JsonFx.Json {
	public class JsonReader {

		// Public fields filled by key, any letter case; numbers may come as strings
		internal static readonly JsonSerializerOptions options = new JsonSerializerOptions {
			IncludeFields = true,
			PropertyNameCaseInsensitive = true,
			NumberHandling = JsonNumberHandling.AllowReadingFromString,
		};

		public static T Deserialize<T> (string json) {
			return JsonSerializer.Deserialize<T>(json, options);
		}
	}
}

namespace Pathfinding.Serialization.JsonFx {
	public class JsonReader {
		private string json;

		public JsonReader (string input) {
			json = input;
		}

		/// <summary>
		/// Reads the text as the given type; an interface list type such as IList&lt;T&gt; gives a List&lt;T&gt;.
		/// </summary>
		public object Deserialize (Type type) {
			return JsonSerializer.Deserialize(json, type, global::JsonFx.Json.JsonReader.options);
		}

		public T Deserialize<T> () {
			return (T)Deserialize(typeof(T));
		}
	}
}
