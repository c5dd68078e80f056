/*
 * Builds two lookups once, in a static constructor: one from a data type to the type that
 * serializes it, and one from a data type to the type that gives editor access to it. It fills
 * them by scanning the closed types in TypeUtilsInitializer.allByName and their generic
 * interfaces. GetSerializer reads only the serializer lookup.
 */
using System;
using System.Collections.Generic;

namespace Seltalia.Shared {
    public static class TypeUtilsCaches {
        static Dictionary<Type, Type> simpleSerializerCache;
        public static Dictionary<Type, Type> simpleSerializerEditorCache;

        static TypeUtilsCaches() {
            simpleSerializerCache = new Dictionary<Type, Type>();
            simpleSerializerEditorCache = new Dictionary<Type, Type>();

            foreach (var p in TypeUtilsInitializer.allByName) {
                var cur = p.Key;
                // Open generic definitions are skipped, since their interface arguments are type
                // parameters rather than concrete types.
                if (cur.IsGenericTypeDefinition) {
                    continue;
                }

                foreach (var i in cur.GetInterfaces()) {
                    if (!i.IsGenericType) {
                        continue;
                    }
                    var def = i.GetGenericTypeDefinition();

                    if (def == typeof(ISimpleSerializer<>)) {
                        // If two types serialize the same argument, the one scanned later replaces
                        // the earlier entry.
                        simpleSerializerCache[i.GetGenericArguments()[0]] = cur;
                    }

                    if (def == typeof(IEditorAccess<>) || def == typeof(IEditorComponentAccess<>)) {
                        simpleSerializerEditorCache[i.GetGenericArguments()[0]] = cur;
                    }
                }
            }
        }

        /// <summary>
        /// Returns null when no scanned type implements ISimpleSerializer for exactly this type.
        /// </summary>
        public static Type GetSerializer(Type type) {
            Type res;
            if (simpleSerializerCache.TryGetValue(type, out res)) {
                return res;
            }

            return null;
        }
    }
}
