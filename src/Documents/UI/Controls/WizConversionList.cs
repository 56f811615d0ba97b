using Sage.PL.UI;
using Symfonia.Common.Defs;
using System;
using System.Linq;
using System.Windows.Forms;

namespace Sage.PL.ElectronicTaxDeclarations.Documents.UI.Controls
{
    /// <summary>
    /// Krok kreatora migracji: lista znalezionych e-Deklaracji do zaznaczenia.
    /// </summary>
    public class WizConversionList : UserControl
    {
        private readonly ListView _list = new ListView { Dock = DockStyle.Fill, View = View.Details, CheckBoxes = true, FullRowSelect = true };

        public WizConversionList()
        {
            _list.Columns.Add("Nazwa", 260);
            _list.Columns.Add("Moduł", 80);
            _list.Columns.Add("Stan", 160);
            Controls.Add(_list);
        }

        public IDeclaration[] DeclarationsChecked
        {
            get { return _list.CheckedItems.Cast<ListViewItem>().Select(item => (IDeclaration)item.Tag).ToArray(); }
        }

        /// <summary>
        /// Wczytuje deklaracje z folderu; wszystkie są na początku zaznaczone.
        /// </summary>
        public void SetConversionData(String folder)
        {
            _list.Items.Clear();
            try
            {
                foreach (IDeclaration declaration in FolderDeclaration.ReadFolder(folder))
                {
                    String state = declaration.Confirmed ? "Potwierdzona (UPO)" : declaration.Sent ? "Wysłana" : declaration.Signed ? "Podpisana" : "Niewysłana";
                    _list.Items.Add(new ListViewItem(new[] { declaration.Name, declaration.Module, state }) { Tag = declaration, Checked = true });
                }
            }
            catch (Exception exc)
            {
                Messenger.ShowError(new CResult("WizConversionList.SetConversionData").Add(exc));
            }
        }

        public Int32 DeclarationCheckedCount()
        {
            return _list.CheckedItems.Count;
        }
    }
}
