/*
 * Doubly linked node whose Value is a ref, which allows in-place edits of the stored item.
 */
namespace SelmeTix.Algorithm {
    public interface ILinkedNode<T> {
        ILinkedNode<T> Prev { get; }
        ILinkedNode<T> Next { get; }
        ref T Value { get; }
    }
}
