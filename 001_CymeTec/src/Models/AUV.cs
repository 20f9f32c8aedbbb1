/*
 * Parses one pipe-delimited text record into an immutable AUV model and turns its coded clauses
 * into a fixed list of display lines. The text constructor reads header fields by position, then
 * walks '@'-separated clause fields until an "X" marker, and reads the trailing fields relative to
 * that marker. Each clause code fills its own properties and switches on the matching valorAuv
 * entry in listado. After parsing, the constructor adds derived entries, builds a chain of
 * valorHdR segments and fills the text of every entry. Estado is the only property callers can
 * change afterwards.
 */
using System;
using System.Collections.Generic;

namespace CymeTec.Models
{
    public class AUV
    {
        /// <summary>
        /// Keeps the raw input so the record can be inspected as received; stays null when the
        /// constructor gets null or empty text.
        /// </summary>
        public string auvTexto { get; } = null;

        public long Id { get; } = 0;

        public long IdAUV { get; }

        public int tipoAUV { get; } = 0;

        public int tipoMovil { get; } = 0;
                                          
        public string Tren { get; }

        public string Division { get; }

        public string En { get; }

        public DateTime? Fecha { get; }

        /// <summary>
        /// Position k holds clause k+1; the text constructor creates 25 entries, of which 0 to 18
        /// come from codes 1 to 19 and 19 to 24 are derived from header and trailing fields.
        /// </summary>
        public List<valorAuv> listado { get; }

        /// <summary>
        /// Ordered segments built by the text constructor, where each segment after the first
        /// starts where the previous one ended.
        /// </summary>
        public List<valorHdR> hdrs { get; }

        /// <summary>
        /// P-prefixed properties stay null unless the clause with that number appears in the input,
        /// and each is assigned only by its own case in the switch.
        /// </summary>
        public long? P1NroAUV { get; }

        public DateTime? P1FechaConforme { get;  }

        public string P2KmDesde { get; }

        public string P2KmHasta { get; }

        public string P2Via { get; }

        public string P3KmDesde { get; }

        public string P3KmHasta { get; }

        public string P3Via { get; }

        public string P4KmDesde { get; }

        public string P4KmHasta { get; }

        public string P4Via { get; }

        public DateTime? P5Hora { get; }

        public DateTime? P6Hora { get; }

        public string P7Movil { get; }

        public string P7Km { get; }

        public string P9Movil { get; }

        public string P11KmDesde { get; }

        public string P11KmHasta { get; }

        public string P12KmDesde { get; }

        public string P12KmHasta { get; }

        public long? P13Vel { get; }

        public string P13KmDesde { get; }

        public string P13KmHasta { get; }

        public long? P14Vel { get; }

        public string P14KmDesde { get; }

        public string P14KmHasta { get; }

        public string P16BolVia { get; }

        public string P17Km { get; }

        public DateTime? P17Hora { get; }

        public string P18Km { get; }

        public DateTime? P18Hora { get; }

        public long? P19UltBolServ { get; }

        public string P19Info { get; }

        public string P19Leyenda { get; }

        public string Operador { get; }

        public DateTime? FechaConforme { get; }

        public string Liberacion { get; }

        /// <summary>
        /// Holds IdAUV alone, or IdAUV followed by a comma and the extra field unless that field is
        /// "NN".
        /// </summary>
        public string AUVVigentes { get; }

        /// <summary>
        /// The only settable property; both constructors start it at 0.
        /// </summary>
        public int Estado { get; set;  }


        /// <summary>
        /// Builds an empty model with 19 disabled entries with empty text; hdrs and all parsed
        /// properties keep their defaults.
        /// </summary>
        public AUV()
        {
            listado = new List<valorAuv>();
            for (int i = 0; i < 19; i++) listado.Add(new valorAuv());
            Estado = 0;
        }

