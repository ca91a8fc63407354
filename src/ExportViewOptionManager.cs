using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.Addin.ExportViewSelector
{
  /// <summary>
  /// Manage the export view options of the current document.
  /// </summary>
  class ExportViewOptionManager
  {
    #region Class static data member

    // Singleton
    static ExportViewOptionManager mInstance;

    #endregion

    #region Class Interface

    /// <summary>
    /// Initialize do not change the state of the manager
    /// unless the manager is reset via Reset().
    /// </summary>
    /// <param name="activeDocument">active document</param>
    /// <returns></returns>
    public bool Initialize(Document activeDocument)
    {
      // A null document leaves the current state untouched and reports failure.
      if (activeDocument == null)
        return false;

      Reset();

      ActiveDocument = activeDocument;
      // Each call creates a new storage bound to the document passed in, so later reads go to that
      // document.
      ExportViewDataStorage = new ExportViewDataStorage.ProjectInfoDataStorage(activeDocument);
     
      return true;
    }

    /// <summary>
    /// reset the manager
    /// </summary>
    public void Reset()
    {
      mExportViewDataStorage = null;
      ActiveDocument = null;
    }

    /// <summary>
    /// Set the export option for a view
    /// </summary>
    /// <param name="view">the view</param>
    /// <param name="isExport">Are you going to export the view?</param>
    /// <returns>Whether data was written succeeded.</returns>
    public bool SetExportOption(View view, bool isExport)
    { 
      // When uninitialized this returns false, the same as "not written", so callers cannot tell
      // the two apart.
      if (!IsInitialized)
        return false;

      return ExportViewDataStorage.SetExportOption(view, isExport);
    }

    /// <summary>
    /// Get the export option of a view
    /// </summary>
    /// <param name="view">the view</param>
    /// <returns>the export option</returns>
    public bool GetExportOption(View view)
    { 
      // When uninitialized this also reads as "not exported".
      if (!IsInitialized)
        return false;

      return ExportViewDataStorage.GetExportOption(view);
    }

    /// <summary>
    /// Can retrieve the saved export view options?
    /// </summary>
    /// <returns>True if options can be retrieved.</returns>
    public bool CanRetrieveOptions()
    {
      if (!IsInitialized)
        return false;

      return ExportViewDataStorage.CanRetrieveOptions(ActiveDocument);
    }

    /// <summary>
    /// Return all exported views.
    /// </summary>
    /// <returns>The exported views.</returns>
    public List<View> GetExportViews()
    {
      List<View> exportViews = new List<View>();
      // Returns an empty list rather than null when uninitialized or nothing is stored.
      if (!IsInitialized || !ExportViewDataStorage.CanRetrieveOptions(ActiveDocument))
        return exportViews;

      return ExportViewDataStorage.GetExportViews(ActiveDocument);
    }

    /// <summary>
    /// Gets a value indicating whether the manager is initialized.
    /// </summary>
    /// <returns>True if initialized.</returns>
    public bool IsInitialized
    {
      get 
      {
        // Initialization is judged only by the storage object, not by the document.
        return null != ExportViewDataStorage;
      }
    }

    /// <summary>
    /// Singleton instance
    /// </summary>
    public static ExportViewOptionManager Instance
    {
      get
      {
        // Created on first access, without locking.
        if (mInstance == null)
          mInstance = new ExportViewOptionManager();
        return mInstance;
      }
    }
    #endregion

    #region Class private Interface

    IExportViewDataStorage ExportViewDataStorage
    {
      get
      {
        return mExportViewDataStorage;
      }
      set
      {
        if (value == null)
          return;

        mExportViewDataStorage = value;
      }
    }

    Document ActiveDocument
    {
      get
      {
        return mActiveDocument;
      }
      set
      {
        mActiveDocument = value;
      }
    }

    /// <summary>
    /// Private, so Instance is the only way to get the manager.
    /// </summary>
    ExportViewOptionManager( )
    {
      Reset();
    }
    
    #endregion

    #region Private Data members

    Document mActiveDocument;

    IExportViewDataStorage mExportViewDataStorage;
    #endregion
  }
}
