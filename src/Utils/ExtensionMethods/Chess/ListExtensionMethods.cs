using System.Collections.Generic;
using UnityEngine;

namespace Utils.ExtensionMethods.Chess
{
    public static class ListExtensionMethods
    {
        /// <summary>
        /// Add the object to the list if the object isn't null
        /// </summary>
        public static void AddIfNotNull<T>(this List<T> list, T obj) 
        {
            // With an unconstrained T this is a plain reference check; a destroyed Unity object
            // still counts as non-null.
            if (obj != null)
            {
                list.Add(obj);
            }
        }
    }
}
