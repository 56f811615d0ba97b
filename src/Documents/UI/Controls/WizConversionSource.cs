using Sage.PL.UI;
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace Sage.PL.ElectronicTaxDeclarations.Documents.UI.Controls
{
    /// <summary>
    /// Krok kreatora migracji: wybór folderu z e-Deklaracjami.
    /// </summary>
    public class WizConversionSource : UserControl
    {
        private readonly TextBox _folder = new TextBox { Location = new Point(8, 32), Width = 440 };

        public WizConversionSource()
        {
            Button browse = new Button { Text = "Przeglądaj...", Location = new Point(456, 30), AutoSize = true };
            browse.Click += (sender, e) =>
            {
                using (FolderBrowserDialog dialog = new FolderBrowserDialog { SelectedPath = FolderPath })
                {
                    if (dialog.ShowDialog(this) == DialogResult.OK)
                        FolderPath = dialog.SelectedPath;
                }
            };
            Controls.Add(new Label { Text = "Folder z e-Deklaracjami:", Location = new Point(8, 12), AutoSize = true });
            Controls.Add(_folder);
            Controls.Add(browse);
        }

        public String FolderPath
        {
            get { return _folder.Text; }
            set { _folder.Text = value; }
        }

        /// <summary>
        /// Sprawdza wskazany folder; przy błędzie pokazuje ostrzeżenie i zwraca false.
        /// </summary>
        public Boolean AfterWizardNextClicked()
        {
            String warning = null;
            if (String.IsNullOrWhiteSpace(FolderPath))
                warning = "Nie wskazano folderu z e-Deklaracjami.";
            else if (!Directory.Exists(FolderPath))
                warning = String.Format("Folder '{0}' nie istnieje.", FolderPath);
            else if (!File.Exists(Path.Combine(FolderPath, FolderDeclaration.IndexFileName)))
                warning = String.Format("W folderze '{0}' nie ma pliku '{1}' z listą e-Deklaracji.", FolderPath, FolderDeclaration.IndexFileName);

            if (warning == null)
                return true;

            Messenger.ShowWarning(warning);
            return false;
        }
    }
}
