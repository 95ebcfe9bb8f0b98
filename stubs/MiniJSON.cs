// Replacement for MiniJSON: parsing is handed on to System.Text.Json; objects come back as
// Dictionary<string, object> and arrays as List<object>, holding plain .NET values.
using System.Linq;
using System.Text.Json;

namespace MiniJSON
{
	public static class Json
	{
		public static object Deserialize(string json) => Value(JsonDocument.Parse(json).RootElement);

		static object Value(JsonElement e) => e.ValueKind switch
		{
			JsonValueKind.Object => e.EnumerateObject().ToDictionary(p => p.Name, p => Value(p.Value)),
			JsonValueKind.Array => e.EnumerateArray().Select(Value).ToList(),
			JsonValueKind.String => e.GetString(),
			JsonValueKind.Number => e.TryGetInt64(out var l) ? l : e.GetDouble(),
			JsonValueKind.True => true,
			JsonValueKind.False => false,
			_ => null
		};
	}
}
