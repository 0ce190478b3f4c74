/*
 * Implements a Revit family conversion dialog that collects a family template file, a family name
 * kept unique against known names, an optional reference level, a category choice and a
 * replace-element flag. The constructor restores the last used template, category and replace
 * choices from RegistryUtil.Instance, and pressing OK writes them back only after the family name
 * passes the uniqueness check. The OK button is enabled only while the template box holds the path
 * of an existing file. This is checked at construction and after every browse. Levels must be
 * assigned before SelectedLevel is read, because the lookup walks m_Levels.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Microsoft.Win32;

namespace Autodesk.TeldeVan.Excalibur
{
    public partial class ConvertToFamilyDialog
    {
        /// <summary>
        /// Start directory for the template file dialog, used whenever the current template path
        /// gives no usable directory.
        /// </summary>
        private string m_DefaultFamilyTemplatePath;
        /// <summary>
        /// Stays null until AllFamilyNames is assigned, and while it is null getUniqueFamilyName
        /// returns names unchanged, so no uniqueness suffix is applied.
        /// </summary>
        private ICollection<string> m_AllFamilyNames = null;
        /// <summary>
        /// Kept so SelectedLevel can map the combo box text back to a Level object, since the combo
        /// box stores only level names.
        /// </summary>
        public IOrderedEnumerable<Level> m_Levels;
        /// <summary>
        /// First entry of the level combo box, meaning no reference level; SelectedLevel returns
        /// null when it is chosen.
        /// </summary>
        private string NONE = Autodesk.TeldeVan.Excalibur.Resources.Localization.ConvertToFamilyDialog_Level_None;

        public ConvertToFamilyDialog()
        {
            InitializeComponent();

            // Apply color theme based on current UI theme.
            Themes.Instance.SetTheme(Resources, UIThemeManager.CurrentTheme);

            // The template path changes only through browse, which re-evaluates the OK button
            // afterwards; direct typing would bypass that refresh.
            familyTemplateTextBox.IsReadOnly = true;

            // Display previous file if exists.
            var familyFileTemplate = RegistryUtil.Instance.FamilyTemplateFile;
            // A remembered template that no longer exists is not shown, which leaves the OK button
            // disabled until a file is browsed.
            if (File.Exists(familyFileTemplate))
            {
                familyTemplateTextBox.Text = familyFileTemplate;
            }

            useDirectShapeCategoryRadioButton.IsChecked = RegistryUtil.Instance.UseDirectShapeCategory;

            replaceElementCheckBox.IsChecked = RegistryUtil.Instance.ReplaceElement;

            // Sets the initial OK state from whatever template path the box now holds.
            updateOkButtonState();
        }

        public string Description { set => descriptionValue.Content = value; }

        public string RevitCategory { set => categoryValue.Content = value; }

        public string DefaultFamilyTemplatePath { set => m_DefaultFamilyTemplatePath = value; }

        public ICollection<string> AllFamilyNames
        {
            set
            {
                m_AllFamilyNames = value;
                // Re-applies uniqueness to a name already in the box, so a FamilyName assigned
                // before the name list arrived still gets its suffix.
                familyNameTextBox.Text = getUniqueFamilyName(familyNameTextBox.Text, m_AllFamilyNames);
            }
        }

        public IOrderedEnumerable<Level> Levels
        {
            set
            {
                m_Levels = value;

                // Rebuilds the list as NONE followed by each level name in the given order, then
                // selects NONE so no level is chosen by default.
                comboReferenceLevel.Items.Clear();
                comboReferenceLevel.Items.Add(NONE);
                foreach (Level item in value)
                {
                    comboReferenceLevel.Items.Add(item.Name);
                }
                comboReferenceLevel.SelectedItem = NONE;
            }
        }

        public Level SelectedLevel
        {
            get
               {
               var selectedLevel = comboReferenceLevel.SelectedItem.ToString();
                if (selectedLevel == NONE)
                {
                    return null;
                }

                Level matchingLevel = null;
                // Returns the first level whose name equals the selected text, so with duplicate
                // names the earliest one in m_Levels wins, and null if none match.
                foreach (Level level in m_Levels)
                {
                    if (selectedLevel.Equals(level.Name))
                    {
                        matchingLevel = level;
                        break;
                    }
                }
                return matchingLevel;
            }
        }

        public string FamilyName
        {
            get => familyNameTextBox.Text;
            set
            {
                // Stores the uniquified form of the value, so reading FamilyName back may give a
                // suffixed name.
                familyNameTextBox.Text = getUniqueFamilyName(value, m_AllFamilyNames);
            }
        }

        public string FamilyTemplateFile => familyTemplateTextBox.Text;

        public bool UseDirectShapeCategory => useDirectShapeCategoryRadioButton.IsChecked.Value;

        public bool ReplaceElement => replaceElementCheckBox.IsChecked.Value;

        private string getUniqueFamilyName(string familyName, ICollection<string> allFamilyNames)
        {
            if (allFamilyNames == null || familyName == null)
            {
                return familyName;
            }

            // Each suffix is built from the original name rather than the previous candidate, so
            // if "Wall" and "Wall (1)" exist the loop tries "Wall (1)" and then returns "Wall
            // (2)".
            string retVal = familyName;
            int index = 0;

            while (allFamilyNames.Contains(retVal))
            {
                retVal = familyName + " (" + (++index) + ")";
            }

            return retVal;
        }

        /// <summary>
        /// OK stays in the dialog on a name clash, and otherwise persists the three choices and
        /// closes with DialogResult true.
        /// </summary>
        private void OkButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Ensure that family name is unique before closing dialogue.
            if (!validateFamilyName())
            {
                // validateFamilyName has already put the suggested unique name in the box, so a
                // second OK press can succeed.
                return;
            }

            // Settings are stored only on OK, so cancelling leaves the previously remembered
            // values intact.
            RegistryUtil.Instance.FamilyTemplateFile = FamilyTemplateFile;
            RegistryUtil.Instance.UseDirectShapeCategory = UseDirectShapeCategory;
            RegistryUtil.Instance.ReplaceElement = ReplaceElement;

            DialogResult = true;
            Close();
        }

        private void BrowseButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            browse(false);
        }

        private void BrowseDefaultButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            browse(true);
        }

        private void browse(bool browseDefaults)
        {
            var dialog = new OpenFileDialog
            {
                Filter = FileDialogFilters.RFT_Filter,
                Title = Autodesk.TeldeVan.Excalibur.Resources.Localization.ConvertToFamilyDialog_FileDialog_Title
            };

            var fileTemplate = FamilyTemplateFile;
            string directory = null;
            // Falls back to the default directory when there is no current path, when its
            // directory does not exist, or when path parsing throws.
            if (fileTemplate != null)
            {
                try
                {
                    directory = Path.GetDirectoryName(fileTemplate);
                    if (!Directory.Exists(directory))
                    {
                        browseDefaults = true;
                    }
                }
                catch
                {
                    browseDefaults = true;
                }
            }
            else
            {
                browseDefaults = true;
            }

            if (browseDefaults)
            {
                dialog.InitialDirectory = m_DefaultFamilyTemplatePath;
            }
            else
            {
                dialog.InitialDirectory = directory;
                // Preselects the current template so the file dialog opens on it.
                dialog.FileName = Path.GetFileName(fileTemplate);
            }

            bool? result = dialog.ShowDialog();
            // A cancelled file dialog leaves the existing template path in place.
            if (result == true)
            {
                var familyTemplateFile = dialog.FileName;
                familyTemplateTextBox.Text = familyTemplateFile;
            }
            // Runs whether or not a file was picked, keeping the OK state in step with the box.
            updateOkButtonState();
        }

        private void updateOkButtonState()
        {
            // Enabled only for a non-null path that points to an existing file; an empty or
            // missing path disables OK.
            bool okButtonEnabled = familyTemplateTextBox.Text != null && File.Exists(familyTemplateTextBox.Text);
            okButton.IsEnabled = okButtonEnabled;
        }

        /// <summary>
        /// Validates that family name is unique.
        /// </summary>
        /// <returns>True if family name is unique.</returns>
        private bool validateFamilyName()
        {
            // The name counts as unique when getUniqueFamilyName would leave it unchanged. On a
            // clash the user is told the suggested name and it replaces the typed text, so the
            // method also has that side effect.
            var familyName = familyNameTextBox.Text;
            var validatedFamilyName = getUniqueFamilyName(familyName, m_AllFamilyNames);
            bool isUnique = (validatedFamilyName == familyName);
            if (!isUnique)
            {
                TaskDialog.Show(Autodesk.TeldeVan.Excalibur.Resources.Localization.ConvertToFamilyDialog_TaskDialog_Title,
                    string.Format(Autodesk.TeldeVan.Excalibur.Resources.Localization.ConvertToFamilyDialog_TaskDialog_Instruction, validatedFamilyName));
                familyNameTextBox.Text = validatedFamilyName;
            }
            return isUnique;
        }

        /// <summary>
        /// Validates family name when focus lost.
        /// </summary>
        private void FamilyNameTextBox_LostFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            // The return value is ignored here; the point is to show and apply a suggested name as
            // soon as the field loses focus.
            validateFamilyName();
        }
    }
}
