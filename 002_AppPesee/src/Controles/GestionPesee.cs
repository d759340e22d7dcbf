/*
 * Checks that the scale is sending data: Tester waits up to two seconds for one PeseeTools data
 * event and throws TimeoutException if none arrives.
 */
using System;
using System.IO.Ports;
using Tools.Outils;
using System.Threading;

namespace AppPesee.Controles
{
    public class GestionPesee
    {
        public PeseeTools Pesee = new PeseeTools(null);
        ManualResetEvent _wait = null;

        public GestionPesee()
        {

        }

        public void Tester()
        {
            // Pesee_DataReceived signals this event and unsubscribes itself, so only the first
            // reading ends the wait.
            _wait = new ManualResetEvent(false);
            Thread t = new Thread(() =>
             {
                 Pesee.OnDataReceived += Pesee_DataReceived;
             });
            t.Start();
            bool result = _wait.WaitOne(2000);
            if (result == false)
            {
                // Le thread n'a fait que s'abonner : il est déjà fini, il n'y a rien à arrêter
                throw new TimeoutException("Le port ne répord pas.");
            }
                
        }

        private void Pesee_DataReceived(Object sender)
        {
            _wait.Set();
            Pesee.OnDataReceived -= Pesee_DataReceived;
        }
    }
}
