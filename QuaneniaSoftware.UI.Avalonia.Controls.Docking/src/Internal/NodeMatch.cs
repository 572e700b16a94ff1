using System;

namespace QuaneniaSoftware.Internal
{
	/// <summary>
	/// Represents a search result for tree node search methods.
	/// </summary>
	/// <typeparam name="T">The type of the node searched for.</typeparam>
	internal class NodeMatch<T>
		where T : class, DockNode
	{
		// Fields
		private readonly int depth;
		/// <summary>
		/// Node and parent are never null, as the constructor enforces, so callers can use them
		/// without checks.
		/// </summary>
		private readonly T node;
		private readonly DockNode parentNode;

		/// <summary>
		/// Initializes a new instance of the <see cref="NodeMatch{T}" /> class.
		/// </summary>
		/// <param name="depth">The depth of the node.</param>
		/// <param name="parentNode">The parent node.</param>
		/// <param name="node">The desired node.</param>
		public NodeMatch(int depth, DockNode parentNode, T node)
		{
			// Depth is stored as given and not validated; searches start at 1 for the root's
			// direct children.
			this.depth = depth;
			this.parentNode = parentNode ?? throw new ArgumentNullException(nameof(parentNode));
			this.node = node ?? throw new ArgumentNullException(nameof(node));
		}

		/// <summary>
		/// Gets the depth of the node.
		/// </summary>
		/// <returns>
		/// The depth of the node.
		/// </returns>
		public int GetDepth()
		{
			return depth;
		}

		/// <summary>
		/// Gets the desired node.
		/// </summary>
		/// <returns>
		/// The desired node.
		/// </returns>
		public T GetNode()
		{
			return node;
		}

		/// <summary>
		/// Gets the parent node.
		/// </summary>
		/// <returns>
		/// The parent node.
		/// </returns>
		public DockNode GetParentNode()
		{
			return parentNode;
		}
	}
}
