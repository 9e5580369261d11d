// Stand-in for Unity's job system and native containers (Unity.Jobs, Unity.Collections): a NativeArray
// is a plain managed array, and a job handle stands for work that has already run.
using System;

namespace Unity.Collections
{
    public enum Allocator
    {
        TempJob,
    }

    public struct NativeArray<T> : IDisposable where T : struct
    {
        private T[] _items;

        public NativeArray(int length, Allocator allocator)
        {
            _items = new T[length];
        }

        internal int Length => _items?.Length ?? 0;

        public T this[int index]
        {
            get => _items[index];
            set => _items[index] = value;
        }

        public void Dispose()
        {
            _items = null;
        }
    }
}

namespace Unity.Jobs
{
    /// <summary>Jobs run at once when scheduled, so Complete has nothing left to wait for.</summary>
    public struct JobHandle
    {
        public void Complete()
        {
        }
    }
}
