/*
 * Searches arrangements of a jagged array of rows for the highest count of equal elements at the
 * same column in neighbouring rows. Permute rotates each row through all of its positions, and for
 * every combination of rotations tries every ordering of the rows, scoring each one; then it
 * passes the best score and the number of arrangements tried to Complete. The array is changed in
 * place but ends in its starting order. PermuteAsync runs the same search on a background thread,
 * which also raises Complete.
 */
using System;
using System.Threading;

namespace Galtenor.Tools
{
	public class Permutations<T>
	{

		int maxMatches;
		int permutes;

		public event Action<int, int> Complete;

		public int MaxMatches {
			get { return maxMatches; }
		}

		public int Permutes {
			get { return permutes; }
		}

		public void PermuteAsync( T [][] array ) {
			Thread permuter = Threading.CreateThread( () => {
				Permute( array );
			});
			permuter.IsBackground = true;
			permuter.Start();
		}

		public void Permute( T [][] array ) {
			// Resets the counters so that each run starts fresh; afterwards permutes equals the
			// product of the row lengths times the factorial of the row count.
			maxMatches = permutes = 0;
			Permute( array, 0, array.Length - 1 );
			if (Complete != null)
				Complete (maxMatches, permutes);
		}

		/// <summary>
		/// Each row is rotated once per pass, ringSize times in all, so it is back in its starting
		/// order when the loop ends.
		/// </summary>
		private void Permute( T[][] array, int depth, int length ) {
			int ringSize = array[ depth ].Length;
			for( int r = 0; r < ringSize; r++ ) {
				RotateRing( array, depth, 1 );
				if( depth < length )
					Permute( array, depth + 1, length );
				else
					SwapArray( array );
			}
		}
			
		private void SwapArray( T [][] array ) {
			SwapArray( array, 0, array.Length - 1 );
		}

		/// <summary>
		/// Each row in depth..length is swapped into place, the rest are permuted recursively, then
		/// the swap is undone; 3 rows yield 6 orderings.
		/// </summary>
		private void SwapArray( T[][] array, int depth, int length ) {
			if( depth != length ) {
				for( int i = depth; i <= length; i++ )
				{
					SwapRings(array, depth, i);
					SwapArray(array, depth + 1, length);
					SwapRings(array, depth, i);
				}
			}
			else
				PermuteComplete( array );
		}

		private void PermuteComplete( T [][] array ) {
			int matches = GetTotalMatches( array );
			if (matches > maxMatches)
				maxMatches = matches;
			permutes++;
		}

		/// <summary>
		/// The column count comes from row 0; for example, rows {1,2},{1,3},{1,3} score 2 in column
		/// 0 and 1 in column 1, for a total of 3.
		/// </summary>
		private int GetTotalMatches( T [][] array ) {
			int total = 0;
			int matches = 0;
			int depths = array.Length;
			int ringSize = array[ 0 ].Length;
			for( int i = 0; i < ringSize; i++ ) {
				matches = 0;
				for( int d = 0; d < depths; d++ ) {
					if (d != depths - 1 && array[d][i].Equals (array[ d + 1 ][ i ]))
						matches++;
				}
				total += matches;
			}
			return total;
		}

		public static void SwapRings( T [][] array, int index1, int index2 ) {
			if ( ( index1 < 0 ) || ( index2 < 0 ) || ( index1 >= array.Length ) || ( index2 >= array.Length ) || ( index1 == index2 ) )
				return;
			T[] buffer = array[ index1 ];
			array[ index1 ] = array[ index2 ];
			array[ index2 ] = buffer;
		}

		/// <summary>
		/// A direction of zero or more shifts the row right with wraparound, so {a,b,c} becomes
		/// {c,a,b}; a negative direction shifts it left.
		/// </summary>
		public static void RotateRing( T [][] array, int index, int direction = 1 ) {
			if ( ( index < 0 ) || ( index >= array.Length ) )
				return;
			T[] buffer = array[ index ];
			int last = buffer.Length - 1;
			if ( direction < 0 ) {
				T first = buffer[ 0 ];
				Array.Copy( buffer, 1, buffer, 0, last );
				buffer[ last ] = first;
			} else {
				T last_buffer = buffer[ last ];
				Array.Copy( buffer, 0, buffer, 1, last );
				buffer[ 0 ] = last_buffer;
			}
		}
	}
}
