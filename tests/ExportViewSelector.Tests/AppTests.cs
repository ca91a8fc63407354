/*
 * Starts the add-in on a new UIControlledApplication and checks that startup and shutdown both
 * succeed and that its command is enabled for a project document but not for a family document or
 * a null one.
 */
using Autodesk.Revit.Addin.ExportViewSelector;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Xunit;

namespace ExportViewSelector.Tests
{
    public class AppTests
    {
        [Fact]
        public void StartupBindsCommandEnabledOnlyForProject()
        {
            var application = new UIControlledApplication();
            var app = new ExportViewSelectorApp();

            Assert.Equal(Result.Succeeded, app.OnStartup(application));
            Assert.True(application.CanExecuteCommand("ID_VIEWS_FOR_A360", new Document("Project", false)));
            Assert.False(application.CanExecuteCommand("ID_VIEWS_FOR_A360", new Document("Family", true)));
            Assert.False(application.CanExecuteCommand("ID_VIEWS_FOR_A360", null));
            Assert.Equal(Result.Succeeded, app.OnShutdown(application));
        }
    }
}
