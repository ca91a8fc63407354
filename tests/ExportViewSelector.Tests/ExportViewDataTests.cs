/*
 * Checks how export view choices are written and read back: ids of saved view sheet sets through
 * the ExportViewSheetSetManager singleton, an older per-view flag map, the dialog's initial data
 * and each IExportViewDataStorage kind. The helpers make every write inside a transaction, since
 * the stub document throws on changes outside one. SaveIds calls Initialize with the test's
 * document before saving. ExportViewOptionHelper.GetExportViewData is the shared reader, and its
 * version numbers show which stored form it found: 2.1 for saved ids, 1.0 for the older map and -1
 * for nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.Addin.ExportViewSelector;
using Autodesk.Revit.Addin.ExportViewSelector.ExportViewDataStorage;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using Xunit;

// The managers are process-wide singletons, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ExportViewSelector.Tests
{
    public class ExportViewDataTests
    {
        static readonly Guid LegacySchemaGuid = new Guid("{2C118BD4-CD5B-49CF-8124-56A5DC65DED7}");

        /// <summary>
        /// Start returns Failed while another transaction of the same document is open, so these
        /// calls cannot nest on one document. If the action throws, Dispose still clears the open
        /// transaction.
        /// </summary>
        static void InTransaction(Document doc, Action action)
        {
            using (var transaction = new Transaction(doc, "Test"))
            {
                Assert.Equal(TransactionStatus.Started, transaction.Start());
                action();
                Assert.Equal(TransactionStatus.Committed, transaction.Commit());
            }
        }

        static ViewSheetSet SaveSet(Document doc, string name, params View[] views)
        {
            var setting = doc.PrintManager.ViewSheetSetting;
            InTransaction(doc, () =>
            {
                setting.InSession.Views = new ViewSet();
                foreach (var view in views)
                    setting.InSession.Views.Insert(view);
                // SaveAs copies the current set, which after an earlier SaveAs is the last saved
                // set. Without this line a second call would copy that set's views instead of the
                // ones just inserted.
                setting.CurrentViewSheetSet = setting.InSession;
                // A name already taken makes SaveAs return false and this assertion fail, so each
                // name may be saved only once per document.
                Assert.True(setting.SaveAs(name));
            });
            return (ViewSheetSet)setting.CurrentViewSheetSet;
        }

        static void SaveIds(Document doc, params int[] ids)
        {
            ExportViewSheetSetManager.Instance.Initialize(doc);
            InTransaction(doc, () => ExportViewSheetSetManager.Instance.SaveExportViewSheetSetIds(ids.ToList()));
        }

        [Fact]
        public void SavedSetIdsReadBackAsVersion2WithEachViewOnce()
        {
            var doc = new Document("Project", false);
            var a = new View(doc, "A", ViewType.FloorPlan);
            var b = new ViewSheet(doc, "B");
            var c = new View3D(doc, "C");
            var first = SaveSet(doc, "First", a, b);
            var second = SaveSet(doc, "Second", b, c);
            SaveSet(doc, "Other", a);
            // Ids follow creation order: project information 1, a 2, b 3, c 4, First 5, Second 6
            // and Other 7. So ids 5 and 6 are saved and Other is left out.
            SaveIds(doc, first.Id.IntegerValue, second.Id.IntegerValue);

            var data = ExportViewOptionHelper.GetExportViewData(doc);

            Assert.Equal(2, data.MajorVersion);
            Assert.Equal(1, data.MinorVersion);
            Assert.Equal(new[] { first, second }, data.ExportViewSets);
            // b is in both sets but is listed once, and views come in the order they first appear
            // across the sets.
            Assert.Equal(new View[] { a, b, c }, data.ExportViews);
        }

        [Fact]
        public void LegacyViewMapReadsBackAsVersion1AndNothingSavedAsNone()
        {
            var doc = new Document("Project", false);
            var a = new View(doc, "A", ViewType.FloorPlan);
            var b = new View(doc, "B", ViewType.Section);
            var storage = new ProjectInfoDataStorage(doc);
            Assert.False(storage.GetExportOption(a));
            InTransaction(doc, () =>
            {
                Assert.True(storage.SetExportOption(a, true));
                Assert.True(storage.SetExportOption(b, false));
            });

            var data = ExportViewOptionHelper.GetExportViewData(doc);
            Assert.Equal(1, data.MajorVersion);
            Assert.Equal(0, data.MinorVersion);
            // Only a is listed. b was stored as false and is left out, just as a view that was
            // never written would be.
            Assert.Equal(new[] { a }, data.ExportViews);

            // A document with nothing stored reads as major version -1, with both lists empty
            // rather than null.
            var none = ExportViewOptionHelper.GetExportViewData(new Document("Empty", false));
            Assert.Equal(-1, none.MajorVersion);
            Assert.Empty(none.ExportViews);
            Assert.Empty(none.ExportViewSets);
        }

        [Fact]
        public void InitialDataDropsNullViewsAndNamesTheSet()
        {
            var doc = new Document("Project", false);
            var a = new View(doc, "A", ViewType.FloorPlan);

            // Null entries are dropped and the given name is kept. Passing null ids gives an empty
            // id list.
            var upgraded = ExportViewSelectorDlgInitialData.CreateWithNewSet(null, new List<View> { null, a, null }, "Legacy");
            Assert.Equal(new[] { a }, upgraded.NewSetViews);
            Assert.Equal("Legacy", upgraded.DefaultViewSetName);
            Assert.Empty(upgraded.IncludedViewSheetSetIds);

            // With no name given, the default "Export Views" is used, and null views give an empty
            // list.
            var fresh = ExportViewSelectorDlgInitialData.CreateWithNewSet(new[] { 5 }, null);
            Assert.Empty(fresh.NewSetViews);
            Assert.Equal("Export Views", fresh.DefaultViewSetName);
            Assert.Equal(new[] { 5 }, fresh.IncludedViewSheetSetIds);
        }

        [Fact]
        public void SetIdArrayFollowsWhichEntitiesAreStored()
        {
            var manager = ExportViewSheetSetManager.Instance;
            var doc = new Document("Project", false);
            manager.Initialize(doc);
            // Nothing stored yields the single id -1. This differs from the empty array that an
            // empty saved list yields at the end of the test.
            Assert.Equal(new[] { -1 }, manager.GetExportViewSheetSetIdArray());

            var legacy = Schema.Lookup(LegacySchemaGuid);
            var entity = new Entity(legacy);
            // The field's value type must be exactly int, or the stub's Set throws.
            entity.Set(legacy.GetField("ExportViewViewSheetSetId"), 7);
            InTransaction(doc, () => doc.ProjectInformation.SetEntity(entity));
            Assert.Equal(new[] { 7 }, manager.GetExportViewSheetSetIdArray());

            SaveIds(doc, 7, 8, 9);
            Assert.Equal(new[] { 7, 8, 9 }, manager.GetExportViewSheetSetIdArray());

            // A legacy entity below 2.1 written over the saved one: its single id wins again.
            InTransaction(doc, () => doc.ProjectInformation.SetEntity(entity));
            Assert.Equal(new[] { 7 }, manager.GetExportViewSheetSetIdArray());

            SaveIds(doc);
            Assert.Empty(manager.GetExportViewSheetSetIdArray());
        }

        /// <summary>
        /// Feeds the theory one factory per storage kind. The ViewDataStorage factory does not use
        /// the document it is given.
        /// </summary>
        public static IEnumerable<object[]> Storages()
        {
            yield return new object[] { (Func<Document, IExportViewDataStorage>)(d => new StandaloneDataStorage(d)) };
            yield return new object[] { (Func<Document, IExportViewDataStorage>)(d => new ProjectInfoDataStorage(d)) };
            yield return new object[] { (Func<Document, IExportViewDataStorage>)(d => new ViewDataStorage()) };
        }

        [Theory]
        [MemberData(nameof(Storages))]
        internal void StorageKeepsOptionPerView(Func<Document, IExportViewDataStorage> create)
        {
            var doc = new Document("Project", false);
            var a = new View(doc, "A", ViewType.FloorPlan);
            var b = new View(doc, "B", ViewType.Elevation);
            var c = new ViewSheet(doc, "C");
            var storage = create(doc);

            // A new storage reports nothing retrievable, and a view with no stored option reads as
            // false.
            Assert.False(storage.CanRetrieveOptions(doc));
            Assert.False(storage.GetExportOption(b));
            InTransaction(doc, () =>
            {
                Assert.True(storage.SetExportOption(a, true));
                Assert.True(storage.SetExportOption(c, false));
            });

            Assert.True(storage.CanRetrieveOptions(doc));
            Assert.True(storage.GetExportOption(a));
            Assert.False(storage.GetExportOption(b));
            Assert.False(storage.GetExportOption(c));
            // Only a is listed, because c was stored as false and b was never written.
            Assert.Equal(new[] { a }, storage.GetExportViews(doc));

            // The first write in a document may come inside the caller's transaction.
            var other = new Document("Other", false);
            var d = new View(other, "D", ViewType.FloorPlan);
            var firstWrite = create(other);
            // While this transaction is open, a second Start on the same document returns Failed,
            // so the first write has to work inside the caller's transaction.
            InTransaction(other, () => Assert.True(firstWrite.SetExportOption(d, true)));
            Assert.True(firstWrite.GetExportOption(d));
        }
    }
}
