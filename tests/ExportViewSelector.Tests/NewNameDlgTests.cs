/*
 * Tests drive the name dialog by showing it modally, filling its controls from a Shown handler,
 * clicking its buttons and reading back DialogResult and NewName. TypeAndConfirm holds that shared
 * sequence; the duplicate and invalid cases also capture console output to find the dialog's
 * warning. The last test calls DialogUtility.IsStringDuplicated directly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Autodesk.Revit.Addin.ExportViewSelector;
using Autodesk.Revit.Addin.ExportViewSelector.Dialog;
using Xunit;

namespace ExportViewSelector.Tests
{
    /// <summary>
    /// The name dialog shown for real (under Xvfb): a name is typed and OK clicked.
    /// </summary>
    public class NewNameDlgTests
    {
        /// <summary>
        /// The duplicate case expects "  set a " to clash with "Set A", so the dialog's check must
        /// ignore case and surrounding spaces.
        /// </summary>
        static readonly List<string> ExistingNames = new List<string> { "Set A", "Export Views 1" };

        class Outcome
        {
            public DialogResult Result;
            public bool StayedOpen;
            public string NewName;
        }

        /// <summary>
        /// Handlers must be attached before ShowDialog, which blocks until the dialog closes.
        /// </summary>
        static Outcome TypeAndConfirm(NewNameDlg dlg, string name)
        {
            var outcome = new Outcome();
            dlg.Shown += (s, e) =>
            {
                dlg.Controls["mTextBoxName"].Text = name;
                ((Button)dlg.Controls["mButtonOK"]).PerformClick();
                // Once the click is handled, a refused name has left the result unset and the dialog open.
                dlg.BeginInvoke(new Action(() =>
                {
                    // A DialogResult still None after OK means the dialog refused the name.
                    outcome.StayedOpen = dlg.DialogResult == DialogResult.None;
                    // Without this Cancel click, ShowDialog would never return and the test would
                    // hang.
                    if (outcome.StayedOpen)
                        ((Button)dlg.Controls["mButtonCancel"]).PerformClick();
                }));
            };
            outcome.Result = dlg.ShowDialog();
            // NewName is read before Dispose.
            outcome.NewName = dlg.NewName;
            dlg.Dispose();
            return outcome;
        }

        [Fact]
        public void UniqueNameIsAccepted()
        {
            var outcome = TypeAndConfirm(new NewNameDlg("Export Views 2", ExistingNames), "Set B");
            Assert.Equal(DialogResult.OK, outcome.Result);
            Assert.False(outcome.StayedOpen);
            Assert.Equal("Set B", outcome.NewName);
        }

        [Theory]
        [InlineData("  set a ", "A set whose name is '  set a ' already exist.")]
        [InlineData("Set|B", "Invalid Characters in Name.")]
        public void DuplicateOrInvalidNameKeepsDialogOpen(string name, string warning)
        {
            // The dialog's warnings go to Console.Out, so output is redirected here. The finally
            // block restores it even when an assertion fails.
            var output = new StringWriter();
            var console = Console.Out;
            Console.SetOut(output);
            try
            {
                var outcome = TypeAndConfirm(new NewNameDlg("Set A", ExistingNames, true), name);
                Assert.True(outcome.StayedOpen);
                // Cancel comes from the helper's fallback click, not from the refused OK.
                Assert.Equal(DialogResult.Cancel, outcome.Result);
            }
            finally
            {
                Console.SetOut(console);
            }
            Assert.Contains(warning, output.ToString());
        }

        [Fact]
        public void OnlyRenameShowsPreviousName()
        {
            bool[] previousShown = new bool[2];
            string previousText = null;
            for (int i = 0; i < 2; i++)
            {
                // Iteration 0 opens with false and iteration 1 with true. Only the second should
                // show the previous name.
                var dlg = new NewNameDlg("Set A", ExistingNames, i == 1);
                int index = i;
                dlg.Shown += (s, e) =>
                {
                    previousShown[index] = dlg.Controls["mTextBoxPrevious"].Visible && dlg.Controls["mLabelPrevious"].Visible;
                    // Overwritten on each pass, so the final value comes from the true dialog.
                    previousText = dlg.Controls["mTextBoxPrevious"].Text;
                    dlg.Close();
                };
                dlg.ShowDialog();
                dlg.Dispose();
            }
            Assert.Equal(new[] { false, true }, previousShown);
            Assert.Equal("Set A", previousText);
        }

        [Fact]
        public void BlankNamesCountAsDuplicated()
        {
            // Null or empty names, or a null list, count as duplicates, so such input is refused.
            Assert.True(DialogUtility.IsStringDuplicated(null, ExistingNames));
            Assert.True(DialogUtility.IsStringDuplicated("", ExistingNames));
            Assert.True(DialogUtility.IsStringDuplicated("Set B", null));
            Assert.False(DialogUtility.IsStringDuplicated("Set B", ExistingNames));
        }
    }
}
