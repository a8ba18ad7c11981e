/*
 * Holds a value whose updates are queued on the WPF dispatcher thread and applied in order,
 * raising Changed only when a new value differs from the current one.
 */
using System;
using System.Collections.Generic;

namespace Talritra.Application.Model
{
    public class ValueQueue<T>
    {
        public event EventHandler<T> Changed;
        private string Name;

        public ValueQueue(string name, T initialValue)
        {
            Name = name;
            value = initialValue;
        }

        private T value = default(T);
        private Queue<T> values = new Queue<T>();

        public T Value
        {
            get { return value; }
            set
            {
                // Every assignment is passed synchronously to the dispatcher; with no current
                // Application the assignment is dropped.
                System.Windows.Application.Current?.Dispatcher.Invoke(() => { Push(value); });
            }
        }

        private void Push(T value)
        {
            values.Enqueue(value);

            // Only the push that finds the queue empty starts processing. Values set from a
            // Changed handler are queued and handled afterwards by the loop already running.
            if (values.Count == 1)
                ProcessQueue();
        }

        private void ProcessQueue()
        {
            while (values.Count > 0)
            {
                try
                {
                    // Peeking instead of dequeuing keeps the count above zero while handlers run,
                    // which is what stops a nested push from starting a second loop.
                    T newValue = values.Peek();

                    if (!EqualityComparer<T>.Default.Equals(newValue, this.value))
                    {
                        Console.WriteLine($"[{Name}] {newValue}");

                        this.value = newValue;

                        // Call the Changed event.
                        Changed?.Invoke(this, this.value);
                    }
                }
                catch (Exception e)
                {
                    // A failing handler is logged and the loop moves on, so the entry is still
                    // removed.
                    Logger.Log(GetType().ToString(), e);
                }

                values.Dequeue();
            }
        }
    }
}
