/*
 * Read-only view over a list of EnemyDesc that gives its count, positional indexing and lookup by
 * EnemyId. The list is held by reference, so changes made to it elsewhere show through.
 */
using System.Collections;
using System.Collections.Generic;

namespace Galtenor.Metagames.Spaceship
{
    public class EnemyCollection : IEnumerable<EnemyDesc>
    {
        private List<EnemyDesc> list;

        public EnemyCollection(List<EnemyDesc> list)
        {
            this.list = list;
        }

        IEnumerator<EnemyDesc> IEnumerable<EnemyDesc>.GetEnumerator()
        {
            return list.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return list.GetEnumerator();
        }

        public int Count
        {
            get { return list.Count; }
        }

        public EnemyDesc this[int index]
        {
            get { return list[index]; }
        }

        public EnemyDesc this[EnemyId id]
        {
            get { return FindById(id); }
        }

        /// <summary>
        /// Linear scan that returns the first match, or null when no enemy has the id; the id
        /// indexer returns the same result.
        /// </summary>
        public EnemyDesc FindById(EnemyId id)
        {
            foreach (EnemyDesc desc in list)
            {
                if (desc.Id == id)
                {
                    return desc;
                }
            }
            return null;
        }
    }
}
