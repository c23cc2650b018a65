/*
 * Finds the types that derive from or implement a given type by reflecting over every assembly
 * loaded in the app domain, and caches the result per type. A type's list is built on its first
 * request and then returned as is, so assemblies loaded after that call do not add to it.
 */
using System;
using System.Collections.Generic;

namespace Mimenia.SDK.Tools
{
    /// <summary> What the game's assemblies hold about a type </summary>
    public class ScriptInfo
    {
        /// <summary>
        /// Shared by every caller for the life of the app domain, keyed by the queried type.
        /// </summary>
        private static readonly Dictionary<Type, ScriptInfo> cache = new Dictionary<Type, ScriptInfo>();

        /// <summary> Every type of the loaded assemblies that derives from the type </summary>
        public List<Type> Subtypes { get; private set; }

        public static ScriptInfo Get(Type _type)
        {
            ScriptInfo info;
            if (cache.TryGetValue(_type, out info))
                return info;
            info = new ScriptInfo {Subtypes = new List<Type>()};
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] types;
                try
                {
                    types = assembly.GetTypes();
                }
                catch (System.Reflection.ReflectionTypeLoadException e)
                {
                    // An assembly that partly fails to load still gives the types that did load;
                    // the failed ones are null in e.Types and are dropped.
                    types = Array.FindAll(e.Types, t => t != null);
                }
                foreach (var type in types)
                {
                    // The queried type itself is left out; for an interface, every class that
                    // implements it matches.
                    if (type != _type && _type.IsAssignableFrom(type))
                        info.Subtypes.Add(type);
                }
            }
            cache[_type] = info;
            return info;
        }
    }
}
