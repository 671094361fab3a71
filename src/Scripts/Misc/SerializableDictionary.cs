namespace ImportedLibrary
{
	/// <summary>
	/// The serializable dictionary of the UI resource tables: the project's own TwitchyPseudoSerializableDictionary under the name its callers use.
	/// </summary>
	[System.Serializable]
	public class SerializableDictionary<TKey, TValue> : Twitchy.Iterators.TwitchyPseudoSerializableDictionary<TKey, TValue> { }
}
