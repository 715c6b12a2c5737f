/*
 * Creates objects from type names at runtime through reflection. Each method first resolves the
 * name with Type.GetType, which, for a name that is not assembly-qualified, looks only in the
 * calling assembly and the core library. The assembly-aware methods then search every assembly
 * loaded in the current AppDomain and construct the first match.
 */
using System;
using System.Reflection;

namespace GARLEREX.Library.Code.Helpers
{
    public class ClassHelper
    {
        public static object GetInstance(string fullyQualifiedNameOfClass)
        {
            // If the name does not resolve, classType is null and Activator.CreateInstance throws
            // ArgumentNullException; this method has no fallback search.
            var classType = Type.GetType(fullyQualifiedNameOfClass);
            return Activator.CreateInstance(classType);
        }

        public static object GetInstanceInAssembly(string fullyQualifiedNameOfClass, params object[] args)
        {
            var classType = Type.GetType(fullyQualifiedNameOfClass);

            if (classType != null)
            {
                // args select the constructor, and a type without a matching public constructor
                // makes Activator throw.
                return Activator.CreateInstance(classType, args);
            }

            //Otherwise try to find it elsewhere

            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                classType = assembly.GetType(fullyQualifiedNameOfClass);

                if (classType != null)
                {
                    return Activator.CreateInstance(classType, args);
                }

            }

            // Null means no loaded assembly defines a type with that name.
            return null;
        }

        public T GetInstance<T>(string fullyQualifiedNameOfClass)
        {
            var classType = Type.GetType(fullyQualifiedNameOfClass);

            if (classType != null)
            {
                // The cast throws InvalidCastException when the created object is not a T.
                return (T)Activator.CreateInstance(classType);
            }

            //Otherwise try to find it elsewhere

            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                classType = assembly.GetType(fullyQualifiedNameOfClass);

                if (classType != null)
                {
                    return (T)Activator.CreateInstance(classType);
                }

            }

            // When the name is not found anywhere, default is returned, which is null for
            // reference types.
            return default;
        }
    }
}
