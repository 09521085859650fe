/*
 * Builds a binary search tree by walking from the root to a free child slot. It rebalances by
 * listing the nodes in sorted order and relinking those same node objects around each range's
 * middle.
 */
using System;
using System.Collections.Generic;

namespace DataStructures {
	public class BinaryTreeNode<T> {
		public T Data;
		public BinaryTreeNode<T> Left;
		public BinaryTreeNode<T> Right;

		public BinaryTreeNode(T data) {
			Data = data;
		}
	}

	/// <summary>
	/// Binary search tree: smaller items go left, the rest right.
	/// </summary>
	public class BinaryTree<T> where T : IComparable<T> {
		public BinaryTreeNode<T> Root { get; private set; }

		public void Insert(T data) {
			var newNode = new BinaryTreeNode<T>(data);
			if (Root == null) {
				Root = newNode;
				return;
			}
			var node = Root;
			while (true) {
				// Only a strictly smaller item goes left, so a duplicate goes right of its equal.
				if (data.CompareTo(node.Data) < 0) {
					if (node.Left == null) {
						node.Left = newNode;
						return;
					}
					node = node.Left;
				}
				else {
					if (node.Right == null) {
						node.Right = newNode;
						return;
					}
					node = node.Right;
				}
			}
		}

		/// <summary>
		/// Rebuilds the tree from its items in order, each subtree rooted at its middle item.
		/// </summary>
		public void BalanceTree() {
			var nodes = new List<BinaryTreeNode<T>>();
			AddInOrder(Root, nodes);
			// On an empty tree the range is 0 to -1, so Build returns null and Root stays null.
			Root = Build(nodes, 0, nodes.Count - 1);
		}

		private static void AddInOrder(BinaryTreeNode<T> node, List<BinaryTreeNode<T>> nodes) {
			if (node == null) {
				return;
			}
			AddInOrder(node.Left, nodes);
			nodes.Add(node);
			AddInOrder(node.Right, nodes);
		}

		private static BinaryTreeNode<T> Build(List<BinaryTreeNode<T>> nodes, int first, int last) {
			if (first > last) {
				return null;
			}
			// With 5 nodes, index 2 becomes the root, and indexes 0 and 3 root the two halves.
			int middle = (first + last) / 2;
			var node = nodes[middle];
			node.Left = Build(nodes, first, middle - 1);
			node.Right = Build(nodes, middle + 1, last);
			return node;
		}
	}
}
