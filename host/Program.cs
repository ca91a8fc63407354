/*
 * Loads the add-in class named in an .addin manifest and drives it the way the host would,
 * printing each step to the console. OnStartup must run first, because the command binding it
 * makes is what CanExecuteCommand and ExecuteCommand look up, and ExecuteCommand throws
 * KeyNotFoundException for a name nothing is bound to. A sample project is then queried and run,
 * and the add-in is shut down. The exit code is 1 only when startup does not succeed.
 */
using System;
using System.IO;
using System.Reflection;
using System.Xml.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace HostExample
{
    /// <summary>
    /// Does what the host does with the add-in: reads its manifest, loads the class it names, starts
    /// it, opens a small project, raises the bound command and shuts the add-in down.
    /// </summary>
    static class Program
    {
        const string CommandName = "ID_VIEWS_FOR_A360";

        static int Main(string[] args)
        {
            string manifestPath = Path.GetFullPath(args.Length > 0 ? args[0] : "ExportViewSelector.addin");
            XElement addIn = XDocument.Load(manifestPath).Root.Element("AddIn");
            // The assembly is resolved relative to the manifest's folder, so /addins/X.addin
            // naming Y.dll loads /addins/Y.dll. Path.Combine keeps an absolute Assembly value as
            // it is.
            string assemblyPath = Path.Combine(Path.GetDirectoryName(manifestPath), addIn.Element("Assembly").Value);
            string className = addIn.Element("FullClassName").Value;
            Console.WriteLine("Manifest: " + className + " in " + addIn.Element("Assembly").Value
                + ", vendor " + addIn.Element("VendorId").Value);

            // The class needs a public parameterless constructor. If it does not implement
            // IExternalApplication, the cast throws InvalidCastException.
            var addInApp = (IExternalApplication)Assembly.LoadFrom(assemblyPath).CreateInstance(className);
            var application = new UIControlledApplication();
            Result startup = addInApp.OnStartup(application);
            Console.WriteLine("OnStartup: " + startup);
            if (startup != Result.Succeeded)
                return 1;

            Document project = OpenProject();
            Console.WriteLine("CanExecute for project '" + project.Title + "': " + application.CanExecuteCommand(CommandName, project));
            Console.WriteLine("CanExecute for a family document: " + application.CanExecuteCommand(CommandName, new Document("Door", true)));

            // Under Mono the WPF assemblies are missing, so opening the dialog throws
            // FileNotFoundException. The filter catches only files whose names start with
            // Presentation, and Split keeps the simple name before the first comma.
            try
            {
                application.ExecuteCommand(CommandName, project);
                Console.WriteLine("Executed: the dialog was closed");
            }
            catch (FileNotFoundException e) when (e.FileName.StartsWith("Presentation"))
            {
                Console.WriteLine("Executed: stopped where the WPF dialog would open (" + e.FileName.Split(',')[0] + " is not in Mono)");
            }

            Console.WriteLine("OnShutdown: " + addInApp.OnShutdown(application));
            return 0;
        }

        /// <summary>
        /// A project with a few views and sheets, and one saved view sheet set.
        /// </summary>
        static Document OpenProject()
        {
            // Ids follow creation order. The project information made by the Document constructor
            // is 1, Level 1 is 2, and so on up to A201 at 7, so the saved set becomes 8.
            var doc = new Document("Sample Project", false);
            var level1 = new View(doc, "Level 1", ViewType.FloorPlan);
            new View(doc, "Level 2", ViewType.FloorPlan);
            new View(doc, "South", ViewType.Elevation);
            var view3D = new View3D(doc, "{3D}");
            var sheet = new ViewSheet(doc, "A101 - Plans");
            new ViewSheet(doc, "A201 - Elevations");

            // SaveAs throws outside a started transaction, while inserting into the in-session set
            // does not need one.
            using (var transaction = new Transaction(doc, "Open Project"))
            {
                transaction.Start();
                var setting = doc.PrintManager.ViewSheetSetting;
                foreach (View view in new View[] { level1, view3D, sheet })
                    setting.InSession.Views.Insert(view);
                setting.SaveAs("Coordination");
                transaction.Commit();
            }
            return doc;
        }
    }
}
