/*
 * Holds a QR message: an OPCION code and a list of name/value Parametro pairs. CodigoSalida
 * derives a numeric check code from the values alone.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CymeTec.Models
{
    public class MensajeQR
    {
        public int OPCION { get; set; }
        public int CodigoSalida
        {
            get
            {
                // Joins only the V values, in list order; string.Join treats a null V as an empty
                // string.
                string resultado = string.Join("", PARAMETROS.Select(x => x.V));
                try
                {
                    int checksum = 0;
                    for (int i = 0; i < resultado.Length; i++)
                    {
                        // XOR of the UTF-16 code units. Example: values "A" and "B" give "AB", and
                        // 65 XOR 66 = 3.
                        checksum = checksum ^ resultado[i];
                    }
                    if (checksum == 0)
                    {
                        // An empty list, or values whose characters cancel out, give 0; that case
                        // is replaced by a fixed 9876.
                        checksum = 9876;
                    }
                    // Multiplies by 9 until the value reaches 1000. Example: 3 → 27 → 243 → 2187.
                    // A start below 1000 ends between 1000 and 8991.
                    while (checksum < 1000)
                    {
                        checksum *= 9;
                    }
                    return checksum;
                }
                catch (Exception)
                {
                    return 0;
                }
            }
        }
        public List<Parametro> PARAMETROS { get; set; } = new List<Parametro>();    
    }
    

    public class Parametro
    {
        public string? N { get; set; }
        public string? V { get; set; }
    }
}
