/*
 * Finds by reflection the classes that derive from a given base type, either in the base type's
 * own assembly or in every assembly loaded into the current AppDomain, and returns them as an
 * array; abstract subclasses are skipped unless includeAbstractTypes is true.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace Toolbox {
    public class TypeTools {
        public static Type[] GetAllSubTypes(Type baseClass, bool includeAbstractTypes = false) {
            List<Type> subTypes = new List<Type>();
            
            Type[] allTypes = baseClass.Assembly.GetTypes();
            foreach(Type type in allTypes) {
                // IsSubclassOf is false for the base type itself and for types that only implement
                // an interface, so neither is ever returned.
                bool hasBaseClass = type.IsSubclassOf(baseClass);
                if(hasBaseClass) {
                    if(!includeAbstractTypes && type.IsAbstract)
                        continue;
                    else
                        subTypes.Add(type);
                }
            }

            return subTypes.ToArray();
        }

        public static Type[] GetAllSubTypesInAllAssemblies(Type baseClass, bool includeAbstractTypes = false) {
            List<Type> subTypes = new List<Type>();

            // This covers subclasses declared in other assemblies, which GetAllSubTypes misses
            // because it scans only baseClass's assembly.
            Assembly[] allAssemblies = AppDomain.CurrentDomain.GetAssemblies();
            foreach(Assembly assembly in allAssemblies) {
                Type[] allTypes = assembly.GetTypes();
                foreach(Type type in allTypes) {
                    bool hasBaseClass = type.IsSubclassOf(baseClass);
                    if(hasBaseClass) {
                        if(!includeAbstractTypes && type.IsAbstract)
                            continue;
                        else
                            subTypes.Add(type);
                    }
                }
            }

            return subTypes.ToArray();
        }
    }
}
