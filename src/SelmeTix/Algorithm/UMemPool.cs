/*
 * Reuses instances through an array-backed stack: Get pops the newest idle instance or creates
 * one, and Recycle pushes it back, doubling the array while under the size limit and passing the
 * instance to DestroyInstance once the limit is reached. Subclasses supply CreateInstance and may
 * override DestroyInstance; ObjectPool uses new T(), and GenericPool also serves the pool through
 * an interface typed by a base type.
 */
using System;

namespace SelmeTix.Algorithm
{
    public interface IGenericPool<TS> where TS : class
    {
        TS Get();
        void Recycle(TS inst);
    }

    public class GenericPool<T, TS> : Pool<T>, IGenericPool<TS>
        where T : class, TS, new()
        where TS : class
    {
        /// <summary>
        /// This event hides Pool's OnInstantiate; both fire for a new instance, this one inside
        /// CreateInstance and the base one right after in Create.
        /// </summary>
        public event Action<TS> OnInstantiate;

        public GenericPool()
        {
        }

        public GenericPool(int maxSize) : base(maxSize)
        {
        }

        public GenericPool(int startSize, int maxSize) : base(startSize, maxSize)
        {
        }

        protected override T CreateInstance()
        {
            var inst = new T();
            OnInstantiate?.Invoke(inst);

            return inst;
        }

        public TS Get() => base.Get();

        public void Recycle(TS inst) => base.Recycle(inst as T);
    }

    public class ObjectPool<T> : Pool<T> where T : new()
    {
        public ObjectPool()
        {
        }

        public ObjectPool(int maxSize) : base(maxSize)
        {
        }

        public ObjectPool(int startSize, int maxSize) : base(startSize, maxSize)
        {
        }

        protected override T CreateInstance()
        {
            return new T();
        }
    }

    public abstract class Pool<T>
    {
        private const int StartSize = 4;

        private T[] _stack;
        private int _size;
        /// <summary>
        /// Index of the top idle instance; -1 means the stack is empty.
        /// </summary>
        private int _index;
        private readonly int _maxSize;

        public event Action<T> OnInstantiate;

        protected abstract T CreateInstance();

        protected Pool(int startSize, int maxSize)
        {
            // Non-positive start sizes fall back to 4, and the limit is raised to at least the
            // start size, e.g. Pool(0, 2) gets size 4 and limit 4.
            _size = (startSize > 0) ? startSize : StartSize;
            _maxSize = (maxSize > _size) ? maxSize : _size;
            _stack = new T[_size];
            _index = -1;
        }

        protected Pool(int maxSize) : this(StartSize, maxSize)
        {
        }

        protected Pool() : this(StartSize, int.MaxValue)
        {
        }

        protected virtual void DestroyInstance(T inst)
        {
        }

        private T Create()
        {
            var inst = CreateInstance();
            OnInstantiate?.Invoke(inst);

            return inst;
        }

        public virtual T Get()
        {
            if (_index == -1)
            {
                return Create();
            }

            var obj = _stack[_index];
            _stack[_index--] = default;

            return obj;
        }

        public virtual bool Recycle(T obj)
        {
            if (_index == _size - 1)
            {
                if (_size >= _maxSize)
                {
                    DestroyInstance(obj);
                    return false;
                }

                // Doubling can pass the limit: with start 4 and limit 6 the stack grows to 8 and
                // holds 8 before instances are destroyed.
                var newSize = _size * 2;
                var newStack = new T[newSize];
                for (var i = 0; i < _size; i++)
                {
                    newStack[i] = _stack[i];
                }

                _stack = newStack;
                _size = newSize;
            }

            _stack[++_index] = obj;
            return true;
        }

        public void Preheat(int amount)
        {
            for (int i = 0; i < amount; i++)
            {
                // New instances go through Recycle, so past the limit they are destroyed at once.
                Recycle(Create());
            }
        }

        /// <summary>
        /// Only idle instances are destroyed; the array keeps its grown size, and instances handed
        /// out by Get are untouched.
        /// </summary>
        public void Clear()
        {
            for (var i = 0; i <= _index; i++)
            {
                DestroyInstance(_stack[i]);

                _stack[i] = default;
            }

            _index = -1;
        }
    }

    internal class Node<T>
    {
        public T Value;
    }
}
