/*
 * Prompts for a name, optionally showing a read-only previous name when renaming, and exposes the
 * accepted text through NewName. The constructor stores the inputs and compacts the layout before
 * the form is shown, and Load then copies the current name into the text box. OK first checks
 * NamingUtils validity and sets DialogResult. FormClosing then rejects names found in the existing
 * list by cancelling the close, which keeps the user in the dialog.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

// REVIT API
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

// NAMESPACES
using Autodesk.Revit.Addin.ExportViewSelector.Properties;

namespace Autodesk.Revit.Addin.ExportViewSelector.Dialog
{
    internal partial class NewNameDlg : Form
    {
        #region Construction
        /// <summary>
        /// isRename decides whether the incoming name is also shown as the previous name;
        /// existingStrings is only read when the form closes with OK.
        /// </summary>
        public NewNameDlg(string name, List<string> existingStrings, bool isRename = false)
        {
            // set initial values
            this.InitializeComponent();
            LocalizeDlg();
            this.CurrentName = name;
            this.ExistingStrings = existingStrings;

            if (isRename)
            {
                this.PreviousName = this.CurrentName;
            }
            else
            {
                // An empty previous name makes InitializePreviousNameControls remove the
                // previous-name row.
                this.PreviousName = "";
            }

            // initialize UI
            this.InitializePreviousNameControls();
        }
        #endregion

        #region Event Handler
        private void NewSetDlg_Load(object sender, EventArgs e)
        {
            // set text box with the current value
            this.mTextBoxName.Text = this.CurrentName;
        }

        /// <summary>
        /// If the name is invalid, DialogResult is left unchanged, so the modal form stays open
        /// behind the warning.
        /// </summary>
        private void mButtonOK_Click(object sender, EventArgs e)
        {
            // accept only a valid naming condition

            // validate the name
            if (NamingUtils.IsValidName(this.mTextBoxName.Text))
            {
                // dialog result as OK
                DialogResult = System.Windows.Forms.DialogResult.OK;
            }
            else
            {
                // Invalid - Show Warning and prompt again
                TaskDialog invalidNameDlg = new TaskDialog(Resources.STR_Warning);
                invalidNameDlg.MainInstruction = Resources.STR_Invalid_Name;
                invalidNameDlg.TitleAutoPrefix = false;
                invalidNameDlg.Show();
            }
        }

        private void mButtonCancel_Click(object sender, EventArgs e)
        {
            // dialog result as Cancel
            DialogResult = System.Windows.Forms.DialogResult.Cancel;
        }

        /// <summary>
        /// This runs after OK has set DialogResult, and it is the only place where duplicates are
        /// checked.
        /// </summary>
        private void NewSetDlg_FormClosing(object sender, FormClosingEventArgs e)
        {
            // validate name when it's OK
            if (this.DialogResult == System.Windows.Forms.DialogResult.OK)
            {
                // check out duplicated names
                if (this.IsNameDuplicated())
                {
                    // call warning dialog
                    TaskDialog duplicateNameDlg = new TaskDialog(Resources.STR_Warning);
                    duplicateNameDlg.MainInstruction = string.Format(Resources.STR_Warning_DuplicateName, mTextBoxName.Text);
                    duplicateNameDlg.TitleAutoPrefix = false;
                    duplicateNameDlg.Show();

                    // to stay in the dialog
                    e.Cancel = true;
                }

                // set name
                this.NewName = mTextBoxName.Text;
            }
        }

        private void mTextBoxName_TextChanged(object sender, EventArgs e)
        {
            // enable done button
            string newName = DialogUtility.TrimAndLowerString(this.mTextBoxName.Text);
            // Trimming means whitespace-only input such as "   " disables OK; full validity is
            // checked only when OK is clicked.
            this.mButtonOK.Enabled = !string.IsNullOrEmpty(newName);
        }
        #endregion

        #region Properties
        public string NewName { get; private set; }
        #endregion

        #region Helper Functions
        // localization
        private void LocalizeDlg()
        {
            // change language
            LocalizeStrings();
        }

        private void LocalizeStrings()
        {
            // set control strings
            this.Text = Resources.STR_NewName;
            this.mLabelPrevious.Text = Resources.STR_Label_Previous;
            this.mLabelName.Text = Resources.STR_Label_Name;
            this.mButtonOK.Text = Resources.STR_OK;
            this.mButtonCancel.Text = Resources.STR_Cancel;
        }
        #endregion

        #region Private Helper Functions

        /// <summary>
        /// The offset is the negated bottom edge of the previous text box: Y=12 and Height=20 give
        /// -32. The name row, buttons and tool strip each move up 32 pixels, and the form shrinks
        /// by 32.
        /// </summary>
        private void HidePreviousControls()
        {
            this.mTextBoxPrevious.Visible = false;
            this.mLabelPrevious.Visible = false;

            // Compute offset Y
            int offsetY = -(this.mTextBoxPrevious.Size.Height + this.mTextBoxPrevious.Location.Y);

            this.OffsetControlY(this.mLabelName, offsetY);
            this.OffsetControlY(this.mTextBoxName, offsetY);

            this.OffsetControlY(this.mButtonOK, offsetY);
            this.OffsetControlY(this.mButtonCancel, offsetY);

            this.OffsetControlY(this.mToolStrip, offsetY);

            // Reset size
            this.Size = new System.Drawing.Size(this.Size.Width, this.Height + offsetY);
        }

        /// <summary>
        /// The trimmed copy only decides whether the row is visible, so a whitespace-only previous
        /// name also hides it; the untrimmed value is what gets displayed.
        /// </summary>
        private void InitializePreviousNameControls()
        {
            // set previous name
            string previousName = DialogUtility.TrimAndLowerString(this.PreviousName);

            if (string.IsNullOrEmpty(previousName))
            {
                // hide previous name TextBlox
                this.HidePreviousControls();
                return;
            }

            // set text
            this.mTextBoxPrevious.Text = this.PreviousName;

            // hide separator
            this.HideSeparator();
        }

        /// <summary>
        /// Only the buttons move up by the separator's height, and the form shrinks by the same
        /// amount; the name row keeps its place.
        /// </summary>
        private void HideSeparator()
        {
            // hide tool strip
            this.mToolStrip.Visible = false;

            // Offset
            int offsetY = -(this.mToolStripSeparator.Size.Height);

            this.OffsetControlY(this.mButtonOK, offsetY);
            this.OffsetControlY(this.mButtonCancel, offsetY);

            // Reset size
            this.Size = new System.Drawing.Size(this.Size.Width, this.Height + offsetY);
        }

        /// <summary>
        /// Only Y changes, and negative offsets move controls up.
        /// </summary>
        private void OffsetControlY(System.Windows.Forms.Control control, int offsetY)
        {
            // move control
            control.Location = new System.Drawing.Point(
                control.Location.X, control.Location.Y + offsetY);
        }
        #endregion

        #region Inner Properties
        private List<string> ExistingStrings { get; set; }
        private string CurrentName { get; set; }
        private string PreviousName { get; set; }
        #endregion

        #region Inner Overrides

        /// <summary>
        /// The untrimmed text box value is passed, so DialogUtility.IsStringDuplicated decides how
        /// case and spacing are compared.
        /// </summary>
        private bool IsNameDuplicated()
        {
            // return true if strings including the same as new value
            return DialogUtility.IsStringDuplicated(this.mTextBoxName.Text, this.ExistingStrings);
        }
        #endregion
    }
}
