/*
 * Maps each CubeSide to a Unity unit direction, and defines CubeItem, the per-cell value of a
 * CubicArray, which pairs a state with an integer counter.
 */
using UnityEngine;

namespace Galtenor.Metagames.Heroes.CogTasks.GolemSoul
{
    public static class CubesData
    {
        /// <summary>
        /// GetSideVector indexes this array by the numeric value of CubeSide, so the order must
        /// follow that enum: left, right, down, up, back, forward.
        /// </summary>
        static readonly Vector3[] s_SideVectors = new Vector3[] {
            Vector3.left,
            Vector3.right,
            Vector3.down,
            Vector3.up,
            Vector3.back,
            Vector3.forward,
        };
        public static Vector3[] SideVectors { get { return s_SideVectors; } }

        public static Vector3 GetSideVector(CubeSide side)
        {   
            return s_SideVectors[(int)side];
        }
    }

    public struct CubeItem
    {
        public CubeState state;
        public int num;

        public CubeItem(CubeState state, int num)
        {
            this.state = state;
            this.num = num;
        }
    }
}
