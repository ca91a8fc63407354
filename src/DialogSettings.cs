using System.Collections.Generic;
using System.ComponentModel;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.Addin.ExportViewSelector
{
  /// <summary>
  /// The dialog initial data
  /// </summary>
  public sealed class ExportViewSelectorDlgInitialData
  {
    /// <summary>
    /// A list of view sheet sets which should be checked as included in dialog
    /// </summary>
    public IList<int> IncludedViewSheetSetIds { get; private set; }

    /// <summary>
    /// default view set name, it will be used if only one set exists in dialog and it's a new empty one.
    /// </summary>
    public string DefaultViewSetName { get; private set; }

    /// <summary>
    /// Views which are in the new set, can be null or empty
    /// </summary>
    public IList<View> NewSetViews { get; private set; }

    /// <summary>
    /// Create data instance which will only generate a new empty view set.
    /// </summary>
    /// <param name="includedViewSetIds">A list of view sheet sets which should be checked as included in dialog</param>
    /// <param name="viewsInNewSet">Views which are in the new set</param>
    /// <param name="defaultViewSetName">default view set name, it will be used if only one set exists in dialog and it's a new empty one.</param>
    /// <returns></returns>
    public static ExportViewSelectorDlgInitialData CreateWithNewSet(IList<int> includedViewSetIds, 
      IList<View> viewsInNewSet, string defaultViewSetName = null)
    {
      // Null entries are dropped and the caller's list is copied, so later changes to it do not
      // reach the dialog.
      List<View> newSetViews = new List<View>();
      if (viewsInNewSet != null)
      {
        var count = viewsInNewSet.Count;
        for (int i = 0; i < count; i++)
        {
          var view = viewsInNewSet[i];
          if (view == null)
            continue;
          newSetViews.Add(view);
        }
      }

      return new ExportViewSelectorDlgInitialData(includedViewSetIds, newSetViews)
      {
        DefaultViewSetName = string.IsNullOrEmpty(defaultViewSetName) 
        ? Properties.Resources.STR_DefaultSetName : defaultViewSetName
      };
    }

    private ExportViewSelectorDlgInitialData(IList<int> includedViewSetIds, IList<View> views)
    {
      // Null ids become an empty array, so IncludedViewSheetSetIds is never null. An array is
      // fixed-size, so nothing may be added to it.
      IncludedViewSheetSetIds = includedViewSetIds ?? new int[] {};
      NewSetViews = views;
    }
  }

  /// <summary>
  /// Event args used for OK button's save action.
  /// </summary>
  public class ExportViewSelectorSaveEventArgs : HandledEventArgs
  {
    /// <summary>
    /// Handled starts false. The Save handler sets it only after the transaction commits.
    /// </summary>
    public ExportViewSelectorSaveEventArgs(Document document, IList<ExportViewSetData> data)
    {
      Document = document;
      Data = data;
    }

    public Document Document { get; private set; }

    /// <summary>
    /// Get-only, so the list reference is fixed at construction.
    /// </summary>
    public IList<ExportViewSetData> Data { get; }
  }
}
