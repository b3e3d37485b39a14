using System.Collections.Generic;

namespace ERODS.Util
{
    /// <summary>
    /// Provides an interface used to allow LINQ-type functionality over a tree.
    /// </summary>
    /// <typeparam name="T">A generic value representing valid node types.</typeparam>
    public interface ILinqTree<T>
    {
        /// <summary>
        /// Yields all child nodes of an instance of ILinqTree.
        /// </summary>
        IEnumerable<T> Children();

        /// <summary>
        /// Gets the parent node of an instance of ILinqTree.
        /// </summary>
        T Parent { get; }
    }
}
