/*
 * Value-type holder for two values of the same type T. Both are set only through the constructor
 * and read through the read-only First and Second properties.
 */
namespace Galtenor.Primitives
{
    public struct Pair<T>
    {
        private T first;
        private T second;

        public Pair(T first, T second)
        {
            this.first = first;
            this.second = second;
        }

        public T First
        {
            get { return first; }
        }

        public T Second
        {
            get { return second; }
        }       
    }
}
