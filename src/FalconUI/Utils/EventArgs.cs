/*
 * Event arguments carrying one read-only value fixed at construction.
 */
using System;

namespace FalconUI.Utils
{
    public class EventArgs<T> : EventArgs
    {
        public EventArgs(T value)
        {
            Value = value;
        }

        public T Value { get; }
    }
}
