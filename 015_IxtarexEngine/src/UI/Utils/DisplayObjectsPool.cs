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
        /// A pooled object of the type is reused as it is; only a new one gets the arguments. A new
        /// one of a type with a UI asset is made from its file, as DisplayObject.Create makes it.
        /// </summary>
        public T GetObject(Type type, params object[] args)
        {
            Stack<T> stack;
            if (freeObjects.TryGetValue(type, out stack) && stack.Count > 0)
            {
                return stack.Pop();
            }
            if (System.Reflection.CustomAttributeExtensions.GetCustomAttribute(type, typeof(UIAssetAttribute)) != null)
                return (T)(object)DisplayObject.Create(type, args);
            return (T)Ixtarex.Util.SuperActivator.CreateInstance(type, args);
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
