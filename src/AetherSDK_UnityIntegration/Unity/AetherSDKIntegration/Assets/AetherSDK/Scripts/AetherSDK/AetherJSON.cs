namespace AetherJSON
{
    // The SDK's JSON reader and writer: MiniJSON under the SDK's own name.
    public static class Json
    {
        public static object Deserialize(string json)
        {
            return MiniJSON.Json.Deserialize(json);
        }

        public static string Serialize(object obj)
        {
            return MiniJSON.Json.Serialize(obj);
        }
    }
}
