/*
 * A dictionary whose indexer yields default(TValue) for a missing key instead of throwing.
 */
using System.Collections;
using System.Collections.Generic;

public class DictionaryDefaultValue<TKey, TValue> : Dictionary<TKey, TValue>, IDictionary<TKey, TValue>
{
	/// <summary>
	/// Reimplemented so IDictionary callers also reach the non-throwing indexer below.
	/// </summary>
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

			TryGetValue(key, out ret);
			
			return ret;
		}
		set
		{
			base[key] = value;
		}
	}
}
