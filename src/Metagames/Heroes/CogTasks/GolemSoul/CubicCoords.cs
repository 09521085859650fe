using System;
using System.Collections.Generic;
using System.Linq;
#if UNITY
using UnityEngine;
#endif
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using J = Newtonsoft.Json.JsonPropertyAttribute;
using P = Newtonsoft.Json.JsonIgnoreAttribute;

namespace Galtenor.Metagames.Heroes.CogTasks.GolemSoul {

	

	[Serializable] 
	public struct CubicCoords : IEquatable< CubicCoords > {
		public int i, j, k;
		public CubicCoords(int all = 0) { i = j = k = all; }
		public CubicCoords(int i, int j, int k) { this.i = i; this.j = j; this.k = k; }
		bool IEquatable< CubicCoords >.Equals(CubicCoords other) {
			return i == other.i  &&  j == other.j  &&  k == other.k;
		}

		public int x { get {return i;} }
		public int y { get {return j;} }
		public int z { get {return k;} }

		public void Set< T >(T[,,] arry, T val) { 
			arry[i, j, k] = val; 
		}
		public T Get< T >(T[,,] arry) { 
			return arry[i, j, k]; 
		}

		public bool InRange< T >(T[,,] arry) {
			if(i < 0  || i >= arry.GetLength(0))
				return false;
			if(j < 0  || j >= arry.GetLength(1))
				return false;
			if(k < 0  || k >= arry.GetLength(2))
				return false;
			return true;
		}
		public bool InRange(int size) {
			if(i < 0  || i >= size)
				return false;
			if(j < 0  || j >= size)
				return false;
			if(k < 0  || k >= size)
				return false;
			return true;
		}

		public int DistanceFromSide(CubeSide side, int size) {
			switch(side) {
			case CubeSide.Left: 	return i;
			case CubeSide.Right: 	return (size - 1) - i;
			case CubeSide.Bottom: 	return j;
			case CubeSide.Top: 		return (size - 1) - j;
			case CubeSide.Back: 	return k;
			case CubeSide.Forward: 	return (size - 1) - k;
			}
			throw new ArgumentException("side");
		}
		public int OutstandingDistance(CubeSide side, CubicCoords another) {
			switch(side) {
			case CubeSide.Left: 	return another.i - i;
			case CubeSide.Right: 	return i - another.i;
			case CubeSide.Bottom: 	return another.j - j;
			case CubeSide.Top: 		return j - another.j;
			case CubeSide.Back: 	return another.k - k;
			case CubeSide.Forward: 	return k - another.k;
			}
			throw new ArgumentException("side");
		}
		public int OutstandingDistance(CubeSide side, int another) {
			switch(side) {
			case CubeSide.Left: 	return another - i;
			case CubeSide.Right: 	return i - another;
			case CubeSide.Bottom: 	return another - j;
			case CubeSide.Top: 		return j - another;
			case CubeSide.Back: 	return another - k;
			case CubeSide.Forward: 	return k - another;
			}
			throw new ArgumentException("side");
		}

		public bool    IsInvalid 	{ get{ return i == -1 && j == -1 && k == -1; } }
		public static CubicCoords Invalid { get{ return new CubicCoords(-1);  }}

		public void AllMin(CubicCoords c)	{
			i = Math.Min(i, c.i);
			j = Math.Min(j, c.j);
			k = Math.Min(k, c.k);
		}
		public void AllMax(CubicCoords c)	{
			i = Math.Max(i, c.i);
			j = Math.Max(j, c.j);
			k = Math.Max(k, c.k);
		}
		public static CubicCoords SizeOfBounds(CubicCoords c1, CubicCoords c2) {
			return new CubicCoords(
				Math.Abs(c1.i - c2.i) + 1,
				Math.Abs(c1.j - c2.j) + 1,
				Math.Abs(c1.k - c2.k) + 1
			);
		}

		public static bool CoordInList(CubicCoords c, IList<CubicCoords> list, int di = 0, int dj = 0, int dk = 0, int listCount = -1) {
			c.i += di; c.j += dj; c.k += dk;
			if(listCount < 0)
				listCount = list.Count;
			for(int n = 0; n < listCount; n ++) {
				CubicCoords c2 = list[n];
				if(c == c2)
					return true;
			}
			return false;
		}
		#region override object
		public override bool Equals(object obj) 	
			{ if(obj is CubicCoords) return this == (CubicCoords) obj;  return false; }
		public override int GetHashCode () 			{ return ((i & 0x3FF) << 20) | ((j & 0x3FF) << 10) | (k & 0x3FF); }
		public override string ToString () 			{ return string.Format ("[CubicCoords: i={0}, j={1}, k={2}]", i, j, k); }
		#endregion override object

		#region op
		public static CubicCoords operator+(CubicCoords c1, CubicCoords c2)	{ return new CubicCoords(c1.i + c2.i, c1.j + c2.j, c1.k + c2.k); }
		public static bool operator==(CubicCoords c1, CubicCoords c2)	 	{ return c1.i == c2.i  &&  c1.j == c2.j  &&  c1.k == c2.k;  }
		public static bool operator!=(CubicCoords c1, CubicCoords c2)	 	{ return c1.i != c2.i  ||  c1.j != c2.j  ||  c1.k != c2.k;  }
		#endregion op

	}

	
}
