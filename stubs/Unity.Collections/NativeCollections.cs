// Stand-in for Unity.Collections (Unity package): NativeArray and NativeList as managed storage with the same API shape (Allocator is accepted and ignored; Dispose frees the storage).
using System;
using System.Collections.Generic;

namespace Unity.Collections
{
    public enum Allocator
    {
        Invalid = 0,
        None = 1,
        Temp = 2,
        TempJob = 3,
        Persistent = 4
    }

    public enum NativeArrayOptions
    {
        UninitializedMemory = 0,
        ClearMemory = 1
    }

    /// <summary>Marks a job field as read only (no effect outside Unity's job safety checks).</summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Parameter)]
    public sealed class ReadOnlyAttribute : Attribute
    {
    }

    /// <summary>A fixed-length buffer; copies of the struct share the same storage, as in Unity.</summary>
    public struct NativeArray<T> : IDisposable where T : struct
    {
        private T[] buffer;

        public NativeArray(int length, Allocator allocator, NativeArrayOptions options = NativeArrayOptions.ClearMemory)
        {
            buffer = new T[length];
        }

        public NativeArray(T[] array, Allocator allocator)
        {
            buffer = (T[])array.Clone();
        }

        internal NativeArray(T[] storage)
        {
            buffer = storage;
        }

        public bool IsCreated => buffer != null;

        public int Length => buffer.Length;

        public T this[int index]
        {
            get { return buffer[index]; }
            set { buffer[index] = value; }
        }

        public T[] ToArray() => (T[])buffer.Clone();

        public void Dispose()
        {
            buffer = null;
        }
    }

    /// <summary>A growable buffer; copies of the struct share the same storage, as in Unity.</summary>
    public struct NativeList<T> : IDisposable where T : struct
    {
        private List<T> list;

        public NativeList(Allocator allocator)
        {
            list = new List<T>();
        }

        public NativeList(int initialCapacity, Allocator allocator)
        {
            list = new List<T>(initialCapacity);
        }

        public bool IsCreated => list != null;

        public int Length => list.Count;

        public T this[int index]
        {
            get { return list[index]; }
            set { list[index] = value; }
        }

        public void Add(in T value) => list.Add(value);

        public void Clear() => list.Clear();

        public NativeArray<T> AsArray() => new NativeArray<T>(list.ToArray());

        public static implicit operator NativeArray<T>(NativeList<T> nativeList) => nativeList.AsArray();

        public void Dispose()
        {
            list = null;
        }
    }
}
