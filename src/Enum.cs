/*
 * Generic helpers for enum type T that convert to and from ints and strings, list its values, read
 * attributes on its members and build dictionaries keyed by every value. Flag strings joined by
 * '|' or ',' are split, each part is converted, and the integer values are OR-ed together before
 * being converted back to T. TryParse reports failure through its return value, while the Parse
 * overloads rely on Enum.Parse and throw on unknown names.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Seltalia.Shared;

public static class Enum<T>
{

	public static T Parse(int value)
	{
		// Goes through the decimal string because T is unconstrained and cannot be cast from int;
		// Enum.Parse accepts a numeric string even when no member has that value.
		return (T)Enum.Parse(typeof(T), value.ToString());
	}

	public static T Parse(uint value)
	{
		return (T)Enum.Parse(typeof(T), value.ToString());
	}

	/// <summary>
	/// Matches only the exact, case-sensitive ToString output of each declared value and never
	/// parses numbers or flag lists; on no match it returns false with default(T).
	/// </summary>
	public static bool Parse(string value, out T result)
	{
		foreach (T other in Enum<T>.GetValues())
		{
			if (other.ToString() == value)
			{
				result = other;
				return true;
			}
		}

		result = default(T);
		return false;
	}

    public static bool TryParse(string value, out T t)
    {
        if (!string.IsNullOrEmpty(value))
        {
            // Try direct parse.
            if (char.IsNumber(value[0]) || value[0] == '-')
            {
                int valueInt;
                // A leading digit or minus sign, as in "4" or "-1", selects numeric parsing; if
                // int.TryParse fails, the text falls through to the separator and name checks.
                if (int.TryParse(value, out valueInt))
                {
                    t = Enum<T>.Parse(valueInt);
                    return true;
                }
            }

            // Try seperated parse.
            if (value.Contains('|'))
            {
                return TryParseSeperatedFlags(value, '|', out t);
            }

            if (value.Contains(','))
            {
                return TryParseSeperatedFlags(value, ',', out t);
            }

            // Names are compared case-insensitively after trimming, so " red " matches a member
            // named Red.
            value = value.Trim().ToLowerInvariant();
            foreach (string name in Enum.GetNames(typeof(T)))
            {
                if (name.ToLowerInvariant() == value)
                {
                    t = (T)Enum.Parse(typeof(T), name);
                    return true;
                }
            }
        }

        t = default(T);
        return false;
    }

    private static bool TryParseSeperatedFlags(string value, char seperator, out T t)
    {
        // Parts that fail to parse are skipped rather than failing the whole value, so "A|bogus"
        // yields just A, and input with no valid parts still returns true with the zero value.
        int valueInt = 0;
        string[] parts = value.Split(seperator);

        foreach (string part in parts)
        {
            T result;
            if (TryParse(part, out result))
            {
                valueInt |= Enum<T>.ToInt(result);
            }
        }

        t = Enum<T>.Parse(valueInt);
        return true;
    }

	public static T Parse(string value)
	{
		// This path is case-sensitive; an unknown part makes Enum.Parse throw instead of being
		// skipped.
		if (value.Contains("|"))
			return ParseSeperatedFlags(value, '|', false);
		else if(value.Contains(","))
			return ParseSeperatedFlags(value, ',', false);

		return (T)Enum.Parse(typeof(T), value);
	}

	public static T Parse(string value, bool ignoreCase)
	{
		return (T)Enum.Parse(typeof(T), value, ignoreCase);
	}

	public static T ParseSeperatedFlags(string value, char seperator, bool ignoreCase)
	{
		int valueInt = 0;
		string[] parts = value.Split(seperator);

		foreach (string part in parts)
		{
			T result = Enum<T>.Parse(part.Trim(), ignoreCase);
			// Example: parts equal to 1 and 4 accumulate to 5, which is converted back through
			// Parse(int).
			valueInt |= Enum<T>.ToInt(result);
		}

		return Enum<T>.Parse(valueInt);
	}

	public static T ParseCsvFlags(string value, bool ignoreCase)
	{
		return ParseSeperatedFlags(value, ',', ignoreCase);
	}

	public static T[] GetValues()
	{
		return Enum.GetValues(typeof(T)).Cast<T>().ToArray();
	}

	public static int GetNumberOfValues()
	{
		return Enum.GetValues(typeof(T)).Length;
	}

	public static A GetAttribute<A>(T value) where A : Attribute
	{
		// Looks up the member named by value.ToString(); First throws when no member has that
		// name, such as for a combined flag value.
		return TypeUtils.GetCustomAttributes(
			typeof(T).GetMember(value.ToString()).First(),
			typeof(A))
		.FirstOrDefault() as A;
	}

	public static int ToInt(T value)
	{
		return Convert.ToInt32(value);
	}

	public static string ToString(T value)
	{
		return Enum.GetName(typeof(T), value);
	}

	public static Dictionary<T, TValue> Dictionary<TValue>()
	{
		return Dictionary<TValue>(default(TValue));
	}

	public static Dictionary<T, TValue> Dictionary<TValue>(TValue initial)
	{
		// Every key maps to the same initial object, so a reference-type initial is shared by all
		// keys, and aliased enum values make ToDictionary throw on the repeated key.
		return GetValues().ToDictionary(value => value, value => initial);
	}
}
