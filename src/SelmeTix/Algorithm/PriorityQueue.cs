/*
 * Binary min-heap stored in an array of pooled nodes, where the comparison delegate sets the order
 * and the value that compares lowest sits at index 0. Push appends a node at the end and floats it
 * up, doubling the array when it is full. Pop takes the root, recycles its node, moves the last
 * node to the root and sinks it. Peak returns a reference to the root value so it can be read or
 * edited in place.
 */
using System;

namespace SelmeTix.Algorithm
{
    /// <summary>
    /// 优先级队列
    /// </summary>
    public class PriorityQueue<T>
    {
        private const int StartSize = 4;
        private Node<T>[] _heap;
        private int _heapSize;
        /// <summary>
        /// Index of the last used slot, -1 when empty. Count is this value plus one.
        /// </summary>
        private int _heapIndex;
        private readonly Comparison<T> _comparison;
        private readonly ObjectPool<Node<T>> _nodePool;

        public PriorityQueue(int initSize, Comparison<T> comparison)
        {
            if (initSize < StartSize)
            {
                initSize = StartSize;
            }

            _comparison = comparison;
            _nodePool = new ObjectPool<Node<T>>();
            _heap = new Node<T>[initSize];
            _heapSize = initSize;
            _heapIndex = -1;
        }

        public PriorityQueue(Comparison<T> comparison)
            : this(StartSize, comparison)
        {
        }

        /// <summary>
        /// 元素个数
        /// </summary>
        public int Count
        {
            get { return _heapIndex + 1; }
        }

        /// <summary>
        /// 清空队列
        /// </summary>
        public void Clear()
        {
            // Only the index is reset. The old nodes are not returned to the pool, and later
            // pushes overwrite their slots with fresh nodes.
            _heapIndex = -1;
        }

        /// <summary>
        /// 入队
        /// </summary>
        public void Push(T value)
        {
            _heapIndex++;
            // The array doubles on overflow: the fifth push into the default size 4 grows it to 8.
            if (_heapIndex >= _heapSize)
            {
                ExtendsHeap();
            }

            var node = _nodePool.Get();
            node.Value = value;
            _heap[_heapIndex] = node;
            FloatNode(_heapIndex);
        }

        private void FloatNode(int index)
        {
            // Walks every ancestor of the new slot up to the root, comparing each parent with both
            // of its children and swapping it with any child that orders before it. For index 4
            // the parents are 1 and then 0, and (0 - 1) >> 1 is -1, which ends the loop.
            for (var parent = (index - 1) >> 1; parent >= 0; parent = (parent - 1) >> 1)
            {
                var left = (parent << 1) + 1;
                if (_comparison(ref _heap[parent].Value, ref _heap[left].Value) > 0)
                {
                    SwapHeap(parent, left);
                }

                var right = left + 1;
                if (right <= index)
                {
                    if (_comparison(ref _heap[parent].Value, ref _heap[right].Value) > 0)
                    {
                        SwapHeap(parent, right);
                    }
                }
            }
        }

        /// <summary>
        /// 出队
        /// </summary>
        public T Pop()
        {
            if (_heapIndex < 0)
            {
                throw new Exception("No elements in queue");
            }

            var root = _heap[0];
            // The value is read before the node goes back to the pool, where it may be reused.
            var result = root.Value;
            _nodePool.Recycle(root);
            _heap[0] = _heap[_heapIndex];
            _heapIndex--;
            SinkNode(0);
            return result;
        }

        /// <summary>
        /// 查看队首元素
        /// </summary>
        public ref T Peak
        {
            // Edits made through the returned reference are not re-sifted, so they must not change
            // the value's order.
            get
            {
                if (_heapIndex < 0)
                {
                    throw new Exception("No elements in queue");
                }

                return ref _heap[0].Value;
            }
        }

        private void ExtendsHeap()
        {
            int newSize = _heapSize * 2;
            var heap = new Node<T>[newSize];
            for (int i = 0; i < _heapSize; i++)
            {
                heap[i] = _heap[i];
            }

            _heap = heap;
            _heapSize = newSize;
        }

        private void SwapHeap(int a, int b)
        {
            var temp = _heap[a];
            _heap[a] = _heap[b];
            _heap[b] = temp;
        }

        private void SinkNode(int p)
        {
            while (true)
            {
                // Stops once p has no children. With _heapIndex 5, the last parent is (5 - 1) >> 1
                // = 2.
                if (p > ((_heapIndex - 1) >> 1))
                {
                    break;
                }

                var leftChildIndex = (p << 1) + 1;
                var rightChildIndex = leftChildIndex + 1;
                var childIndex = leftChildIndex;

                if (rightChildIndex <= _heapIndex)
                {
                    // Picks the child that orders first, so a swap keeps the heap rule between the
                    // two siblings.
                    if (_comparison(ref _heap[rightChildIndex].Value, ref _heap[leftChildIndex].Value) < 0)
                    {
                        childIndex = rightChildIndex;
                    }
                }

                if (_comparison(ref _heap[p].Value, ref _heap[childIndex].Value) > 0)
                {
                    SwapHeap(p, childIndex);
                }

                // Descends along the chosen child even when no swap happened, and ends only at the
                // leaves.
                p = childIndex;
            }
        }
    }
}