        /// <summary>
        /// On null or empty text this returns at once, leaving listado and hdrs null and every
        /// other property at its default.
        /// </summary>
        public AUV(string textoAUV)
        {
            if (string.IsNullOrEmpty(textoAUV)) return;

            this.auvTexto = textoAUV;

            // Positions 0 to 5 and 8 are header fields and clauses start at 9; positions 6 and 7
            // are not read.
            string[] arrAUV = textoAUV.Split('|');
            // Timestamps use the layout ddMMyyyyHHmm, read by fixed offsets, so "250320241430"
            // gives 25/03/2024 14:30 with seconds always 0; a shorter string or non-digits throw.
            arrAUV[8] = arrAUV[8].Trim();
            // Convert.ToInt32 throws on non-numeric text, so the header must carry integers in the
            // first three fields.
            this.IdAUV = Convert.ToInt32(arrAUV[0]);
            this.tipoMovil = Convert.ToInt32(arrAUV[1]);
            this.tipoAUV = Convert.ToInt32(arrAUV[2]);
            this.Tren = arrAUV[3].Trim();
            this.Division = arrAUV[4].Trim();
            this.En = arrAUV[5].Trim();
            this.Fecha = new DateTime(Convert.ToInt32(arrAUV[8].Substring(4, 4)), Convert.ToInt32(arrAUV[8].Substring(2, 2)), Convert.ToInt32(arrAUV[8].Substring(0, 2)), Convert.ToInt32(arrAUV[8].Substring(8, 2)), Convert.ToInt32(arrAUV[8].Substring(10, 2)), 0);
            listado = new List<valorAuv>();
            // All 25 entries are created before the clause loop because the cases index into the
            // list directly.
            for (int i = 0; i < 25; i++) listado.Add(new valorAuv());

            int i1;
            // Stops at the first field whose trimmed value is "X", and i1 keeps that index for the
            // trailing fields; the input needs that marker, or indexing runs past the array and
            // throws.
            for (i1 = 9; arrAUV[i1].Trim() != "X"; i1++)
            {
                // The part before the first '@' is the clause code, and the rest are its values in
                // a fixed order for each code.
                string[] arrDato = arrAUV[i1].Trim().Split('@');
                // Codes outside 1 to 19 match no case and are skipped; a repeated code overwrites
                // the earlier values.
                switch (Convert.ToInt32(arrDato[0]))
                {
                    case 1:
                        listado[0].habilitado = true;
                        this.P1NroAUV = Convert.ToInt32(arrDato[1]);
                        this.P1FechaConforme = new DateTime(Convert.ToInt32(arrDato[2].Substring(4, 4)), Convert.ToInt32(arrDato[2].Substring(2, 2)), Convert.ToInt32(arrDato[2].Substring(0, 2)), Convert.ToInt32(arrDato[2].Substring(8, 2)), Convert.ToInt32(arrDato[2].Substring(10, 2)), 0);
                        break;
                    case 2:
                        listado[1].habilitado = true;
                        this.P2KmDesde = arrDato[1].Trim();
                        this.P2KmHasta = arrDato[2].Trim();
                        this.P2Via = arrDato[3].Trim();
                        break;
                    case 3:
                        listado[2].habilitado = true;
                        this.P3KmDesde = arrDato[1].Trim();
                        this.P3KmHasta = arrDato[2].Trim();
                        this.P3Via = arrDato[3].Trim();
                        break;
                    case 4:
                        listado[3].habilitado = true;
                        this.P4KmDesde = arrDato[1].Trim();
                        this.P4KmHasta = arrDato[2].Trim();
                        this.P4Via = arrDato[3].Trim();
                        break;
                    case 5:
                        listado[4].habilitado = true;
                        // Codes 5 and 6 each carry one timestamp in the same ddMMyyyyHHmm layout
                        // as the header date.
                        this.P5Hora = new DateTime(Convert.ToInt32(arrDato[1].Substring(4, 4)), Convert.ToInt32(arrDato[1].Substring(2, 2)), Convert.ToInt32(arrDato[1].Substring(0, 2)), Convert.ToInt32(arrDato[1].Substring(8, 2)), Convert.ToInt32(arrDato[1].Substring(10, 2)), 0);
                        break;
                    case 6:
                        listado[5].habilitado = true;
                        this.P6Hora = new DateTime(Convert.ToInt32(arrDato[1].Substring(4, 4)), Convert.ToInt32(arrDato[1].Substring(2, 2)), Convert.ToInt32(arrDato[1].Substring(0, 2)), Convert.ToInt32(arrDato[1].Substring(8, 2)), Convert.ToInt32(arrDato[1].Substring(10, 2)), 0);
                        break;
                    case 7:
                        listado[6].habilitado = true;
                        this.P7Movil = arrDato[1].Trim();
                        this.P7Km = arrDato[2].Trim();
                        break;
                    case 8:
                        // Codes 8, 10 and 15 carry no values; their presence only switches the
                        // entry on.
                        listado[7].habilitado = true;
                        break;
                    case 9:
                        listado[8].habilitado = true;
                        this.P9Movil = arrDato[1].Trim();
                        break;
                    case 10:
                        listado[9].habilitado = true;
                        break;
                    case 11:
                        listado[10].habilitado = true;
                        this.P11KmDesde = arrDato[1].Trim();
                        this.P11KmHasta = arrDato[2].Trim();
                        break;
                    case 12:
                        listado[11].habilitado = true;
                        this.P12KmDesde = arrDato[1].Trim();
                        this.P12KmHasta = arrDato[2].Trim();
                        break;
                    case 13:
                        listado[12].habilitado = true;
                        this.P13Vel = Convert.ToInt32(arrDato[1]);
                        this.P13KmDesde = arrDato[2].Trim();
                        this.P13KmHasta = arrDato[3].Trim();
                        break;
                    case 14:
                        listado[13].habilitado = true;
                        this.P14Vel = Convert.ToInt32(arrDato[1]);
                        this.P14KmDesde = arrDato[2].Trim();
                        this.P14KmHasta = arrDato[3].Trim();
                        break;
                    case 15:
                        listado[14].habilitado = true;
                        break;
                    case 16:
                        listado[15].habilitado = true;
                        this.P16BolVia = arrDato[1].Trim();
                        break;
                    case 17:
                        listado[16].habilitado = true;
                        // For codes 17 and 18 the timestamp comes first and the kilometre second,
                        // and the kilometre is stored untrimmed.
                        this.P17Km = arrDato[2];
                        this.P17Hora = new DateTime(Convert.ToInt32(arrDato[1].Substring(4, 4)), Convert.ToInt32(arrDato[1].Substring(2, 2)), Convert.ToInt32(arrDato[1].Substring(0, 2)), Convert.ToInt32(arrDato[1].Substring(8, 2)), Convert.ToInt32(arrDato[1].Substring(10, 2)), 0);
                        break;
                    case 18:
                        listado[17].habilitado = true;
                        this.P18Km = arrDato[2];
                        this.P18Hora = new DateTime(Convert.ToInt32(arrDato[1].Substring(4, 4)), Convert.ToInt32(arrDato[1].Substring(2, 2)), Convert.ToInt32(arrDato[1].Substring(0, 2)), Convert.ToInt32(arrDato[1].Substring(8, 2)), Convert.ToInt32(arrDato[1].Substring(10, 2)), 0);
                        break;
                    case 19:
                        // Unlike the other codes, clause 19 is shown only when En is not "-",
                        // though its values are stored either way.
                        listado[18].habilitado = this.En != "-";
                        this.P19UltBolServ = Convert.ToInt32(arrDato[1]);
                        this.P19Info = arrDato[2].Trim();
                        break;
                }
            }
            // Trailing fields are read by offset from the "X" marker: +1 operator, +2 timestamp,
            // +3 extra list, +4 release, +7 segments; +5 and +6 are not read.
            this.Operador = arrAUV[i1 + 1].Trim();

            arrAUV[i1 + 2] = arrAUV[i1 + 2].Trim();

            this.FechaConforme = new DateTime(Convert.ToInt32(arrAUV[i1 + 2].Substring(4, 4)), Convert.ToInt32(arrAUV[i1 + 2].Substring(2, 2)), Convert.ToInt32(arrAUV[i1 + 2].Substring(0, 2)), Convert.ToInt32(arrAUV[i1 + 2].Substring(8, 2)), Convert.ToInt32(arrAUV[i1 + 2].Substring(10, 2)), 0);
            // Example: IdAUV 120 with extra field "118" gives "120,118"; with "NN" it gives "120".
            this.AUVVigentes = IdAUV.ToString() + (arrAUV[i1 + 3].Trim() == "NN" ? "" : "," + arrAUV[i1 + 3].Trim());

            this.hdrs = new List<valorHdR>();
            // The first segment takes three tokens (from, to, speed) and each later one takes two
            // (to, speed), with its start copied from the previous end; "A@B@40@C@60" yields
            // (A,B,40) then (B,C,60).
            string[] arrayHdRs = arrAUV[i1 + 7].Trim().Split('@');
            string? desdeHdR = null;
            for (int i = 0; i < arrayHdRs.Length;)
            {
                valorHdR hdrT = new valorHdR() { desde = desdeHdR == null ? arrayHdRs[i] : desdeHdR, hasta = desdeHdR == null ? arrayHdRs[i + 1] : arrayHdRs[i], velocidad = desdeHdR == null ? Convert.ToDouble(arrayHdRs[i + 2]) : Convert.ToDouble(arrayHdRs[i + 1]) };
                // Moves the index by the number of tokens just used; a token count that does not
                // fit this pattern makes the next read throw.
                i = desdeHdR == null ? i + 3 : i + 2;
                hdrs.Add(hdrT);
                desdeHdR = hdrT.hasta;
            }

            // At most one of entries 19 to 22 is enabled, chosen by the tipoAUV and tipoMovil
            // pair, and none when En is "-"; for example tipoAUV 2 with tipoMovil 1 enables entry
            // 21.
            listado[19].habilitado = this.En != "-" && this.tipoAUV == 1 && this.tipoMovil == 1;
            listado[20].habilitado = this.En != "-" && this.tipoAUV == 1 && this.tipoMovil == 2;
            listado[21].habilitado = this.En != "-" && this.tipoAUV == 2 && this.tipoMovil == 1;
            listado[22].habilitado = this.En != "-" && this.tipoAUV == 2 && this.tipoMovil == 2;

            this.Liberacion = arrAUV[i1 + 4].Trim();
            // "NN" marks the release field as empty, the same convention as the extra list field.
            listado[23].habilitado = this.Liberacion != "NN";

            // This is the reverse of the En test used for clause 19 and entries 19 to 22, so when
            // En is "-" only this entry and the parsed clauses 1 to 18 can show.
            listado[24].habilitado = this.En == "-";


            // Text is filled for every entry whether enabled or not; values that were never parsed
            // format as empty, and the strings carry HTML tags and entities, so consumers should
            // check habilitado before output.
            listado[0].texto = String.Format("<b>1. </b>AUTORIZACION DE USO DE VIA Nº<b>{0}&nbsp; &nbsp;{1} ANULADA </b>.", this.P1NroAUV,this.P1FechaConforme==null ? "" : this.P1FechaConforme.Value.ToString("dd/MM/yyyy HH:mm"));
            listado[1].texto = String.Format("<b>2. </b>CIRCULAR DE <b>{0}</b> A <b>{1}</b> POR VIA PPAL. DIV. <b>{2}</b>.", this.P2KmDesde, this.P2KmHasta, this.P2Via);
            listado[2].texto = String.Format("<b>3. </b>CIRCULAR DE <b>{0}</b> A <b>{1}</b> POR VIA PPAL. DIV. <b>{2}</b>.", this.P3KmDesde, this.P3KmHasta, this.P3Via);
            listado[3].texto = String.Format("<b>4. </b>TRABAJAR ENTRE <b>{0}</b> Y <b>{1}</b> EN VIA PPAL. DIV. <b>{2}</b>.", this.P4KmDesde, this.P4KmHasta, this.P4Via);
            // Full timestamps print as dd/MM/yyyy HH:mm, while clauses 17 and 18 print only HH:mm.
            listado[4].texto = String.Format("<b>5. </b>NO ES VALIDA HASTA EL <b>{0}</b>.", this.P5Hora==null?"": this.P5Hora.Value.ToString("dd/MM/yyyy HH:mm"));
            listado[5].texto = String.Format("<b>6. </b>ESTA AUV CADUCA EL <b>{0}</b>.", this.P6Hora == null ? "" : this.P6Hora.Value.ToString("dd/MM/yyyy HH:mm"));
            listado[6].texto = String.Format("<b>7. </b>NO ES VALIDA HASTA ARRIBO DE <b>{0}</b> A <b>{1}</b>.", this.P7Movil, this.P7Km);
            listado[7].texto = String.Format("<b>8. </b>PERMANECER EN VIA PRINCIPAL EN EL ULTIMO PUNTO MENCIONADO.");
            listado[8].texto = String.Format("<b>9. </b>NO OBSTRUIR LIMITES DELANTE DE <b>{0}</b>.", this.P9Movil);
            listado[9].texto = String.Format("<b>10. </b>DEJAR LIBRE LA VIA PRINCIPAL EN EL ULTIMO PUNTO MENCIONADO.");
            listado[10].texto = String.Format("<b>11. </b>ENTRE <b>{0} Y {1}</b> EFECTUAR TODAS LAS MARCHAS A VELOCIDAD REDUCIDA Y LIMITES OCUPADOS POR TREN O LOCOMOTORA.", this.P11KmDesde, this.P11KmHasta);
            listado[11].texto = String.Format("<b>12. </b>ENTRE <b>{0} Y {1}</b> EFECTUAR TODAS LAS MARCHAS A VELOCIDAD REDUCIDA Y DETENERSE ANTES DE HOMBRES O MAQUINAS QUE OBSTRUYAN LA VIA.", this.P12KmDesde, this.P12KmHasta);
            listado[12].texto = String.Format("<b>13. </b>NO EXCEDER LOS <b>{0} KM/H</b> ENTRE <b>{1}</b> Y <b>{2}</b>.", this.P13Vel, this.P13KmDesde, this.P13KmHasta);
            listado[13].texto = String.Format("<b>14. </b>NO EXCEDER LOS <b>{0} KM/H</b> ENTRE <b>{1}</b> Y <b>{2}</b>.", this.P14Vel, this.P14KmDesde, this.P14KmHasta);
            listado[14].texto = String.Format("<b>15. </b>NO SE REQUIERE LA PROTECCION DE LA NORMA 313 CONTRA TRENES QUE CIRCULAN DETRAS POR LA MISMA VIA.");
            listado[15].texto = String.Format("<b>16. </b>BOLETINES DE VIA: <b>{0}</b>.", this.P16BolVia);
            listado[16].texto = String.Format("<b>17. </b>NO PASAR POR KM <b>{0}</b> HASTA LAS <b>{1}</b> HORAS.", this.P17Km, this.P17Hora==null? "": this.P17Hora.Value.ToString("HH:mm"));
            listado[17].texto = String.Format("<b>18. </b>NO PASAR POR KM <b>{0}</b> HASTA LAS <b>{1}</b> HORAS.", this.P18Km, this.P18Hora == null ? "" : this.P18Hora.Value.ToString("HH:mm"));
            listado[18].texto = String.Format("<b>19. </b>OTRAS INSTRUCCIONES ESPECIF.: <b>ULTIMO BOLETIN DE SERVICIO Nº {0}</b>.<br/><b>{1}</b>", this.P19UltBolServ, this.P19Info);
            // Entries 19 to 24 start with line breaks so they can follow the numbered clauses in
            // the same HTML block.
            listado[19].texto = String.Format("<br />INFORMAR TODAS LAS LLEGADAS Y PASADAS POR ESTACIONES O EMPALMES");
            listado[20].texto = String.Format("<br />ANTES DE INICIAR CADA CIRCULACIÓN POR VÍA PPAL, CONSULTAR CON CONTROL");
            listado[21].texto = String.Format("<br />INFORMAR TODAS LAS LLEGADAS Y PASADAS POR ESTACIONES O EMPALMES");
            listado[22].texto = String.Format("<br />ANTES DE INICIAR CADA CIRCULACIÓN POR VÍA PPAL, CONSULTAR CON CONTROL");
            listado[23].texto = String.Format("<br><br>AUV Liberada Parcialmente a <b>{0}</b>.", this.Liberacion);
            listado[24].texto = String.Format("<br><b>AUV comunicada verbalmente.</b>");

            this.Estado = 0;
        }
    }

    /// <summary>
    /// One display line for the model: habilitado says whether to show it and texto holds the
    /// formatted HTML; both setters are internal, so only code in the same assembly can change
    /// them.
    /// </summary>
    public class valorAuv
    {
        public bool habilitado { get; internal set; } = false;
        public string texto { get; internal set; } = "";
    }

    /// <summary>
    /// One segment parsed from the trailing field at offset +7; desde has a public setter while
    /// hasta and velocidad are set only within the assembly.
    /// </summary>
    public class valorHdR
    {
        public string? desde { get; set; } = null;
        public string hasta { get; internal set; } = null;
        public double velocidad { get; internal set; } = 0;
    }
}
