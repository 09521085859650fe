/*
 * Stores the owner of each path cell and raises OnCellOwned after every change, whether it comes
 * through the indexer or from Clean. Init sizes the store to the path's cell count; Clean makes
 * every cell neutral and so raises one event per cell.
 */
using System;
using Galtenor.Tools;
using UnityEngine;

namespace Galtenor.Metagames.Heroes {
	public class HeroesPathOwnageController : MonoBehaviour {

		public delegate void CellOwnedDelegate(int cellIndex, PathCellOwner owner);
		public event CellOwnedDelegate OnCellOwned;

		public PathCellOwner this[int index] {
			get {
				return owners[index];
			}

			set {
				SetOwner(index, value);
			}
		}

		private PathCellOwner[] owners;

        public void Init(HeroesController controller, HeroesPath path) {
			owners = owners.EnsureLength(path.NumCells, true);
		}

		/// <summary>
		/// For owners P, P, N, E, E the player range is 1 to 0 and the enemy range is 3 to 4. The
		/// method returns false when that side owns no cell and throws for Neutral.
		/// </summary>
		public bool GetOwnedRange(PathCellOwner owner, out int start, out int end) {
			switch (owner) {
				case PathCellOwner.Player:
					start = Array.LastIndexOf(owners, owner);
					end = 0;
					return start >= 0;

				case PathCellOwner.Enemy:
					start = Array.IndexOf(owners, owner);
					end = owners.Length - 1;
					return start >= 0;

				default:
					throw new ArgumentException("owner");
			}
		}

		public void Clean() {
			SetNeutral();
		}

		private void SetNeutral() {
			for (int i = 0; i < owners.Length; i++) {
				SetOwner(i, PathCellOwner.Neutral);
			}
		}

		private void SetOwner(int index, PathCellOwner value) {
			owners[index] = value;

			if (OnCellOwned != null) {
				OnCellOwned(index, value);
			}
		}

	}
}
