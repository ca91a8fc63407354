// Stand-in of the host program's API (Autodesk.Revit.Attributes): only the members this add-in calls.
using System;

namespace Autodesk.Revit.Attributes
{
    public enum TransactionMode
    {
        Manual
    }

    /// <summary>
    /// Tells the host how the class handles transactions.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class TransactionAttribute : Attribute
    {
        public TransactionAttribute(TransactionMode mode) { }
    }
}
