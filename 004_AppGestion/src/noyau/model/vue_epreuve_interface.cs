namespace AppGestion.noyau.model
{
    /// <summary>
    /// Épreuve individuelle ou par équipes, vue par les exports et les inscriptions
    /// </summary>
    public interface vue_epreuve_interface
    {
        int id { get; set; }
    }
}
