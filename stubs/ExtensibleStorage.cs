// Stand-in of the host program's API (Autodesk.Revit.DB.ExtensibleStorage): only the members this
// add-in calls. Schemas live for the whole process; entities hold typed field values.
using System;
using System.Collections.Generic;

namespace Autodesk.Revit.DB.ExtensibleStorage
{
    public enum AccessLevel
    {
        Public,
        Vendor,
        Application
    }

    public class Schema
    {
        private static readonly Dictionary<Guid, Schema> mSchemas = new Dictionary<Guid, Schema>();
        private readonly Dictionary<string, Field> mFields;

        internal Schema(Guid guid, Dictionary<string, Field> fields)
        {
            GUID = guid;
            mFields = fields;
        }

        internal Guid GUID { get; private set; }

        /// <summary>
        /// Null until a schema with that GUID is built.
        /// </summary>
        public static Schema Lookup(Guid guid)
        {
            return mSchemas.TryGetValue(guid, out Schema schema) ? schema : null;
        }

        public Field GetField(string fieldName)
        {
            return fieldName != null && mFields.TryGetValue(fieldName, out Field field) ? field : null;
        }

        internal static Schema Register(Schema schema)
        {
            if (mSchemas.ContainsKey(schema.GUID))
                throw new InvalidOperationException("A schema with this GUID already exists.");
            return mSchemas[schema.GUID] = schema;
        }
    }

    public class Field
    {
        internal Field(string name, Type valueType)
        {
            Name = name;
            ValueType = valueType;
        }

        internal string Name { get; private set; }

        /// <summary>
        /// The type a value is set and read as: the simple type, IList of it, or IDictionary of key and value.
        /// </summary>
        internal Type ValueType { get; private set; }
    }

    public class FieldBuilder
    {
        public FieldBuilder SetDocumentation(string documentation)
        {
            return this;
        }
    }

    public class SchemaBuilder
    {
        private readonly Guid mGuid;
        private readonly Dictionary<string, Field> mFields = new Dictionary<string, Field>();

        public SchemaBuilder(Guid guid)
        {
            mGuid = guid;
        }

        public void SetReadAccessLevel(AccessLevel level) { }

        public void SetWriteAccessLevel(AccessLevel level) { }

        public void SetVendorId(string vendorId) { }

        public void SetSchemaName(string schemaName) { }

        public FieldBuilder AddSimpleField(string fieldName, Type fieldType)
        {
            return AddField(fieldName, fieldType);
        }

        public FieldBuilder AddArrayField(string fieldName, Type valueType)
        {
            return AddField(fieldName, typeof(IList<>).MakeGenericType(valueType));
        }

        public FieldBuilder AddMapField(string fieldName, Type keyType, Type valueType)
        {
            return AddField(fieldName, typeof(IDictionary<,>).MakeGenericType(keyType, valueType));
        }

        public Schema Finish()
        {
            return Schema.Register(new Schema(mGuid, mFields));
        }

        private FieldBuilder AddField(string fieldName, Type valueType)
        {
            mFields.Add(fieldName, new Field(fieldName, valueType));
            return new FieldBuilder();
        }
    }

    /// <summary>
    /// The values of one schema's fields on an element. Without a schema it is invalid.
    /// </summary>
    public class Entity
    {
        private readonly Dictionary<string, object> mValues = new Dictionary<string, object>();

        public Entity() { }

        public Entity(Schema schema)
        {
            Schema = schema;
        }

        internal Schema Schema { get; private set; }

        public bool IsValid()
        {
            return Schema != null;
        }

        public void Set<T>(Field field, T value)
        {
            mValues[CheckField<T>(field).Name] = value;
        }

        /// <summary>
        /// An unset field reads as default(T); an unknown field, another type or an invalid entity throws.
        /// </summary>
        public T Get<T>(Field field)
        {
            return mValues.TryGetValue(CheckField<T>(field).Name, out object value) ? (T)value : default(T);
        }

        public T Get<T>(string fieldName)
        {
            return Get<T>(IsValid() ? Schema.GetField(fieldName) : null);
        }

        private Field CheckField<T>(Field field)
        {
            if (!IsValid())
                throw new InvalidOperationException("The entity is not valid.");
            if (field == null || Schema.GetField(field.Name) != field)
                throw new ArgumentException("The field does not belong to the entity's schema.");
            if (field.ValueType != typeof(T))
                throw new InvalidOperationException("The field holds values of type " + field.ValueType + ".");
            return field;
        }
    }

    /// <summary>
    /// An element that only carries entities.
    /// </summary>
    public class DataStorage : Element
    {
        private DataStorage(Document document) : base(document, "Data Storage") { }

        public static DataStorage Create(Document document)
        {
            document.CheckModifiable();
            return new DataStorage(document);
        }
    }
}
