// Stand-in for the imported SerializableDictionary (namespace ImportedLibrary): a dictionary whose entries a prefab can bind.
using System;
using System.Collections.Generic;

namespace ImportedLibrary
{
	[Serializable]
	public class SerializableDictionary<TKey, TValue> : Dictionary<TKey, TValue> { }
}
