/*
 * Event arguments that carry one read-only value of any type.
 */
using System;

namespace RenneDex.Models.BuiltIn
{
    public sealed class TypedEventArgs<T> : EventArgs
    {
        public TypedEventArgs(T data)
            => Data = data;
        
        public T Data { get; }
    }
}
