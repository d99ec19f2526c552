using System.Windows;

namespace Sollavik.Dialogs
{
    /// <summary>
    /// Umowa licencyjna: do przeczytania (z okna „O programie”) albo do zaakceptowania przy
    /// pierwszym uruchomieniu.
    /// </summary>
    public partial class EulaDialog : Window
    {
        /// <param name="requireAccept">With true the dialog asks for acceptance and ShowDialog
        /// returns true only after "Akceptuję"; otherwise it only shows the text.</param>
        public EulaDialog(bool requireAccept)
        {
            InitializeComponent();
            AcceptButton.Visibility = requireAccept ? Visibility.Visible : Visibility.Collapsed;
            DeclineButton.Visibility = requireAccept ? Visibility.Visible : Visibility.Collapsed;
            CloseButton.Visibility = requireAccept ? Visibility.Collapsed : Visibility.Visible;
            // Esc closes through the one visible closing button only; two cancel buttons would
            // make Esc just move focus between them.
            DeclineButton.IsCancel = requireAccept;
            CloseButton.IsCancel = !requireAccept;
            CloseButton.IsDefault = !requireAccept;
        }

        private void Accept_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
