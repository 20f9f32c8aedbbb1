/*
 * Turns GPS fixes into positions along the divisions of a km trace stored in SQLiteKmsStore.
 * ObtenerPosicion takes a fix at the configured accuracy, and GetKms loads the trace points near
 * it and picks the nearest point of each DIV. When that point is not close enough, GetKms
 * interpolates a KM value between neighbouring points. It then derives a travel direction from the
 * previous result and raises DivisionesChanged. Start runs a loop that repeats this until Stop
 * clears isRunning, and GetTraza replaces the stored trace and raises TrazaDescargada with the
 * outcome.
 */
using CymeTec.Models;
using CymeTec.Services.EventsArgs;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CymeTec.Helpers;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices.Sensors;
using System.Collections.Concurrent;
using Microsoft.Maui.Controls;

namespace CymeTec.Services
{
    public class DataStoreKm : IDataStoreKms
    {
        private static DataStoreKm _instance;
        public static DataStoreKm Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new DataStoreKm();
                }
                return _instance;
            }
        }
        public event EventHandler<IDivisionesEventArgs> DivisionesChanged;
        public event EventHandler<bool> TrazaDescargada; 

        /// <summary>
        /// The place where the cached trace points in kms were last loaded; null forces a reload on
        /// the next fix.
        /// </summary>
        km ultimo;
        /// <summary>
        /// The previous published result, whose KM values per DIV give the direction of the next
        /// one.
        /// </summary>
        ListKms ultimasDiv;
        Location ultima;
        bool isRunning = false;
        public async Task ObtenerPosicion(bool forzar = false)
        {
            Location actual = null;
            try
            {
                GeolocationAccuracy cal = GeolocationAccuracy.Best;
                // Values 0 to 4 map from lowest to best accuracy; any other value keeps Best.
                switch (Configuracion.CalidadPosicion)
                {
                    case 0:
                        cal = GeolocationAccuracy.Lowest;
                        break;
                    case 1:
                        cal = GeolocationAccuracy.Low;
                        break;
                    case 2:
                        cal = GeolocationAccuracy.Medium;
                        break;
                    case 3:
                        cal = GeolocationAccuracy.High;
                        break;
                    case 4:
                        cal = GeolocationAccuracy.Best;
                        break;
                }
                // Waits up to five seconds for a fix. Any exception below leaves actual null,
                // which GetKms reports as missing GPS data.
                var request = new GeolocationRequest(cal, TimeSpan.FromMilliseconds(5000));
                actual = await Geolocation.GetLocationAsync(request);
            }
            catch (FeatureNotSupportedException) { }
            catch (FeatureNotEnabledException) { }
            catch (PermissionException) {  }
            catch (Exception) { }
            if (ultima == null || actual == null || (actual != null && actual.Timestamp.Ticks != ultima.Timestamp.Ticks)) { ultima = actual; }

            await GetKms(actual);
        }

        private async Task GetKms(Location? actual) {

            ListKms Divisiones = new ListKms();

            // Checked on every call, so a revoked permission gives an error result instead of
            // positions.
            var permiso = await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();
            if (permiso != PermissionStatus.Granted)
            {
                Divisiones.Error = "No tiene permisos para utilizar el GPS.";
                Divisiones.kms = null;
            }
            else
            {
                Divisiones.Error = string.Empty;

                if (actual != null)
                {
                    // Half-width of the search box in degrees on both axes. For latitude 10.0, the
                    // box runs from 9.966 to 10.034.
                    double Offset = 0.034;
                    double MinAltura = actual.Latitude - Offset;
                    double MinAnchura = actual.Longitude - Offset;
                    double MaxAltura = actual.Latitude + Offset;
                    double MaxAnchura = actual.Longitude + Offset;
                    double vel = 0;
                    if (actual.Speed != null)
                    {
                        if (actual.Speed != 0.0)
                        {
                            // Speed arrives in metres per second and is stored in km/h, so 10 m/s
                            // becomes 36. A null or zero speed stays 0.
                            vel = (double)actual.Speed * 3.6;
                        }
                    }
                    // Trace points are reread only on the first fix, or after moving more than
                    // DistanciaPoste kilometres from where they were last read. Otherwise the
                    // cached kms list is reused.
                    if ((ultimo == null) || (DistanciaPP(ultimo.LATITUD, ultimo.LONGITUD, actual.Latitude, actual.Longitude) > Configuracion.DistanciaPoste))
                    {
                        kms = await SQLiteKmsStore.Instance.GetKmAsync(MinAltura, MaxAltura, MinAnchura, MaxAnchura);
                        ultimo = new km() { LATITUD = actual.Latitude, LONGITUD = actual.Longitude, DIRECCION = 1, FECHA = new DateTime(actual.Timestamp.Ticks)};
                    }
                    // Each DIV is handled on its own and yields at most one km entry.
                    var div = kms.GroupBy(d => d.DIV);

                    foreach (var grupo in div)
                    {
                        double minD = double.MaxValue;
                        km? min = null;
                        foreach (var g in grupo)
                        {
                            double dist = DistanciaPP(actual.Latitude, actual.Longitude, g.LATITUD, g.LONGITUD);
                            if (minD > dist)
                            {
                                minD = dist;
                                min = g;
                            }
                        }
                        
                        // A fix within DistanciaMedida kilometres of the nearest point publishes
                        // that stored point itself, with its own KM.
                        if (minD < Configuracion.DistanciaMedida)
                        {
                            Divisiones.kms.Add(min);
                        }
                        else
                        {
                            // The points whose IDs sit on either side of the nearest one are the
                            // candidate segment ends around the fix.
                            km? anterior = SQLiteKmsStore.Instance != null ? await SQLiteKmsStore.Instance.GetKmAsync(min.ID - 1): null;
                            km? siguiente = SQLiteKmsStore.Instance != null ? await SQLiteKmsStore.Instance.GetKmAsync(min.ID + 1) : null;
                            Location x1 = DistanciaProyeccionPunto(actual, min, anterior);
                            Location x2 = DistanciaProyeccionPunto(actual, min, siguiente);

                            // x1 and x2 carry an interpolated KM in Latitude (-1 when there is
                            // none) and the distance from the fix to the projection in Longitude.
                            // The closer valid projection wins, and a single valid one is used
                            // alone. Nothing is added unless the chosen KM is positive.
                            if (x1.Longitude < x2.Longitude && x1.Latitude != -1 && x2.Latitude != -1 && x1.Latitude > 0)
                            {
                                Divisiones.kms.Add(new km() { DIV = min.DIV, KM = x1.Latitude, VELOCIDAD = vel, DIRECCION = 1, FECHA = new DateTime(actual.Timestamp.Ticks) });
                            }
                            else if (x1.Longitude >= x2.Longitude && x1.Latitude != -1 && x2.Latitude != -1 && x2.Latitude > 0)
                            {
                                Divisiones.kms.Add(new km() { DIV = min.DIV, KM = x2.Latitude, VELOCIDAD = vel, DIRECCION = 1, FECHA = new DateTime(actual.Timestamp.Ticks) });
                            }
                            else if (x1.Latitude == -1 && x2.Latitude != -1 && x2.Latitude > 0)
                            {
                                Divisiones.kms.Add(new km() { DIV = min.DIV, KM = x2.Latitude, VELOCIDAD = vel, DIRECCION = 1, FECHA = new DateTime(actual.Timestamp.Ticks) });
                            }
                            else if (x1.Latitude != -1 && x2.Latitude == -1 && x1.Latitude > 0)
                            {
                                Divisiones.kms.Add(new km() { DIV = min.DIV, KM = x1.Latitude, VELOCIDAD = vel, DIRECCION = 1, FECHA = new DateTime(actual.Timestamp.Ticks) });
                            }
                        }
                        min = null;
                    }
                }
                else
                {
                    Divisiones.kms = null;
                    Divisiones.Error = "No se obtuvieron datos del GPS.";
                }

            }
            if (Divisiones.kms != null)
            {
                if(ultimasDiv != null)
                {
                    foreach (km k in Divisiones.kms) 
                    {
                        km? a = ultimasDiv.kms.Find(x => x.DIV == k.DIV);
                        if (a != null) 
                        {
                            try
                            {
                                // Gives +1 when KM grew since the last fix and -1 when it shrank;
                                // for example, 12.5 after 12.0 gives 1. An unchanged KM gives 0/0,
                                // which is NaN, and Convert.ToInt32 throws on it, so the previous
                                // direction is kept.
                                k.DIRECCION = Convert.ToInt32((k.KM - a.KM) / Math.Abs(k.KM - a.KM));
                            }
                            catch (Exception) 
                            {
                                k.DIRECCION = a.DIRECCION;
                            }
                        }
                    }
                }
                // Only results that carry a kms list are remembered for the next direction
                // comparison.
                ultimasDiv = Divisiones;
                DivisionesChanged?.Invoke(this, new DivisionesEventArgs() { Divisiones = Divisiones });
            }
            else
            {
                // Without a kms list the event still fires with the error text. It carries the
                // previous kms only when the error is empty and the first previous entry is more
                // than two minutes old, and an empty list otherwise.
                DivisionesChanged?.Invoke(this, new DivisionesEventArgs()
                {
                    Divisiones = new ListKms()
                    {
                        Error = Divisiones.Error,
                        kms = 
                            string.IsNullOrEmpty(Divisiones.Error) && ultimasDiv != null && ultimasDiv.kms != null && ultimasDiv.kms[0].FECHA.AddMinutes(2) < DateTime.Now ? ultimasDiv.kms : new List<km>(),
                    }
                });
            }
        }


        private double DistanciaPP(double lat1, double long1, double lat2, double long2)
        {
            try
            {
                // Returns kilometres. Any failure yields double.MaxValue, so such a point never
                // counts as nearest or within range.
                return Location.CalculateDistance(new Location(lat1, long1), new Location(lat2, long2), DistanceUnits.Kilometers);
            }
            catch(Exception) { return Double.MaxValue; }

        }
        /// <summary>
        /// Returns the foot of the perpendicular from the point (lap, lop) to the line through
        /// (la1, lo1) and (la2, lo2), working in degrees.
        /// </summary>
        private Location ProyectarPL(double lap, double lop, double la1, double lo1, double la2, double lo2)
        {
            double m = double.MaxValue;
            // With equal longitudes the line is vertical, and m stays double.MaxValue.
            if ((lo1 - lo2) != 0.0)
            {
                m = (la2 - la1) / (lo2 - lo1);
            }

            // These are the kilometres per 0.001 degree of latitude and of longitude at the point.
            // Their ratio x rescales the perpendicular slope so the right angle holds in distance
            // rather than in raw degrees.
            double dlat = DistanciaPP(lap, lop, lap + 0.001, lop);
            double dlon = DistanciaPP(lap, lop, lap, lop + 0.001);
            double x = dlat / dlon;
            double mp = (-1 / (m * Math.Pow(x, 2)));
            // Solves la1 + (lon - lo1)·m = lap + (lon - lop)·mp for the longitude where the trace
            // line and the perpendicular through the point meet.
            double longitud = (la1 - lap + lop * mp - lo1 * m) / (mp - m);
            return new Location() { Longitude = longitud, Latitude = la1 + (longitud - lo1) * m };

        }
        /// <summary>
        /// Returns a pair packed in a Location. Latitude holds the interpolated KM or -1, and
        /// Longitude holds the distance from the fix to its projection, or double.MaxValue when the
        /// segment does not apply.
        /// </summary>
        private Location DistanciaProyeccionPunto(Location actual, km posible, km? otro)
        {
            Location p = new Location() {  Latitude = -1, Longitude = double.MaxValue };
            if (otro != null)
            {
                // Only a neighbour in the same DIV forms a usable segment; a neighbour by ID from
                // another division is ignored.
                if (otro.DIV == posible.DIV)
                {
                    Location pp = ProyectarPL(actual.Latitude, actual.Longitude, otro.LATITUD, otro.LONGITUD, posible.LATITUD, posible.LONGITUD);

                    double distanciapp = DistanciaPP(actual.Latitude, actual.Longitude, pp.Latitude, pp.Longitude);

                    // The projection must lie within 30 metres of the fix, since DistanciaPP gives
                    // kilometres.
                    if (distanciapp * 1000 < 30)
                    {
                        double dpo1 = DistanciaPP(otro.LATITUD, otro.LONGITUD, pp.Latitude, pp.Longitude);
                        double dpo2 = DistanciaPP(pp.Latitude, pp.Longitude, posible.LATITUD, posible.LONGITUD);
                        double dpo2b = DistanciaPP(otro.LATITUD, otro.LONGITUD, posible.LATITUD, posible.LONGITUD);
                        // The projection lies between the two points only if the whole segment is
                        // longer than each of its two parts.
                        if (dpo2b > dpo2 && dpo2b > dpo1)
                        {
                            p.Longitude = distanciapp;
                            if (otro.KM < posible.KM)
                            {
                                // Averages the KM counted forward from the lower point and
                                // backward from the higher one. For KM 10 and 11 with parts 0.3
                                // and 0.7, this gives (10 + 0.3 + 11 - 0.7) / 2 = 10.3.
                                p.Latitude = (otro.KM + dpo1 + posible.KM - dpo2) / 2;
                            }
                            else
                            {
                                p.Latitude = (posible.KM + dpo2 + otro.KM - dpo1) / 2;
                            }
                        }
                    }
                }
            }
            return p;
        }
        /// <summary>
        /// Trace points inside the last search box, reused between fixes until ultimo moves far
        /// enough or is cleared.
        /// </summary>
        List<km> kms = new List<km>();

        async Task Correr()
        {
            isRunning = true;
            while (isRunning)
            {
                // A failed fix or lookup skips this turn; the loop keeps publishing positions.
                try
                {
                    await ObtenerPosicion();
                }
                catch (Exception) { }
                await Task.Delay(Configuracion.PositionTimeOut);
            }
        }

        public async Task<bool> GetTraza() {
            bool exito = false;
            int version = 0;
            bool cargada = await SQLiteKmsStore.Instance.TrazaCargadaAsync();
            try
            {
                // A stored version is sent only when a trace is already stored; an empty store
                // asks with version 0.
                version = cargada ? Configuracion.VersionTrazaKm : 0;
            }
            catch (Exception) { }
            try
            {
                var qr = await ApiHelper.Instance.ExecuteQueryType<QueryReturn<km>>("kms/ObtenerTraza", "POST", "{\"Ver\":" + version.ToString() + "}", Configuracion.TokenWeb, true);
                // An empty answer leaves the stored trace as it is and still counts as success.
                if (qr.Results.Count > 0)
                {
                    // The stored trace is dropped and rebuilt from the answer. Then ultimo is
                    // cleared so the next fix rereads the nearby points.
                    await SQLiteKmsStore.Instance.DeleteDatabase();
                    foreach (km k in qr.Results)
                    {
                        await SQLiteKmsStore.Instance.AddKmAsync(k);
                    }
                    Configuracion.VersionTrazaKm = 1;
                    ultimo = null;
                    await App.MostrarVentana("Traza actualizada con éxito", Configuracion.Sonido);
                }
                exito = true;
            }
            catch (Exception) { 
                // Any failure, including a null answer whose Results cannot be read, reports
                // false.
                exito = false; 
            }
            TrazaDescargada?.Invoke(this, exito);
            return exito;
        }
        public async Task<bool> TrazaCargada()
        {
            return await SQLiteKmsStore.Instance.TrazaCargadaAsync();
        }

        public void Start() {
            // The permission request and the position loop start separately. The loop runs on the
            // app's dispatcher and keeps going until Stop.
            _ = Task.Run(async () => { await App.AskGPSPermission(true); return; });
            _=Task.Run(() => { App.Current.Dispatcher.Dispatch(async () => { 
                await Correr().ConfigureAwait(false); 
                return; }); return; });
        }
        public void Stop() 
        {
            // A position already being taken still completes and is published; the loop ends at
            // its next check of the flag.
            isRunning = false;
            _ = Task.Run(async () => { await App.AskGPSPermission(false); return; });
        }
        public async Task Refresh()
        {
            await ObtenerPosicion();
        }
    }

}
