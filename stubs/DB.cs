// Stand-in of the host program's API (Autodesk.Revit.DB): only the members this add-in calls, plus
// the constructors a host needs to open a document (Document, View, View3D, ViewSheet).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB.ExtensibleStorage;

namespace Autodesk.Revit.DB
{
    /// <summary>
    /// An open project or family document: it holds its elements, with ids given in order.
    /// </summary>
    public class Document
    {
        private readonly List<Element> mElements = new List<Element>();
        private readonly ModelPath mCentralModelPath;
        private int mNextId = 1;

        public Document(string title, bool isFamilyDocument, string centralModelPath = null)
        {
            Title = title;
            IsFamilyDocument = isFamilyDocument;
            mCentralModelPath = centralModelPath == null ? null : new ModelPath(centralModelPath);
            Application = new ApplicationServices.Application();
            PrintManager = new PrintManager(this);
            ProjectInformation = new ProjectInfo(this);
        }

        public string Title { get; private set; }

        public bool IsFamilyDocument { get; private set; }

        public ApplicationServices.Application Application { get; private set; }

        public ProjectInfo ProjectInformation { get; private set; }

        public PrintManager PrintManager { get; private set; }

        public Element GetElement(ElementId id)
        {
            return mElements.FirstOrDefault(e => e.Id == id);
        }

        public ModelPath GetWorksharingCentralModelPath()
        {
            return mCentralModelPath;
        }

        internal Transaction OpenTransaction { get; set; }

        public bool IsModifiable
        {
            get { return OpenTransaction != null; }
        }

        internal IEnumerable<Element> Elements
        {
            get { return mElements; }
        }

        internal ElementId Add(Element element)
        {
            mElements.Add(element);
            return new ElementId(mNextId++);
        }

        internal void Remove(Element element)
        {
            CheckModifiable();
            mElements.Remove(element);
        }

        /// <summary>
        /// A document is changed only inside a started transaction.
        /// </summary>
        internal void CheckModifiable()
        {
            if (!IsModifiable)
                throw new InvalidOperationException("The document cannot be modified outside a transaction.");
        }
    }

    public class ElementId
    {
        public static readonly ElementId InvalidElementId = new ElementId(-1);

        public ElementId(int id)
        {
            IntegerValue = id;
        }

        public int IntegerValue { get; private set; }

        public override string ToString()
        {
            return IntegerValue.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }

        public override bool Equals(object obj)
        {
            return obj is ElementId other && other.IntegerValue == IntegerValue;
        }

        public override int GetHashCode()
        {
            return IntegerValue;
        }

        public static bool operator ==(ElementId left, ElementId right)
        {
            return ReferenceEquals(left, null) ? ReferenceEquals(right, null) : left.Equals(right);
        }

        public static bool operator !=(ElementId left, ElementId right)
        {
            return !(left == right);
        }
    }

    public class Element
    {
        private readonly Dictionary<Guid, Entity> mEntities = new Dictionary<Guid, Entity>();

        protected Element(Document document, string name)
        {
            Document = document;
            Name = name;
            Id = document.Add(this);
        }

        public ElementId Id { get; private set; }

        public string Name { get; internal set; }

        internal Document Document { get; private set; }

        /// <summary>
        /// An invalid entity, not null, when none of that schema is stored.
        /// </summary>
        public Entity GetEntity(Schema schema)
        {
            return schema != null && mEntities.TryGetValue(schema.GUID, out Entity entity) ? entity : new Entity();
        }

        /// <summary>
        /// Replaces the entity of that schema.
        /// </summary>
        public void SetEntity(Entity entity)
        {
            if (entity == null || !entity.IsValid())
                throw new ArgumentException("The entity is not valid.");
            Document.CheckModifiable();
            mEntities[entity.Schema.GUID] = entity;
        }
    }

    public class ProjectInfo : Element
    {
        internal ProjectInfo(Document document) : base(document, "Project Information") { }
    }

    public enum ViewType
    {
        Undefined,
        FloorPlan,
        CeilingPlan,
        Elevation,
        ThreeD,
        Schedule,
        DrawingSheet,
        ProjectBrowser,
        Report,
        DraftingView,
        Legend,
        SystemBrowser,
        EngineeringPlan,
        AreaPlan,
        Section,
        Detail,
        CostReport,
        LoadsReport,
        PresureLossReport,
        ColumnSchedule,
        PanelSchedule,
        Walkthrough,
        Rendering,
        Internal
    }

