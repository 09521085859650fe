/*
 * Builds a vector with the same value on all three axes.
 */
using UnityEngine;

public static class Vec3
{
    public static Vector3 UniformScale(float scale)
    {
        return new Vector3(scale, scale, scale);
    }
}
