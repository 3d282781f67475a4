/*
 * Initialized with a value and Type; reports value changes and required full writes.
 */
using System;


namespace Ixtarex.Engine
{
    public interface ISerializationContext
    {
        void Initialize(object value, Type type);
        bool DidValueChange(object value);
        bool IsFullWriteRequired(object value);
    }
}
