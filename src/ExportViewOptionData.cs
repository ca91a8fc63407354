using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.Addin.ExportViewSelector
{
  /// <summary>
  /// Container class of exported view options informations;
  /// </summary>
  public class ExportViewOptionData
  {
    /// <summary>
    /// -1 in both versions means no saved options were read. GetExportViewData leaves it that way
    /// for a null document or when neither storage can be read.
    /// </summary>
    public ExportViewOptionData()
    {
      ExportViews = new List<View>();
      // ExportViewSets has no setter, so callers fill this list in place.
      ExportViewSets = new List<ViewSheetSet>();
      MajorVersion = -1;
      MinorVersion = -1;
    }

    #region Public properties

    /// <summary>
    /// The views marked as export.
    /// </summary>
    public List<View> ExportViews { get; set; }

    /// <summary>
    /// The view seets which are marked as export.
    /// </summary>
    public List<ViewSheetSet> ExportViewSets { get; }

    /// <summary>
    /// The major version number saved.
    /// </summary>
    public int MajorVersion { get; set; }

    /// <summary>
    /// The minor version number saved.
    /// </summary>
    public int MinorVersion { get; set; }
    #endregion
  }
}
