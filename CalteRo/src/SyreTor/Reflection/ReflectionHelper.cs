using System;
using System.Collections.Generic;
using System.Reflection;

namespace SyreTor.Reflection
{
    public static class ReflectionHelper
    {
        /// <summary>
        /// The public static fields of <paramref name="type"/>; with <paramref name="includeInherited"/>
        /// also those its base classes declare.
        /// </summary>
        public static IEnumerable<FieldInfo> GetPublicStaticFields(Type type, bool includeInherited)
        {
            var flags = BindingFlags.Public | BindingFlags.Static;
            flags |= includeInherited ? BindingFlags.FlattenHierarchy : BindingFlags.DeclaredOnly;
            return type.GetFields(flags);
        }
    }
}
