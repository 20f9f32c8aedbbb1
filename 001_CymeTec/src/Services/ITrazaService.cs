/*
 * Contract with one operation, DescargarTraza, which takes no arguments and returns nothing.
 */
namespace CymeTec.Services
{
    public interface ITrazaService
    {
        void DescargarTraza();
    }
}
