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
                bool lockWasTaken = false;
                try {
                    // The ref overload sets lockWasTaken only when the lock is acquired, so the
                    // finally block releases the lock only if it was actually taken.
                    System.Threading.Monitor.Enter(s_m_lockObj, ref lockWasTaken);
                    if (s_m_Instance == null) {
                        s_m_Instance = new T();
                    }
                } finally {
                    if (lockWasTaken) {
                        System.Threading.Monitor.Exit(s_m_lockObj);
                    }
                }
            }
            return s_m_Instance;
        }
    }
}
