/*
 * Priority queue behind a single lock, kept sorted by CompareTo so that the smallest element sits
 * at the head. Enqueue inserts the new element before the first element that compares greater, so
 * equal elements keep their arrival order. Peek and Dequeue return default(T) on an empty queue
 * instead of throwing.
 */
using System;
using System.Collections.Generic;

namespace ModuleConfigurator.Interfaces.Communicators
{
    public class SynchPriorityQueue<T> where T : IComparable<T>
    {
        protected class PrecedenceOrder
        {
            private readonly T mElement;

            public PrecedenceOrder(T element) => this.mElement = element;

            /// <summary>
            /// True when the stored new element sorts strictly before the given element. FindIndex
            /// uses this test to find the first larger item.
            /// </summary>
            public bool ComparePriority(T element) => mElement.CompareTo(element) < 0;
        }

        private readonly List<T> list;
        private readonly object locker;

        public SynchPriorityQueue()
        {
            list = new List<T>();
            locker = new object();
        }

        public int Count => list.Count;


        public void Enqueue(T element)
        {
            lock (locker)
            {
                // Example: with priorities [1,2,2,3], enqueuing 2 finds index 3 (the first item
                // greater than 2) and gives [1,2,2,2,3]. When no item is greater, FindIndex
                // returns -1 and the element is appended.
                int insertIndex = list.FindIndex(new PrecedenceOrder(element).ComparePriority);
                if (insertIndex == -1)
                {
                    list.Add(element);
                    return;
                }
                list.Insert(insertIndex, element);
            }
        }

        public T Peek()
        {
            T element = default(T);

            lock (locker)
            {
                if (list.Count > 0)
                    element = list[0];
            }

            return element;
        }

        public T Dequeue()
        {
            T element = default(T);

            lock (locker)
            {
                if (list.Count <= 0)
                    return element;

                element = list[0];
                list.RemoveAt(0);
            }

            return element;
        }

        public void Clear()
        {
            lock (locker)
            {
                list.Clear();
            }
        }
    }
}
