using System;
using System.Collections.Generic;
using System.Linq;
using System.Resources;
using Autodesk.Revit.Addin.ExportViewSelector.Properties;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace Autodesk.Revit.Addin.ExportViewSelector
{
  /// <summary>
  /// Manual mode: the command opens its own transaction group and transactions.
  /// </summary>
  [Transaction(TransactionMode.Manual)]
  public class ExportViewSelectorApp : IExternalApplication
  {

    /// <summary>
    /// Both prefixes are matched case-sensitively against the start of the central model's
    /// user-visible path.
    /// </summary>
    private static readonly string CLOUD_PATH_PREFIX_A360 = "A360://";
    private static readonly string CLOUD_PATH_PREFIX_BIM360 = "BIM 360://";

    #region IExternalApplication Members

    public Result OnShutdown(UIControlledApplication application)
    {
      return Result.Succeeded;
    }

    public Result OnStartup(UIControlledApplication application)
    {
      // Set an alias command who can attach to a run command button
      RevitCommandId customizedAlias = RevitCommandId.LookupCommandId("ID_VIEWS_FOR_A360");
      if (customizedAlias == null)
        return Result.Failed;

      // The command Id attach to an button must be AddInCommand type
      AddInCommandBinding addInCommandBinding = application.CreateAddInCommandBinding(customizedAlias);
      addInCommandBinding.Executed += executed;
      addInCommandBinding.CanExecute += canExecute;

      return Result.Succeeded;
    }

    #endregion

    public void executed(object sender, Autodesk.Revit.UI.Events.ExecutedEventArgs e)
    {
      Document doc = e.ActiveDocument;
      if (doc == null)
        return;

      UIApplication uiApp = new UIApplication(doc.Application);

      ExportViewOptionData exportViewOptionData = null;

      // While stored options are read, any Revit dialog is closed automatically so the read does
      // not wait on the user. The finally block removes the handler even if reading throws.
      uiApp.DialogBoxShowing += _uiapplication_DialogBoxShowing;
      try
      {
        exportViewOptionData = ExportViewOptionHelper.GetExportViewData(doc);
      }
      finally
      {
        uiApp.DialogBoxShowing -= _uiapplication_DialogBoxShowing;
      }

      if (exportViewOptionData == null)
        return;

      // The group gathers every transaction the dialog commits. Assimilate merges them into one
      // undo step named STR_ModifyViewSet.
      using (TransactionGroup tg = new TransactionGroup(doc, Resources.STR_ModifyViewSet))
      {
        tg.Start();

        uiApp.DialogBoxShowing += _uiapplication_DialogBoxShowing;
        try
        {
          // Binds the sheet set manager to this document again before building the dialog data and
          // saving, with the same automatic dialog closing.
          ExportViewSheetSetManager.Instance.Initialize(doc);
        }
        finally
        {
          uiApp.DialogBoxShowing -= _uiapplication_DialogBoxShowing;
        }

        // Generate initial data for the dialog.
        ExportViewSelectorDlgInitialData initialData = null;
        switch (exportViewOptionData.MajorVersion)
        {
          // Old per-view data becomes the views of one new set named STR_UpgradeSetName.
          case 1: // data storage format v1.0.0.0
            initialData = ExportViewSelectorDlgInitialData.CreateWithNewSet(
              null, exportViewOptionData.ExportViews, Resources.STR_UpgradeSetName);
            break;
          case 2:
            // Saved ids that no longer resolve to an element are dropped, so the dialog never
            // marks a missing set as included.
            var existingViewSetIds = ExportViewSheetSetManager.Instance.GetExportViewSheetSetIdArray()
              .Where(id => doc.GetElement(new ElementId(id)) != null);
            initialData = ExportViewSelectorDlgInitialData.CreateWithNewSet(
              existingViewSetIds.ToArray(), new List<View>());
            break;
          default:
            // With no saved data, the dialog starts with one new empty set that uses the default
            // name.
            initialData = ExportViewSelectorDlgInitialData.CreateWithNewSet(null, new List<View>());
            break;
        }

        uiApp.DialogBoxShowing += _uiapplication_DialogBoxShowing;
        ExportViewSelectorDlg dlg = null;
        try
        {
          dlg = new ExportViewSelectorDlg(doc, initialData);
          // The dialog raises Save on OK. e.Handled is set true only after the save commits.
          dlg.Save += ExportViewSelectorDlg_Save;
        }
        finally
        {
          uiApp.DialogBoxShowing -= _uiapplication_DialogBoxShowing;
        }

        dlg.ShowDialog();
        // Assimilate runs whatever the dialog result; with nothing committed inside the group, no
        // change is recorded.
        tg.Assimilate();
      }
    }

    private void ExportViewSelectorDlg_Save(object sender, ExportViewSelectorSaveEventArgs e)
    {
      if (e == null)
        return;

      // If the user cancels a warning, Handled stays false and nothing is written.
      if (!ValidateSelection(e.Document, e.Data))
        return;

      var transactionStatus = SaveViewSheetSets(e.Document, e.Data);
      if (transactionStatus == TransactionStatus.Committed)
        e.Handled = true;
    }

    bool ValidateSelection(Autodesk.Revit.DB.Document document, IList<ExportViewSetData> data)
    {
      // Warns when no set is included, or when every set is empty. Two unchecked sets trigger the
      // warning about publishing default views. Cancel is the default button.
      if (data.All(d => !d.Included) || data.All(d => d.Count == 0))
      {
        bool isCloudModel = GetIsCloudModel(document);
        var dialog = new TaskDialog(Resources.STR_Warning)
        {
          MainInstruction = isCloudModel
          ? Resources.STR_ConfirmPublishDefaultViewsMessage_C4R
          : Resources.STR_ConfirmPublishDefaultViewsMessage,
          TitleAutoPrefix = false,
          CommonButtons = TaskDialogCommonButtons.Ok | TaskDialogCommonButtons.Cancel,
          DefaultButton = TaskDialogResult.Cancel
        };
        var result = dialog.Show();
        if (result != TaskDialogResult.Ok)
          return false;
      }

      else if (data.Where(d => d.Included).Any(d => d.Count == 0))
      {
        var dialog = new TaskDialog(Resources.STR_Warning)
        {
          MainInstruction = string.Format(Resources.STR_ConfirmSelectedSetsWithNoIncludedView,
            string.Join(", ", data.Where(d => d.Included && d.Count == 0).Select(d => d.ViewSheetSetName))),
          TitleAutoPrefix = false,
          CommonButtons = TaskDialogCommonButtons.Ok | TaskDialogCommonButtons.Cancel,
          DefaultButton = TaskDialogResult.Cancel
        };
        var result = dialog.Show();
        if (result != TaskDialogResult.Ok)
          return false;
      }

      return true;
    }

    private static bool GetIsCloudModel(Document document)
    {
      // Without a central model path, the model is treated as not in the cloud.
      ModelPath modelPath = document?.GetWorksharingCentralModelPath();
      if (modelPath == null)
        return false;

      string userVisiblePath = ModelPathUtils.ConvertModelPathToUserVisiblePath(modelPath);
      return !string.IsNullOrEmpty(userVisiblePath)
        && (userVisiblePath.StartsWith(CLOUD_PATH_PREFIX_A360)
          || userVisiblePath.StartsWith(CLOUD_PATH_PREFIX_BIM360));
    }

    private static void _uiapplication_DialogBoxShowing(object sender, Autodesk.Revit.UI.Events.DialogBoxShowingEventArgs e)
    {
      // Closes every dialog Revit shows while this handler is attached, instead of leaving it open
      // for the user.
      e.OverrideResult((int)TaskDialogResult.Close);
    }

    /// <summary>
    /// Find and remove specific set from an array of view sheet sets.
    /// </summary>
    /// <param name="id">The id of the set to be looked for.</param>
    /// <param name="viewSheetSets">A list of view sheet sets.</param>
    /// <returns>Found set if any.</returns>
    ViewSheetSet PopViewSheetSet(int id, List<ViewSheetSet> viewSheetSets)
    {
      // Removes only the first set with the id, so a later lookup of the same id finds nothing.
      var count = viewSheetSets.Count;
      ViewSheetSet foundViewSheetSet = null;
      int foundViewSheetSetIndex = -1;
      for (int i = 0; i < count; i++)
      {
        if (viewSheetSets[i].Id.IntegerValue == id)
        {
          foundViewSheetSet = viewSheetSets[i];
          foundViewSheetSetIndex = i;
          break;
        }
      }

      if (foundViewSheetSetIndex >= 0)
        viewSheetSets.RemoveAt(foundViewSheetSetIndex);

      return foundViewSheetSet;
    }

    /// <summary>
    /// Save data of the view sheet sets to the document.
    /// </summary>
    /// <param name="doc">The document of the current project.</param>
    /// <param name="setDataList">List of data of the view sheet sets.</param>
    /// <returns>Whether the transaction succeeds.</returns>
    TransactionStatus SaveViewSheetSets(Document doc, IList<ExportViewSetData> setDataList)
    {
      // Everything from one Save click commits or rolls back together.
      using (var tr = new Transaction(doc, "Save Sets"))
      {
        var transactionStatus = tr.Start();
        // If the transaction cannot start, an error is shown and the status is returned, so the
        // Save handler leaves Handled false.
        if (transactionStatus != TransactionStatus.Started)
        {
          var dlg = new TaskDialog(Resources.STR_Error)
          {
            MainInstruction = Resources.STR_SaveSetFailedMessage,
            TitleAutoPrefix = false,
          };
          dlg.Show();
          return transactionStatus;
        }

        var printManager = doc.PrintManager;
        var originalPrintSetting = printManager.PrintRange;

        // The view sheet settings are worked on with the print range set to Select. The original
        // range is put back before commit.
        printManager.PrintRange = PrintRange.Select;
        var viewSheetSetting = printManager.ViewSheetSetting;

        // Obtain a list of new view sheet sets excluding obsolete ones.
        var newViewSheetSetIds = setDataList
          .Where(evsd => !evsd.IsNew).Select(evsd => evsd.ViewSheetSetId).Distinct().ToList();
        var allViewSheetSets = ExportViewUtility.GetViewSheetSetList(doc);
        var obsoleteViewSheetSets = allViewSheetSets.Where(
          vss => !newViewSheetSetIds.Contains(vss.Id.IntegerValue)).ToList();

        // Delete obsolete view sheet sets.
        foreach (var viewSheetSet in obsoleteViewSheetSets)
        {
          // Delete acts on the current set, so each obsolete set is made current first.
          viewSheetSetting.CurrentViewSheetSet = viewSheetSet;
          viewSheetSetting.Delete();
          allViewSheetSets.Remove(viewSheetSet);
        }

        var exportViewSetIds = new List<int>(setDataList.Count);
        foreach (var setData in setDataList)
        {
          ViewSet viewSetToSave = null;

          if (setData.IsNew)
          {
            // A new set starts from the in-session selection, saved under the dialog's name. If
            // SaveAs fails, the set is skipped and not exported. Views are written only when they
            // differ from the in-session ones.
            viewSheetSetting.CurrentViewSheetSet = viewSheetSetting.InSession;
            var success = viewSheetSetting.SaveAs(setData.ViewSheetSetName);
            if (!success)
              continue;

            if (!AreSameViewSet(setData.ViewSet, viewSheetSetting.InSession.Views))
              viewSetToSave = setData.ViewSet;
          }

          else if (setData.GetIsModified())
          {
            // Modified before
            if (setData.Included)
              exportViewSetIds.Add(setData.ViewSheetSetId);

            // A set missing from the document is skipped, even though its id was already recorded
            // above when Included.
            var viewSheetSet = PopViewSheetSet(setData.ViewSheetSetId, allViewSheetSets);
            if (viewSheetSet == null)
              continue;

            viewSheetSetting.CurrentViewSheetSet = viewSheetSet;
            // Rename acts on the current set, so the set is made current first.
            if (viewSheetSet.Name != setData.ViewSheetSetName)
              viewSheetSetting.Rename(setData.ViewSheetSetName);

            viewSetToSave = setData.ViewSet;
            if (AreSameViewSet(viewSetToSave, viewSheetSet.Views))
              viewSetToSave = null;
          }

          else
          {
            // Not modified before
            if (setData.Included)
              exportViewSetIds.Add(setData.ViewSheetSetId);

            // An unmodified set stays as it is; popping it only removes it from the working list.
            PopViewSheetSet(setData.ViewSheetSetId, allViewSheetSets);
            continue;
          }

          // Save changes
          var viewSheetSetToSave = viewSheetSetting.CurrentViewSheetSet as ViewSheetSet;
          if (viewSheetSetToSave != null)
          {
            if (viewSetToSave != null)
            {
              viewSheetSetToSave.Views = viewSetToSave;
              viewSheetSetting.Save();
            }

            // Guards against recording the same id twice.
            if (setData.Included && !exportViewSetIds.Contains(viewSheetSetToSave.Id.IntegerValue))
              exportViewSetIds.Add(viewSheetSetToSave.Id.IntegerValue);
          }
        }

        // Get ids of previous view sheet sets.
        var exportViewSheetSetIds = ExportViewSheetSetManager.Instance.GetExportViewSheetSetIdArray();

        // Check whether they equal to the ids passed out from the dialog.
        bool differentIds
          = exportViewSheetSetIds.Count != exportViewSetIds.Count
          || exportViewSheetSetIds.Except(exportViewSetIds).Any();

        // Save new ids if they are different from previous ones.
        if (differentIds)
          ExportViewSheetSetManager.Instance.SaveExportViewSheetSetIds(exportViewSetIds);

        // The user's print range is put back before commit, so the document keeps it.
        printManager.PrintRange = originalPrintSetting;

        return tr.Commit();
      }
    }

    /// <summary>
    /// Check whether contents of 2 view sets are identical.
    /// It only concerns about views;
    /// other types of object in the views are ignored.
    /// </summary>
    /// <param name="set1">The 1st set.</param>
    /// <param name="set2">The 2nd set.</param>
    /// <returns>True if they have the same items.</returns>
    bool AreSameViewSet(ViewSet set1, ViewSet set2)
    {
      // If the two sets are both null, they are identical.
      if (set1 == null && set2 == null)
        return true;

      // If one set is null, it is not identical to the other one.
      if (set1 == null || set2 == null)
        return false;

      // Size counts every element, not just views, so different non-view contents already make the
      // sets unequal.
      if (set1.Size != set2.Size)
        return false;

      // Put ids of all views into a set and check whether they contain the same ids
      // For view set to collect all kind of revit elements and identify different elements,
      // The old lower version code check element.GetType() to convert element objects
      // so we need to keep it for compatible.
      var set1Ids = new HashSet<int>();
      foreach (var element in set1)
      {
        if (element is View view)
          set1Ids.Add(view.Id.IntegerValue);
      }

      var set2Ids = new HashSet<int>();
      foreach (var element in set2)
      {
        if (element is View view)
          set2Ids.Add(view.Id.IntegerValue);
      }

      // Equal when both hold the same view ids, in any order.
      return !set1Ids.Except(set2Ids).Any() && !set2Ids.Except(set1Ids).Any();
    }

    private void canExecute(object sender, Autodesk.Revit.UI.Events.CanExecuteEventArgs e)
    {
      // Disabled with no active document and in family documents.
      if (e.ActiveDocument != null && !e.ActiveDocument.IsFamilyDocument)
        e.CanExecute = true;
      else
        e.CanExecute = false;

    }
  }
}
