// Stand-in for the JSON decoder asset (JSON.JsonDecode), on System.Text.Json: an object becomes a Hashtable, an array
// an ArrayList, a number a double; text that is not JSON gives null.
using System.Collections;
using System.Linq;
using System.Text.Json;

public class JSON
{
	public static object JsonDecode(string json)
	{
		try
		{
			using (JsonDocument document = JsonDocument.Parse(json))
				return Decode(document.RootElement);
		}
		catch (JsonException)
		{
			return null;
		}
	}

	static object Decode(JsonElement e)
	{
		switch (e.ValueKind)
		{
		case JsonValueKind.Object:
			Hashtable table = new Hashtable();
			foreach (JsonProperty p in e.EnumerateObject())
				table[p.Name] = Decode(p.Value);
			return table;
		case JsonValueKind.Array:
			return new ArrayList(e.EnumerateArray().Select(Decode).ToList());
		case JsonValueKind.String:
			return e.GetString();
		case JsonValueKind.Number:
			return e.GetDouble();
		case JsonValueKind.True:
		case JsonValueKind.False:
			return e.GetBoolean();
		default:
			return null;
		}
	}
}
