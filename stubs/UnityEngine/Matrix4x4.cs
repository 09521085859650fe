// Stand-in for UnityEngine.Matrix4x4 (Unity's 4x4 transform matrix, fields mRowColumn stored column by column): the members the game calls.
using System;

namespace UnityEngine
{
    public struct Matrix4x4
    {
        public float m00;
        public float m10;
        public float m20;
        public float m30;
        public float m01;
        public float m11;
        public float m21;
        public float m31;
        public float m02;
        public float m12;
        public float m22;
        public float m32;
        public float m03;
        public float m13;
        public float m23;
        public float m33;

        public static Matrix4x4 identity
        {
            get
            {
                Matrix4x4 m = new Matrix4x4();
                m.m00 = 1f;
                m.m11 = 1f;
                m.m22 = 1f;
                m.m33 = 1f;
                return m;
            }
        }

        public void SetColumn(int index, Vector4 column)
        {
            Set(0, index, column.x);
            Set(1, index, column.y);
            Set(2, index, column.z);
            Set(3, index, column.w);
        }

        // Scales, then rotates, then translates.
        public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s)
        {
            double[,] r = Quaternion.ToMatrix(q);
            float[] scale = { s.x, s.y, s.z };
            Matrix4x4 m = identity;
            for (int row = 0; row < 3; row++)
            {
                for (int column = 0; column < 3; column++)
                {
                    m.Set(row, column, (float)(r[row, column] * scale[column]));
                }
            }
            m.m03 = pos.x;
            m.m13 = pos.y;
            m.m23 = pos.z;
            return m;
        }

        public static Matrix4x4 operator *(Matrix4x4 lhs, Matrix4x4 rhs)
        {
            Matrix4x4 m = new Matrix4x4();
            for (int row = 0; row < 4; row++)
            {
                for (int column = 0; column < 4; column++)
                {
                    float sum = 0f;
                    for (int k = 0; k < 4; k++)
                    {
                        sum += lhs.Get(row, k) * rhs.Get(k, column);
                    }
                    m.Set(row, column, sum);
                }
            }
            return m;
        }

        private float Get(int row, int column)
        {
            switch (row + column * 4)
            {
                case 0: return m00;
                case 1: return m10;
                case 2: return m20;
                case 3: return m30;
                case 4: return m01;
                case 5: return m11;
                case 6: return m21;
                case 7: return m31;
                case 8: return m02;
                case 9: return m12;
                case 10: return m22;
                case 11: return m32;
                case 12: return m03;
                case 13: return m13;
                case 14: return m23;
                case 15: return m33;
                default: throw new IndexOutOfRangeException("Invalid matrix index!");
            }
        }

        private void Set(int row, int column, float value)
        {
            switch (row + column * 4)
            {
                case 0: m00 = value; break;
                case 1: m10 = value; break;
                case 2: m20 = value; break;
                case 3: m30 = value; break;
                case 4: m01 = value; break;
                case 5: m11 = value; break;
                case 6: m21 = value; break;
                case 7: m31 = value; break;
                case 8: m02 = value; break;
                case 9: m12 = value; break;
                case 10: m22 = value; break;
                case 11: m32 = value; break;
                case 12: m03 = value; break;
                case 13: m13 = value; break;
                case 14: m23 = value; break;
                case 15: m33 = value; break;
                default: throw new IndexOutOfRangeException("Invalid matrix index!");
            }
        }
    }
}
