/*
 * Implements a dialog that hosts the coordination model selection control and passes its model
 * set, relocation mappings and document through to it. Construction restores the remembered model
 * folder and positioning into the control. OK saves them back and closes with DialogResult true.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Autodesk.Revit.DB;

namespace Autodesk.TeldeVan.Excalibur
{
    public partial class CoordinationModelSelectionDialog
    {
        public CoordinationModelSelectionDialog()
        {
            InitializeComponent();

            // Apply color theme based on current UI theme.
            Themes.Instance.SetTheme(Resources, Autodesk.Revit.UI.UIThemeManager.CurrentTheme);

            // Shows the assembly version next to a localized label.
            var version = typeof(CoordinationModelSelectionDialog).Assembly.GetName().Version.ToString();
            versionText.Text = Autodesk.TeldeVan.Excalibur.Resources.Localization.CoordinationModelSelectionDialog_Version + ": " + version;

            m_CoordinationModelControl.InitialDirectory = RegistryUtil.Instance.RcmrDirectory;
            m_CoordinationModelControl.Positioning = RegistryUtil.Instance.Positioning;

            SizeChanged += CoordinationModelSelectionDialog_SizeChanged;
        }

        private void CoordinationModelSelectionDialog_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The separator takes the width left after the OK and Cancel buttons, the version text
            // and a 75-unit margin, clamped at zero.
            double newWidth = ActualWidth - 75 - (okButton.ActualWidth + cancelButton.ActualWidth + versionText.ActualWidth);
            if (newWidth < 0)
            {
                newWidth = 0;
            }
            separatorLabel.Width = newWidth;
        }

        public CoordinationModelSet CoordinationModelSet
        {
            get => m_CoordinationModelControl.CoordinationModelSet;
            set => m_CoordinationModelControl.CoordinationModelSet = value;
        }

        public Dictionary<string, string> RelocatedFileMappings => m_CoordinationModelControl.RelocatedFileMappings;

        public Document Document
        {
            set => m_CoordinationModelControl.Document = value;
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            // Settings are stored only on OK; InitialDirectory holds the folder of the most
            // recently added file.
            RegistryUtil.Instance.RcmrDirectory = m_CoordinationModelControl.InitialDirectory;
            RegistryUtil.Instance.Positioning = m_CoordinationModelControl.Positioning;

            DialogResult = true;
            Close();
        }
    }
}
