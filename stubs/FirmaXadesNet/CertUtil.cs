// Stand-in for the FirmaXadesNet XAdES library, which can't be had here. The card reader is a
// device: the current user's personal certificate store stands in for the card's certificates.
using System;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;

namespace FirmaXadesNet.Utils
{
    public static class CertUtil
    {
        /// <summary>
        /// Lists the certificates with a private key in a dialog and returns the one accepted.
        /// </summary>
        public static X509Certificate2 SelectCertificate(string message, string title)
        {
            X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadOnly);
            X509Certificate2[] certificates = store.Certificates.Cast<X509Certificate2>().Where(c => c.HasPrivateKey).ToArray();
            store.Close();

            Form form = new Form { Text = title ?? "Certificados", Width = 520, Height = 300 };
            ListBox list = new ListBox { Dock = DockStyle.Fill };
            list.Items.AddRange(certificates.Select(c => c.Subject + "  [" + c.Thumbprint + "]").ToArray<object>());
            FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 36, FlowDirection = FlowDirection.RightToLeft };
            Button accept = new Button { Text = "Aceptar", DialogResult = DialogResult.OK };
            buttons.Controls.Add(new Button { Text = "Cancelar", DialogResult = DialogResult.Cancel });
            buttons.Controls.Add(accept);
            form.Controls.Add(list);
            form.Controls.Add(buttons);
            form.Controls.Add(new Label { Text = message ?? "Seleccione un certificado", Dock = DockStyle.Top });
            form.AcceptButton = accept;

            if (form.ShowDialog() != DialogResult.OK || list.SelectedIndex < 0)
                throw new Exception("No se ha seleccionado ningún certificado");
            return certificates[list.SelectedIndex];
        }
    }
}
