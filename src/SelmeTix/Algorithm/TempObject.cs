/*
 * Hands out reusable objects that are valid only for the current frame: the first Get in a new
 * frame moves every earlier object back into the free queue. Callers must not keep a result past
 * its frame. Reused objects keep whatever state they were left in.
 */
using System.Collections.Generic;

namespace SelmeTix.Algorithm
{
    /// <summary>
    /// 临时对象，它能够：
    /// 1. 帧内所有临时对象回收，Update正确执行条件下，在下一帧能够将上一帧的数据回收
    /// 2. 重复利用，避免gc
    /// </summary>
    public class TempObject<T> where T : new()
    {
        private readonly Queue<T> _recycleQueue;

        private readonly List<T> _usingList;

        private int _lastRecycle;

        /// <summary>
        /// 创建临时对象
        /// </summary>
        public TempObject()
        {
            this._recycleQueue = new Queue<T>();
            this._usingList = new List<T>();
            this._lastRecycle = 0;
        }

        /// <summary>
        /// 获取一个可用的临时对象
        /// </summary>
        public T Get()
        {
            var frame = UnityEngine.Time.frameCount;
            // For example, three Gets in frame 5 create three objects, and the first Get in frame
            // 6 requeues all three and returns one of them.
            if (this._lastRecycle < frame)
            {
                this.RecycleAll(frame);
            }

            var obj = this._recycleQueue.Count > 0 ? this._recycleQueue.Dequeue() : new T();
            this._usingList.Add(obj);
            return obj;
        }

        /// <summary>
        /// 回收现有的所有临时对象
        /// </summary>
        private void RecycleAll(int frame)
        {
            this._lastRecycle = frame;
            for (int i = 0, count = this._usingList.Count; i < count; i++)
            {
                this._recycleQueue.Enqueue(this._usingList[i]);
            }

            this._usingList.Clear();
        }
    }
}
