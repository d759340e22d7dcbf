/*
 * Contract for draw animations that work on a WPF Grid, expose an OnEndToInit event and can be
 * closed; the event's delegate passes only the sender.
 */
using AppGestion.noyau.model;
using System;
using System.Collections.Generic;
using System.Windows.Controls;

namespace AppGestion.IHM.Tools.Animation
{
    public interface IAnimationTirage
    {

        event OnEndToInitHandler OnEndToInit;

        /// <summary>
        /// Besides the participant, the full list of animations and a last flag are passed, so an
        /// implementation can see the others and whether it is the final one.
        /// </summary>
        void AnimeTableauToInit(Grid Canvas1, IList<IAnimationTirage> anims, TirageParticipantStruct p, JudoEntities DC, bool last);
        void Close();
    }

    [Serializable]
    [System.Runtime.InteropServices.ComVisibleAttribute(true)]public delegate void OnEndToInitHandler(object sender);
}
