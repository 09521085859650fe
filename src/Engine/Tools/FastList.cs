namespace System.Collections.Generic {
	/// <summary>
	/// A List&lt;T&gt; that can also shuffle itself.
	/// </summary>
	public class FastList<T> : List<T> {
		public FastList() {
		}

		public FastList(int capacity) : base(capacity) {
		}

		/// <summary>
		/// Fisher-Yates shuffle in place, on UnityEngine.Random.
		/// </summary>
		public void Shuffle() {
			for (int i = Count - 1; i > 0; i--) {
				int j = UnityEngine.Random.Range(0, i + 1);
				T item = this[i];
				this[i] = this[j];
				this[j] = item;
			}
		}
	}
}