    public class View : Element
    {
        public View(Document document, string name, ViewType viewType, bool canBePrinted = true)
            : base(document, name)
        {
            ViewType = viewType;
            CanBePrinted = canBePrinted;
        }

        /// <summary>
        /// This stub gives the bare name. In Revit a view's title also carries its type, such as
        /// "Floor Plan: Level 1".
        /// </summary>
        public string Title
        {
            get { return Name; }
        }

        public ViewType ViewType { get; private set; }

        public bool CanBePrinted { get; private set; }
    }

    public class View3D : View
    {
        public View3D(Document document, string name) : base(document, name, ViewType.ThreeD) { }
    }

    public class ViewSheet : View
    {
        public ViewSheet(Document document, string name) : base(document, name, ViewType.DrawingSheet) { }
    }

    public class FilteredElementCollector
    {
        private readonly Document mDocument;
        /// <summary>
        /// With no OfClass call this stub keeps every element. Revit throws
        /// InvalidOperationException when a collector with no filter applied is iterated.
        /// </summary>
        private Type mClass = typeof(Element);

        public FilteredElementCollector(Document document)
        {
            mDocument = document;
        }

        /// <summary>
        /// Keeps the elements of that class or of a class derived from it.
        /// </summary>
        public FilteredElementCollector OfClass(Type type)
        {
            mClass = type;
            return this;
        }

        public FilteredElementIterator GetElementIterator()
        {
            return new FilteredElementIterator(mDocument.Elements.Where(e => mClass.IsInstanceOfType(e)));
        }
    }

    /// <summary>
    /// Steps through the items as they were when it was made.
    /// </summary>
    public class ItemIterator<T>
    {
        private readonly IEnumerator<T> mEnumerator;

        internal ItemIterator(IEnumerable<T> items)
        {
            mEnumerator = items.ToList().GetEnumerator();
        }

        public bool MoveNext()
        {
            return mEnumerator.MoveNext();
        }

        public T Current
        {
            get { return mEnumerator.Current; }
        }
    }

    public class FilteredElementIterator : ItemIterator<Element>
    {
        internal FilteredElementIterator(IEnumerable<Element> elements) : base(elements) { }
    }

    /// <summary>
    /// A set of views: no view is held twice.
    /// </summary>
    public class ViewSet : IEnumerable
    {
        private readonly List<View> mViews = new List<View>();

        public bool Insert(View view)
        {
            if (view == null || mViews.Contains(view))
                return false;
            mViews.Add(view);
            return true;
        }

        public int Size
        {
            get { return mViews.Count; }
        }

        public ViewSetIterator ForwardIterator()
        {
            return new ViewSetIterator(mViews);
        }

        public IEnumerator GetEnumerator()
        {
            return mViews.GetEnumerator();
        }
    }

    public class ViewSetIterator : ItemIterator<object>
    {
        internal ViewSetIterator(IEnumerable<View> views) : base(views) { }
    }

    public interface IViewSheetSet
    {
        ViewSet Views { get; set; }
    }

    /// <summary>
    /// The unnamed set of the current session.
    /// </summary>
    public class InSessionViewSheetSet : IViewSheetSet
    {
        public ViewSet Views { get; set; } = new ViewSet();
    }

    /// <summary>
    /// A named set of views saved in the document.
    /// </summary>
    public class ViewSheetSet : Element, IViewSheetSet
    {
        internal ViewSheetSet(Document document, string name, ViewSet views) : base(document, name)
        {
            Views = views;
        }

        public ViewSet Views { get; set; }
    }

    public enum PrintRange
    {
        Current,
        Visible,
        Select
    }

    public class PrintManager
    {
        internal PrintManager(Document document)
        {
            ViewSheetSetting = new ViewSheetSetting(document);
        }

        public PrintRange PrintRange { get; set; }

        public ViewSheetSetting ViewSheetSetting { get; private set; }
    }

    /// <summary>
    /// Edits the saved view sheet sets through the current one; each edit needs an open transaction.
    /// </summary>
    public class ViewSheetSetting
    {
        private readonly Document mDocument;

