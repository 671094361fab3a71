// The Aether SDK's JSON (AetherJSON.Json.Serialize/Deserialize) is MiniJSON under the SDK's own name:
// the one copy is MiniJSON.Json, and AetherJSON names it.
global using AetherJSON = MiniJSON;
