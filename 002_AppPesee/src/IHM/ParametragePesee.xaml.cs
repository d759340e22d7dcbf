/*
 * Dialog for choosing the serial port that the scale is read from. The port list is filled once,
 * when the dialog is built. Validate and Test both open the chosen port through PeseeTools and
 * read the scale. Validate keeps the open reader in Pesee for the caller and closes the dialog
 * with DialogResult true. Test only reports a result and always closes its port.
 */
using System.Windows;
using System.Windows.Controls;
using Tools.Outils;
using Tools.Enum;
using System;
using System.IO.Ports;
using Telerik.Windows.Controls;



namespace AppPesee.IHM
{
    public partial class ParametragePesee : RadWindow
    {
        /// <summary>
        /// Set only by a successful Validate, and then holds a PeseeTools over a port left open for
        /// the caller; it stays null while the dialog is cancelled or the port fails.
        /// </summary>
        public PeseeTools Pesee = null;

        public ParametragePesee()
        {
            InitializeComponent();
            OutilsTools.ShowInTaskbar(this);

            // Names are read once, so a port plugged in after the dialog opens is not listed until
            // it is reopened.
            string[] s = SerialPort.GetPortNames();

            foreach (string p in s)
            {
                CBPort.Items.Add(p);
            }
        }

        private void ButValider_Click(object sender, RoutedEventArgs e)
        {
            // With no port selected, the user is alerted and the dialog stays open.
            if (CBPort.SelectedItem == null)
            {
                string txt = "Veuillez choisir un port !";
                string titre = "PORT COM";
                LogTools.Alert(txt, titre, "OK");
                return;
            }
            string port = CBPort.SelectedItem as string;

            SerialPort sp = PeseeTools.GetSerialPort(port);
            try
            {
                // An exception from opening or from the first read counts as a wrong port: the
                // port is closed again and the dialog stays open for another choice.
                sp.Open();
                Pesee = new PeseeTools(sp);
                Pesee.ReadPesee();
            }
            catch (Exception ex)
            {
                string txt = "Ce port n'est pas correct !";
                string titre = "PORT COM";
                LogTools.Alert(txt, titre, "OK");
                LogTools.Trace(ex, LogTools.Level.ERROR);
                sp.Close();
                return;
            }
            // Reached only when open and read both succeeded; the port stays open because Pesee
            // now owns it.
            DialogResult = true;
            this.Close();
        }

        private void ButTest_Click(object sender, RoutedEventArgs e)
        {
            if (CBPort.SelectedItem == null)
            {
                string txt = "Veuillez choisir un port !";
                string titre = "PORT COM";
                LogTools.Alert(txt,titre,"OK");
                return;
            }
            string port = CBPort.SelectedItem as string;
            
            SerialPort sp = PeseeTools.GetSerialPort(port);
            try
            {
                sp.Open();
                // A local reader that shadows the Pesee field, so a test never hands a port to the
                // caller.
                PeseeTools Pesee = new PeseeTools(sp);
                Pesee.ReadPesee();
                // TestPesee.Tester decides whether the data read looks like a scale; either way
                // only a message is shown.
                if (TestPesee.Tester(Pesee))
                {
                    string txt = "OK";
                    string titre = "PORT COM";
                    LogTools.Alert(txt, titre, "OK");
                }
                else
                {
                    string txt = "Ce port n'est pas correct !";
                    string titre = "PORT COM";
                    LogTools.Alert(txt, titre, "OK");
                }
            }
            catch (Exception ex)
            {
                string txt = "Ce port n'est pas correct !";
                string titre = "PORT COM";
                LogTools.Alert(txt, titre, "OK");
                LogTools.Trace(ex, LogTools.Level.ERROR);
                return;
            }
            finally
            {
                // Runs on every path, including the return in the catch, so the tested port is
                // always released.
                sp.Close();
            }
        }
    }
}
