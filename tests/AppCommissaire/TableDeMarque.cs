using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.CompilerServices;
using System.Runtime.Loader;
using System.Text;
using AppCommissaire.Controles;
using AppCommissaire.Controles.Jujitsu;
using KernelImpl;
using KernelImpl.Noyau.Deroulement;
using KernelImpl.Noyau.Organisation;
using KernelImpl.Noyau.Participants;
using Xunit;

namespace Tests.AppCommissaire
{
    /// <summary>
    /// DialogControleur.DC de la table de marque sans fenêtre : les constructeurs de DialogControleur
    /// et de GestionCombat passent par WPF (App.Current, DispatcherTimer), leurs champs sont donc posés
    /// comme après la sélection d'un combat. JudoTV envoie ses trames à une socket UDP de 127.0.0.1.
    /// </summary>
    internal sealed class TableDeMarque : IDisposable
    {
        public readonly UdpClient JudoTV = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
        public readonly DialogControleur DC = (DialogControleur)RuntimeHelpers.GetUninitializedObject(typeof(DialogControleur));
        public readonly GestionCombat Gestion = (GestionCombat)RuntimeHelpers.GetUninitializedObject(typeof(GestionCombat));
        public readonly Score Score = new Score();
        public readonly Combat Combat = new Combat { id = 7, reference = "1.1", niveau = 1, participant1 = 1, participant2 = 2, tempsCombat = 240 };

        public TableDeMarque(Competition competition)
        {
            competition.remoteId ??= "";    // lu comme le serveur l'écrit (jamais null)
            DC.ServerData = new JudoData { competition = competition };
            DC.ServerData.Participants.Judokas.Add(new Judoka { id = 1, nom = "DUPONT", prenom = "Jean" });
            DC.ServerData.Participants.Judokas.Add(new Judoka { id = 2, nom = "MARTIN", prenom = "Luc" });
            DC.GestionJudoTV = new GestionJudoTV("127.0.0.1", ((IPEndPoint)JudoTV.Client.LocalEndPoint).Port);
            Pose(DC, "_gestionCombat", Gestion);
            Pose(DC, "_tapis", 5);
            Pose(Gestion, "_gestionScore", new GestionScore { Score = Score });
            Pose(Gestion, "_gestionScoreJujitsu", new GestionScoreJujitsu());
            Pose(Gestion, "_currentCombat", Combat);
            Pose(Gestion, "_judoka1", DC.ServerData.Participants.Judokas[0]);
            Pose(Gestion, "_judoka2", DC.ServerData.Participants.Judokas[1]);
            DialogControleur.DC = DC;
            JudoTV.Client.ReceiveTimeout = 3000;
        }

        public static void Pose(object objet, string champ, object valeur)
        {
            objet.GetType().GetField(champ, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(objet, valeur);
        }

        /// <summary>
        /// Prochaine trame JudoTV reçue, découpée sur ses virgules
        /// </summary>
        public string[] Trame()
        {
            IPEndPoint source = null;
            return Encoding.UTF8.GetString(JudoTV.Receive(ref source)).Split(',');
        }

        public void Dispose()
        {
            DialogControleur.DC = null;
            JudoTV.Dispose();
        }
    }

    /// <summary>
    /// Le constructeur statique de DialogControleur pose windows_spectateur = null, ce qui charge le type
    /// SpectateurWindow : hors Windows, ses bases WPF (Window, IComponentConnector) sont des types vides
    /// </summary>
    internal static class SansWpf
    {
        [ModuleInitializer]
        internal static void Installe()
        {
            AssemblyLoadContext.Default.Resolving += (contexte, nom) =>
            {
                PersistedAssemblyBuilder wpf = new PersistedAssemblyBuilder(nom, typeof(object).Assembly);
                if (nom.Name == "PresentationFramework")
                {
                    wpf.DefineDynamicModule(nom.Name).DefineType("System.Windows.Window", TypeAttributes.Public).CreateType();
                }
                else if (nom.Name == "System.Xaml")
                {
                    TypeBuilder connecteur = wpf.DefineDynamicModule(nom.Name).DefineType("System.Windows.Markup.IComponentConnector",
                        TypeAttributes.Public | TypeAttributes.Interface | TypeAttributes.Abstract);
                    connecteur.DefineMethod("Connect", MethodAttributes.Public | MethodAttributes.Abstract | MethodAttributes.Virtual,
                        typeof(void), new[] { typeof(int), typeof(object) });
                    connecteur.CreateType();
                }
                else
                {
                    return null;
                }
                MemoryStream flux = new MemoryStream();
                wpf.Save(flux);
                flux.Position = 0;
                return contexte.LoadFromStream(flux);
            };
        }
    }

    /// <summary>
    /// DialogControleur.DC est statique : ses tests ne tournent pas en parallèle
    /// </summary>
    [CollectionDefinition("DialogControleur", DisableParallelization = true)]
    public class CollectionDialogControleur
    {
    }
}
