/*
 * Keeps one shared instance per service type in a generic static holder, so any code can set,
 * fetch or test it by type alone. Each successful Set also records a wrapper for that type, and
 * ResetAll uses those wrappers to clear every registered instance at once.
 */
using System;
using System.Collections.Generic;

namespace ALVOVIA.Platform
{
    public static class Service
    {
        /// <summary>
        /// Created lazily on the first Set and holds one wrapper per registration, in the order the
        /// services were set.
        /// </summary>
        private static List<IServiceWrapper> serviceWrapperList;

        public static void Set<T>(T instance)
        {
            // Only one instance per type: a second Set for the same T throws until ResetAll clears
            // it.
            if (ServiceWrapper<T>.instance != null)
            {
                throw new Exception("An instance of this service class has already been set!");
            }

            ServiceWrapper<T>.instance = instance;
            if (serviceWrapperList == null)
            {
                serviceWrapperList = new List<IServiceWrapper>();
            }
            serviceWrapperList.Add(new ServiceWrapper<T>());
        }

        public static T Get<T>()
        {
            // Returns default(T), null for reference types, when nothing has been set.
            return ServiceWrapper<T>.instance;
        }

        public static bool IsSet<T>()
        {
            return ServiceWrapper<T>.instance != null;
        }

        /// <summary>
        /// For each service wrapping class, set the instance free
        /// </summary>
        public static void ResetAll()
        {
            if (serviceWrapperList != null)
            {
                // Unsets in reverse order of registration, then empties the list so the same types
                // can be set again.
                for (int i = serviceWrapperList.Count - 1; i >= 0; i--)
                {
                    serviceWrapperList[i].Unset();
                }
                serviceWrapperList.Clear();
            }
        }
    }

    /// <summary>
    /// Wrapping class for each service instance
    /// </summary>
    internal class ServiceWrapper<T> : IServiceWrapper
    {
        public static T instance = default(T);

        public void Unset()
        {
            instance = default(T);
        }
    }
}
