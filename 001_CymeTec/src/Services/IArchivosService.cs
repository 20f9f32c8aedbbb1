/*
 * Contract with one operation, DescargarArchivos, which takes an Operativo.
 */
using CymeTec.Models;

namespace CymeTec.Services
{
    public interface IArchivosService
    {
        void DescargarArchivos(Operativo operativo);
    }
}
