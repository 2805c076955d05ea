/*
 * A dialog for a passphrase and hint that applies the shared window decoration, takes its title
 * from resources and then attaches an EncryptionDialogController to itself. Passphrase and Hint
 * read and write the password box and the hint text box directly, so they reflect whatever the
 * user has typed.
 */
using Evernote.Common.Logging;
using Evernote.UI.UIControllers;

namespace Evernote.UI.Dialogs
{
    public partial class EncryptionDialog : ChromeDialog
    {
        public EncryptionDialogController Controller { get; protected set; }

        public EncryptionDialog()
            : base()
        {
            InitializeComponent();
            new BaseWindowDecorator(this).DecoreateWindow();
            Title = Properties.Resources.EncryptionDialog_Header;
            Controller = new EncryptionDialogController(this);
        }

        public string Passphrase
        {
            get
            {
               return txtPassphrase.Password;
            }
            set
            {
                txtPassphrase.Password = value;
            }
        }

        public string Hint
        {
            get
            {
                return txtHint.Text;
            }
            set
            {
                txtHint.Text = value;
            }
        }
    }
}
