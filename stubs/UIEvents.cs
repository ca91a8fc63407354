// Stand-in of the host program's API (Autodesk.Revit.UI.Events): only the members this add-in calls.
using System;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.UI.Events
{
    public class ExecutedEventArgs : EventArgs
    {
        internal ExecutedEventArgs(Document activeDocument)
        {
            ActiveDocument = activeDocument;
        }

        public Document ActiveDocument { get; private set; }
    }

    public class CanExecuteEventArgs : EventArgs
    {
        internal CanExecuteEventArgs(Document activeDocument)
        {
            ActiveDocument = activeDocument;
        }

        public Document ActiveDocument { get; private set; }

        public bool CanExecute { get; set; }
    }

    public class DialogBoxShowingEventArgs : EventArgs
    {
        /// <summary>
        /// Dismisses the dialog with the given result instead of showing it.
        /// </summary>
        public bool OverrideResult(int resultCode)
        {
            return true;
        }
    }
}
