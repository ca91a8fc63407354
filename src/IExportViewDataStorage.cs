/*
 * Contract for storing each view's export flag, listing a document's export views and checking
 * whether options can be retrieved.
 */
using Autodesk.Revit.DB;
using System.Collections.Generic;

namespace Autodesk.Revit.Addin.ExportViewSelector
{
    interface IExportViewDataStorage
    {
        bool SetExportOption(View view, bool isExport);
        bool GetExportOption(View view);
        bool CanRetrieveOptions(Document activeDocument);
        List<View> GetExportViews(Document activeDocument);
    }
}
