/*
 * Keeps values in a circular doubly linked ring with a key-to-node dictionary, so lookup and
 * removal by key take constant time while iteration follows ring order. Nodes come from an
 * ObjectPool and go back to it on removal, after Release wipes them. The head's prev is the tail,
 * so AddFirst and AddLast both splice before the head and differ only in whether the head moves.
 */
using System.Collections.Generic;

namespace SelmeTix.Algorithm
{
    public class FastLink<TK, TV>
    {
        private readonly ObjectPool<LinkedNode> _nodePool;
        private readonly Dictionary<TK, LinkedNode> _nodeMap;

        private LinkedNode _head;
        private int _count;

        public FastLink()
        {
            _nodePool = new ObjectPool<LinkedNode>();
            _nodeMap = new Dictionary<TK, LinkedNode>();
        }

        public ILinkedNode<TV> First
        {
            get { return _head; }
        }

        public ILinkedNode<TV> Last
        {
            // In the ring the head's prev is the tail; an empty list has no head and gives null.
            get { return _head?.prev; }
        }

        public int Count
        {
            get { return _count; }
        }

        /// <summary>
        /// Setting list marks ownership, which is how Remove(ref) tells this list's handles from
        /// others.
        /// </summary>
        private LinkedNode TakeNode(TK key, ref TV value)
        {
            var node = _nodePool.Get();
            node.list = this;
            node.key = key;
            node.value = value;
            return node;
        }

        public ILinkedNode<TV> AddFirst(TK key, ref TV value)
        {
            var newNode = TakeNode(key, ref value);
            if (_head == null)
            {
                InsertEmpty(key, newNode);
            }
            else
            {
                InsertBefore(key, _head, newNode);
                _head = newNode;
            }

            return newNode;
        }

        public ILinkedNode<TV> AddLast(TK key, ref TV value)
        {
            var newNode = TakeNode(key, ref value);
            if (_head == null)
            {
                InsertEmpty(key, newNode);
            }
            else
            {
                // Splicing before the head puts the node right after the current tail, so it
                // becomes Last without moving _head.
                InsertBefore(key, _head, newNode);
            }

            return newNode;
        }

        private void InsertEmpty(TK key, LinkedNode newNode)
        {
            newNode.next = newNode;
            newNode.prev = newNode;
            _head = newNode;
            _nodeMap[key] = newNode;

            ++_count;
        }

        private void InsertBefore(TK key, LinkedNode node, LinkedNode newNode)
        {
            newNode.next = node;
            newNode.prev = node.prev;
            node.prev.next = newNode;
            node.prev = newNode;
            // The indexer replaces any earlier node stored under the same key.
            _nodeMap[key] = newNode;

            ++_count;
        }

        private void RemoveNode(LinkedNode node)
        {
            if (node.next == node)
            {
                _head = null;
            }
            else
            {
                node.next.prev = node.prev;
                node.prev.next = node.next;

                // Removing the head hands the role to its successor, e.g. ring A, B, C without A
                // starts at B.
                if (_head == node) _head = node.next;
            }

            _nodeMap.Remove(node.key);
            // The pool keeps the node, and Release then drops its links, key, value and list, so a
            // stale handle holds nothing and fails the ownership check in Remove(ref).
            _nodePool.Recycle(node);
            node.Release();

            --_count;
        }

        public void Remove(TK key)
        {
            if (!_nodeMap.TryGetValue(key, out var node)) return;

            RemoveNode(node);
        }

        public void Remove(ref ILinkedNode<TV> inode)
        {
            // Handles of other lists, released nodes (whose list is null) and other
            // implementations are ignored.
            if (!(inode is LinkedNode node) || node.list != this) return;

            RemoveNode(node);

            inode = null;
        }

        public ILinkedNode<TV> Get(TK key)
        {
            return _nodeMap.TryGetValue(key, out var node) ? node : null;
        }

        public void Clear()
        {
            var node = _head;
            // Next returns null at the end of the lap, so the loop visits each node once.
            while (node != null)
            {
                var current = node;
                // The successor is read before Release wipes current's links.
                node = node.Next as LinkedNode;
                _nodePool.Recycle(current);
                // As in RemoveNode: a node handed out before Clear no longer claims this list.
                current.Release();
            }

            _head = null;
            _count = 0;

            _nodeMap.Clear();
        }

        public Iterator GetIterator() => new Iterator(this);

        private class LinkedNode : ILinkedNode<TV>
        {
            public FastLink<TK, TV> list;
            public LinkedNode prev;
            public LinkedNode next;
            public TK key;
            public TV value;

            public LinkedNode()
            {
                key = default;
                value = default;
            }

            public ref TV Value
            {
                get { return ref value; }
            }

            public ILinkedNode<TV> Prev
            {
                get
                {
                    // The head has no predecessor, so a Last/Prev walk ends after the head.
                    if (prev == null || this == list._head) return null;
                    return prev;
                }
            }

            public ILinkedNode<TV> Next
            {
                get
                {
                    // Release nulls next, so a released node returns null before list is read; the
                    // tail returns null because its next is the head.
                    if (next == null || next == list._head) return null;
                    return next;
                }
            }

            public void Release()
            {
                list = null;
                prev = null;
                next = null;
                key = default;
                value = default;
            }
        }

        /// <summary>
        /// Allocation-free walker: a null _current means not started or finished, so MoveNext
        /// starts at the head and stops when the ring wraps back to it.
        /// </summary>
        public struct Iterator
        {
            private readonly FastLink<TK, TV> _link;
            private LinkedNode _current;

            public Iterator(FastLink<TK, TV> link)
            {
                _link = link;
                _current = null;
            }

            public TV Current
            {
                get { return _current == null ? default : _current.value; }
            }

            public bool MoveNext()
            {
                if (_current == null)
                {
                    _current = _link._head;
                    return _current != null;
                }

                var next = _current.next;
                // Wrapping to the head ends the walk, and so does a null next from a node released
                // mid-walk.
                _current = (next != null && next != _link._head) ? next : null;
                return _current != null;
            }
        }
    }
}
