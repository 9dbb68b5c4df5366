// Stand-in for the host SDK's tree of items: a tree is a collection whose items are kept in tree
// order (each item before its children, children in the order they were added).
using System;
using System.Collections;
using System.Collections.Generic;

namespace WB.Library
{
	public interface INode
	{
		/// <summary>The node of an item among this node's descendants, or null.</summary>
		INode this[object item] { get; }
		INode AddChild(object item);
		/// <summary>The depth: 0 for the tree's top nodes, 1 for their children, ...</summary>
		int Level { get; }
	}

	/// <summary>A tree; it is an ICollection of its items in tree order.</summary>
	public interface ITree
	{
		INode AddChild(object item);
	}

	public static class NodeTree
	{
		public static ITree NewTree(Type itemType) { return new Tree(); }

		private class Node : INode
		{
			public object Value;
			public readonly List<Node> Children = new List<Node>();
			private readonly int level;

			public Node(object item, int level)
			{
				Value = item;
				this.level = level;
			}

			public int Level { get { return level; } }

			public INode this[object item]
			{
				get
				{
					foreach (Node child in Children)
					{
						if (Equals(child.Value, item)) return child;
						INode found = child[item];
						if (found != null) return found;
					}
					return null;
				}
			}

			public INode AddChild(object item)
			{
				Node node = new Node(item, level + 1);
				Children.Add(node);
				return node;
			}

			public void Walk(List<object> items)
			{
				items.Add(Value);
				foreach (Node child in Children) child.Walk(items);
			}
		}

		private class Tree : ITree, ICollection
		{
			private readonly List<Node> top = new List<Node>();

			public INode AddChild(object item)
			{
				Node node = new Node(item, 0);
				top.Add(node);
				return node;
			}

			private List<object> Items()
			{
				List<object> items = new List<object>();
				foreach (Node node in top) node.Walk(items);
				return items;
			}

			public int Count { get { return Items().Count; } }
			public bool IsSynchronized { get { return false; } }
			public object SyncRoot { get { return this; } }
			public void CopyTo(Array array, int index) { ((ICollection)Items()).CopyTo(array, index); }
			public IEnumerator GetEnumerator() { return Items().GetEnumerator(); }
		}
	}
}
