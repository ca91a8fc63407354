/*
 * Stores the selected view sheet set ids on the project information element of a Revit document
 * through extensible storage, and reads them back. Callers take the lazily created Instance, call
 * Initialize with a document, then read with GetExportViewSheetSetIdArray or write with
 * SaveExportViewSheetSetIds. There are two schemas: a legacy one holding a single id and a newer
 * one holding an id list, and both carry a major and minor version. Saving writes both entities
 * stamped 2.1, while reading picks between them through UseLegacyData. Reads fall back to -1 or an
 * empty list when the data cannot be read.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;

namespace Autodesk.Revit.Addin.ExportViewSelector
{
    /// <summary>
    /// This class manages the state and extensible data of export node that can be mapped
    /// to a storage and retrieved next time.
    /// </summary>
    internal class ExportViewSheetSetManager
    {
        #region Enums
        /// <summary>
        /// Result of inspecting stored data: NoSchema when no valid legacy entity exists,
        /// OnlyLegacySchema when only the legacy entity exists, NewSchema when both carry at least
        /// 2.1, and OverwrittenNewSchema when both exist but a version check fails.
        /// </summary>
        private enum SchemaDataStatus
        {
            NoSchema,
            OnlyLegacySchema,
            NewSchema,
            OverwrittenNewSchema
        }
        #endregion

        #region Private Declarations
        // For extensible storage
        static ExportViewSheetSetManager mInstance = null;
        /// <summary>
        /// Schemas are looked up by these GUIDs, so data saved under one value cannot be found
        /// under another.
        /// </summary>
        readonly static Guid mGuidLegacy = new Guid("{2C118BD4-CD5B-49CF-8124-56A5DC65DED7}");
        readonly static Guid mGuid = new Guid("{57C66E83-4651-496B-AEBB-69D085752C1B}");
        /// <summary>
        /// Returned for any id or version field that cannot be read, and written when an empty id
        /// list is saved.
        /// </summary>
        private const int InvalidIdValue = -1;
        #endregion

        #region Public Properties
        public static ExportViewSheetSetManager Instance
        {
            get
            {
                if (mInstance == null)
                {
                    // Reset leaves Document null, so the instance reports not initialized until
                    // Initialize is called.
                    mInstance = new ExportViewSheetSetManager();
                    mInstance.Reset();
                }

                return mInstance;
            }
        }
        #endregion
        #region Public Methods

        public int GetExportViewSheetSetId()
        {
            // Reads the single id from the legacy entity only; the result is -1 when storage or
            // the field cannot be read.
            return GetIntField(ExportOptionSchemaLegacy, ExportViewViewSheetSetIdFieldName);
        }

        public IList<int> GetExportViewSheetSetIdArray()
        {
            IList<int> idArray = new List<int>();
            switch (UseLegacyData)
            {
                case SchemaDataStatus.NewSchema:
                    // Empty when the list entity or its field cannot be read.
                    idArray = GetIntArrayField(ExportOptionSchema, ExportViewViewSheetSetIdListFieldName);
                    break;

                case SchemaDataStatus.OnlyLegacySchema:
                // Only the single legacy id is trusted here, so the result has one element, for
                // example [-1] if that field cannot be read.
                case SchemaDataStatus.OverwrittenNewSchema:
                    {
                        idArray.Clear();
                        idArray.Add(GetExportViewSheetSetId());
                        break;
                    }

                case SchemaDataStatus.NoSchema:
                default:
                    idArray.Clear();
                    // Even with no stored data the caller receives one element, -1, instead of an
                    // empty list.
                    idArray.Add(InvalidIdValue);
                    break;
            }
 
            return idArray;
        }

        public int GetMajorVersion()
        {
            // Both version getters read from the legacy entity and return -1 when it is
            // unavailable.
            return GetIntField(ExportOptionSchemaLegacy, ExportViewMajorVersionFieldName);
        }

        public int GetMinorVersion()
        {
            return GetIntField(ExportOptionSchemaLegacy, ExportViewMinorVersionFieldName);
        }

        /// <summary>
        /// Initialize manager.
        /// </summary>
        /// <param name="doc">The Revit document.</param>
        /// <returns>True if the initialization is successful, false otherwise.</returns>
        public bool Initialize(Document doc)
        {
            // A null document leaves any earlier binding untouched and returns false.
            if (doc == null)
                return false;

            Reset();
            Document = doc;

            return true;
        }

        /// <summary>
        /// Check if the data is still available and options can be retrieved
        /// </summary>
        /// <returns>True if options can be retrieved, false otherwise.</returns>
        public bool CanRetrieveOptions()
        {
            if (!IsInitialized)
                return false;

            // Storage counts as available only when the project information element holds a valid
            // legacy entity. GetEntity applies the same check before reading either schema.
            Element storageElement = DataStorage;
            if (storageElement != null)
            {
                Entity entity = storageElement.GetEntity(ExportOptionSchemaLegacy);
                if ((entity != null) && entity.IsValid())
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Check if manager is initialized.
        /// </summary>
        /// <returns>True if manager is initialized, false otherwise.</returns>
        public bool IsInitialized
        {
            get
            {
                return (Document != null);
            }
        }

        /// <summary>
        /// Reset the internal states to default.
        /// </summary>
        public void Reset()
        {
            Document = null;
        }

        /// <summary>
        /// Both entities go onto the project information element, so a later read sees NewSchema.
        /// The call needs an initialized manager, because DataStorage dereferences Document, and it
        /// changes the document, which Revit allows only inside an open transaction.
        /// </summary>
        internal void SaveExportViewSheetSetIds(IList<int> ids)
        {
            SaveLegacySchema(ids);
            SaveSchema(ids);
        }

        #endregion

        #region Private Properties

        /// <summary>
        /// A flag which is to use data of legacy schema.
        /// </summary>
        private SchemaDataStatus UseLegacyData
        {
            get
            {
                if (GetEntity(ExportOptionSchemaLegacy) == null)
                    return SchemaDataStatus.NoSchema;

                if (GetEntity(ExportOptionSchema) == null)
                    return SchemaDataStatus.OnlyLegacySchema;

                Entity entityNew = GetEntity(ExportOptionSchema);
                int majorNew = GetIntField(entityNew, ExportViewMajorVersionFieldName);
                int minorNew = GetIntField(entityNew, ExportViewMinorVersionFieldName);
                Entity entityOld = GetEntity(ExportOptionSchemaLegacy);
                int majorOld = GetIntField(entityOld, ExportViewMajorVersionFieldName);
                int minorOld = GetIntField(entityOld, ExportViewMinorVersionFieldName);

                // Both entities must carry major >= 2 and minor >= 1. Entities saved here (2.1
                // each) give NewSchema, while a field read back as -1 gives OverwrittenNewSchema,
                // and the id list is then ignored in favour of the legacy id.
                if (majorNew >= 2 && minorNew >= 1 && majorOld >= 2 && minorOld >= 1)
                    return SchemaDataStatus.NewSchema;

                return SchemaDataStatus.OverwrittenNewSchema;
            }
        }

        #endregion // Private Properties

        #region Private Methods
        private void SaveLegacySchema(IList<int> ids)
        {
            Entity schemaEntity = new Entity(ExportOptionSchemaLegacy);
            Field field = ExportOptionSchemaLegacy.GetField(ExportViewViewSheetSetIdFieldName);
            // The legacy field holds one int, so only the first id is kept; an empty list is
            // stored as -1.
            schemaEntity.Set<int>(field, ids.Count>0 ? ids[0] : InvalidIdValue);

            field = ExportOptionSchemaLegacy.GetField(ExportViewMajorVersionFieldName);
            schemaEntity.Set<int>(field, MajorVersion);

            field = ExportOptionSchemaLegacy.GetField(ExportViewMinorVersionFieldName);
            schemaEntity.Set<int>(field, MinorVersion);

            // SetEntity puts this entity on the element in place of any earlier entity of the same
            // schema.
            DataStorage.SetEntity(schemaEntity);
        }

        private void SaveSchema(IList<int> ids)
        {
            Entity schemaEntity = new Entity(ExportOptionSchema);
            Field field = ExportOptionSchema.GetField(ExportViewViewSheetSetIdListFieldName);
            // The whole list is stored, including an empty one.
            schemaEntity.Set<IList<int>>(field, ids);

            field = ExportOptionSchema.GetField(ExportViewMajorVersionFieldName);
            schemaEntity.Set<int>(field, MajorVersion);

            field = ExportOptionSchema.GetField(ExportViewMinorVersionFieldName);
            schemaEntity.Set<int>(field, MinorVersion);

            DataStorage.SetEntity(schemaEntity);
        }

        private ExportViewSheetSetManager() { }

        private Entity GetEntity(Schema schema)
        {
            // Returns null when there is no document, when no valid legacy entity exists, or when
            // the requested schema's entity is missing or invalid.
            if (!IsInitialized)
                return null;

            // From server point, Ctrl/Alt+Z operation may make the stored data invalid.
            if (!CanRetrieveOptions())
                return null;

            Element storageElement = DataStorage;
            if (storageElement == null)
                return null;

            Entity entity = storageElement.GetEntity(schema);
            if ((entity == null) || !entity.IsValid())
                return null;

            return entity;
        }

        private int GetIntField(Schema schema, string fieldName)
        {
            Entity entity = GetEntity(schema);
            if (entity == null)
                return InvalidIdValue;

            return GetIntField(entity, fieldName);
        }

        private int GetIntField(Entity entity, string fieldName)
        {
            int id;
            try
            {
                // Any exception from Get, such as one for a field name the entity lacks, turns
                // into -1.
                id = entity.Get<int>(fieldName);
            }
            catch (System.Exception)
            {
                id = InvalidIdValue;
            }

            return id;
        }

        private IList<int> GetIntArrayField(Schema schema, string fieldName)
        {
            // Empty array returned when the entity is missing or reading the field throws.
            IList<int> pathIdArray = new int[]{};
            Entity entity = GetEntity(schema);
            if (entity == null)
                return pathIdArray;

            try
            {
                pathIdArray = entity.Get<IList<int>>(fieldName);
            }
            catch (System.Exception)
            {
                return pathIdArray;
            }

            return pathIdArray;
        }

        private Element DataStorage
        {
            get
            {
                // Requires Initialize first; with Document null this throws
                // NullReferenceException.
                return Document.ProjectInformation;
            }
        }

        private Document Document { get; set; }

        private Guid SchemaGuidLegacy
        {
            get
            {
                return mGuidLegacy;
            }
        }

        private Guid SchemaGuid
        {
            get
            {
                return mGuid;
            }
        }

        /// <summary>
        /// The Schema object for the view sheet set list entity.
        /// </summary>
        private Schema ExportOptionSchema
        {
            get
            {
                // Lookup reuses a schema already registered in the session by this GUID. Only when
                // none exists is one built and registered by Finish, so these fields must match
                // data already saved under the GUID.
                Schema schema = Schema.Lookup(SchemaGuid);
                if (schema == null)
                {
                    SchemaBuilder schemaBuilder = new SchemaBuilder(SchemaGuid);
                    // Any add-in may read the data, while writing is limited to application level
                    // and tied to the vendor id.
                    schemaBuilder.SetReadAccessLevel(AccessLevel.Public);
                    schemaBuilder.SetWriteAccessLevel(AccessLevel.Application);
                    schemaBuilder.SetVendorId(ExportViewUtility.VendorId);

                    schemaBuilder.AddArrayField(ExportViewViewSheetSetIdListFieldName, typeof(int)).SetDocumentation(ExportViewViewSheetSetIdListFieldDocumentation);

                    schemaBuilder.AddSimpleField(ExportViewMajorVersionFieldName, typeof(int)).SetDocumentation(ExportViewMajorVersionFieldDocumentation);

                    schemaBuilder.AddSimpleField(ExportViewMinorVersionFieldName, typeof(int)).SetDocumentation(ExportViewMinorVersionFieldDocumentation);

                    schemaBuilder.SetSchemaName(ExportViewSheetSetSchemaName);

                    schema = schemaBuilder.Finish();
                }

                return schema;
            }
        }

        /// <summary>
        /// The Schema object for the legacy view sheet set entity.
        /// </summary>
        private Schema ExportOptionSchemaLegacy
        {
            get
            {
                // Same lookup-or-build pattern as the list schema, but with a single int id field.
                Schema schema = Schema.Lookup(SchemaGuidLegacy);
                if (schema == null)
                {
                    SchemaBuilder schemaBuilder = new SchemaBuilder(SchemaGuidLegacy);
                    schemaBuilder.SetReadAccessLevel(AccessLevel.Public);
                    schemaBuilder.SetWriteAccessLevel(AccessLevel.Application);
                    schemaBuilder.SetVendorId(ExportViewUtility.VendorId);

                    schemaBuilder.AddSimpleField(ExportViewViewSheetSetIdFieldName, typeof(int)).SetDocumentation(ExportViewViewSheetSetIdFieldDocumentation);

                    schemaBuilder.AddSimpleField(ExportViewMajorVersionFieldName, typeof(int)).SetDocumentation(ExportViewMajorVersionFieldDocumentation);

                    schemaBuilder.AddSimpleField(ExportViewMinorVersionFieldName, typeof(int)).SetDocumentation(ExportViewMinorVersionFieldDocumentation);

                    schemaBuilder.SetSchemaName(ExportViewSheetSetSchemaNameLegacy);

                    schema = schemaBuilder.Finish();
                }

                return schema;
            }
        }

        private string ExportViewMajorVersionFieldDocumentation
        {
            get
            {
                return "An int field to get the major version of Views for A360";
            }
        }

        private string ExportViewMinorVersionFieldDocumentation
        {
            get
            {
                return "An int field to get the minor version of Views for A360";
            }
        }

        private string ExportViewSheetSetSchemaNameLegacy
        {
            get
            {
                return "ExportViewSheetSetSchema";
            }
        }

        private string ExportViewSheetSetSchemaName
        {
            get
            {
                return "ExportViewSheetSetListSchema";

            }
        }

        private string ExportViewMajorVersionFieldName
        {
            get
            {
                return "ExportViewMajorVersionField";
            }
        }

        private string ExportViewMinorVersionFieldName
        {
            get
            {
                return "ExportViewMinorVersionField";
            }
        }

        private int MajorVersion
        {
            // Stamped as 2.1 into both entities on every save, which satisfies the check in
            // UseLegacyData.
            get
            {
                return 2;
            }
        }

        private int MinorVersion
        {
            get
            {
                return 1;
            }
        }

        private string ExportViewViewSheetSetIdFieldName
        {
            get
            {
                return "ExportViewViewSheetSetId";
            }
        }

        private string ExportViewViewSheetSetIdListFieldName
        {
            get
            {
                return "ExportViewViewSheetSetIdList";
            }
        }

        private string ExportViewViewSheetSetIdFieldDocumentation
        {
            get
            {
                return "An int field to retrieve the ViewSheetSet ID for Views for A360";
            }
        }

        private string ExportViewViewSheetSetIdListFieldDocumentation
        {
            get
            {
                return "An int array field to retrieve the selected ViewSheetSet ID list to extract Views for A360";
            }
        }
        #endregion // Private Methods
    }
}
