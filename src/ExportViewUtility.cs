/*
 * Static helpers for the add-in: the vendor id passed to both storage schemas, pack URIs for icon
 * resources, conversion of Win32 icons to WPF images, and collection of a document's view sheet
 * sets.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Autodesk.Revit.DB;
using System.Windows;
using System.Windows.Media;
using System.Windows.Interop;
using System.Windows.Media.Imaging;

namespace Autodesk.Revit.Addin.ExportViewSelector
{
    static class ExportViewUtility
    {
        public static string VendorId
        {
            get { return "JALRANIX"; }
        }
        public static string ProduceIconUri(string iconName)
        {
            string resourceName = Assembly.GetExecutingAssembly().GetName().Name;
            return "pack://application:,,,/"
                + resourceName
                + ";component/Resources/Icons/"
                + iconName;
        }

        /// <summary>
        /// Converts a System.Drawing.Icon to an ImageSource for use in WPF.
        /// </summary>
        public static ImageSource Convert(System.Drawing.Icon icon)
        {
            // A null icon yields null rather than an exception.
            if (icon == null) { return null; }
            return Imaging.CreateBitmapSourceFromHIcon(
                              icon.Handle,
                              Int32Rect.Empty,
                              BitmapSizeOptions.FromEmptyOptions());
        }

        public static List<ViewSheetSet> GetViewSheetSetList(Document doc)
        {
            var viewSheetSetList = new List<ViewSheetSet>();
            // A null document yields an empty list.
            if (doc == null) return viewSheetSetList;

            var collector = new FilteredElementCollector(doc);
            var iterator = collector.OfClass(typeof(ViewSheetSet)).GetElementIterator();
            while (iterator.MoveNext())
            {
                // The pattern match keeps only elements that are ViewSheetSet instances.
                if (iterator.Current is ViewSheetSet viewSheetSet)
                    viewSheetSetList.Add(viewSheetSet);
            }
            return viewSheetSetList;
        }
    }
}
