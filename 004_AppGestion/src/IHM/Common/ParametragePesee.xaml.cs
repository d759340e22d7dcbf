/*
 * Lets the user pick a serial port from the ports present when the window opens, then either test
 * it or keep it. Both buttons open the chosen port, build a PeseeTools on it and call ReadPesee.
 * Test then asks TestPesee.Tester for a verdict and always closes the port. Valider leaves the
 * port open inside Pesee and closes the window with DialogResult true, so the caller can collect
 * Pesee.
 */
using System;
using System.Windows;
using Telerik.Windows.Controls;
using Tools.Outils;
using LogTools = Tools.Outils.LogTools;
using System.IO.Ports;
using System.Windows.Threading;

namespace AppGestion.IHM.Common
{
    /// <summary>
    /// Logique d'interaction pour ParametragePesee.xaml
    /// </summary>
    public partial class ParametragePesee : RadWindow
    {
        /// <summary>
        /// Set only by Valider; after a successful read it holds the opened port, and this window
        /// never closes that port.
        /// </summary>
        public PeseeTools Pesee = null;

        public ParametragePesee()
        {
            InitializeComponent();
            OutilsTools.ShowInTaskbar(this);

            // Ports are listed once, here, so a port connected later only appears when a new
            // window is created.
            foreach (var comPort in SerialPort.GetPortNames())
            {
                CBPort.Items.Add(comPort);
            }

        }
        private void ButValider_Click(object sender, RoutedEventArgs e)
        {
            // With no selection there is no port name to open, so the user is alerted and nothing
            // else happens.
            if (CBPort.SelectedItem == null)
            {
                string errormsg = "Veuillez choisir un port !";
                string msgtitle = "PORT COM";
                LogTools.Alert(errormsg, msgtitle, "OK");
                return;
            }

            var port = CBPort.SelectedItem as string;

            SerialPort portCOM = PeseeTools.GetSerialPort(port);
            try
            {
                // Open, construction and the first ReadPesee share one try, so a failure in any of
                // them is reported as a wrong port.
                portCOM.Open();
                Pesee = new PeseeTools(portCOM);
                Pesee.ReadPesee();
            }
            catch (Exception ex)
            {
                // The port is released on failure; on success it stays open for Pesee.
                portCOM.Close();
                string errormsg = "Ce port n'est pas correct !";
                string msgtitle = "PORT COM";
                LogTools.Alert(errormsg, msgtitle, "OK");
                LogTools.Trace(ex, LogTools.Level.ERROR);
                return;
            }
            // Reached only when opening and reading did not throw.
            DialogResult = true;
            Close();
        }

        private void ButTest_Click(object sender, RoutedEventArgs e)
        {
            if (CBPort.SelectedItem == null)
            {
                string errormsg = "Veuillez choisir un port !";
                string msgtitle = "PORT COM";
                LogTools.Alert(errormsg, msgtitle, "OK");
                return;
            }

            var port = CBPort.SelectedItem as string;

            SerialPort portCOM = PeseeTools.GetSerialPort(port);
            try
            {
                portCOM.Open();
                var pesee = new PeseeTools(portCOM);
                pesee.ReadPesee();
                // A read that does not throw is not enough: Tester must also accept the instance
                // before OK is shown.
                if (TestPesee.Tester(pesee))
                {
                    string errormsg = "OK";
                    string msgtitle = "PORT COM";
                    LogTools.Alert(errormsg, msgtitle, "OK");
                }
                else
                {
                    string errormsg = "Ce port n'est pas correct !";
                    string msgtitle = "PORT COM";
                    LogTools.Alert(errormsg, msgtitle, "OK");
                }
                    
            }
            catch (Exception ex)
            {
                string errormsg = "Ce port n'est pas correct !";
                string msgtitle = "PORT COM";
                LogTools.Alert(errormsg, msgtitle, "OK");
                LogTools.Trace(ex, LogTools.Level.ERROR);
                return;
            }
            finally
            {
                // Runs after either alert and also after the return in the catch, so the test
                // never leaves the port open; its PeseeTools is discarded.
                portCOM.Close();
            }
        }
    }
}
