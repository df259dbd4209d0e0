using System.Windows.Forms;

namespace FacturaElectronicaCR_CS
{
    /// <summary>
    /// Asks for the password of the key file chosen in FirmaXML2; password holds what was typed.
    /// </summary>
    public class PasswordPrompt : Form
    {
        private TextBox txtPassword = new TextBox { UseSystemPasswordChar = true, Dock = DockStyle.Top };

        public string password { get { return txtPassword.Text; } }

        public PasswordPrompt()
        {
            Button btnAceptar = new Button { Text = "Aceptar", Dock = DockStyle.Bottom, DialogResult = DialogResult.OK };
            Text = "Clave de la llave de hacienda";
            ClientSize = new System.Drawing.Size(300, 60);
            Controls.Add(txtPassword);
            Controls.Add(btnAceptar);
            AcceptButton = btnAceptar;
        }
    }
}
