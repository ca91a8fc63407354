using System;
using System.Collections.Generic;

using Autodesk.Revit.DB;

namespace Autodesk.Revit.Addin.ExportViewSelector
{
    public class ExportViewSelectorSaveEventArgs : EventArgs
    {
        public Document Document { get; private set; }
        public IList<ExportViewSetData> ExportViewSetDataList { get; private set; }
        /// <summary>
        /// The handler must set this to true to show the save succeeded. Left false, the dialog
        /// does not close.
        /// </summary>
        public bool Handled { get; set; }

        public ExportViewSelectorSaveEventArgs(Document doc, IList<ExportViewSetData> exportViewSetDataList)
        {
            this.Document = doc;
            this.ExportViewSetDataList = exportViewSetDataList;
        }
    }
}
