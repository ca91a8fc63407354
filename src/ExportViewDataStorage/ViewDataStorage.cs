/*
 * Stores each view's export flag directly on that view, as a single bool field in an extensible
 * storage entity under its own schema. Setting and reading touch only the given view, so no shared
 * storage element is needed. GetExportViews scans every view in the document and keeps those whose
 * flag reads true. ExportOptionSchema looks up the schema, or builds it on first use.
 * CanRetrieveOptions reports whether any view already carries a valid entity.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.Addin.ExportViewSelector.ExportViewDataStorage
{
    /// <summary>
    /// A data storage element stored within each view.
    /// </summary>
    class ViewDataStorage : IExportViewDataStorage
    {
        #region Class Variables
        static readonly Guid mGuid = new Guid("{0075C185-54BC-41BB-A927-D1BF11AF89CD}");
        #endregion

        #region Methods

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

            // Each call writes a fresh entity that replaces any earlier one on this view.
            // SetEntity modifies the document, so a transaction must be open.
            Entity entity = new Entity(ExportOptionSchema);
            Field field = ExportOptionSchema.GetField(ExportViewFieldName);
            entity.Set<bool>(field, isExport);
            view.SetEntity(entity);
            return true;
        }

        /// <summary>
        /// Returns view exporting option
        /// </summary>
        /// <param name="view"></param>
        /// <returns>false if no export option is stored for the view</returns>
        public bool GetExportOption(View view)
        {
            if (null == view)
            {
                return false;
            }

            Entity entity = view.GetEntity(ExportOptionSchema);
            if(null == entity)
            {
                return false;
            }
            
            // The field is fetched from the same schema the entity was requested with, so it is
            // looked up by the shared field name.
            Field field = ExportOptionSchema.GetField(ExportViewFieldName);
            if(null == field)
            {
                return false;
            }

            bool isExport = false;
            // Any exception while reading the field yields false, so a view whose value can't be
            // read counts as not exported.
            try
            {
                isExport = entity.Get<bool>(field);
            }
            catch (Exception)
            {
                isExport = false;
            }
            
            return isExport;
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

            // Without a registered schema no view can carry the flag, so the scan is skipped.
            Schema schema = Schema.Lookup(SchemaGuid);
            if (null == schema)
            {
                return false;
            }

            FilteredElementCollector collector = new FilteredElementCollector(activeDocument);
            FilteredElementIterator viewIt = collector.OfClass(typeof(View)).GetElementIterator();
            // Stops at the first view with a valid entity, whether its flag is true or false.
            while (viewIt.MoveNext())
            {
                View view = viewIt.Current as View;
                if (null != view)
                {
                    Entity entity = view.GetEntity(ExportOptionSchema);
                    if(null != entity && entity.IsValid())
                    {
                        return true;
                    }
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
            // When no view carries the entity, an empty list comes back at once. Otherwise every
            // view is read again through GetExportOption.
            if (null == activeDocument || !CanRetrieveOptions(activeDocument))
            {
                return views;
            }

            FilteredElementCollector collector = new FilteredElementCollector(activeDocument);
            FilteredElementIterator viewIt = collector.OfClass(typeof(View)).GetElementIterator();
            while (viewIt.MoveNext())
            {
                View view = viewIt.Current as View;
                if (null != view && GetExportOption(view))
                {
                    views.Add(view);
                }
            }

            return views;
        }
        #endregion

        #region Class Fields
        private string mFieldDocumentatino = "A value indicates whether this view needs to be exported";
        public string ExportViewFieldDocumentation
        {
            get { return mFieldDocumentatino; }
            set { mFieldDocumentatino = value; }
        }

        private Guid SchemaGuid
        {
            get { return mGuid ; }
        }

        private string ExportViewFieldName
        {
            // This string names both the bool field and the schema.
            get { return "NeedToExport"; }
        }

        private Type ExportViewFieldType
        {
            get { return typeof(bool); }
        }

        private Schema ExportOptionSchema
        {
            get
            {
                Schema schema = Schema.Lookup(SchemaGuid);
                if (null == schema)
                {
                    SchemaBuilder builder = new SchemaBuilder(SchemaGuid);
                    // Any add-in may read the flag, but writing requires the vendor ID set below
                    // to match the calling add-in's vendor.
                    builder.SetReadAccessLevel(AccessLevel.Public);
                    builder.SetWriteAccessLevel(AccessLevel.Vendor);
                    builder.SetVendorId(ExportViewUtility.VendorId);

                    // This is a simple bool field, read with Get<bool> and written with Set<bool>
                    // in the methods above.
                    FieldBuilder fieldBuilder =
                        builder.AddSimpleField(ExportViewFieldName, ExportViewFieldType);
                    // The documentation text is taken when the schema is built, so setting
                    // ExportViewFieldDocumentation afterwards does not change a registered schema.
                    fieldBuilder.SetDocumentation(ExportViewFieldDocumentation);
                    builder.SetSchemaName(ExportViewFieldName);
                    schema = builder.Finish();
                }
                return schema;
            }
        }
        #endregion
    }
}
