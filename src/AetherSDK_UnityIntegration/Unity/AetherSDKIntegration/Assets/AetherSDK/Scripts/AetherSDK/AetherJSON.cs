namespace AetherJSON
{
    /// <summary>
    /// The Aether SDK's JSON is MiniJSON under the SDK's own name: the one copy is MiniJSON.Json, and this hands on to it.
    /// </summary>
    public static class Json
    {
        public static object Deserialize(string json) { return MiniJSON.Json.Deserialize(json); }

        public static string Serialize(object obj) { return MiniJSON.Json.Serialize(obj); }
    }
}
