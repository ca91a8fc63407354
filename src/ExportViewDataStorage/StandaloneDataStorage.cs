/*
 * Keeps one map from view ID strings to export flags in an extensible storage entity on a single
 * element of the document. The private DataStorage property finds that element lazily and caches
 * it. It scans elements of DataStorageType for a valid entity holding the map. If it finds none,
 * CreateDataStorage builds an element through the overridable CreateDataStorageElement and
 * attaches an empty map. Every read and write goes through GetExportViewMap. SetExportOption
 * writes the whole map back as a new entity. Subclasses move the map elsewhere by overriding
 * DataStorageType, CreateDataStorageElement and SchemaGuid.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;

namespace Autodesk.Revit.Addin.ExportViewSelector.ExportViewDataStorage
{
    /// <summary>
    /// A base class to store view exporting options in either a 
    /// standalone element or ProjectInformation.
    /// </summary>
    class StandaloneDataStorage : IExportViewDataStorage
    {
        #region Class Variables
        /// <summary>
        /// This is the cached element that holds the map. It is null until the DataStorage property
        /// first resolves or creates it, and it then stays set for this object's lifetime.
        /// </summary>
        protected Element mDataStorage = null;
        /// <summary>
        /// This is the schema identity for the base class; subclasses supply their own through
        /// SchemaGuid.
        /// </summary>
        static readonly Guid mGuid = new Guid("{929DB29F-C5AE-4BDD-B244-4DE957C2110F}");
        #endregion

        #region Properties
        public string ExportViewFieldDocumentation
        {
            get { return mFieldDocumentatino; }
            set { mFieldDocumentatino = value; }
        }

        /// <summary>
        /// This is the document the storage element is searched for and created in. It is set once
        /// by the constructor.
        /// </summary>
        protected Document Document { get; private set; }
        #endregion

        #region Overrides
        /// <summary>
        /// Data Storage Type
        /// </summary>
        protected virtual Type DataStorageType
        {
            get
            {
                // This element class is passed to OfClass when scanning for the element that
                // carries the map.
                return typeof(DataStorage);
            }
        }

        protected virtual Element CreateDataStorageElement()
        {
            // Creating this element modifies the document, so it runs inside the transaction that
            // CreateDataStorage sets up.
            return Autodesk.Revit.DB.ExtensibleStorage.DataStorage.Create(Document);
        }

        protected virtual Guid SchemaGuid
        {
            get
            {
                return mGuid;
            }
        }
        #endregion

        #region Methods
        public StandaloneDataStorage(Document activeDoc)
        {
            Document = activeDoc;
        }

        /// <summary>
        /// Write export option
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

            // Resolving the map can create the storage element, so the first call may modify the
            // document. Null means no element could be found or created.
            IDictionary<string, bool> exportViewMap = GetExportViewMap();
            if (null == exportViewMap)
            {
                return false;
            }

            string viewID = GetViewIDString(view);
            // The indexer adds a new entry or overwrites an existing flag, so repeated calls for
            // the same view keep one entry.
            exportViewMap[viewID] = isExport;
            // Entities are replaced as a whole. The complete map, including every other view's
            // flag, is written back in a new entity that replaces the previous one on the element.
            Entity entity = new Entity(ExportOptionSchema);
            Field field = ExportOptionSchema.GetField(ExportViewFieldName);
            entity.Set<IDictionary<string, bool>>(field, exportViewMap);
            // SetEntity modifies the document, so a transaction must be open at this point.
            mDataStorage.SetEntity(entity);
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

            IDictionary<string, bool> exportViewMap = GetExportViewMap();
            if (null == exportViewMap)
            {
                return false;
            }

            string viewID = GetViewIDString(view);
            // A view with no entry and a view marked false both read as false. For example, an
            // empty map gives false for every view.
            return exportViewMap.ContainsKey(viewID) && exportViewMap[viewID];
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

            // Without a registered schema, no element can carry the entity yet.
            Schema schema = Schema.Lookup(SchemaGuid);
            if (null == schema)
            {
                return false;
            }

            FilteredElementCollector dataStorageCollector =
                new FilteredElementCollector(activeDocument);
            FilteredElementIterator dataStoragIt =
                dataStorageCollector.OfClass(DataStorageType).GetElementIterator();
            // Returns on the first element of DataStorageType that carries a valid entity. Only
            // existence is checked, not whether the map has entries.
            while (dataStoragIt.MoveNext())
            {
                if(null != dataStoragIt.Current)
                {
                    Entity viewEntity = dataStoragIt.Current.GetEntity(ExportOptionSchema);
                    if(null != viewEntity && viewEntity.IsValid())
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
            // Checking CanRetrieveOptions first means a document with no stored entity returns an
            // empty list before reaching DataStorage, which would otherwise create a storage
            // element.
            if (null == activeDocument || !CanRetrieveOptions(activeDocument))
            {
                return views;
            }

            // The map comes from the element found in the constructor's Document, while the views
            // below are collected from activeDocument. Keys are matched by ID string.
            IDictionary<string, bool> exportViewMap = GetExportViewMap();
            if (null == exportViewMap)
            {
                return views;
            }

            FilteredElementCollector collector = new FilteredElementCollector(activeDocument);
            FilteredElementIterator viewIt = collector.OfClass(typeof(View)).GetElementIterator();
            while (viewIt.MoveNext())
            {
                View view = viewIt.Current as View;
                if(null != view)
                {
                    string viewIDString = GetViewIDString(view);
                    // Views absent from the map or flagged false are skipped. The list follows the
                    // collector's order, not the order in which flags were set.
                    if (exportViewMap.ContainsKey(viewIDString) &&
                        exportViewMap[viewIDString])
                    {
                        views.Add(view);
                    }
                }
            }

            return views;
        }

        /// <summary>
        /// Get view's string expression
        /// </summary>
        /// <param name="view"></param>
        /// <returns></returns>
        private string GetViewIDString(View view)
        {
            // Keys are the ID's string form; for example, a view whose ID is 12345 is stored under
            // "12345".
            return view.Id.ToString();
        }

        /// <summary>
        /// static field contains export option
        /// </summary>
        /// <returns></returns>
        private IDictionary<string, bool> GetExportViewMap()
        {
            // DataStorage is null only when creation failed, and callers then treat the options as
            // unavailable.
            if(null != DataStorage)
            {
                Entity viewEntity = DataStorage.GetEntity(ExportOptionSchema);
                return viewEntity.Get<IDictionary<string, bool>>(ExportViewFieldName);
            }
            return null;
        }

        /// <summary>
        /// Get a valid generic element to store export option
        /// </summary>
        private Element DataStorage
        {
            get
            {
                // Resolution happens once. After a match or a successful creation, later calls
                // return the cached element without scanning.
                if (null == mDataStorage)
                {
                    // No registered schema means no element can carry the map yet, so a new
                    // element is created without scanning.
                    Schema schema = Schema.Lookup(SchemaGuid);
                    if(null == schema)
                    {
                        CreateDataStorage();
                        return mDataStorage;
                    }

                    FilteredElementCollector dataStorageCollector =
                        new FilteredElementCollector(Document);
                    FilteredElementIterator dataStoragIt =
                        dataStorageCollector.OfClass(DataStorageType).GetElementIterator();
                    // The scan stops at the first element with a valid entity. That element is
                    // adopted if its map reads back; otherwise a new element is created and the
                    // scan ends.
                    while(dataStoragIt.MoveNext())
                    {
                        Element viewStorage = dataStoragIt.Current;
                        if(null != viewStorage)
                        {
                             Entity viewEntity = viewStorage.GetEntity(ExportOptionSchema);
                             if(null != viewEntity && viewEntity.IsValid())
                             {
                                 IDictionary<string, bool> exportViewMap = 
                                     viewEntity.Get<IDictionary<string, bool>>(ExportViewFieldName);
                                 if(null != exportViewMap)
                                 {
                                     mDataStorage = viewStorage;
                                     break;
                                 }
                                 else
                                 {
                                     CreateDataStorage();
                                     break;
                                 }
                             }
                        }
                    }

                    // This is reached when no scanned element carries a valid entity, for example
                    // when the schema is registered but nothing in this document stores it.
                    if(null == mDataStorage)
                    {
                        CreateDataStorage();
                    }
                }

                return mDataStorage;
            }
        }

        /// <summary>
        /// Create a data storage element if none exists
        /// </summary>
        private void CreateDataStorage()
        {
            Document doc = Document;
            using (Transaction trans = new Transaction(doc))
            {
                // some methods in Revit (i.e. DataStorage::Create) require that a transaction
                // is going on
                // Inside the caller's open transaction the element is created in that one.
                bool ownTransaction = !doc.IsModifiable;
                TransactionStatus startStatus = ownTransaction ? trans.Start("Create DataStorage") : TransactionStatus.Started;
                // If the transaction cannot start, nothing is created, and mDataStorage stays
                // null, which makes callers return false or empty.
                if (TransactionStatus.Started == startStatus)
                {
                    // The new element starts with an empty map, so every view reads false until
                    // SetExportOption adds it.
                    mDataStorage = CreateDataStorageElement();
                    if (null != mDataStorage)
                    {
                        Entity viewEntity = new Entity(ExportOptionSchema);
                        Field field = ExportOptionSchema.GetField(ExportViewFieldName);
                        viewEntity.Set<IDictionary<string, bool>>(field, new Dictionary<string, bool>());
                        mDataStorage.SetEntity(viewEntity);
                    }

                    // A commit is needed only when this method started the transaction. Inside a
                    // caller's transaction, that caller commits or rolls back the change.
                    TransactionStatus committed = ownTransaction ? trans.Commit() : TransactionStatus.Committed;
                    if(committed != TransactionStatus.Committed)
                    {
                        Trace.WriteLine("transaction committed failed");
                    }
                }
            }
        }
        #endregion

        #region Class Fields
        private string ExportViewFieldName
        {
            // The same string names both the map field and the schema. The reads, the writes and
            // the schema builder all rely on it.
            get { return "ExportViewMap"; }
        }

        private Type ExportViewKeyType
        {
            get { return typeof(string); }
        }

        private Type ExportViewValueType
        {
            get { return typeof(bool); }
        }

        private Schema ExportOptionSchema
        {
            get
            {
                // Schema.Lookup searches the schemas registered in the session. The first access
                // builds and registers the schema, so later lookups return that definition.
                Schema schema = Schema.Lookup(SchemaGuid);
                if (null == schema)
                {
                    SchemaBuilder builder = new SchemaBuilder(SchemaGuid);
                    // Any add-in may read the map, but writing requires the vendor ID set below to
                    // match the calling add-in's vendor.
                    builder.SetReadAccessLevel(AccessLevel.Public);
                    builder.SetWriteAccessLevel(AccessLevel.Vendor);
                    builder.SetVendorId(ExportViewUtility.VendorId);

                    // String keys and bool values match the IDictionary<string, bool> that the
                    // methods above read and write.
                    FieldBuilder fieldBuilder =
                        builder.AddMapField(ExportViewFieldName, ExportViewKeyType, ExportViewValueType);
                    // The documentation text is taken when the schema is built, so setting
                    // ExportViewFieldDocumentation afterwards does not change a registered schema.
                    fieldBuilder.SetDocumentation(ExportViewFieldDocumentation);
                    builder.SetSchemaName(ExportViewFieldName);
                    schema = builder.Finish();
                }
                return schema;
            }
        }

        private string mFieldDocumentatino = "A map looks up whether a view needs to be exported";
        #endregion
    }
}
