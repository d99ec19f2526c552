using System.Windows;

namespace Sollavik.Dialogs
{
    /// <summary>Asks for one line of text, such as the name to save something under.</summary>
    public partial class PromptDialog : Window
    {
        private PromptDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The text entered, or null when the dialog is cancelled. A blank answer comes back as
        /// typed; the callers treat it as cancelled too.
        /// </summary>
        public static string Ask(Window owner, string title, string prompt, string initial)
        {
            var dialog = new PromptDialog { Owner = owner, Title = title };
            dialog.PromptText.Text = prompt;
            dialog.AnswerBox.Text = initial ?? "";
            // The suggestion is selected, so typing replaces it and Enter keeps it.
            dialog.Loaded += (_, _) =>
            {
                dialog.AnswerBox.Focus();
                dialog.AnswerBox.SelectAll();
            };
            return dialog.ShowDialog() == true ? dialog.AnswerBox.Text : null;
        }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
