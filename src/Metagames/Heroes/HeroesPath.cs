/*
 * Turns the editor-placed points of a track into path cells and maps a distance along the path to
 * a world position, a facing and a cell index. Init must run before GetTransform or GetPoint. It
 * sizes the per-cell arrays to NumCells and builds one HeroesPathPoint per segment, linked through
 * prev and next. Each point is stored both in an array and in a binary tree keyed on distance, and
 * each cell gets a box collider that forwards clicks to the track button. Path distance is
 * measured in uniformLength steps per cell, not in world units. Occupation counts let the caller
 * see how many heroes stand on each cell.
 */
using System;
using System.Linq;
using URandom = UnityEngine.Random;
using UnityEngine;

using DataStructures;
using Galtenor.Tools;
using Galtenor.UI;

namespace Galtenor.Metagames.Heroes {
	/// <summary>
	/// This script is put on the path track object.
	/// 
	/// All positions of cells are pre-defined and are set to this script instnace
	/// within the editor.
	/// 
	/// </summary>
	public class HeroesPath : MonoBehaviour {

		[Header("Points")]
		public Transform[] points;
        /// <summary>
        /// Every cell counts as this many distance units, whatever its world length is. With 5
        /// points there are 4 cells and a total length of 10.
        /// </summary>
        public float uniformLength = 2.5f;
		public float totalLength;
		[Tooltip("Auto-generated")]
		public float realLength;

		[Header("References")]
		public HeroesPathHighlighter highlighter;
		public HeroesPathOwnageController ownage;
		public Transform[] caveLootPositions;

		[Header("Props")]
		public float lerpDistance = 1f;
		[Tooltip("Distance from hero to the edge of his last path section where the cave looting is performed")]
		public float caveLootingDistance = 0.2f;
        public float cellWidth = 1f;
        public float cellAddLength = 0.4f;

		[Header("Occupations")]
		// first item is cell#0, second is cell#1
		public int[] occupations;
		public HeroesLoot[] loots;
		public HeroesLoot[] caveLoots;
        private BinaryTree<HeroesPathPoint> pointsTree;
        private HeroesPathPoint[] pointsArray;
        private int pathIndex;

		/// <summary>
		/// There is one cell between each pair of neighbouring points, so 5 points make 4 cells.
		/// </summary>
		public int NumCells {
			get {
				return points.Length - 1;
			}
		}

        public int PathIndex {
            get {
                return this.pathIndex;
            }
        }

        public void Init(HeroesController controller, HeroesTrackController trackController, int pathIndex, SimpleButton trackButton) {
            this.pathIndex = pathIndex;

            ownage.Init(controller, this);
			highlighter.Init(this, trackButton);

			occupations = occupations.EnsureLength(NumCells, true);
			loots = loots.EnsureLength(NumCells, true);
			caveLoots = caveLoots.EnsureLength(2, true);
            pointsArray = pointsArray.EnsureLength(NumCells, true);

			CalcTotalLength();

			pointsTree = new BinaryTree<HeroesPathPoint>();

			float currentDistance = 0f;
            HeroesPathPoint prevPp = null;
			for (int i = 0; i < points.Length - 1; i++) {
				Vector3 sourcePos = points[i].position;
				Vector3 destPos = points[i + 1].position;

                // A cell's distance length is uniformLength, while its position moves along the
                // world-space direction vector. So cell i starts at i times uniformLength no
                // matter how far apart its points are.
                float thisLength = uniformLength;
				HeroesPathPoint pp = new HeroesPathPoint {
					index = i,
					sourcePosition = sourcePos,
					destPosition = destPos,
					midPosition = 0.5f * (sourcePos + destPos),
					direction = destPos - sourcePos,
					length = thisLength,
					distance = currentDistance
				};

				pp.rotation = Quaternion.LookRotation(pp.direction, Vector3.up);
				pp.backRotation = Quaternion.LookRotation(-pp.direction, Vector3.up);
				// This is the distance into the cell where the player-side rotation starts to
				// blend. With a length of 2.5 and a lerpDistance of 1, blending starts at 1.5.
				pp.lerpDistance = pp.length - lerpDistance;

				currentDistance += thisLength;

                CreateCollider(trackController, pp);

				// Points are inserted in ascending distance order. The tree is balanced once,
				// after the loop, before SearchPath can use it.
				pointsTree.Insert(pp);
                if (prevPp != null) {
                    prevPp.next = pp;
                }
                pp.prev = prevPp;
                prevPp = pp;

                pointsArray[i] = pp;
            }

			pointsTree.BalanceTree();
		}

