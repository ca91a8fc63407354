using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Reflection;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Linq;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Interop;
using System.Windows.Threading;
using System.Text.RegularExpressions;
using System.Windows.Input;
using System.Windows.Documents;

using WinForms = System.Windows.Forms;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using Autodesk.Revit.Addin.ExportViewSelector;
using Autodesk.Revit.Addin.ExportViewSelector.Dialog;
using Autodesk.Revit.Addin.ExportViewSelector.Properties;

namespace Autodesk.Revit.Addin.ExportViewSelector
{
    /// <summary>
    /// Interaction logic for ExportViewSelectorDlg.xaml
    /// </summary>
    public partial class ExportViewSelectorDlg : Window
    {
        /// <summary>
        /// The initial set data which are designed to be immutable, we need it to compare the final results
        /// to figure out the pending changes.
        /// </summary>
        private readonly IList<ExportViewSetData> mInitialExportViewSetDataList = null;

        private GridViewColumnHeader mLastHeaderClicked = null;
        private GridViewColumnHeader mSelectSetsLastHeaderClicked = null;
        private WindowInteropHelper mWindowHelper;

        private ListSortDirection mLastDirection = ListSortDirection.Ascending;

        private const string ViewsDefaultSortByPropertyName = "ViewName";
        private ListSortDirection mSelectSetsLastDirection = ListSortDirection.Ascending;
        private const string ViewSetsDefaultSortByPropertyName = "ViewSheetSetName";

        private enum ViewFilter
        {
            ThreeDViewsInSet = 0,
            ViewsInSet = 1,
            SheetsInSet = 2,
            AllViewsAndSheetsInSet = 3,
            ThreeDViewsInModel = 4,
            ViewsInModel = 5,
            SheetsInModel = 6,
            AllViewsAndSheetsInModel = 7
        }

        private ExportViewListItemData mActiveExportViewListItem = null;
        private ExportViewSetData mActiveExportViewSetDataListItem = null;

        #region DllImport
        [DllImport("user32.dll", SetLastError = true)]
        private static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        [DllImport("user32.dll")]
        private static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter,
            int X, int Y, int cx, int cy, int uFlags);
        #endregion

        /// <summary>
        /// Private member variables
        /// </summary>
        #region Win API Functions and Constants
        private static readonly int GWL_STYLE = -16;
        private static readonly int WS_MAXIMIZEBOX = 0x10000;
        private static readonly int WS_MINIMIZEBOX = 0x20000;

        private static readonly int SWP_NOMOVE = 0X2;
        private static readonly int SWP_NOSIZE = 1;
        private static readonly int SWP_NOZORDER = 0X4;
        private static readonly int SWP_FRAMECHANGED = 0X0020;
        #endregion

        /// <summary>
        /// Raised when Save button is clicked with dirty data
        /// </summary>
        public event EventHandler<ExportViewSelectorSaveEventArgs> Save = null;

        /// <summary>
        /// Check out if any data item changed or any set item changed.
        /// </summary>
        public bool IsDirty
        {
            get
            {
                // Both new sets and changed sets count as dirty. Sets deleted from the list are
                // found through the initial list, which keeps them after they are removed. A set
                // that is created and then deleted in the same session is in neither place, so it
                // does not make the dialog dirty.
                if (mListViewSelectSets.Items.OfType<ExportViewSetData>().Any(e => e.GetIsModified() || e.IsNew))
                {
                    return true;
                }
                return mInitialExportViewSetDataList.Any(e => e.IsDeleted);
            }
        }

        public string SelectedViewSheetSetName { get; private set; }

        public ExportViewSelectorDlg(Document doc, ExportViewSelectorDlgInitialData initalData)
        {
            InitializeComponent();
            // The initial list must be built before Initialize, because Initialize fills the set
            // list view from it.
            this.mInitialExportViewSetDataList = GetInitialExportViewSetDataList(doc, initalData?.IncludedViewSheetSetIds ?? new int[] {});
            Initialize(doc, initalData);
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);

            WindowInteropHelper wndHelper = new WindowInteropHelper(this);

