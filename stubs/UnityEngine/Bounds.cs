// Stand-in for UnityEngine.Bounds (Unity's axis-aligned box by centre and size): the members the game calls.
using System;
using System.Globalization;

namespace UnityEngine
{
    public struct Bounds
    {
        private Vector3 boxCenter;
        private Vector3 boxSize;

        public Bounds(Vector3 center, Vector3 size)
        {
            boxCenter = center;
            boxSize = size;
        }

        public Vector3 center
        {
            get { return boxCenter; }
            set { boxCenter = value; }
        }

        public Vector3 size
        {
            get { return boxSize; }
            set { boxSize = value; }
        }

        // Grows this box to hold the other box too.
        public void Encapsulate(Bounds bounds)
        {
            Vector3 min = Vector3.Min(boxCenter - boxSize * 0.5f, bounds.boxCenter - bounds.boxSize * 0.5f);
            Vector3 max = Vector3.Max(boxCenter + boxSize * 0.5f, bounds.boxCenter + bounds.boxSize * 0.5f);
            boxCenter = (min + max) * 0.5f;
            boxSize = max - min;
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "Center: {0}, Extents: {1}", boxCenter, boxSize * 0.5f);
        }
    }
}