        private void CreateCollider(HeroesTrackController trackController, HeroesPathPoint pp) {
            var colGo = new GameObject("CellCollider");
            var colTr = colGo.transform;
            colTr.SetParent(trackController.trackButton.transform, false);
            colTr.position = pp.midPosition;
            colTr.forward = pp.direction;
            var c = colGo.AddComponent<BoxCollider>();
            // The box runs along the segment and is cellAddLength longer than it. With the default
            // 0.4 it reaches 0.2 past each end, so a 2-unit segment gets a 2.4-deep box that is
            // cellWidth wide and 0.1 high.
            float z = cellAddLength + Vector3.Distance(pp.sourcePosition, pp.destPosition);
            c.size = new Vector3(cellWidth, 0.1f, z);
            // The handler forwards cursor events to the track button. Registering it as a
            // sub-button lets the button's IsInteractable turn this collider on and off.
            var btn = colGo.AddComponent<RedirectingCursorHandler>();
            btn.handler = trackController.trackButton;
            trackController.trackButton.AddSubButton(btn, c);
        }

		/// <summary>
		/// Zeroes the per-cell data but keeps the array lengths, so loot slots become null and all
		/// counts go back to 0.
		/// </summary>
		public void Clean() {
			Array.Clear(occupations, 0, occupations.Length);
			Array.Clear(loots, 0, loots.Length);
			Array.Clear(caveLoots, 0, caveLoots.Length);

			ownage.Clean();
		}

		/// <summary>
		/// Moves one hero's count from one cell to another. A negative index means off the path, so
		/// ReOccupy(-1, 0) places a hero on cell 0. Passing the same index twice throws.
		/// </summary>
		public void ReOccupy(int prevCellIndex, int newCellIndex) {
			if (prevCellIndex == newCellIndex) {
				throw new InvalidOperationException();
			}

			if (prevCellIndex >= 0) {
				occupations[prevCellIndex]--;
			}

			if (newCellIndex >= 0) {
				occupations[newCellIndex]++;
			}
		}

		public bool IsOccupied(int cellIndex) {
			return occupations[cellIndex] > 0;
		}

        public HeroesPathPoint GetPoint(int index) {
            return pointsArray[index];
        }