        internal ViewSheetSetting(Document document)
        {
            mDocument = document;
            CurrentViewSheetSet = InSession;
        }

        public InSessionViewSheetSet InSession { get; } = new InSessionViewSheetSet();

        public IViewSheetSet CurrentViewSheetSet { get; set; }

        /// <summary>
        /// Saves the current set's views as a new set, which becomes current; false when the name is taken.
        /// </summary>
        public bool SaveAs(string newName)
        {
            mDocument.CheckModifiable();
            if (mDocument.Elements.OfType<ViewSheetSet>().Any(s => s.Name == newName))
                return false;

            var views = new ViewSet();
            foreach (View view in CurrentViewSheetSet.Views)
                views.Insert(view);
            CurrentViewSheetSet = new ViewSheetSet(mDocument, newName, views);
            return true;
        }

        public bool Rename(string newName)
        {
            mDocument.CheckModifiable();
            CurrentSaved.Name = newName;
            return true;
        }

        /// <summary>
        /// Removes the current saved set from the document; the in-session set becomes current.
        /// </summary>
        public bool Delete()
        {
            mDocument.CheckModifiable();
            mDocument.Remove(CurrentSaved);
            CurrentViewSheetSet = InSession;
            return true;
        }

        public bool Save()
        {
            mDocument.CheckModifiable();
            return CurrentSaved != null;
        }

        private ViewSheetSet CurrentSaved
        {
            get
            {
                return CurrentViewSheetSet as ViewSheetSet
                    ?? throw new InvalidOperationException("The current view sheet set is not a saved one.");
            }
        }
    }

    public enum TransactionStatus
    {
        Started,
        Committed,
        Failed
    }

    public class Transaction : IDisposable
    {
        private readonly Document mDocument;

        /// <summary>
        /// This stub drops the name, unlike Revit, which shows a transaction's name in the undo
        /// list.
        /// </summary>
        public Transaction(Document document, string name = null)
        {
            mDocument = document;
        }

        /// <summary>
        /// Started, unless another transaction of the document is open.
        /// </summary>
        public TransactionStatus Start(string name = null)
        {
            if (mDocument.OpenTransaction != null)
                return TransactionStatus.Failed;
            mDocument.OpenTransaction = this;
            return TransactionStatus.Started;
        }

        public TransactionStatus Commit()
        {
            if (mDocument.OpenTransaction != this)
                return TransactionStatus.Failed;
            mDocument.OpenTransaction = null;
            return TransactionStatus.Committed;
        }

        /// <summary>
        /// Here this only clears the open transaction and keeps any changes. Revit rolls back a
        /// transaction that is disposed while still started.
        /// </summary>
        public void Dispose()
        {
            if (mDocument.OpenTransaction == this)
                mDocument.OpenTransaction = null;
        }
    }

    /// <summary>
    /// Gathers the transactions committed while it is open into one undo step.
    /// </summary>
    public class TransactionGroup : IDisposable
    {
        /// <summary>
        /// Every member here is empty or returns a fixed value, so nothing is grouped. In Revit,
        /// Assimilate merges the group's committed transactions into one undo step.
        /// </summary>
        public TransactionGroup(Document document, string name) { }

        public TransactionStatus Start()
        {
            return TransactionStatus.Started;
        }

        public TransactionStatus Assimilate()
        {
            return TransactionStatus.Committed;
        }

        public void Dispose() { }
    }

    public class ModelPath
    {
        internal ModelPath(string userVisiblePath)
        {
            UserVisiblePath = userVisiblePath;
        }

        internal string UserVisiblePath { get; private set; }
    }

    public static class ModelPathUtils
    {
        public static string ConvertModelPathToUserVisiblePath(ModelPath path)
        {
            return path.UserVisiblePath;
        }
    }

    public static class NamingUtils
    {
        private static readonly char[] ProhibitedCharacters = "\\:{}[]|;<>?`~".ToCharArray();

        /// <summary>
        /// False for an empty name or one that holds a character names may not hold.
        /// </summary>
        public static bool IsValidName(string name)
        {
            return !string.IsNullOrEmpty(name) && name.IndexOfAny(ProhibitedCharacters) < 0;
        }
    }
}
