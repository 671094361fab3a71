using System.Collections.Generic;

public static class MiniJsonTools {
	// Null when the text is not a JSON object.
	public static Dictionary<string, object> JsonToDictionary(string json){
		return MiniJSON.Json.Deserialize (json) as Dictionary<string, object>;
	}

	public static string ToJson(object obj){
		return MiniJSON.Json.Serialize (obj);
	}
}
