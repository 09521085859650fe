/*
 * One cell of a HeroesPath, filled in by HeroesPath.Init. Points compare by their start distance,
 * which orders them in the path's search tree; prev and next link the neighbouring cells.
 */
using System;
using UnityEngine;

namespace Galtenor.Metagames.Heroes {

    public class HeroesPathPoint : IComparable<HeroesPathPoint> {

        public int index;
        public float length;
        public float distance;
        public Vector3 sourcePosition;
        public Vector3 destPosition;
        public Vector3 midPosition;
        public Vector3 direction;
        public float lerpDistance;
        public Quaternion rotation;
        public Quaternion backRotation;
        public HeroesPathPoint prev, next;

        int IComparable<HeroesPathPoint>.CompareTo(HeroesPathPoint other) {
            return distance.CompareTo(other.distance);
        }
    }
}
