// Stand-in for UnityEngine.InputSystem.Utilities.ReadOnlyArray (Unity Input System package): a read-only view of an array.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine.InputSystem.Utilities
{
    public struct ReadOnlyArray<TValue> : IReadOnlyList<TValue>
    {
        private readonly TValue[] m_Array;

        public ReadOnlyArray(TValue[] array)
        {
            m_Array = array;
        }

        public int Count => m_Array?.Length ?? 0;

        public TValue this[int index]
        {
            get
            {
                if (m_Array == null || index < 0 || index >= m_Array.Length)
                {
                    throw new ArgumentOutOfRangeException(nameof(index));
                }
                return m_Array[index];
            }
        }

        public TValue[] ToArray()
        {
            return m_Array == null ? new TValue[0] : (TValue[])m_Array.Clone();
        }

        public IEnumerator<TValue> GetEnumerator()
        {
            TValue[] array = m_Array ?? new TValue[0];
            for (int i = 0; i < array.Length; i++)
            {
                yield return array[i];
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
