using System;
using System.Collections.Concurrent;
using System.Reflection;

namespace Ixtarex.Util
{
	public static class SuperActivator
	{
		private static Type[] intPtrConstructorTypes = { typeof(IntPtr) };
		private static Func<Type, Type[], ConstructorInfo> grabConstructor = 
			(type, constructorTypes) => {
				return type.GetConstructor(
					BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public, 
					null,
					CallingConventions.Any,
					constructorTypes,
					null);
			};
		
		private static Func<Type, ConstructorInfo> grabIntPtrConstructor = (type) =>  grabConstructor(type, intPtrConstructorTypes);
		private static ConcurrentDictionary<Type, ConstructorInfo> dictIntPtrConstructor = new ConcurrentDictionary<Type, ConstructorInfo>(); 
		
		public static object CreateInstance(Type type, params Object[] arguments)
		{
			// No arguments means the parameterless constructor, public or not.
			if (arguments == null || arguments.Length == 0)
			{
				try 
				{
					return Activator.CreateInstance(type, nonPublic: true); //Create with default constructor
				}
				catch(MissingMethodException) //Activator doesn't recognize nonPublic constructors except for the default instance. We can still save it from increased garbage collection
				{ }				
			}
			else if (arguments.Length == 1 && arguments[0] != null && arguments[0].GetType() == typeof(IntPtr)) //intPtr is a common constructor for objects with native implementation
			{ 				
				// A null result is cached too, so types without an IntPtr constructor skip the
				// search after the first call.
				ConstructorInfo intPtrConstructor = dictIntPtrConstructor.GetOrAdd(type, grabIntPtrConstructor);
				if (intPtrConstructor != default(ConstructorInfo))
					return intPtrConstructor.Invoke(arguments);
			}
			return Activator.CreateInstance(type, arguments);
		}
		
	}

}
