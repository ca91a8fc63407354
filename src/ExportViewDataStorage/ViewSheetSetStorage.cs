/*
 * Keeps export choices in two independent places. SetExportOption and GetExportOption use an
 * in-memory list of views that starts empty for each instance. CanRetrieveOptions and
 * GetExportViews instead read a view sheet set name from a string field stored on the project
 * information element. GetExportViews then returns the views of the first ViewSheetSet in the
 * document with exactly that name. No method in this class writes the name field, and
 * GetExportViews does not read the in-memory list.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.Addin.ExportViewSelector.ExportViewDataStorage
{
    /// <summary>
    /// Use a stored ViewSheetSet name to define this document
    /// has an export-views-only ViewSheetSet which will be used
    /// in process of exporting a document's views.
    /// </summary>
    class ViewSheetSetStorage : IExportViewDataStorage
    {
        #region Class Variables
        static readonly Guid mGuid = new Guid("{DC36DDE9-375E-482B-8A10-60BE071A0FB8}");
        #endregion

        #region Properties
        /// <summary>
        /// This holds the views chosen through SetExportOption during this object's lifetime. It is
        /// not saved to the document.
        /// </summary>
        private List<View> ViewSet { get; set; }
        private Document Document { get; set; }
        private Guid SchemaGuid
        {
            get { return mGuid; }
        }

        private Schema ExportOptionSchema
        {
            get
            {
                // Schema.Lookup searches the schemas registered in the session, and the first
                // access builds and registers the schema.
                Schema schema = Schema.Lookup(SchemaGuid);
                if (null == schema)
                {
                    SchemaBuilder builder = new SchemaBuilder(SchemaGuid);
                    // Any add-in may read the name, but writing requires the vendor ID set below
                    // to match the calling add-in's vendor.
                    builder.SetReadAccessLevel(AccessLevel.Public);
                    builder.SetWriteAccessLevel(AccessLevel.Vendor);
                    builder.SetVendorId(ExportViewUtility.VendorId);

                    // This is a single string field holding the view sheet set name, which
                    // GetExportViews reads with Get<string>.
                    FieldBuilder fieldBuilder =
                        builder.AddSimpleField(ExportViewFieldName, typeof(string));

                    fieldBuilder.SetDocumentation(ExportViewFieldDocumentation);
                    builder.SetSchemaName(ExportViewFieldName);

                    schema = builder.Finish();
                }
                return schema;
            }
        }

        private string ExportViewFieldName
        {
            get { return "ExportViewViewSheetSetName"; }
        }

        private string ExportViewFieldDocumentation
        {
            get
            {
                return "A string field to retrieve the ViewSheetSet name for Views for A360";
            }
        }

        #endregion

        #region Methods
        public ViewSheetSetStorage(Document document)
        {
            // The list starts empty, so GetExportOption returns false for every view until
            // SetExportOption adds it.
            Initialize(document);
        }

        /// <summary>
        /// Save export option in a view
        /// </summary>
        /// <param name="view"></param>
        /// <param name="isExport"></param>
        /// <returns></returns>
        public bool SetExportOption(View view, bool isExport)
        {
            if (null == view)
            {
                return false;
            }

            // Checking membership first keeps each view in the list at most once. A removal for a
            // view that isn't present is simply skipped.
            bool exsited = ViewSet.Contains(view);
            if (isExport)
            {
                if (!exsited)
                {
                    ViewSet.Add(view);
                }
            }
            else
            {
                if (exsited)
                {
                    ViewSet.Remove(view);
                }
            }

            // The method returns true for any non-null view, whether or not the list changed.
            return true;
        }

        /// <summary>
        /// Returns view exporting option
        /// </summary>
        /// <param name="view"></param>
        /// <returns>false if the view is not in the set</returns>
        public bool GetExportOption(View view)
        {
            if (null == view)
            {
                return false;
            }

            // Only this instance's list is consulted, not anything stored in the document.
            return ViewSet.Contains(view);
        }

        /// <summary>
        /// Check if current document stores export option
        /// </summary>
        /// <param name="activeDocument"></param>
        /// <returns></returns>
        public bool CanRetrieveOptions(Document activeDocument)
        {
            if (null == activeDocument)
            {
                return false;
            }

            // The name is kept on the project information element, so only that one element is
            // checked.
            Element projev = activeDocument.ProjectInformation;
            if (null != projev)
            {
                Entity entity = projev.GetEntity(ExportOptionSchema);
                // A valid entity counts even when its name is empty; GetExportViews then returns
                // an empty list.
                if (null != entity && entity.IsValid())
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Get a list of views that are marked to export
        /// </summary>
        /// <param name="activeDocument"></param>
        /// <returns></returns>
        public List<View> GetExportViews(Document activeDocument)
        {
            List<View> views = new List<View>();
            if (null == activeDocument ||
                !CanRetrieveOptions(activeDocument))
            {
                return views;
            }

            Element projev = activeDocument.ProjectInformation;
            if (null == projev)
            {
                return views;
            }

            Entity entity = projev.GetEntity(ExportOptionSchema);
            if (null == entity || !entity.IsValid())
            {
                return views;
            }

            // For example, a stored name "Export Set" matches only a ViewSheetSet whose Name is
            // exactly "Export Set", since == on strings is case-sensitive.
            String viewSheetSetName = entity.Get<string>(ExportViewFieldName);
            if(string.IsNullOrEmpty(viewSheetSetName))
            {
                return views;
            }

            FilteredElementCollector collector = new FilteredElementCollector(activeDocument);
            FilteredElementIterator viewSheetSetIt = collector.OfClass(typeof(ViewSheetSet)).GetElementIterator();
            while (viewSheetSetIt.MoveNext())
            {
                ViewSheetSet viewSheetSet = viewSheetSetIt.Current as ViewSheetSet;
                if (null != viewSheetSet &&
                    viewSheetSet.Name == viewSheetSetName &&
                    null != viewSheetSet.Views)
                {
                    // The matching set's views are copied in the set's iteration order, and
                    // entries that aren't View are skipped.
                    ViewSetIterator it = viewSheetSet.Views.ForwardIterator();
                    while (it.MoveNext())
                    {
                        View view = it.Current as View;
                        if(null != view)
                        {
                            views.Add(view);
                        }
                    }
                    // Only the first set with the matching name is used, even if several sets
                    // share that name.
                    break;
                }
            }

            return views;
        }

        private void Initialize(Document doc)
        {
            Document = doc;
            // Each instance gets a fresh list, and nothing is loaded from the document here.
            ViewSet = new List<View>();
        }

        #endregion
    }
}
