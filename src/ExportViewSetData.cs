/*
 * Holds one selectable group of views for the export picker and raises PropertyChanged so a WPF
 * row can bind to it. It is built either from an existing view sheet set, whose views are copied
 * into a working list and also kept as a fixed baseline, or from a bare name for a set not yet in
 * the document. Views are then added and removed by element id. GetIsModified compares the working
 * list, the name and the inclusion flag with that baseline to tell whether the set differs from
 * what it started as.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Autodesk.Revit.DB;
using System.Windows.Media;

namespace Autodesk.Revit.Addin.ExportViewSelector
{
    public class ExportViewSetData : INotifyPropertyChanged
    {
        #region Private Fields

        /// <summary>
        /// Value that Delete writes into ViewSheetSetId. It is kept apart from -1, which IsNew
        /// reads as a set not yet saved, and from real element ids.
        /// </summary>
        private const int DeletedViewSheetSetId = -2;
        /// <summary>
        /// Shared by all instances: each construction increments it, so the first object gets
        /// AutomationId 1, the next 2, and so on.
        /// </summary>
        private static int mLastAutomationId = 0;

        private readonly List<View> mViews;
        private string mSetName;
        private bool mIncluded = false;

        private Brush mViewSheetSetNameColor;
        private System.Windows.FontWeight mViewSheetSetNameFontWeight;

        private readonly ViewSheetSet mViewSheetSet;
        private readonly IList<View> mInitialViews;
        /// <summary>
        /// Inclusion state given at construction, kept as GetIsModified's baseline for Included.
        /// </summary>
        public readonly bool mInitialIncludedState;

        #endregion

        #region Construction
        private ExportViewSetData(bool included)
        {
            AutomationId = mLastAutomationId = mLastAutomationId + 1;

            mViews = new List<View>();
            mInitialViews = new View[] { };
            // Assigning through the property raises PropertyChanged for Included while the same
            // value becomes the baseline.
            mInitialIncludedState = Included = included;

            // default
            ViewSheetSetNameColor = ExportViewListItemData._defaultViewNameColor;
            ViewSheetSetNameFontWeight = ExportViewListItemData._defaultViewNameFontWeight;
        }

        public ExportViewSetData(ViewSheetSet viewSheetSet, bool included)
            : this(included)
        {
            ViewSheetSetName = viewSheetSet.Name;
            // A set made from the document keeps its real element id, so IsNew and IsDeleted stay
            // false until Delete is called.
            ViewSheetSetId = viewSheetSet.Id.IntegerValue;

            mViewSheetSet = viewSheetSet;
            // ToArray runs the lazy iterator once, so the baseline stays fixed while mViews is
            // edited; both lists start with the same views.
            mInitialViews = GetViews(viewSheetSet).ToArray();
            mViews.AddRange(mInitialViews);
        }

        public ExportViewSetData(string setName, bool included)
            : this(included)
        {
            ViewSheetSetName = setName;
            // The invalid id's integer value makes IsNew true, so GetIsModified reports this set
            // as modified from the start.
            ViewSheetSetId = ElementId.InvalidElementId.IntegerValue;
        }

        #endregion  //Construction

        #region public methods

        public int AutomationId { get; private set; }

        public int Count { get { return mViews.Count; } }

        public View GetView(int index)
        {
            // Returns null rather than throwing for an index outside 0..Count-1.
            return !(index < 0 || index >= Count) ? mViews[index] : null;
        }

        public void AssignViewsTo(ExportViewSetData otherData)
        {
            // Copies go through AddView, so views the target already holds by element id are
            // skipped; copying onto itself is ignored.
            if ((otherData == null) || (otherData == this)) { return; }

            foreach (View v in mViews)
            {
                otherData.AddView(v);
            }
        }

        public void AddView(View view)
        {
            // Duplicates are found by integer element id, so a second View object for an element
            // already in the list is not added.
            if (Contains(view))
            {
                return;
            }
            mViews.Add(view);
        }

        public void RemoveView(View view)
        {
            if ((view == null) || (view.Id == null))
            {
                return;
            }

            foreach (View v in mViews)
            {
                // Only the first match is removed, and the method returns at once, so the loop
                // never continues over the list it has just changed.
                if (v.Id.IntegerValue == view.Id.IntegerValue)
                {
                    mViews.Remove(v);
                    return;
                }
            }
        }

        public bool Contains(View view)
        {
            if ((view == null) || (view.Id == null))
            {
                return false;
            }

            foreach (View v in mViews)
            {
                if (v.Id.IntegerValue == view.Id.IntegerValue)
                {
                    return true;
                }
            }

            return false;
        }

        public bool GetIsModified()
        {
            // Unchanged means all of these hold: the set exists and is not deleted, the count is
            // the same, no baseline id is missing from the current ids, and Included is back at
            // its baseline. For example, baseline ids {10,11} against current {11,10} pass, while
            // current {10,12} fails because Except yields 11.
            if (!IsNew && !IsDeleted && (mInitialViews.Count == mViews.Count) &&
                !mInitialViews.Select(v => v.Id).Except(mViews.Select(v => v.Id)).Any() &&
                    (Included == mInitialIncludedState))
            {
                // Sets made from a name have no document set whose name could be compared.
                if (mViewSheetSet != null)
                    return (ViewSheetSetName != mViewSheetSet.Name);
                else
                    return false;
            }

            return true;
        }

        public bool IsNew { get { return ViewSheetSetId == ElementId.InvalidElementId.IntegerValue; } }

        public bool IsDeleted { get { return ViewSheetSetId == DeletedViewSheetSetId; } }

        public void Delete()
        {
            ViewSheetSetId = DeletedViewSheetSetId;
        }

        public bool Included
        {
            get { return mIncluded; }
            set
            {
                mIncluded = value;
                EmitPropertyChanged("Included");
            }
        }

        public string ViewSheetSetName
        {
            get { return mSetName; }
            set
            {
                mSetName = value;
                EmitPropertyChanged("ViewSheetSetName");
            }
        }

        public int ViewSheetSetId { get; private set; }

        public ViewSet ViewSet
        {
            get
            {
                // A fresh ViewSet is built on each read, so changes made to the returned object do
                // not reach mViews.
                var viewSet = new ViewSet();
                foreach (var v in mViews)
                    viewSet.Insert(v);
                return viewSet;
            }
        }

        public Brush ViewSheetSetNameColor
        {
            get { return mViewSheetSetNameColor; }
            set
            {
                mViewSheetSetNameColor = value;
                EmitPropertyChanged("ViewSheetSetNameColor");
            }
        }

        public System.Windows.FontWeight ViewSheetSetNameFontWeight
        {
            get { return mViewSheetSetNameFontWeight; }
            set
            {
                mViewSheetSetNameFontWeight = value;
                EmitPropertyChanged("ViewSheetSetNameFontWeight");
            }
        }

        #endregion

        #region private methods

        private IEnumerable<View> GetViews(ViewSheetSet viewSheetSet)
        {
            // Yields lazily; each item from the set's Views collection is cast to View.
            var viewIter = viewSheetSet.Views.ForwardIterator();

            while (viewIter.MoveNext())
            {
                yield return (View)viewIter.Current;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void EmitPropertyChanged(string property)
        {
            // The null-conditional call makes raising the event a no-op when nothing is
            // subscribed.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
        }

        #endregion
    }
}
