/*
 * Provides static per-type object pools and a singly linked list whose nodes come from such a
 * pool. Each closed generic type T gets its own static stack, filled once by
 * SimplePoolableStaticInit. Get pops an item or makes a new one, and Free pushes an item back
 * without resetting it, so callers clear state first.
 */
using System.Collections.Generic;
using UnityEngine;

namespace NemesisPathing
{
    public class SimplePoolable<T> where T : new()
    {
        private static Stack<T> m_poolStack;

        public static void SimplePoolableStaticInit(int initialPoolSize, int debugGuessMaxItems)
        {
            DBG.Assert(m_poolStack == null, string.Empty);
            m_poolStack = new Stack<T>(initialPoolSize);
            for (int i = 0; i < initialPoolSize; ++i)
                m_poolStack.Push(new T());
        }

        /// <summary>
        /// Requires the static init for this T, because the stack starts null.
        /// </summary>
        public static T SimplePoolableGet()
        {
            if (m_poolStack.Count > 0)
                return m_poolStack.Pop();
            return new T();
        }

        public static void SimplePoolableFree(T item)
        {
            m_poolStack.Push(item);
        }
    }

    public class SingleLLNode<T> : SimplePoolable<SingleLLNode<T>>
    {
        public T m_item;
        public SingleLLNode<T> m_next;
    }

    public class SingleLinkedList<T>
    {
        private SingleLLNode<T> m_head;

        public bool IsEmpty()
        {
            return (m_head == null);
        }

        public SingleLLNode<T> GetHead()
        {
            return m_head;
        }

        public void InsertAtHead(T item)
        {
            InsertItemBefore(item, ref m_head);
        }

        /// <summary>
        /// Takes the link by reference so the new node can be spliced in before any node, the head
        /// included.
        /// </summary>
        public void InsertItemBefore(T item, ref SingleLLNode<T> node)
        {
            var newNode = SingleLLNode<T>.SimplePoolableGet();
            newNode.m_next = node;
            newNode.m_item = item;
            node = newNode;
        }

        /// <summary>
        /// Returns every node to the shared pool, unlinking each one first, and leaves the list
        /// empty.
        /// </summary>
        public void Free()
        {
            var node = m_head;
            while (node != null)
            {
                var current = node;
                node = node.m_next;
                current.m_next = null;
                SingleLLNode<T>.SimplePoolableFree(current);
            }
            m_head = null;
        }
    }
}
