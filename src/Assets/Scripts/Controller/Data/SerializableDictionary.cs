using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A Dictionary that Unity can serialize: the entries are kept in two lists for the inspector and the asset, and rebuilt after loading.
/// </summary>
[Serializable]
public class SerializableDictionary<TKey, TValue> : Dictionary<TKey, TValue>, ISerializationCallbackReceiver
{
	[SerializeField] private List<TKey> keys = new List<TKey>();
	[SerializeField] private List<TValue> values = new List<TValue>();

	public void OnBeforeSerialize()
	{
		keys.Clear();
		values.Clear();
		foreach (KeyValuePair<TKey, TValue> pair in this)
		{
			keys.Add(pair.Key);
			values.Add(pair.Value);
		}
	}

	public void OnAfterDeserialize()
	{
		Clear();

		if (keys.Count != values.Count)
		{
			Debug.LogError($"SerializableDictionary: {keys.Count} keys and {values.Count} values were deserialized. Make sure that both types are serializable.");
		}

		for (int i = 0; i < keys.Count && i < values.Count; i++)
		{
			this[keys[i]] = values[i];
		}
	}
}
