/*
 * A dictionary whose indexer creates, stores and returns a new TValue for a missing key, also when
 * reached through IDictionary.
 */
using System.Collections;
using System.Collections.Generic;

public class DictionaryNewValue<TKey, TValue> : Dictionary<TKey, TValue>, IDictionary<TKey, TValue> where TValue : new()
{
	TValue IDictionary<TKey, TValue>.this[TKey key]
	{
		get
		{
			return this[key];
		}
		set
		{
			this[key] = value;
		}
	}

	public new TValue this[TKey key]
	{
		get
		{
			TValue ret = default(TValue);

			if (!TryGetValue(key, out ret))
			{
				// Reading a missing key therefore grows the dictionary.
				Add(key, ret = new TValue());
			}
			
			return ret;
		}
		set
		{
			base[key] = value;
		}
	}
}