		/// <summary>
		/// Returns false when the distance lies before the first cell or beyond the last one. The
		/// position is still clamped onto the end segment.
		/// </summary>
		public bool GetTransform(float distance, HeroSide side, out Vector3 position, out Quaternion rotation, out int cellIndex) {
			HeroesPathPoint pp = SearchPath(distance);
			if (pp == null) {
				throw new Exception("can't find point by distance = " + distance);
			}

			// For example, with a uniformLength of 2.5 a distance of 6 finds the cell starting at
			// 5. That gives a delta of 1 and a progress of 0.4, so the position is the source plus
			// 0.4 times the direction.
			float deltaPathDistance = distance - pp.distance;
			float progress = deltaPathDistance / pp.length;

			position = pp.sourcePosition + pp.direction * Mathf.Clamp01(progress);
			cellIndex = pp.index;

			// to a human player oriented to positive device Z direction
			if (side == HeroSide.Player) {
				// The player faces forward and blends toward the next cell's rotation near the end
				// of the cell. With pp.lerpDistance 1.5 and lerpDistance 1, a delta of 2 gives a
				// blend of 0.5.
				if (deltaPathDistance >= pp.lerpDistance && pp.next != null) {
					// doing slep..
					float lerpProgress = (deltaPathDistance - pp.lerpDistance) / lerpDistance;

					Quaternion prevRotation = pp.rotation;
					Quaternion nextRotation = pp.next.rotation;

					rotation = Quaternion.Slerp(prevRotation, nextRotation, Mathf.Clamp01(lerpProgress));
				}
				else {
					rotation = pp.rotation;
				}

			}
			// for an enemy oriented to negative device Z direction
			else if (side == HeroSide.Enemy) {
				// The enemy moves the other way, so it blends near the start of the cell, toward
				// the previous cell's back rotation. A delta of 0.25 with a lerpDistance of 1
				// gives 0.75.
				if (deltaPathDistance <= lerpDistance && pp.prev != null) {
					float lerpProgress = 1f - (deltaPathDistance / lerpDistance);

					Quaternion backRotation = pp.backRotation;
					Quaternion nextBackRotation = pp.prev.backRotation;

					rotation = Quaternion.Slerp(backRotation, nextBackRotation, Mathf.Clamp01(lerpProgress));
				}
				else {
					rotation = pp.backRotation;
				}
			}
			else {
				throw new Exception();
			}

			// && binds tighter than ||, so this is false only past the end of the last cell or
			// before the start of the first.
			if (pp.next == null && progress > 1f || pp.prev == null && progress < 0f) {
				return false;
			}
			else {
				return true;
			}
		}

		/// <summary>
		/// Descends the tree like a normal search and keeps the visited node with the smallest
		/// positive gap below the distance, that is, the cell containing it. An exact match returns
		/// at once. For example, with starts at 0, 2.5, 5 and 7.5, a query of 6 returns the cell at
		/// 5.
		/// </summary>
		private HeroesPathPoint SearchPath(float distance) {
			var node = pointsTree.Root;
			BinaryTreeNode<HeroesPathPoint> closest = null;
			float closestDistance = -1;
			while (node != null) {
				var deltaDist = distance - node.Data.distance;
				if (closestDistance < 0 || deltaDist > 0 && deltaDist < closestDistance) {
					closestDistance = deltaDist;
					closest = node;
				}

				if (distance.CompareTo(node.Data.distance) == 0) {
					return node.Data;
				}
				else if (distance.CompareTo(node.Data.distance) < 0) {
					node = node.Left;
				}
				else if (distance.CompareTo(node.Data.distance) > 0) {
					node = node.Right;
				}
			}
			return closest.Data;
		}

		/// <summary>
		/// With fewer than two points there are no cells, and totalLength keeps its previous value.
		/// </summary>
		private void CalcTotalLength() {
			if (points != null && points.Length > 1) {
				totalLength = uniformLength * (points.Length - 1);
			}
		}

		/// <summary>
		/// Editor-only: recomputes the world length of the track whenever an inspector value
		/// changes.
		/// </summary>
		private void OnValidate() {
			if (points != null && points.Length > 1) {
				realLength = 0f;
				for (int i = 0; i < points.Length - 1; i++) {
					Vector3 sourcePos = points[i].position;
					Vector3 destPos = points[i+1].position;
					float segmentDist = Vector3.Distance(sourcePos, destPos);
					realLength += segmentDist;
				}
			}
		}

		/// <summary>
		/// Draws each segment in yellow while the object is selected in the editor.
		/// </summary>
		private void OnDrawGizmosSelected() {
			if (points != null && points.Length > 1) {
				Gizmos.color = Color.yellow;
				for (int i = 0; i < points.Length - 1; i++) {
					Vector3 sourcePos = points[i].position;
					Vector3 destPos = points[i+1].position;
					Gizmos.DrawLine(sourcePos, destPos);
				}
			}
		}
		
	}

}
