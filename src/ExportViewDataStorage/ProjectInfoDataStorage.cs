/*
 * Reuses the standalone storage logic but keeps the view export map on the document's project
 * information element, under its own schema ID, instead of creating a separate storage element.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using System;

namespace Autodesk.Revit.Addin.ExportViewSelector.ExportViewDataStorage
{
    /// <summary>
    /// A data storage element stored in project information element.
    /// </summary>
    class ProjectInfoDataStorage : StandaloneDataStorage
    {
        #region Class Variables
        /// <summary>
        /// A separate schema identity keeps this map apart from the one the base class stores on
        /// standalone elements.
        /// </summary>
        static readonly Guid mGuid = new Guid("{DDD8FCBA-2A8F-43B3-BD13-7546FE6DDA20}");
        #endregion

        #region Methods
        public ProjectInfoDataStorage(Document activeDoc) : base(activeDoc) { }
        #endregion

        #region Properties
        /// <summary>
        /// Element class that holds the export options
        /// </summary>
        protected override Type DataStorageType
        {
            get
            {
                return typeof(ProjectInfo);
            }
        }

        protected override Element CreateDataStorageElement()
        {
            // Nothing new is created here. The existing project information element is returned,
            // and the base class attaches an empty map entity to it.
            return Document.ProjectInformation;
        }

        protected override Guid SchemaGuid
        {
            get
            {
                return mGuid;
            }
        }
        #endregion
    }
}
