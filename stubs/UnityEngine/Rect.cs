// Stand-in for UnityEngine.Rect (Unity's 2D rectangle by position and size): the members the game calls.
using System;
using System.Globalization;

namespace UnityEngine
{
    public struct Rect
    {
        private float xMin;
        private float yMin;
        private float width;
        private float height;

        public Rect(float x, float y, float width, float height)
        {
            xMin = x;
            yMin = y;
            this.width = width;
            this.height = height;
        }

        public Rect(Vector2 position, Vector2 size)
        {
            xMin = position.x;
            yMin = position.y;
            width = size.x;
            height = size.y;
        }

        public static Rect MinMaxRect(float xmin, float ymin, float xmax, float ymax)
        {
            return new Rect(xmin, ymin, xmax - xmin, ymax - ymin);
        }

        public Vector2 size
        {
            get { return new Vector2(width, height); }
            set
            {
                width = value.x;
                height = value.y;
            }
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "(x:{0:F2}, y:{1:F2}, width:{2:F2}, height:{3:F2})", xMin, yMin, width, height);
        }
    }
}
