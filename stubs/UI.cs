// Stand-in of the host program's API (Autodesk.Revit.UI): only the members this add-in calls, plus
// what the host itself does with a command binding (raising CanExecute and Executed for a document).
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Events;

namespace Autodesk.Revit.UI
{
    public enum Result
    {
        Succeeded,
        Failed
    }

    public interface IExternalApplication
    {
        Result OnStartup(UIControlledApplication application);
        Result OnShutdown(UIControlledApplication application);
    }

    /// <summary>
    /// A command of the host, looked up by its name.
    /// </summary>
    public class RevitCommandId
    {
        private static readonly string[] HostCommandNames = { "ID_VIEWS_FOR_A360" };

        private RevitCommandId(string name)
        {
            Name = name;
        }

        internal string Name { get; private set; }

        /// <summary>
        /// Null for a name that is not one of the host's commands.
        /// </summary>
        public static RevitCommandId LookupCommandId(string name)
        {
            return HostCommandNames.Contains(name) ? new RevitCommandId(name) : null;
        }
    }

    public class AddInCommandBinding
    {
        public event EventHandler<ExecutedEventArgs> Executed;
        public event EventHandler<CanExecuteEventArgs> CanExecute;

        internal bool RaiseCanExecute(Document document)
        {
            var args = new CanExecuteEventArgs(document);
            CanExecute?.Invoke(this, args);
            return args.CanExecute;
        }

        internal void RaiseExecuted(Document document)
        {
            Executed?.Invoke(this, new ExecutedEventArgs(document));
        }
    }

    /// <summary>
    /// The application an add-in sees at startup. The host raises the bound commands through it.
    /// </summary>
    public class UIControlledApplication
    {
        private readonly Dictionary<string, AddInCommandBinding> mBindings = new Dictionary<string, AddInCommandBinding>();

        public AddInCommandBinding CreateAddInCommandBinding(RevitCommandId commandId)
        {
            var binding = new AddInCommandBinding();
            mBindings.Add(commandId.Name, binding);
            return binding;
        }

        /// <summary>
        /// Whether the host enables the command for the document; false when nothing is bound to it.
        /// </summary>
        public bool CanExecuteCommand(string commandName, Document activeDocument)
        {
            return mBindings.TryGetValue(commandName, out AddInCommandBinding binding) && binding.RaiseCanExecute(activeDocument);
        }

        public void ExecuteCommand(string commandName, Document activeDocument)
        {
            mBindings[commandName].RaiseExecuted(activeDocument);
        }
    }

    public class UIApplication
    {
        public UIApplication(ApplicationServices.Application application) { }

        // Raised by the host before it shows one of its own dialogs; no host dialog is shown here.
#pragma warning disable CS0067
        public event EventHandler<DialogBoxShowingEventArgs> DialogBoxShowing;
#pragma warning restore CS0067
    }

    [Flags]
    public enum TaskDialogCommonButtons
    {
        None = 0,
        Ok = 1,
        Yes = 2,
        Cancel = 8
    }

    public enum TaskDialogResult
    {
        None = 0,
        Ok = 1,
        Cancel = 2,
        Yes = 6,
        Close = 8
    }

    /// <summary>
    /// No one is there to click: Show prints the dialog and answers as the Enter key would.
    /// </summary>
    public class TaskDialog
    {
        public TaskDialog(string title)
        {
            Title = title;
        }

        public string Title { get; private set; }

        public string MainInstruction { get; set; }

        public bool TitleAutoPrefix { get; set; }

        public TaskDialogCommonButtons CommonButtons { get; set; }

        public TaskDialogResult DefaultButton { get; set; }

        /// <summary>
        /// The default button when one is set, else the first common button, else Close.
        /// </summary>
        public TaskDialogResult Show()
        {
            Console.WriteLine("[TaskDialog] " + Title + ": " + MainInstruction);
            if (DefaultButton != TaskDialogResult.None)
                return DefaultButton;
            if (CommonButtons.HasFlag(TaskDialogCommonButtons.Ok))
                return TaskDialogResult.Ok;
            if (CommonButtons.HasFlag(TaskDialogCommonButtons.Yes))
                return TaskDialogResult.Yes;
            if (CommonButtons.HasFlag(TaskDialogCommonButtons.Cancel))
                return TaskDialogResult.Cancel;
            return TaskDialogResult.Close;
        }
    }

    public class UIView
    {
        public void ZoomToFit() { }
    }

    /// <summary>
    /// The host's view renderer is not here: the control stays blank.
    /// </summary>
    public class PreviewControl : System.Windows.Controls.UserControl, IDisposable
    {
        public PreviewControl(Document document, ElementId viewId)
        {
            UIView = new UIView();
        }

        public UIView UIView { get; private set; }

        public void Dispose() { }
    }

    public enum ContextualHelpType
    {
        ContextId
    }

    /// <summary>
    /// The host's help is not here: Launch prints the topic it would open.
    /// </summary>
    public class ContextualHelp
    {
        private readonly string mHelpPath;

        public ContextualHelp(ContextualHelpType helpType, string helpPath)
        {
            mHelpPath = helpPath;
        }

        public void Launch()
        {
            Console.WriteLine("[Help] " + mHelpPath);
        }
    }
}
