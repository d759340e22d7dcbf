/*
 * Points the gong media element of the DialogControleur.CS view at the sound file for a given mat,
 * and rewinds it after each playback so it can be replayed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Tools.Enum;
using Tools.Outils;

namespace AppCommissaire.Controles
{
    public class GestionSons
    {
        #region Constructeurs
        public GestionSons()
        {
            // The gong for mat 1 is loaded at construction, provided DialogControleur.CS already
            // exists.
            SetUriGong(1);
        }
        #endregion Constructeurs



        #region Propriétés
        public MediaElement MediaGong
        {
            get
            {
                return DialogControleur.CS.MediaGong;
            }
        }
        #endregion Propriétés

        #region Méthodes

        public void SetUriGong(int tapis)
        {
			try
			{
	            if (DialogControleur.CS == null)
	                return;
				
	            // The file is found by name: for mat 3 the source is ConstantFile.MediaSon_dir
	            // followed by "GONG_3.wav". Errors are logged and not rethrown.
	            DialogControleur.CS.MediaGong.Source = new Uri(ConstantFile.MediaSon_dir + "GONG_" + tapis.ToString() + ".wav");
				DialogControleur.CS.MediaGong.MediaEnded += new RoutedEventHandler(MediaGong_Ended);
			}
			catch (Exception ex)
			{
				LogTools.Log(ex);
			}
        }

        /// <summary>
        /// Stopping and resetting the position to zero lets the next play start the gong from the
        /// beginning.
        /// </summary>
        private void MediaGong_Ended(object sender, EventArgs e)
        {
            ((MediaElement)sender).Stop();
            ((MediaElement)sender).Position = new TimeSpan(0, 0, 0);
        }
        #endregion Méthodes
    }
}
