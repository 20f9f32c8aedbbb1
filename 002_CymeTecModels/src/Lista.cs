/*
 * Wraps a Queue<T> and takes a lock on every operation. Enqueue raises Enqueued after releasing
 * the lock, so a handler can dequeue without waiting. Dequeue and Peek on an empty queue throw, as
 * Queue does.
 */
using System;
using System.Collections.Generic;

namespace CymeTec.Models
{
    /// <summary>
    /// Cola que avisa con Enqueued cada vez que se agrega un elemento.
    /// </summary>
    public class Lista<T>
    {
        private readonly Queue<T> cola = new();

        public event EventHandler? Enqueued;

        public int Count
        {
            get { lock (cola) return cola.Count; }
        }

        public void Enqueue(T item)
        {
            lock (cola)
                cola.Enqueue(item);
            Enqueued?.Invoke(this, EventArgs.Empty);
        }

        public T Dequeue()
        {
            lock (cola) return cola.Dequeue();
        }

        public T Peek()
        {
            lock (cola) return cola.Peek();
        }

        public void Clear()
        {
            lock (cola) cola.Clear();
        }
    }
}
