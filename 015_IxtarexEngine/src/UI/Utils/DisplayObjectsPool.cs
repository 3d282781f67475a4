using System;
using System.Collections.Generic;
using Ixtarex.Engine.UI.Flash.Display;

namespace Ixtarex.Engine.UI.Utils
{
    /// <summary>
    /// Keeps freed display objects by type and hands them out again before creating new ones.
    /// </summary>
    public class DisplayObjectsPool<T> where T : DisplayObject
    {
        private Dictionary<Type, Stack<T>> freeObjects = new Dictionary<Type, Stack<T>>();

        /// <summary>
        /// A pooled object of the type is reused as it is; only a new one gets the arguments (or its
        /// layout file, for a view that names one).
        /// </summary>
        public T GetObject(Type type, params object[] args)
        {
            Stack<T> stack;
            if (freeObjects.TryGetValue(type, out stack) && stack.Count > 0)
            {
                return stack.Pop();
            }
            // A container is made as the engine makes views: from its layout file when it names one.
            return typeof(DisplayObjectContainer).IsAssignableFrom(type)
                ? (T)(DisplayObject)DisplayObject.Create(type, args)
                : (T)Ixtarex.Util.SuperActivator.CreateInstance(type, args);
        }

        public void FreeObject(T obj)
        {
            Stack<T> stack;
            if (!freeObjects.TryGetValue(obj.GetType(), out stack))
            {
                stack = new Stack<T>();
                freeObjects.Add(obj.GetType(), stack);
            }
            if (!stack.Contains(obj))
            {
                stack.Push(obj);
            }
        }
    }
}