            IntPtr hWnd = wndHelper.Handle;
            int iWindowStyle = GetWindowLong(hWnd, GWL_STYLE);
            // Removing both caption buttons leaves only the close button on this owned dialog.
            iWindowStyle &= ~(WS_MAXIMIZEBOX | WS_MINIMIZEBOX);
            SetWindowLong(hWnd, GWL_STYLE, iWindowStyle);
            // A changed window style only takes effect after SWP_FRAMECHANGED. The other flags
            // keep the position, size and z-order as they are.
            SetWindowPos(hWnd, IntPtr.Zero, 0, 0, 0, 0, SWP_FRAMECHANGED | SWP_NOMOVE | SWP_NOSIZE | SWP_NOZORDER);
        }

        /// <summary>
        /// Initialize Control Customization GUI
        /// </summary>
        private void Initialize(Document doc, ExportViewSelectorDlgInitialData initialData)
        {
            mWindowHelper = new WindowInteropHelper(this);

            Process process = Process.GetCurrentProcess();
            if (process != null)
            {
                // Making the host main window the owner lets WindowStartupLocation CenterOwner
                // centre the dialog over it and keeps it above that window.
                mWindowHelper.Owner = process.MainWindowHandle;
            }

            Document = doc;

            if (initialData == null)
            {
                // With no initial data, the dialog works as if asked for one new empty set with a
                // default name.
                initialData = ExportViewSelectorDlgInitialData.CreateWithNewSet(null, new List<View>(), null);
            }
            InitialData = initialData;  // Cache the initial data for later use (it would be overly clumsy to pass it to all subsequent logic)

            ViewIconMap = new Dictionary<ViewType, string>();
            ViewListItemDataMap = new Dictionary<View, ExportViewListItemData>();
            LastClickedView = null;
            LastShownView = null;

            //Get All the Printable views
            PrintableViews = GetPrintableViews();
            VisibleExportViewListItemDataList = new List<ExportViewListItemData>();

            InitializeSetListView(mInitialExportViewSetDataList);

            // Register necessary handlers
            this.Closed += ExportViewSelectorDlg_Closed;

            // Fill view icon maps
            FillViewIconMap();
        }

        /// <summary>
        /// Populate the view set with a list of ExportViewSetData instances, which wrap ViewSheetSet to provide view inclusion changed feature
        /// </summary>
        private void InitializeSetListView(IList<ExportViewSetData> dataCollection)
        {
            foreach (ExportViewSetData item in dataCollection)
            {
                mListViewSelectSets.Items.Add(item);
            }

            mListViewSelectSets.SelectedValuePath = ViewSetsDefaultSortByPropertyName;
            mListViewSelectSets.DisplayMemberPath = ViewSetsDefaultSortByPropertyName;
            // The set list always starts sorted by name, ascending.
            Sort(ViewSetsDefaultSortByPropertyName, ViewSetsDefaultSortByPropertyName, mSelectSetsLastDirection, mListViewSelectSets.Items);
        }

        /// <summary>
        /// Update inclusion filter for selected set of views as check state changes
        /// </summary>
        private void OnCheckBoxStatusChanged(object sender, RoutedEventArgs e)
        {
            CheckBox checkBox = sender as CheckBox;
            if (checkBox == null) return;

            // Attach checked item data, must be NOT NULL
            View checkedItemData = checkBox.Tag as View;
            // The Tag is bound to the row's View. A row without one cannot change set membership.
            if (checkedItemData == null) return;

            ExportViewSetData selectedExportViewSetDataItem = mListViewSelectSets.SelectedItem as ExportViewSetData;
            if (selectedExportViewSetDataItem == null) return;

            if (checkBox.IsChecked == true)
            {
                selectedExportViewSetDataItem.AddView(checkedItemData);
            }
            else
            {
                selectedExportViewSetDataItem.RemoveView(checkedItemData);
            }
        }

        /// <summary>
        /// Refresh views info, like preview content, check state, visibility
        /// </summary>
        private void UpdateViewsState()
        {
            ExportViewSetData selectedDataItem = (ExportViewSetData)mListViewSelectSets.SelectedItem;

            foreach (ExportViewListItemData data in mListViewOption.Items)
            {
                // Check states always mirror the currently selected set. With no selection, every
                // row is unchecked.
                if (selectedDataItem != null && selectedDataItem.Contains(data.View))
                {
                    data.Included = true;
                }
                else
                {
                    data.Included = false;
                }
            }

            SetActiveExportViewSetDataListItem(selectedDataItem);

            // A set marked Included opens on "All views and sheets in set". SelectFilter returns
            // true only when the combo index actually changed, and that change raises
            // SelectionChanged, which refreshes the list. Refreshing only when it returns false
            // avoids doing the work twice.
            if (selectedDataItem != null && selectedDataItem.Included)
            {
                if(!SelectFilter(ViewFilter.AllViewsAndSheetsInSet))
                {
                    // If the filter did not change, refresh the contents
                    RefreshContents();
                }
            }
            else
            {
                RefreshContents();
            }
        }

        private static IList<ExportViewSetData> GetInitialExportViewSetDataList(Document doc, IList<int> includedViewSheetSetIds)
        {
            List<ExportViewSetData> results = new List<ExportViewSetData>();
            List<ViewSheetSet> viewSheetSetList = ExportViewUtility.GetViewSheetSetList(doc);
            foreach (ViewSheetSet item in viewSheetSetList)
            {
                // A set is marked Included when its element id appears in the caller's list of
                // included ids.
                ExportViewSetData dataItem = new ExportViewSetData(item, includedViewSheetSetIds.Any(sheetSetId => sheetSetId == item.Id.IntegerValue));
                results.Add(dataItem);
            }
            return results;
        }

        /// <summary>
        /// Collect Items in the View Set listview
        /// </summary>
        /// <returns>A collection of all the set items</returns>
        public IList<ExportViewSetData> GetExportViewSetDataList()
        {
            return mListViewSelectSets.Items.OfType<ExportViewSetData>().ToArray();
        }

        /// <summary>
        /// The cached initial data
        /// </summary>
        private ExportViewSelectorDlgInitialData InitialData { get; set; }

        private View LastClickedView { get; set; }
        private View LastShownView { get; set; }

        /// <summary>
        /// Retrieve all printable views within the document
        /// </summary>
        /// <returns>All printable views</returns>
        private List<View> GetPrintableViews()
        {
            Document doc = Document;
            FilteredElementCollector collector = new FilteredElementCollector(doc);
            FilteredElementIterator iterator = collector.OfClass(typeof(View)).GetElementIterator();
            List<View> viewList = new List<View>();

            while (iterator.MoveNext())
            {
                View view = iterator.Current as View;

                // Views that cannot be printed never reach the list, so they cannot be previewed
                // or added to a set.
                if (view != null && view.CanBePrinted)
                {
                    viewList.Add(view);
                }
            }

            return viewList;
        }

        /// <summary>
        /// Fill the View Column Icon types
        /// </summary>
        private void FillViewIconMap()
        {
            // A null entry drops that view type from the list in Window_Loaded. Every type a
            // printable view can have needs an entry here, because Window_Loaded reads this map
            // through the indexer, and the indexer throws for a missing key.
            ViewIconMap[ViewType.Undefined] = null;
            ViewIconMap[ViewType.FloorPlan] = ProduceIconUri("plan_view_create.ico");
            ViewIconMap[ViewType.CeilingPlan] = ProduceIconUri("ceiling_plan_view_create.ico");
            ViewIconMap[ViewType.Elevation] = ProduceIconUri("view_elevation_create.ico");
            ViewIconMap[ViewType.ThreeD] = ProduceIconUri("view_3d_orthographic_create.ico");
            ViewIconMap[ViewType.Schedule] = null;
            ViewIconMap[ViewType.DrawingSheet] = ProduceIconUri("sheet.ico");
            ViewIconMap[ViewType.ProjectBrowser] = null;
            ViewIconMap[ViewType.Report] = null;
            ViewIconMap[ViewType.DraftingView] = ProduceIconUri("view_2d_drafting_create.ico");
            ViewIconMap[ViewType.Legend] = null;
            ViewIconMap[ViewType.SystemBrowser] = null;
            ViewIconMap[ViewType.EngineeringPlan] = ProduceIconUri("structural_plan_view_create.ico");
            ViewIconMap[ViewType.AreaPlan] = ProduceIconUri("area_scheme_create.ico");
            ViewIconMap[ViewType.Section] = ProduceIconUri("view_section_create.ico");
            ViewIconMap[ViewType.Detail] = ProduceIconUri("view_2d_callout_create.ico");
            ViewIconMap[ViewType.CostReport] = null;
            ViewIconMap[ViewType.LoadsReport] = null;
            ViewIconMap[ViewType.PresureLossReport] = null;
            ViewIconMap[ViewType.ColumnSchedule] = null;
            ViewIconMap[ViewType.PanelSchedule] = null;
            ViewIconMap[ViewType.Walkthrough] = null;
            ViewIconMap[ViewType.Rendering] = null;
            ViewIconMap[ViewType.Internal] = null;
        }

        /// <summary>
        /// Produce icon uri to be used in XAML binding
        /// </summary>
        private string ProduceIconUri(string iconName)
        {
            return ExportViewUtility.ProduceIconUri(iconName);
        }

        private bool Is3DView(View view)
        {
            return view != null && view is View3D;
        }

        private bool IsSheet(View view)
        {
            return view != null && view is ViewSheet;
        }

        /// <summary>
        /// Select filter in the combo box
        /// </summary>
        /// <returns>whether selection changed</returns>
        private bool SelectFilter(ViewFilter filter)
        {
            int oldSelectedIndex = mComboBoxCategory.SelectedIndex;
            int index = (int)filter;
            // An index outside the enum range falls back to "All views and sheets in model". The
            // combo items must stay in the same order as the ViewFilter values.
            if(index < (int)ViewFilter.ThreeDViewsInSet || index > (int)ViewFilter.AllViewsAndSheetsInModel)
            {
                index = (int)ViewFilter.AllViewsAndSheetsInModel;  // Default to All Views
            }
            mComboBoxCategory.SelectedIndex = index;

            // True means the combo selection changed, so SelectionChanged has fired, or will fire
            // once the window is loaded.
            return oldSelectedIndex != index;
        }

        private List<ExportViewListItemData> VisibleExportViewListItemDataList { get; set; }

        private void RefreshContents()
        {
            int filterType = mComboBoxCategory.SelectedIndex;
            int contentCounter = mListViewOption.Items.Count;
            ExportViewSetData current = (ExportViewSetData)mListViewSelectSets.SelectedItem;
            if (current == null) return;

            View view = null;
            // The visible list is rebuilt from scratch on every refresh. Without this clear, rows
            // from the previous filter would stay searchable.
            ClearSearchDatabase();

            for (int index = 0; index < contentCounter; index++)
            {
                ExportViewListItemData data = mListViewOption.Items[index] as ExportViewListItemData;
                if (data != null && data.View != null)
                {
                    view = data.View;
                    bool visible = false;

                    switch (filterType)
                    {
                        case (int)ViewFilter.ThreeDViewsInSet:
                            visible = Is3DView(view) && current.Contains(view);
                            break;
                        case (int)ViewFilter.ViewsInSet:
                            visible = !IsSheet(view) && current.Contains(view);
                            break;
                        case (int)ViewFilter.SheetsInSet:
                            visible = IsSheet(view) && current.Contains(view);
                            break;
                        case (int)ViewFilter.AllViewsAndSheetsInSet:
                            visible = current.Contains(view);
                            break;
                        case (int)ViewFilter.ThreeDViewsInModel:
                            visible = Is3DView(view);
                            break;
                        case (int)ViewFilter.ViewsInModel:
                            visible = !IsSheet(view);
                            break;
                        case (int)ViewFilter.SheetsInModel:
                            visible = IsSheet(view);
                            break;
                        case (int)ViewFilter.AllViewsAndSheetsInModel:
                            visible = true;
                            break;
                        default:
                            visible = true;
                            break;
                    }

                    data.Visible = visible;
                    
                    // Only rows that pass the category filter are collected. The search below
                    // works within this subset and never brings back a row the filter has hidden.
                    if (data.Visible) VisibleExportViewListItemDataList.Add(data);
                }
            }

            //Reset row and colume number for displaying fixed rows and colume each page
            mScrollBar.ScrollToHome();
            mScrollBar.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            mScrollBar.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;

            //re-search with the search keywords
            SearchKeyWords();
        }

        /// <summary>
        /// Turn off preview control
        /// </summary>
        private void TurnOffPreviewUI()
        {
            SetPreviewHintText(Properties.Resources.STR_Label_NoPreview);
            mWindowsFormsHost.Visibility = System.Windows.Visibility.Hidden;
            mLabelNoPreviewHint.Visibility = System.Windows.Visibility.Visible;
            mImageNoPreview.Visibility = System.Windows.Visibility.Visible;
            mRectangleNoPreview.Visibility = System.Windows.Visibility.Visible;
        }

        /// <summary>
        /// Turn on preview control
        /// </summary>
        private void TurnOnPreviewUI(View view)
        {
            SetPreviewHintText(String.Format(Properties.Resources.STR_Label_PreviewTemplate, view.Title));
            mWindowsFormsHost.Visibility = System.Windows.Visibility.Visible;
            mLabelNoPreviewHint.Visibility = System.Windows.Visibility.Hidden;
            mImageNoPreview.Visibility = System.Windows.Visibility.Hidden;
            mRectangleNoPreview.Visibility = System.Windows.Visibility.Hidden;
        }

        /// <summary>
        /// Update preview control for certain sheet or view
        /// </summary>
        private void UpdatePreviewContent(View view)
        {
            if (view == null)
            {
                DisposePreviewControl();
                TurnOffPreviewUI();
                CurrentView = view;
                return;
            }

            //WORKAROUND FOR INCONSISTENT CACHING BEHAVIOR
            //=================================================================
            //if the the last clicked view is same to the last shown view, 
            //but the current view is different with the last shown view
            //need to refresh once
            //
            //VERY STRANGE BUG!!:
            //=================================================================
            //1. When clicks multiple views at the same folder one by one (from 1 to 5)
            //2. Previewing them; at this time, LastClickedView shouldn't be equal to LastShownView
            //   unless the view content is same. However, BecauseOf some very strange caching thing, 
            //   the content is cached by ElementID, not by filePath+ElementId, so if multiple files
            //   have same YAZ views, then this strange thing happened ):
            //   Problem: For example, last view is 3 and current view is 1 , so that 1 equals to 3, 
            //   that shouldn't have happened unless these two views are same. (Actually they are
            //   different datas from different projects)
            //3. Also, even the content of the preview is cached, the scale of the cached view 
            //   is different with current view;

            //=================================================================
            bool isAbnormalSituation = false;
            // A view can be asked for again without having been shown. For example, a click while
            // preview is off sets CurrentView but not LastShownView. Turning preview on then
            // repeats the same view, and this flag forces the control to be built.
            if (view == CurrentView && LastShownView != CurrentView)
            {
                //abnormal situation: see above
                isAbnormalSituation = true;
            }

            //IMPORTANT:
            //===================================================================
            //Until dispose the preview control, refresh the preview control
            if (view.CanBePrinted && (CurrentView != view || isAbnormalSituation) )
            {
                // When the preview panel is hidden, no control is created, but CurrentView and the
                // highlighted row still follow the click.
                if (IsPreviewStatusOn)
                {
                    DisposePreviewControl();
                    // The old child is detached before the new control is created, so the host
                    // never holds a disposed control.
                    mPreviewContent.Child = null;
                    PreviewControl previewControl = new PreviewControl(Document, view.Id);
                    try
                    {
                        // A zoom failure is ignored. The control is still shown at its default
                        // zoom.
                        previewControl.UIView.ZoomToFit();          // Exception O.K. here
                    }
                    catch (Exception)
                    {
                    }
                    mPreviewContent.Visible = true;
                    mPreviewContent.Child = previewControl;
                    LastShownView = view;

                    TurnOnPreviewUI(view);
                }
                CurrentView = view;

                if (ViewListItemDataMap.ContainsKey(CurrentView))
                {
                    ActiveExportViewListItem = ViewListItemDataMap[CurrentView];
                }
            }
        }

        private void SetPreviewHintText(string previewHint)
        {
            // Set the content of the hint
            mLabelPreviewHint.Text = previewHint;

            // Provide a tooltip to view the full text (in-case the author has chosen a REALLY long
            // view/sheet name).

            TextBlock tip = new TextBlock();
            tip.Text = previewHint;
            tip.TextWrapping = TextWrapping.Wrap;
            mLabelPreviewHint.ToolTip = tip;
        }

        /// <summary>
        /// Dispose preview control when it is necessary
        /// </summary>
        private void DisposePreviewControl()
        {
            PreviewControl control = mPreviewContent.Child as PreviewControl;
            if (control != null)
            {
                mPreviewContent.Visible = false;
                control.Visibility = System.Windows.Visibility.Hidden;
                control.Dispose();
            }
        }

        /// <summary>
        /// Sort the view for GridView
        /// </summary>
        private void SortListView(GridViewColumnHeader headerClicked,
            ref GridViewColumnHeader lastHeaderClicked,
            ref ListSortDirection lastDirection,
            ItemCollection listViewItems,
            string defaultSortBy)
        {
            // The filler header to the right of the last column has the Padding role and must not
            // sort. A sortable header's Tag must hold the name of a property on the row data.
            if (headerClicked != null  && headerClicked.Column != null && headerClicked.Role != GridViewColumnHeaderRole.Padding)
            {
                ListSortDirection direction;
                if (headerClicked != lastHeaderClicked)
                {
                    // Clicking a new column always starts ascending. Clicking the same column
                    // again flips the direction.
                    direction = ListSortDirection.Ascending;
                }
                else
                {
                    if (lastDirection == ListSortDirection.Ascending)
                    {
                        direction = ListSortDirection.Descending;
                    }
                    else
                    {
                        direction = ListSortDirection.Ascending;
                    }
                }

                string sortBy = headerClicked.Tag.ToString();
                Sort(sortBy, defaultSortBy, direction, listViewItems);

                if (direction == ListSortDirection.Ascending)
                {
                    headerClicked.Column.HeaderTemplate = Resources["HeaderTemplateArrowUp"] as DataTemplate;
                }
                else
                {
                    headerClicked.Column.HeaderTemplate = Resources["HeaderTemplateArrowDown"] as DataTemplate;
                }

                // Remove arrow from previously sorted header  
                if (lastHeaderClicked != null && lastHeaderClicked != headerClicked)
                {
                    lastHeaderClicked.Column.HeaderTemplate = null;
                }
                    
                lastHeaderClicked = headerClicked;
                lastDirection = direction;
            }
        }

        private void Sort(string sortBy, string defaultSortByPropertyName, ListSortDirection direction, ItemCollection listViewItems)
        {
            ICollectionView dataView = CollectionViewSource.GetDefaultView(listViewItems);
            dataView.SortDescriptions.Clear();
            
            SortDescription sortDesc = new SortDescription(sortBy, direction);
            dataView.SortDescriptions.Add(sortDesc);

            // The default property breaks ties. For example, sorting by ViewType orders views of
            // the same type by ViewName, ascending.
            if (sortBy != defaultSortByPropertyName)
            {
                dataView.SortDescriptions.Add(new SortDescription(defaultSortByPropertyName, ListSortDirection.Ascending));
            }
            dataView.Refresh();
        }

        /// <summary>
        /// Check all items
        /// </summary>
        private void SetAllItems(bool isIncluded)
        {
            ExportViewSetData selectedDataItem = (ExportViewSetData)mListViewSelectSets.SelectedItem;
            if (selectedDataItem == null) return;

            int count = mListViewOption.Items.Count;
            for (int i = 0; i < count; i++)
            {
                ExportViewListItemData data = mListViewOption.Items[i] as ExportViewListItemData;
                // Only rows visible under both the current filter and the search are changed.
                // Hidden rows keep their membership.
                if (data != null && data.Visible)
                {
                    data.Included = isIncluded;
                    if (isIncluded)
                    {
                        selectedDataItem.AddView(data.View);
                    }
                    else
                    {
                        selectedDataItem.RemoveView(data.View);
                    }
                }
            }
        }

        #region Properties

        /// <summary>
        /// Document
        /// </summary>
        public Document Document { get; private set; }

        /// <summary>
        /// The chosen view to expand to show the original view
        /// </summary>
        private View CurrentView { get; set; }

        /// <summary>
        /// Mapping view type to icon uri
        /// </summary>
        private Dictionary<ViewType, string> ViewIconMap { get; set; }

        /// <summary>
        /// Mapping view to binding data (to maintain the same mapping Autodesk.Revit.DB.View)
        /// </summary>
        private Dictionary<View, ExportViewListItemData> ViewListItemDataMap { get; set; }

        /// <summary>
        /// All printable views
        /// </summary>
        private List<View> PrintableViews { get; set; }

        /// <summary>
        /// Default name for a new set
        /// </summary>
        private string DefaultSetName
        {
            get
            {
                return Properties.Resources.STR_DefaultSetName;
            }
        }

        private ExportViewListItemData ActiveExportViewListItem
        {
            get
            {
                return mActiveExportViewListItem;
            }
            set
            {
                ResetDefaultViewNameStyle(mActiveExportViewListItem);
                mActiveExportViewListItem = value;
                HighlightActiveViewNameStyle(mActiveExportViewListItem);
            }
        }

        private void SetActiveExportViewSetDataListItem(ExportViewSetData currentExportViewSetData)
        {
            if (mActiveExportViewSetDataListItem != null)
            {
                // reset the name color and style
                mActiveExportViewSetDataListItem.ViewSheetSetNameColor = ExportViewListItemData._defaultViewNameColor;
                mActiveExportViewSetDataListItem.ViewSheetSetNameFontWeight = ExportViewListItemData._defaultViewNameFontWeight;
            }
            
            this.mActiveExportViewSetDataListItem = currentExportViewSetData;

            if (mActiveExportViewSetDataListItem != null)
            {
                // highlight the name color and style
                mActiveExportViewSetDataListItem.ViewSheetSetNameColor = ExportViewListItemData._activeViewNameColor;
                mActiveExportViewSetDataListItem.ViewSheetSetNameFontWeight = ExportViewListItemData._activeViewNameFontWeight;
            }
        }
        #endregion

        /// <summary>
        /// Initialize Set Selection
        /// </summary>
        private void InitializeSetSelection()
        {
            if (mListViewSelectSets.Items.Count == 0)
            {
                // No initial selection, so create a new set for the user
                ExportViewSetData dataItem = AppendNewViewSheetSet(InitialData.DefaultViewSetName, false, false);
                
                IList<View> startingViews = InitialData.NewSetViews;
                foreach (View view in startingViews)
                {
                    dataItem.AddView(view);
                }
            }
            
            // Find a selected set
            ExportViewSetData selection = mListViewSelectSets.Items.OfType<ExportViewSetData>()
                .FirstOrDefault(e => e.Included);
            
            if (selection != null)
            {
                mListViewSelectSets.SelectedItem = selection;
            }
            else
            {
                mListViewSelectSets.SelectedIndex = 0;
            }

            ExportViewSetData selectedDataItem = (ExportViewSetData)mListViewSelectSets.SelectedItem;
            // An existing set opens showing its own contents. A brand-new set is empty, so it
            // opens showing the whole model.
            if (selectedDataItem != null && !selectedDataItem.IsNew)
            {
                SelectFilter(ViewFilter.AllViewsAndSheetsInSet);
            }
            else
            {
                SelectFilter(ViewFilter.AllViewsAndSheetsInModel);
            }     
        }

        private ExportViewSetData AppendNewViewSheetSet(string keyName = "", bool canUseKeyName = false, bool setCurrentSelected = true)
        {
            string newName = GetUniqueNewSetName(keyName, canUseKeyName);
            ExportViewSetData viewSheetSetData = new ExportViewSetData(newName, false);
            
            // Add to the listview
            mListViewSelectSets.Items.Add(viewSheetSetData);

            if (setCurrentSelected)
            {
                // Auto-select the new item
                mListViewSelectSets.SelectedItem = viewSheetSetData;
                mListViewSelectSets.ScrollIntoView(viewSheetSetData);
                // A new set is empty, so the model-wide filter is shown to let views be ticked
                // into it.
                SelectFilter(ViewFilter.AllViewsAndSheetsInModel);
            }

            return viewSheetSetData;
        }

        /// <summary>
        /// Get the List of all names for the defined Sets (including a "new" ones
        /// in progress.
        /// </summary>
        /// <returns></returns>
        private List<string> GetSetNames()
        {
            List<string> nameList = new List<string>();
            
            // Iterate all the items in the GridView, exported ViewSheetSets
            foreach (ExportViewSetData item in mListViewSelectSets.Items)
            {
                nameList.Add(item.ViewSheetSetName);
            }

            return nameList;
        }

        /// <summary>
        /// Get the unique new set name after looking through existing set names
        /// </summary>
        /// <param name="keyName">The proposed new set name</param>
        /// <param name="canUseKeyName">Whether the new set named by keyName is allowed</param>
        /// <returns>The unique new set name</returns>
        private string GetUniqueNewSetName(string keyName = "", bool canUseKeyName = false)
        {
            if (string.IsNullOrEmpty(keyName))
            {
                keyName = DefaultSetName;
            }

            List<string> nameList = GetSetNames();
            // When the key name is taken, or may not be used as it is, a counter is appended. For
            // example, with "Set" and "Set 1" taken, the result is "Set 2". With canUseKeyName
            // false, "Set" alone is never returned.
            if (canUseKeyName && !nameList.Contains(keyName))
            {
                return keyName;
            }

            // Append a counter until the name is unique
            int counter = 1;
            string result = "";
            while (true)
            {
                // The invariant culture keeps the counter digits the same whatever the UI culture
                // is.
                result = keyName + " " + counter.ToString(CultureInfo.InvariantCulture);
                if (!nameList.Contains(result))
                {
                    break;
                }
                counter++;
            }
            return result;
        }

        /// <summary>
        /// Check if IsPreviewStatusOn
        /// </summary>
        private bool IsPreviewStatusOn
        {
            get
            {
                return PreviewPanel.Visibility == System.Windows.Visibility.Visible;
            }
        }

        /// <summary>
        /// Turn on preview
        /// </summary>
        private void TurnOnPreview()
        {
            TogglePreview(true);

            // Make sure the preview continues to line up with the last selected option, if any
            // (and if the user accidentally closes the preview, and then re-opens it without alternatively selecting another option)
            this.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle,
                new Action(delegate()
                {
                    // The call is deferred to ApplicationIdle so that the panel made visible above
                    // has finished layout before the preview control is built.
                    UpdatePreviewContent(LastClickedView);
                }));
        }

        /// <summary>
        /// Turn off preview
        /// </summary>
        private void TurnOffPreview()
        {
            TogglePreview(false);
        }

        private void TogglePreview(bool turnOn)
        {
            string buttonText = turnOn ? Properties.Resources.STR_PreviewStatusOn
                : Properties.Resources.STR_PreviewStatusOff;

            mButtonPreview.Content = buttonText;

            if (turnOn && !IsPreviewStatusOn)
            {
                PreviewPanel.Visibility = System.Windows.Visibility.Visible;

                //force the actual width refresh!!
                PreviewPanel.UpdateLayout();

                // Moving Left by the panel width keeps the right edge, and the list side, where
                // they were. For example, a 320-wide panel moves Left by 320 and widens the window
                // by 320.
                mWindow.Left -= PreviewPanel.ActualWidth;
                mWindow.Width += PreviewPanel.ActualWidth;
                // MinWidth grows as well, so the list column cannot be squeezed by the added
                // panel.
                mWindow.MinWidth += PreviewPanel.ActualWidth;
            }
            else if (!turnOn && IsPreviewStatusOn)
            {
                // The width must be captured before collapsing, because ActualWidth drops to zero
                // afterwards.
                double decreasedWidth = PreviewPanel.ActualWidth;
                PreviewPanel.Visibility = System.Windows.Visibility.Collapsed;

                mWindow.Left += decreasedWidth;
                // MinWidth is lowered before Width, so the new Width is never below the old
                // minimum.
                mWindow.MinWidth -= decreasedWidth;
                mWindow.Width -= decreasedWidth;
            }
        }

        /// <summary>
        /// Clear search database
        /// </summary>
        private void ClearSearchDatabase()
        {
            VisibleExportViewListItemDataList.Clear();
        }

        private string CreateSearchKeyWord(string keyWord, bool escapeKeyWord = true)
        {
            // Each keyword becomes a lookahead anchored at the start. Joined together, they
            // require every keyword to appear somewhere, in any order. For example, "level 2"
            // matches both "Level 2 Plan" and "2 - Level A".
            return "(?=.*?" + (escapeKeyWord ? Regex.Escape(keyWord) : keyWord) + ")";
        }

        private void SearchKeyWords()
        {
            // An empty or all-space search shows every row that passed the filter.
            string keywords = this.mTextBoxSearch.Text.Trim().ToLower();
            if (string.IsNullOrEmpty(keywords))
            {
                //if no any keyword, just all visible
                for (int index = 0; index < VisibleExportViewListItemDataList.Count; index++)
                {
                    ExportViewListItemData rowData = VisibleExportViewListItemDataList[index];
                    rowData.Visible = true;
                }
            }
            else
            {
                //keywords is splitted by whitespace ' '
                char[] splitter = new char[] { ' ' };
                // Runs of spaces produce no empty keywords, so "a  b" gives two terms.
                string[] allKeyWords = keywords.Split(splitter, StringSplitOptions.RemoveEmptyEntries);

                string searchPattern = string.Empty;
                for (int i = 0; i < allKeyWords.Length; i++)
                {
                    searchPattern += CreateSearchKeyWord(allKeyWords[i], true);
                }

                for (int index = 0; index < VisibleExportViewListItemDataList.Count; index++)
                {
                    ExportViewListItemData rowData = VisibleExportViewListItemDataList[index];
                    // The search matches the displayed view name only, ignoring case.
                    var regexMatchResult = Regex.Match(rowData.ViewName, searchPattern, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
                    rowData.Visible = regexMatchResult.Success;
                }
            }
        }

        private void UpdateSearchClearButtonStatus()
        {
            bool hasKeywordsToClear = this.mTextBoxSearch.Text.Length > 0;
            if (hasKeywordsToClear)
            {
                this.mButtonSearchClear.Visibility = Visibility.Visible;
                //set the textBox Boarder as default
                this.mTextBoxSearch.BorderThickness = new Thickness(1, 1, 20, 1);
            }
            else
            {
                //set the textBox BorderThickness as hidden value
                this.mTextBoxSearch.BorderThickness = new Thickness(1, 1, 1, 1);
                this.mButtonSearchClear.Visibility = Visibility.Hidden;
                // Restore cursor position (since we hide the control for a blank search)
                this.mTextBoxSearch.Focus();
            }
        }

        #region Event Handlers

        /// <summary>
        /// Create a new ExportViewSet
        /// </summary>
        private void mButtonCreateSet_Click(object sender, RoutedEventArgs e)
        {
            //Get an unique new name
            string uniqueSetName = GetUniqueNewSetName();

            // Launch name input dialog
            NewNameDlg nameDlg = new NewNameDlg(uniqueSetName, GetSetNames(), false);
            nameDlg.Text = Properties.Resources.STR_NewSet;

            if (nameDlg.ShowDialog() == WinForms.DialogResult.OK)
            {
                // canUseKeyName is true, so the name entered in the dialog is used unchanged as
                // long as it is still unique.
                AppendNewViewSheetSet(nameDlg.NewName, true /*keyName is same to unique name, so just can*/);
                UpdateViewsState();    
            }
        }

        /// <summary>
        /// Duplicate the selected set
        /// </summary>
        private void mButtonDuplicateSet_Click(object sender, RoutedEventArgs e)
        {
            ExportViewSetData selectedItem = (ExportViewSetData)mListViewSelectSets.SelectedItem;
            if (selectedItem == null) return;

            // The proposed copy name is itself made unique. canUseKeyName lets the template result
            // stand when it is free.
            string uniqueSetName = GetUniqueNewSetName(string.Format(Properties.Resources.STR_DuplicateNameTemplate, selectedItem.ViewSheetSetName), true);

            // Launch rename dialog
            NewNameDlg nameDlg = new NewNameDlg(uniqueSetName, GetSetNames(), false);
            nameDlg.Text = Properties.Resources.STR_DuplicateSet;

            if (nameDlg.ShowDialog() == WinForms.DialogResult.OK)
            {
                ExportViewSetData newViewSheetSetData = AppendNewViewSheetSet(nameDlg.NewName, true /*keyName is same to unique name, so just can*/);
                // Views are copied only after the new set exists and has been selected.
                // UpdateViewsState then re-checks the rows against the copy.
                selectedItem.AssignViewsTo(newViewSheetSetData);
                UpdateViewsState();    
            }
        }

        /// <summary>
        /// Rename the selected set
        /// </summary>
        private void mButtonRenameSet_Click(object sender, RoutedEventArgs e)
        {
            ExportViewSetData selectedItem = (ExportViewSetData)mListViewSelectSets.SelectedItem;
            if (selectedItem == null) return;

            // Launch rename dialog
            NewNameDlg nameDlg = new NewNameDlg(selectedItem.ViewSheetSetName, GetSetNames(), true);
            nameDlg.Text = Properties.Resources.STR_RenameSet;

            if (nameDlg.ShowDialog() == WinForms.DialogResult.OK)
            {
                selectedItem.ViewSheetSetName = nameDlg.NewName;
            }
        }

        /// <summary>
        /// Delete the selected set
        /// </summary>
        private void mButtonDeleteSet_Click(object sender, RoutedEventArgs e)
        {
            ExportViewSetData selectedItem = (ExportViewSetData)mListViewSelectSets.SelectedItem;
            if (selectedItem == null) return;

            TaskDialog warnningMessageBox = new TaskDialog(Properties.Resources.STR_DeleteSet);
            warnningMessageBox.MainInstruction = string.Format(Properties.Resources.STR_ConfirmDeleteSetMessage, selectedItem.ViewSheetSetName);
            warnningMessageBox.CommonButtons = TaskDialogCommonButtons.Yes | TaskDialogCommonButtons.Cancel;
            warnningMessageBox.TitleAutoPrefix = false;
            TaskDialogResult tResult = warnningMessageBox.Show();
            if (tResult == TaskDialogResult.Yes)
            {
                // The item above the deleted one becomes the selection. For example, deleting
                // index 3 selects index 2, and deleting index 0 selects the new first item.
                int preSelectedIndex = mListViewSelectSets.SelectedIndex - 1;//the last selected index        
                mListViewSelectSets.Items.Remove(selectedItem);
                // Delete marks the set so that IsDirty and the save handler can still see it
                // through the initial list once it is gone from the view.
                selectedItem.Delete();

                if (mListViewSelectSets.Items.Count == 0)
                {
                    // The list is never left empty. A default-named set is added and selected.
                    AppendNewViewSheetSet(); // append without parameters resolves to a default naming / no seek. 
                }
                else
                {
                    mListViewSelectSets.SelectedIndex = preSelectedIndex < 0 ? 0 : preSelectedIndex;
                }
            }
        }

        private void mListViewSelectSetsOption_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdateViewsState();

            // Clear search for now (otherwise it can block the user from selecting new items, and they're invariably adjusting something else)
            mTextBoxSearch.Text = string.Empty;
        }

        private void ExportViewSelectorDlg_Closed(object sender, EventArgs e)
        {
            DisposePreviewControl();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Load all the views
            foreach (View view in PrintableViews)
            {
                // Types mapped to null have no icon and are left out of the list.
                if (ViewIconMap[view.ViewType] != null)
                {
                    // Only add views of supported types to the List
                    ExportViewListItemData dataItem = new ExportViewListItemData
                    {
                        View = view,
                        Visible = true,
                        Included = false,
                        ViewName = view.Title,
                        ViewNameColor = ExportViewListItemData._defaultViewNameColor,
                        ViewNameFontWeight = ExportViewListItemData._defaultViewNameFontWeight,
                        TypeIconUri = ViewIconMap[view.ViewType],
                        ViewType = view.ViewType,
                        Modifiable = true,
                        Id = view.Id
                    };

                    //Store in the listItem
                    mListViewOption.Items.Add(dataItem);
                    // Add throws if the same View is met twice, so each view has exactly one row.
                    ViewListItemDataMap.Add(dataItem.View, dataItem);
                }
            }

            // The view list starts grouped by type, with names ascending within each type.
            Sort("ViewType", ViewsDefaultSortByPropertyName, mLastDirection, mListViewOption.Items);

            // Default to turning off preview, since it has a negative performance impact
            TurnOffPreview();

            // The rows must exist before a set is selected, because selection sets their check
            // states.
            InitializeSetSelection();

            UpdateSearchClearButtonStatus();
        }

        /// <summary>
        /// For views set GridView sort
        /// </summary>
        private void GridViewColumnHeaderClickedHandler(object sender, RoutedEventArgs e)
        {
            GridViewColumnHeader headerClicked = e.OriginalSource as GridViewColumnHeader;
            SortListView(headerClicked, ref mLastHeaderClicked, ref mLastDirection, mListViewOption.Items, ViewsDefaultSortByPropertyName);
        }

        /// <summary>
        /// For views sets GridView sort
        /// </summary>
        private void SelectSetsGridViewColumnHeaderClickedHandler(object sender, RoutedEventArgs e)
        {
            GridViewColumnHeader headerClicked = e.OriginalSource as GridViewColumnHeader;
            SortListView(headerClicked, ref mSelectSetsLastHeaderClicked, ref mSelectSetsLastDirection, mListViewSelectSets.Items, ViewSetsDefaultSortByPropertyName);
        }

        /// <summary>
        /// Handling CheckBox status changed for all items
        /// </summary>
        private void mListViewOptionCheckBox_Click(object sender, RoutedEventArgs e)
        {
            OnCheckBoxStatusChanged(sender, e);
        }

        /// <summary>
        /// Check all items
        /// </summary> 
        private void mButtonCheckAll_Click(object sender, RoutedEventArgs e)
        {
            SetAllItems(true);     
        }

        /// <summary>
        /// Uncheck all items
        /// </summary>
        private void mButtonCheckNone_Click(object sender, RoutedEventArgs e)
        {
            SetAllItems(false);
        }

        /// <summary>
        /// Save button is clicked
        /// </summary>
        private void mButtonSave_Click(object sender, RoutedEventArgs e)
        {
            if (!IsDirty)
            {
                JournalFYI("Nothing changed, just close the dialog because it says 'Save&Close'.");
                // With nothing changed, Save is never raised and the dialog closes with a false
                // result.
                this.DialogResult = false;
            }
            else
            {
                if (this.Save != null)
                {
                    try
                    {
                        IList<ExportViewSetData> exportViewSetDataList = this.GetExportViewSetDataList();
                        ExportViewSelectorSaveEventArgs saveEventArgs = new ExportViewSelectorSaveEventArgs(Document, exportViewSetDataList);
                        this.Save(this, saveEventArgs);
                        // The dialog closes with a true result only when the handler sets Handled.
                        // Otherwise it stays open with the edits intact.
                        if (saveEventArgs.Handled)
                        {
                            this.DialogResult = true;
                        }
                        else
                        {
                            JournalFYI("Save canceled.");
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any exception from the handler is only journaled. The dialog stays open.
                        JournalFYI(string.Format("{0} - {1}", "Error on saving", ex.Message));
                    }
                }
                else
                {
                    JournalFYI("No save event handler registered");
                }
            }
        }

        private void JournalFYI(string message)
        {
            Document.Application.WriteJournalComment(
                string.Format("{0}: {1}", Assembly.GetAssembly(this.GetType()).GetName().Name, message), true);
        }

        /// <summary>
        /// Cancel button is clicked
        /// </summary>
        private void mButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void HighlightActiveViewNameStyle(ExportViewListItemData bindingData)
        {
            if (bindingData != null)
            {
                bindingData.ViewNameColor = ExportViewListItemData._activeViewNameColor;
                bindingData.ViewNameFontWeight = ExportViewListItemData._activeViewNameFontWeight;
            }
        }

        private void ResetDefaultViewNameStyle(ExportViewListItemData bindingData)
        {
            if (bindingData != null)
            {
                bindingData.ViewNameColor = ExportViewListItemData._defaultViewNameColor;
                bindingData.ViewNameFontWeight = ExportViewListItemData._defaultViewNameFontWeight;
            }
        }

        /// <summary>
        /// Launch help for publishing views
        /// </summary>
        private void hyperlinkForPublishingViewsHelp_Click(object sender, RoutedEventArgs e)
        {
            ContextualHelp contextHelp = new ContextualHelp(ContextualHelpType.ContextId, "HID_VIEWS_FOR_A360");
            if (contextHelp != null)
            {
                contextHelp.Launch();
            }
        }

        /// <summary>
        /// Select the item from grid view
        /// </summary>
        private void NameTextBlockCell_Click(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Clicks that arrive before the window has loaded are ignored, while the preview and
            // the data maps are still being prepared.
            if (!mWindow.IsLoaded) return;

            TextBlock textBlock = sender as TextBlock;
            if (textBlock == null) return;

            View view = textBlock.Tag as View;
            if (view == null) return;

            // The click is remembered so that turning preview on later shows this view.
            LastClickedView = view;
            UpdatePreviewContent(view);
        }

        /// <summary>
        /// Handling View Category selection change
        /// It is a global change
        /// </summary>
        private void mComboBoxCategory_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectFilter can change the combo during set-up. Refreshing is skipped until the
            // rows are loaded.
            if (!mWindow.IsLoaded) return;

            RefreshContents();
        }

        /// <summary>
        /// Handling Mouse wheel from the Set List View main area so that views skipped past
        /// the upper or lower boarder of the GridView can still be viewed.
        /// </summary>
        private void mListViewOption_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // The ListView would otherwise swallow the wheel inside the outer ScrollViewer.
            // Halving Delta scrolls 60 units for a standard 120 notch.
            mScrollBar.ScrollToVerticalOffset(mScrollBar.VerticalOffset - e.Delta / 2);
            e.Handled = true;
        }

        /// <summary>
        /// Handling Mouse wheel from the Set Selection List View main area so that sets skipped past
        /// the upper or lower boarder of the GridView can still be selected.
        /// </summary>
        private void mListViewSelectSetsOption_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // The same halved wheel scrolling as the view list, applied to the set list's
            // ScrollViewer.
            mScrollBarSelectSets.ScrollToVerticalOffset(mScrollBarSelectSets.VerticalOffset - e.Delta / 2);
            e.Handled = true;
        }

        /// <summary>
        /// Handling Preview button was clicked
        /// It is a global change
        /// </summary>
        private void mButtonPreview_Click(object sender, RoutedEventArgs e)
        {
            // Change as needed:
            if (IsPreviewStatusOn)
            {
                TurnOffPreview();
            }
            else
            {
                TurnOnPreview();
            }
        }

        /// <summary>
        /// Handling search text changed
        /// </summary>
        private void mTextBoxSearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            //update the X button at the same time
            UpdateSearchClearButtonStatus();

            //search keywords
            SearchKeyWords();
        }

        /// <summary>
        /// When click CLEAR ALL button, clear the search box and renew the all searching results
        /// </summary>
        private void mButtonSearchClear_Click(object sender, RoutedEventArgs e)
        {
            // Fire text changed to clear search results
            mTextBoxSearch.Text = string.Empty;
        }

        #endregion   
    }
}
