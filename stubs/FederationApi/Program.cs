// Stand-in for the federation's web API: starts ServeurApi on an address of this machine (see README.md).
using System;
using System.IO;
using System.Threading;

namespace FederationApi
{
    public static class Program
    {
        /// <summary>
        /// Arguments : adresse écoutée (http://127.0.0.1:5080/ par défaut), dossier des données (federation/ du programme par défaut)
        /// </summary>
        public static void Main(string[] args)
        {
            string adresse = args.Length > 0 ? args[0] : "http://127.0.0.1:5080/";
            string dossier = args.Length > 1 ? args[1] : Path.Combine(AppContext.BaseDirectory, "federation");
            ServeurApi serveur = new ServeurApi(dossier, adresse);
            serveur.Start();
            Console.WriteLine("API de la fédération sur " + adresse + " (données : " + dossier + ") ; Ctrl+C pour arrêter");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
