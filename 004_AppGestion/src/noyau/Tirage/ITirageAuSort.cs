/*
 * Draw contract: from an optional EchelonEnum spread and a Phase, returns an int-to-int mapping.
 */
using AppGestion.noyau.model;
using System;
using System.Collections.Generic;

namespace AppGestion.noyau.Tirage
{
    public interface ITirageAuSort
    {
        IDictionary<int, int> LanceTirage(Nullable<global::Tools.Enum.EchelonEnum> ecartement_choisi, Phase phase);
    }
}
