/*
 * Shows a caller-supplied image, such as an invoice QR code, in a borderless topmost window that
 * its single button closes.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace PubConsole.Invoice
{
    public partial class FrmQrcode : Form
    {
        public FrmQrcode(Image img)
        {
            InitializeComponent();
            pictureBox1.Image = img;
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            this.Close();
        }
    }
}
