using System.Linq;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.Addin.ExportViewSelector
{
  /// <summary>
  /// Utility class for retrieving or saving export view options.
  /// </summary>
  static public class ExportViewOptionHelper
  {
    /// <summary>
    /// Obtain the option information for
    /// views which users should see in the dialog.
    /// </summary>
    /// <param name="doc">The project document.</param>
    /// <returns>The option information data for exported views.</returns>
    static public ExportViewOptionData GetExportViewData(Document doc)
    {
      ExportViewOptionData data = new ExportViewOptionData();
      if (doc == null)
        return data;

      // The set-based storage is tried first. The older per-view storage is read only when the
      // newer one cannot be retrieved.
      ExportViewSheetSetManager.Instance.Initialize(doc);
      if (!ExportViewSheetSetManager.Instance.CanRetrieveOptions())
      {
        // The new data storage is unavailable;
        // try to load the data of older versions from storage.
        ExportViewOptionManager.Instance.Initialize(doc);
        if (ExportViewOptionManager.Instance.CanRetrieveOptions())
        {
          // Save data in v1.0.0.0 only supports exported views;
          // no extra version number for that.
          data.MajorVersion = 1;
          data.MinorVersion = 0;
          data.ExportViews = ExportViewOptionManager.Instance.GetExportViews();
        }
      }
      else
      {
        var viewSheetSetIDs = ExportViewSheetSetManager.Instance.GetExportViewSheetSetIdArray();
        data.MajorVersion = ExportViewSheetSetManager.Instance.GetMajorVersion();
        data.MinorVersion = ExportViewSheetSetManager.Instance.GetMinorVersion();

        // Get the exported view sheet sets.
        var allViewSheetSets = ExportViewUtility.GetViewSheetSetList(doc);
        foreach (var viewSheetSet in allViewSheetSets)
        {
          // Only sets whose ids were saved as exported are kept. A saved id of a deleted set
          // matches nothing and drops out here.
          if (!viewSheetSetIDs.Contains(viewSheetSet.Id.IntegerValue))
            continue;

          data.ExportViewSets.Add(viewSheetSet);
          foreach (View view in viewSheetSet.Views)
          {
            // A view in several exported sets is added once, compared by element id. Sets {A,B}
            // and {B,C} give A, B, C.
            if (data.ExportViews.All(x => x.Id != view.Id))
              data.ExportViews.Add(view);
          }
        }
      }

      return data;
    }
  }
}
