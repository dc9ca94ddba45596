// A stand-in for the Revit API: the attributes that mark an external command.
using System;

namespace Autodesk.Revit.Attributes
{
    /// <summary>
    /// Only Manual here; Revit's TransactionMode also has ReadOnly.
    /// </summary>
    public enum TransactionMode { Manual }

    public enum RegenerationOption { Manual }

    /// <summary>
    /// Revit also has UsingCommandData.
    /// </summary>
    public enum JournalingMode { NoCommandData }

    [AttributeUsage(AttributeTargets.Class)]
    public class TransactionAttribute : Attribute
    {
        public TransactionAttribute(TransactionMode mode)
        {
            Mode = mode;
        }

        public TransactionMode Mode { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class RegenerationAttribute : Attribute
    {
        public RegenerationAttribute(RegenerationOption option)
        {
            Option = option;
        }

        public RegenerationOption Option { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class JournalingAttribute : Attribute
    {
        public JournalingAttribute(JournalingMode mode)
        {
            Mode = mode;
        }

        public JournalingMode Mode { get; private set; }
    }
}
