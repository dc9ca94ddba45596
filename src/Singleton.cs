using System;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using Autodesk.Revit.DB;
using Autodesk.Revit.Attributes;

namespace ParameterSliders {
    /// <summary>
    /// can be instatiated only once
    /// </summary>
    /// <typeparam name="T">the class associated with the singleton</typeparam>
    class Singleton<T> where T : class, new() {
        /// <summary>
        /// Shared per closed generic type: each T gets its own instance and lock.
        /// </summary>
        private static T s_m_Instance = default(T);
        private static Object s_m_lockObj = new Object();

        /// <summary>
        /// returns the class instance if it exists, otherwise spawns a new one
        /// </summary>
        /// <returns>T object singleton</returns>
        public static T GetInstance() {
            // Double-checked creation: the outer check skips the lock once an instance exists, and
            // the inner check stops two threads that both passed the first check from each
            // creating one.
            if (s_m_Instance == null) {
                lock (s_m_lockObj) {
                    if (s_m_Instance == null) {
                        s_m_Instance = new T();
                    }
                }
            }
            return s_m_Instance;
        }
    }
}
