using System;
using System.Collections.Generic;

public static class CollectionsExtensions {
	/// <summary>
	/// Adds the value to the list under the key, creating the list (with the capacity, when above 0) if absent.
	/// </summary>
	public static void AddElementToList<K, V>(this Dictionary<K, FastList<V>> dict, K key, V value, int capacity = -1) {
		FastList<V> list;
		if (!dict.TryGetValue(key, out list)) {
			list = capacity > 0 ? new FastList<V>(capacity) : new FastList<V>();
			dict.Add(key, list);
		}
		list.Add(value);
	}

	public static void AddElementToList<K, V>(this Dictionary<K, List<V>> dict, K key, V value, int capacity = -1) {
		List<V> list;
		if (!dict.TryGetValue(key, out list)) {
			list = capacity > 0 ? new List<V>(capacity) : new List<V>();
			dict.Add(key, list);
		}
		list.Add(value);
	}

	/// <summary>
	/// Returns an array of exactly the length: a new one when the array is null or of another length, otherwise
	/// the same one, zero-filled when clear is true.
	/// </summary>
	public static T[] EnsureLength<T>(this T[] array, int length, bool clear) {
		if (array == null || array.Length != length) {
			return new T[length];
		}
		if (clear) {
			Array.Clear(array, 0, length);
		}
		return array;
	}

	public static void Fill<T>(this T[] array, T value) {
		for (int i = 0; i < array.Length; i++) {
			array[i] = value;
		}
	}
}
