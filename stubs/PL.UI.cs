// Stand-in for the host's UI framework: a WinForms wizard form with its steps, and message boxes.
using Symfonia.Common.Defs;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Sage.PL.UI
{
    public class WizardStep
    {
        public WizardStep(String title, Control control, Func<Boolean> notification)
        {
            Title = title;
            Control = control;
            Notification = notification;
        }

        public String Title { get; private set; }
        public Control Control { get; private set; }
        /// <summary>Runs when Next leaves the step; false keeps the wizard on it.</summary>
        public Func<Boolean> Notification { get; private set; }
        public Boolean Active { get; set; } = true;
    }

    public class CustomWizardStep<T> : WizardStep where T : Control
    {
        public CustomWizardStep(String title, T control, Func<Boolean> notification) : base(title, control, notification) { }
    }

    public class TextWizardStep : WizardStep
    {
        public TextWizardStep(String title, String text) : base(title, new Label { Text = text, Padding = new Padding(8) }, null) { }
    }

    public abstract class CWizard : Form
    {
        private readonly Label _title = new Label { Dock = DockStyle.Top, Height = 24, Font = new Font(FontFamily.GenericSansSerif, 11, FontStyle.Bold) };
        private readonly Label _description = new Label { Dock = DockStyle.Top, Height = 24 };
        private readonly Panel _page = new Panel { Dock = DockStyle.Fill };
        private readonly FlowLayoutPanel _buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 36, FlowDirection = FlowDirection.RightToLeft };
        private readonly Button _back = new Button { Text = "< Wstecz" };
        private readonly Button _next = new Button { Text = "Dalej >" };
        private readonly Button _finish = new Button { Text = "Zakończ" };
        private readonly Button _cancel = new Button { Text = "Anuluj" };
        private Int32 _current;

        protected CWizard()
        {
            Size = new Size(640, 480);
            StartPosition = FormStartPosition.CenterScreen;
            _buttons.Controls.AddRange(new Control[] { _cancel, _finish, _next, _back });
            Controls.AddRange(new Control[] { _page, _buttons, _description, _title });
            _back.Click += (s, e) => ShowStep(ActiveKeys().Last(k => k < _current));
            _next.Click += (s, e) => { if (Notify()) ShowStep(ActiveKeys().First(k => k > _current)); };
            _finish.Click += (s, e) => Finish();
            _cancel.Click += (s, e) => Close();
            Load += (s, e) => ShowStep(ActiveKeys().First());
        }

        public SortedDictionary<Int32, WizardStep> Steps { get; } = new SortedDictionary<Int32, WizardStep>();
        public Control PerformStep { get; set; }
        public String Title { get { return Text; } set { Text = value; } }
        public String Description { get { return _description.Text; } set { _description.Text = value; } }

        public abstract void Perform();

        public void ChangeStepsActivity(List<Int32> steps, Boolean active)
        {
            foreach (Int32 key in steps)
                Steps[key].Active = active;
        }

        private IEnumerable<Int32> ActiveKeys()
        {
            return Steps.Where(s => s.Value.Active).Select(s => s.Key);
        }

        private Boolean Notify()
        {
            Func<Boolean> notification = Steps[_current].Notification;
            return notification == null || notification();
        }

        private void ShowStep(Int32 key)
        {
            _current = key;
            ShowPage(Steps[key].Title, Steps[key].Control);
            _back.Enabled = ActiveKeys().First() != key;
            _next.Visible = ActiveKeys().Last() != key;
            _finish.Visible = !_next.Visible;
        }

        private void ShowPage(String title, Control control)
        {
            _title.Text = title;
            control.Dock = DockStyle.Fill;
            _page.Controls.Clear();
            _page.Controls.Add(control);
        }

        private void Finish()
        {
            if (!Notify())
                return;
            Perform();
            ShowPage(Title, PerformStep);
            _back.Visible = _finish.Visible = false;
            _cancel.Text = "Zamknij";
        }
    }

    public static class WizardService
    {
        public static void Show(CWizard wizard)
        {
            using (wizard)
                wizard.ShowDialog();
        }
    }

    public static class Messenger
    {
        public static void ShowWarning(String text)
        {
            MessageBox.Show(text, "Ostrzeżenie", MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

        public static void ShowError(IResult result)
        {
            MessageBox.Show(String.Join(Environment.NewLine, result.Messages), "Błąd", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }
}
