using System.Collections;
using System.Collections.Generic;

namespace Galtenor.Engine.Quests
{
    /// <summary>
    /// An abstraction layer for some backend where "achievement state" is kept.
    /// </summary>
    public interface IQuestData : IEnumerable<KeyValuePair<string, object>>, IEnumerable
    {
        /// <summary>
        /// Returns number of elements.
        /// </summary>
        /// <value>Number of elements.</value>
        int Count { get; }

        /// <summary>
        /// Indexer by string to access elements.
        /// </summary>
        /// <param name="key">Key.</param>
        object this[string key] { get; set; }

        /// <summary>
        /// Check a key with this before reading it; the result of Get for a missing key is not
        /// defined here.
        /// </summary>
        bool ContainsKey(string key);

        /// <summary>
        /// Deletes the entry stored under the key and returns a flag.
        /// </summary>
        bool Remove(string key);

        /// <summary>
        /// Set the specified key with value.
        /// </summary>
        /// <param name="key">Key.</param>
        /// <param name="value">Value.</param>
        void Set(string key, object value);

        /// <summary>
        /// Gets the element with the specified key.
        /// </summary>
        /// <returns>The element.</returns>
        /// <param name="key">Key.</param>
        object Get(string key);
    }
}
