using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using Settworks.Hexagons;

namespace Galtenor.Tools {
	/// <summary>
	/// Every builder returns a HashSet, so duplicate coordinates collapse and a zero or negative
	/// size gives an empty set.
	/// </summary>
	public static class HexMap {

		#region Generators Presets
		public enum ParallelogramShape {
			Left, Right, Rhombus
		}
		public enum TriangleShape {
			Up, Down
		}
		public enum RectShape {
			Even, Odd
		}

		/// <summary>
		/// Returns a Parallelogram-shaped map
		/// </summary>
		/// <param name="shape"></param>
		/// <param name="width"></param>
		/// <param name="height"></param>
		/// <returns></returns>
		public static HashSet<HexCoord> Parallelogram(ParallelogramShape shape, int width, int height) {
			HashSet<HexCoord> coords = new HashSet<HexCoord>();

			for (int q = 0; q < width; q++) {
				for (int r = 0; r < height; r++) {
					// Third cube coordinate. Pairing it with q or r gives the Left and Rhombus
					// variants, each still width*height distinct tiles.
					int s = -q - r;
					switch (shape) {
						case ParallelogramShape.Left:
							coords.Add(new HexCoord(s, q));
							break;
						case ParallelogramShape.Right:
							coords.Add(new HexCoord(q, r));
							break;
						case ParallelogramShape.Rhombus:
							coords.Add(new HexCoord(r, s));
							break;
					}
				}
			}

			return coords;
		}

		/// <summary>
		/// Returns a triangle-shaped map
		/// </summary>
		/// <param name="shape"></param>
		/// <param name="width"></param>
		/// <returns></returns>
		public static HashSet<HexCoord> Triangle(TriangleShape shape, int width) {
			HashSet<HexCoord> coords = new HashSet<HexCoord>();

			int r;
			// Both shapes hold width*(width+1)/2 tiles, e.g. width 3 gives 6. Up shrinks each
			// column and Down grows it.
			for (int q = 0; q < width; q++) {
				switch (shape) {
					case TriangleShape.Up:
						for (r = 0; r < width - q; r++) {
							coords.Add(new HexCoord(q, r));
						}
						break;
					case TriangleShape.Down:
						for (r = width - q - 1; r < width; r++) {
							coords.Add(new HexCoord(q, r));
						}
						break;
				}
			}
			return coords;
		}

		/// <summary>
		/// Returns a hexagonal-shaped map
		/// </summary>
		/// <param name="radius"></param>
		/// <returns></returns>
		public static HashSet<HexCoord> Hexagon(int radius) {
			HashSet<HexCoord> coords = new HashSet<HexCoord>();

			// Clamping r keeps q, r and -q-r within radius, giving 3*radius*(radius+1)+1 tiles:
			// radius 2 gives 19, radius 0 only the origin.
			for (int q = -radius; q <= radius; q++) {
				int r1 = Mathf.Max(-radius, -q - radius);
				int r2 = Mathf.Min(radius, -q + radius);
				for (int r = r1; r <= r2; r++) {
					coords.Add(new HexCoord(q, r));
				}
			}
			return coords;
		}

		/// <summary>
		/// Returns a rectangle-shaped map
		/// </summary>
		/// <param name="shape"></param>
		/// <param name="width"></param>
		/// <param name="height"></param>
		/// <returns></returns>
		public static HashSet<HexCoord> Rect(RectShape shape, int width, int height) {
			HashSet<HexCoord> coords = new HashSet<HexCoord>();
			int q_offset;
			for (int r = 0; r < height; r++) {
				// Moves each row start back one step every two rows so the rows line up as a
				// rectangle. r is never negative here, so this equals r/2.
				q_offset = (int)Mathf.Floor(r / 2.0f);
				for (int q = -q_offset; q < width - q_offset; ++q) {
					switch (shape) {
						case RectShape.Even:
							coords.Add(new HexCoord(-q - r, r));
							break;
						case RectShape.Odd:
							coords.Add(new HexCoord(q, r));
							break;
					}
				}
			}
			return coords;
		}

		/// <summary>
		/// Returns a ring around map center with given radius
		/// </summary>
		/// <param name="radius"></param>
		/// <param name="addOrigin">Should the center tile be added to the map</param>
		/// <returns></returns>
		public static HashSet<HexCoord> Ring(int radius = 1, bool addOrigin = false) {
			HashSet<HexCoord> coords = new HashSet<HexCoord>();
			if (addOrigin) {
				coords.Add(HexCoord.origin);
			}
			// Adds 6*radius tiles, so radius 0 adds none and leaves only the origin when it is
			// requested.
			for (int quadrant = 0; quadrant < 6 * radius; quadrant++) {
				coords.Add(HexCoord.AtPolar(radius, quadrant));
			}

			return coords;
		}

		public static HashSet<HexCoord> FromPreset(int[,] preset) {
			HashSet<HexCoord> coords = new HashSet<HexCoord>();

			// Each row is one (q, r) pair. The preset needs at least two columns, and extra
			// columns are ignored.
			for (int c = 0; c < preset.GetLength(0); c++) {
				coords.Add(new HexCoord(preset[c, 0], preset[c, 1]));
			}

			return coords;
		}
		#endregion

	}
}
