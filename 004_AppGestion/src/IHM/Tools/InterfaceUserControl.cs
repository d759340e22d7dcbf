/*
 * Contract for user controls exposing one parameterless initialisation method.
 */
namespace AppGestion.IHM.Tools
{
    public interface InterfaceUserControl
    {
        void InitialisationControl();
    }
}
