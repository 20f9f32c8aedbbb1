/*
 * Draws a speed-against-km chart for one selected division, with the speed limits of that division
 * as line segments and the current position as a triangle marker. Limits come from the AUVs in the
 * shared message store, which Ms_AuvsChange turns into one LimitesDivision per division in
 * limitesDiv. Position updates from the km data store arrive through Dskm_DivisionesChanged, and
 * CargarDatosPos writes each division's current point and direction into the same list. Setting
 * Division then raises OnDivisionChanged, and AgregarSeries rebuilds the series and the axis
 * ranges from limitesDiv. EsperarGps starts the km store only after location permission is
 * granted.
 */
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Maui.Core;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CymeTec.Models;
using CymeTec.Services;
using CymeTec.Services.EventsArgs;
using Microsoft.Maui.ApplicationModel;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using System.Collections.ObjectModel;

namespace CymeTec.ViewModels
{
    public partial class GraficoVelocidadViewModel : ObservableObject
    {
        private readonly IDataStoreKms dskm;
        /// <summary>
        /// True once a touch ends on the chart. While it is set, AgregarSeries stops moving the km
        /// view to the current position. A change of division and Reset clear it.
        /// </summary>
        private bool scrollOrZoom = false;

        [ObservableProperty]
        private PlotModel chartModel;

        [ObservableProperty]
        private string division;


        [ObservableProperty]
        private double velocidad;

        [ObservableProperty]
        private double kmActual;

        [ObservableProperty]
        private bool isVisible;

        /// <summary>
        /// Makes sure the location permission prompt is shown at most once per instance, while
        /// EsperarGps keeps polling the status.
        /// </summary>
        bool ConsultoPermiso = false;

        private readonly IDataStoreMensaje ms = DataStoreMensaje.Instance;
        /// <summary>
        /// Shared by Ms_AuvsChange (limit points and km bounds), CargarDatosPos (current point and
        /// direction) and AgregarSeries (drawing). Entries with conAuv false exist only because a
        /// position arrived for a division without limits.
        /// </summary>
        private List<LimitesDivision> limitesDiv = [];

        [ObservableProperty]
        public string errorGPS = string.Empty;

        void OnErrorGPSChange(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                ErrorGPS = string.Empty;
            }
        }
        [ObservableProperty]
        private bool refreshing = false;
        [ObservableProperty]
        private bool isBusy = true;

        private ObservableCollection<string> _divisiones = [];
        /// <summary>
        /// Rebuilt by CargarDatosPos in the order of limitesDiv. It holds the division names the
        /// user can pick for Division.
        /// </summary>
        public ObservableCollection<string> Divisiones
        {
            get => _divisiones;
            private set => SetProperty(ref _divisiones, value);
        }

        // Método que se ejecuta cuando cambia la propiedad Division
        partial void OnDivisionChanged(string value)
        {
            // With a new division selected, the view goes back to following the current position
            // even if the user had panned before.
            scrollOrZoom = false;
            AgregarSeries();
        }
        public GraficoVelocidadViewModel(IDataStoreKms dataStoreKms)
        {
            // Runs first so ChartModel and its two axes exist before any handler below can touch
            // ChartModel.Axes.
            this.Initialize();
            Models.Configuracion.ModoChangeState += Configuracion_ModoChangeState;
            Divisiones = [];
            ms.AuvsChange += Ms_AuvsChange;
            dskm = dataStoreKms;
            dskm.DivisionesChanged += Dskm_DivisionesChanged;
            // Fire-and-forget: the permission check runs in the background and the constructor
            // does not wait for it.
            _ = EsperarGps().ConfigureAwait(false);
            // Loads the AUVs already in the store, so limits show without waiting for the next
            // AuvsChange event.
            Ms_AuvsChange(null!, null!);
        }
        private void Dskm_DivisionesChanged(object? sender, IDivisionesEventArgs e)
        {
            try
            {
                ErrorGPS = e.Divisiones.Error;
                // Not awaited. CargarDatosPos contains no await, so it runs to the end before this
                // call returns. Any exception it throws is kept in the discarded task rather than
                // reaching the catch below.
                _ = CargarDatosPos(e.Divisiones);
            }
            catch (Exception)
            {
            }
            finally
            {
                // Clears the busy state after the first position event, whether or not loading
                // worked.
                IsBusy = false;
            }
        }
        [RelayCommand]
        async Task Reset()
        {
            // Clearing the selection raises OnDivisionChanged when the value was not already null.
            // With no division matching, AgregarSeries leaves only the empty marker series and a
            // speed axis up to 100.
            Division = null;
            scrollOrZoom = false;
            // Axis 0 is the km axis. Reset on it drops any pan the user applied, so the next
            // redraw sets the view again.
            if (ChartModel != null)
                ChartModel.Axes[0].Reset();
            // Asks the km store for fresh data. New positions come back through
            // Dskm_DivisionesChanged.
            if (dskm != null)
                await dskm.Refresh();
        }

        /// <summary>
        /// Rebuilds the limit data of every division from the current AUVs. Each hdr adds two
        /// points at its speed, one at desde km and one at hdarr km, so the line series draws a
        /// segment at constant speed across that km range. The parameters only match the event
        /// signature and are not read.
        /// </summary>
        private void Ms_AuvsChange(object sender, string tipo = null!, Message? message = null)
        {
            try
            {
                // Stays false unless at least one hdr is processed, so the chart is hidden when
                // the store has no limit data.
                IsVisible = false;
                // Clearing also drops position-only entries and current points. CargarDatosPos
                // puts them back on the next position event.
                limitesDiv.Clear();
                foreach (AUV auv in ms.GetAuvs())
                {
                    // Several AUVs can share a division. They merge into one entry, so its bounds
                    // and points cover all of them.
                    LimitesDivision? ld = limitesDiv.Find(x => x.Division == auv.Division);
                    if (ld is null)
                    {
                        ld = new LimitesDivision(auv.Division) { conAuv = true };
                        limitesDiv.Add(ld);
                    }
                    foreach (var hdr in auv.hdrs)
                    {
                        double valor_desde = Convert.ToDouble(hdr.desde);
                        double valor_hasta = Convert.ToDouble(hdr.hasta);
                        // A zero Sentido would collapse every km to 0, so it is treated as 1 here.
                        if (ld.Sentido == 0)
                            ld.Sentido = 1;
                        valor_desde *= ld.Sentido;
                        valor_hasta *= ld.Sentido;
                        // minval and maxval keep the smallest and largest signed km over both ends
                        // of all hdrs. For example, ranges 100–120 and 115–150 with Sentido 1 give
                        // minval 100 and maxval 150. AgregarSeries builds the km axis bounds from
                        // them.
                        if (valor_desde < ld.minval)
                            ld.minval = valor_desde;
                        if (valor_desde > ld.maxval)
                            ld.maxval = valor_desde;
                        if (valor_hasta < ld.minval)
                            ld.minval = valor_hasta;
                        if (valor_hasta > ld.maxval)
                            ld.maxval = valor_hasta;
                        // maxvalvel is the highest limit speed. AgregarSeries uses it to size the
                        // speed axis.
                        if (hdr.velocidad > ld.maxvalvel)
                        {
                            ld.maxvalvel = hdr.velocidad;
                        }
                        // X holds the speed and Y the km, matching the bottom and left axes.
                        ld.Limites.Add(new DataPoint(hdr.velocidad, valor_desde));
                        ld.Limites.Add(new DataPoint(hdr.velocidad, valor_hasta));

                        IsVisible = true;
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Waits 5 s and then checks the location permission. If it is missing, the user is asked
        /// only the first time. Once it is granted, the km store is started and the error cleared.
        /// Otherwise the error text is set and the method calls itself again, so the check repeats
        /// about every 5.5 s until permission is given.
        /// </summary>
        async Task EsperarGps()
        {
            await Task.Delay(5000);
            var status = await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();
            if (status != PermissionStatus.Granted && !ConsultoPermiso)
            {
                ConsultoPermiso = true;
                status = await Permissions.RequestAsync<Permissions.LocationWhenInUse>();
            }


            // The result of a just-answered request is read after this short pause.
            await Task.Delay(500);
            if (status == PermissionStatus.Granted)
            {
                // Starts the km store, which then raises DivisionesChanged with positions.
                dskm.Start();
                ErrorGPS = null!;
            }
            else
            {
                ErrorGPS = "No tiene permisos para acceder al GPS.";
                // Awaited recursion: each retry runs inside the previous call, so the chain only
                // ends when permission is granted.
                await EsperarGps().ConfigureAwait(false);
            }
        }
        /// <summary>
        /// Reapplies the SecondaryTextColor resource to both axes when the display mode changes.
        /// Colours are read at that moment, so they follow the resource dictionary then in use.
        /// Only the speed axis gets a title colour, since only it has a title.
        /// </summary>
        private void Configuracion_ModoChangeState(int modo)
        {
            if (ChartModel.Axes[0] is LinearAxis eje0)
            {
                eje0.TextColor = OxyColor.Parse(((Color)Application.Current.Resources["SecondaryTextColor"]).ToHex());
                eje0.TicklineColor = OxyColor.Parse(((Color)Application.Current.Resources["SecondaryTextColor"]).ToHex());
                eje0.MinorTicklineColor = OxyColor.Parse(((Color)Application.Current.Resources["SecondaryTextColor"]).ToHex());
                eje0.AxislineColor = OxyColor.Parse(((Color)Application.Current.Resources["SecondaryTextColor"]).ToHex());
            }
            if (ChartModel.Axes[1] is LinearAxis eje1)
            {
                eje1.TextColor = OxyColor.Parse(((Color)Application.Current.Resources["SecondaryTextColor"]).ToHex());
                eje1.TicklineColor = OxyColor.Parse(((Color)Application.Current.Resources["SecondaryTextColor"]).ToHex());
                eje1.MinorTicklineColor = OxyColor.Parse(((Color)Application.Current.Resources["SecondaryTextColor"]).ToHex());
                eje1.AxislineColor = OxyColor.Parse(((Color)Application.Current.Resources["SecondaryTextColor"]).ToHex());
                eje1.TitleColor = OxyColor.Parse(((Color)Application.Current.Resources["SecondaryTextColor"]).ToHex());
            }
        }
        private void Initialize()
        {
            ChartModel = new PlotModel
            {
                PlotMargins = new OxyThickness() //Distancia del grafico entre margenes del componente    
            };
            // Km axis: the user can pan it but not zoom. Its view is set by code in AgregarSeries.
            // The three-section format prints negative values without a sign, so a km drawn at
            // -120.5 for direction -1 is labelled 120.5.
            var ejeY = new LinearAxis
            {
                Position = AxisPosition.Left,
                IsPanEnabled = true,
                IsZoomEnabled = false,
                TitleFontSize = 10,
                FontSize = 10.0,
                TextColor = OxyColor.Parse(((Color)Application.Current.Resources["SecondaryTextColor"]).ToHex()),
                TicklineColor = OxyColor.Parse(((Color)Application.Current.Resources["SecondaryTextColor"]).ToHex()),
                MinorTicklineColor = OxyColor.Parse(((Color)Application.Current.Resources["SecondaryTextColor"]).ToHex()),
                AxislineColor = OxyColor.Parse(((Color)Application.Current.Resources["SecondaryTextColor"]).ToHex()),
                StringFormat = "0.#;0.#;0.#",
            };

            // Configuración inicial del eje X
            var ejeX = new LinearAxis
            {
                Position = AxisPosition.Bottom,
                AbsoluteMinimum = 0.0, // Mínimo inicial en X,
                AbsoluteMaximum = 100.0, // Máximo inicial en X,
                Minimum = 0.0, // Mínimo inicial en X,
                Maximum = 100.0, // Máximo inicial en X            
                IsPanEnabled = false,
                IsZoomEnabled = false,
                Title = "Km/h",
                MajorStep = 10.0,
                FontSize = 10.0,
                TitleFontSize = 10,
                TextColor = OxyColor.Parse(((Color)Application.Current.Resources["SecondaryTextColor"]).ToHex()),
                TicklineColor = OxyColor.Parse(((Color)Application.Current.Resources["SecondaryTextColor"]).ToHex()),
                MinorTicklineColor = OxyColor.Parse(((Color)Application.Current.Resources["SecondaryTextColor"]).ToHex()),
                AxislineColor = OxyColor.Parse(((Color)Application.Current.Resources["SecondaryTextColor"]).ToHex()),
                TitleColor = OxyColor.Parse(((Color)Application.Current.Resources["SecondaryTextColor"]).ToHex())
            };

            // The order of these two Add calls fixes Axes[0] and Axes[1] as used by every other
            // method here.
            ChartModel.Axes.Add(ejeY);
            ChartModel.Axes.Add(ejeX);
            ChartModel.PlotAreaBorderColor = OxyColors.Transparent;

            // The left and bottom margins leave room for the km labels and the speed title.
            ChartModel.PlotMargins = new OxyThickness(30, 0, 10, 35);
            // Any finished touch counts as a manual scroll from then on, which stops the automatic
            // recentring.
            ChartModel.TouchCompleted += ChartModel_TouchCompleted;
        }

        private void ChartModel_TouchCompleted(object? sender, OxyTouchEventArgs e)
        {
            scrollOrZoom = true;
        }

        /// <summary>
        /// Rebuilds the chart for the selected Division from limitesDiv. Each matching entry adds
        /// one line series with its re-signed limit points, sets or widens the km axis bounds, and
        /// sets the visible km window, following the current position unless the user has touched
        /// the chart. The speed axis is sized from the highest limit speed. Velocidad and KmActual
        /// show -9999 when no position is known.
        /// </summary>
        private void AgregarSeries()
        {
            if (ChartModel is null)
                return;
            ChartModel.Series.Clear();
            // -9999 marks "no position". The same value is written into LimitesDivision.Actual by
            // CargarDatosPos.
            KmActual = -9999.0;
            Velocidad = -9999.0;
            // Largest maxvalvel over the drawn entries. It stays 0 when nothing matches, which
            // gives a fixed 0–100 speed axis.
            double maxValvel = 0.0;
            // Per call, max records that AbsoluteMinimum was set and min records that
            // AbsoluteMaximum was set. The first matching entry always replaces the bounds left by
            // an earlier call, and later entries can only widen them.
            bool min = false;
            bool max = false;

            //Scatter que decide el rango el eje x
            string[] colores = ["#94a969", "#85985e", "#768754", "#677649", "#58653f", "#4a5434", "#3b432a", "#2c321f", "#1d2115", "#0e100a"];
            // Index into colores. It wraps after the tenth line series, so the colours cycle.
            int cont = 0;

            var scatterSeries = new ScatterSeries
            {
                MarkerFill = OxyColor.Parse(((Color)Application.Current.Resources["NavigationBarColor"]).ToHex()),
                MarkerType = MarkerType.Triangle, // Tipo de marcador          
                ItemsSource = new List<ScatterPoint>() // Lista vacia
            };

            // Division may be null after Reset. Then nothing matches and only the empty marker
            // series is added.
            var divisiones_filtradas = limitesDiv.Where(x => x.Division == Division);
            foreach (var divisional in divisiones_filtradas)
            {
                if (divisional.Limites != null)
                {
                    var lineSeries = new LineSeries
                    {
                        Color = OxyColor.Parse(colores[cont]),// Color de las lineasotros puntos
                        StrokeThickness = 4,
                        LineStyle = LineStyle.Solid
                    };

                    // The drawn list is a new list, so the stored Limites keep the sign they were
                    // built with.
                    var lista_corregida = new List<DataPoint>();
                    for (int i = 0; i < divisional.Limites.Count; i++)
                    {
                        // Each limit's km is re-signed to match the train's direction (Sentido)
                        // times the absolute km. A point stored as 120 is drawn at -120 when the
                        // train runs with DIRECCION -1, so limits and marker share one axis.
                        lista_corregida.Add(new DataPoint(divisional.Limites[i].X, divisional.Sentido * Math.Abs(divisional.Limites[i].Y)));
                    }


                    lineSeries.ItemsSource = lista_corregida;
                    ChartModel.Series.Add(lineSeries);
                    cont++;
                    if (cont == colores.Length)
                        cont = 0;
                }
                // Axes[0] is the left, vertical axis and carries km (DataPoint Y). Axes[1] is the
                // bottom axis and carries speed (DataPoint X).
                var ejeY = (LinearAxis)ChartModel.Axes[0]; // Tomo el eje vertical, para manejar de forma manual el zoom y pan del grafico    
                // For Sentido 1, the km range is [minval, maxval] with a 7 km margin above and
                // below. For example, minval 100 and maxval 150 give an absolute range of 93 to
                // 157. When the whole range lies below the current absolute minimum, the lower
                // margin is only 1 km.
                if (divisional.Sentido == 1)
                {
                    if (divisional.maxval < ejeY.AbsoluteMinimum)
                    {
                        if (!max || (max && divisional.minval < ejeY.AbsoluteMinimum))
                        {
                            ejeY.AbsoluteMinimum = divisional.minval - 1.0;
                            max = true;
                        }                            
                        if (!min || (min && divisional.maxval > ejeY.AbsoluteMaximum))
                        {
                            ejeY.AbsoluteMaximum = divisional.maxval + 7.0;
                            min = true;
                        }
                            
                    }
                    else
                    {
                        if (!min || (min && divisional.maxval > ejeY.AbsoluteMaximum))
                        {
                            ejeY.AbsoluteMaximum = divisional.maxval + 7.0;
                            min = true;
                        }                            
                        if (!max || (max && divisional.minval < ejeY.AbsoluteMinimum))
                        {
                            ejeY.AbsoluteMinimum = divisional.minval - 7.0;
                            max = true;
                        }                         
                    }
                }
                else
                {
                    // Any Sentido other than 1 is drawn mirrored, so the range becomes [-maxval,
                    // -minval] with 7 km margins. For example, minval 100 and maxval 150 give -157
                    // to -93. Both branches set the same values and differ only in order.
                    if (-1.0 * divisional.minval < ejeY.AbsoluteMinimum)
                    {
                        if (!max || (max && (-1.0 * divisional.maxval) < ejeY.AbsoluteMinimum))
                        {
                            ejeY.AbsoluteMinimum = (-1.0 * divisional.maxval) - 7.0;
                            max = true;
                        }                            
                        if (!min || (min && (-1.0 * divisional.minval) > ejeY.AbsoluteMaximum))
                        {
                            ejeY.AbsoluteMaximum = (-1.0 * divisional.minval) + 7.0;
                            min = true;
                        }                            
                    }
                    else
                    {
                        if (!min || (min && (-1.0 * divisional.minval) > ejeY.AbsoluteMaximum))
                        {
                            ejeY.AbsoluteMaximum = (-1.0 * divisional.minval) + 7.0;
                            min = true;
                        }                            
                        if (!max || (max && (-1.0 * divisional.maxval) < ejeY.AbsoluteMinimum))
                        {
                            ejeY.AbsoluteMinimum = (-1.0 * divisional.maxval) - 7.0;
                            max = true;
                        }                            
                    }
                }

                if (divisional.Actual.Y != -9999.0)
                {
                    if (divisional.Actual.X != -9999.0)
                    {
                        // With a known position, the window first opens 7 km either side of the
                        // start of the range. When scrollOrZoom is false, it is then moved to the
                        // current position further down.
                        if (max | min)
                        {
                            ejeY.Maximum = divisional.Sentido == 1 ? divisional.minval + 7.0 : -1.0 * divisional.maxval + 7.0; // Máximo inicial en Y,
                            ejeY.Minimum = divisional.Sentido == 1 ? divisional.minval - 7.0 : -1.0 * divisional.maxval - 7.0; // Mínimo inicial en Y                        
                        }                        
                    }
                }

                // Speed axis size is taken over all drawn entries, not just the one holding the
                // marker.
                if (maxValvel < divisional.maxvalvel)
                {
                    maxValvel = divisional.maxvalvel;
                }

                ((List<ScatterPoint>)scatterSeries.ItemsSource).Clear();

                // Agrega puntos al scatter
                Velocidad = divisional.Actual.X;
                // Only one marker remains in the end: the scatter list is cleared for every entry,
                // and Velocidad and KmActual are overwritten, so the last matching entry wins.
                // KmActual is shown without the direction sign.
                KmActual = divisional.Actual.Y == -9999.0 ? -9999.0 : Math.Abs(divisional.Actual.Y);
                // IsDefined only rejects NaN, so the explicit -9999 checks below are what detect a
                // missing position.
                if (divisional.Actual.IsDefined())
                {
                    if (divisional.Actual.Y != -9999.0)
                    {
                        if (divisional.Actual.X != -9999.0)
                        {
                            // A position outside the absolute bounds widens them, so the marker
                            // can always be scrolled into view.
                            if (divisional.Actual.Y < ejeY.AbsoluteMinimum) // Mínimo inicial en Y,
                            {
                                ejeY.AbsoluteMinimum = divisional.Actual.Y - 1.0;
                                ejeY.Maximum = divisional.Actual.Y + 7.0; // Máximo inicial en Y,
                                ejeY.Minimum = divisional.Actual.Y - 1.0; // Mínimo inicial en Y

                            }

                            if (divisional.Actual.Y > ejeY.AbsoluteMaximum) // Mínimo inicial en Y,
                            {
                                ejeY.AbsoluteMaximum = divisional.Actual.Y + 7.0;
                                ejeY.Maximum = divisional.Actual.Y + 7.0; // Máximo inicial en Y,
                                ejeY.Minimum = divisional.Actual.Y - 1.0; // Mínimo inicial en Y
                            }

                            ((List<ScatterPoint>)scatterSeries.ItemsSource).Add(new ScatterPoint(divisional.Actual.X, divisional.Actual.Y, 14.0, double.NaN, null));
                            // After a user touch the marker still moves, but the window is left
                            // where it is.
                            if (scrollOrZoom)
                                continue;
                            try
                            {
                                // The window spans 8 km with the marker 1 km above its bottom. For
                                // example, a position at -120 shows -121 to -113.
                                ejeY.Maximum = divisional.Actual.Y + 7.0;
                            }
                            catch (Exception)
                            {
                            }
                            try
                            {
                                ejeY.Minimum = divisional.Actual.Y - 1.0;
                            }
                            catch (Exception)
                            {
                            }
                            continue;
                        }
                    }
                }
                // Without a usable position, the window shows the first 8 km above the absolute
                // minimum.
                if (!scrollOrZoom)
                {
                    try
                    {
                        ejeY.Maximum = ejeY.AbsoluteMinimum + 8.0;
                    }
                    catch (Exception)
                    {
                    }
                    try
                    {
                        ejeY.Minimum = ejeY.AbsoluteMinimum;
                    }
                    catch (Exception)
                    {
                    }
                }

            }
            // Added last, so the marker is drawn over the limit lines.
            ChartModel.Series.Add(scatterSeries);
            // Actualiza el gráfico
            LinearAxis axis = (LinearAxis)ChartModel.Axes[1]!;
            // A 20 km/h margin above the highest limit speed. For example, 80 gives 100 and 120
            // gives 140. Without limits, the axis stops at 100.
            axis.AbsoluteMaximum = maxValvel == 0.0 ? 100.0 : maxValvel + 20.0;
            axis.AbsoluteMinimum = 0.0;

            // Passing true makes OxyPlot re-read the ItemsSource lists built above.
            ChartModel.InvalidatePlot(true);
        }

        /// <summary>
        /// Merges a batch of positions into limitesDiv. It refreshes the division list and then
        /// reselects a division, which redraws through OnDivisionChanged when the selection
        /// changes.
        /// </summary>
        private async Task CargarDatosPos(ListKms k)
        {
            // Kept so the user's choice survives the rebuild of Divisiones.
            string division_original = Division;
            ErrorGPS = k.Error;            
            // Position-only entries from the previous batch are dropped. A division that stops
            // reporting disappears unless it has limits.
            limitesDiv.RemoveAll(x => x.conAuv == false);
            foreach (var ld in limitesDiv)
            {
                // Every division starts the batch with no position. Divisions not present in k
                // keep the -9999 marker.
                ld.Actual = new DataPoint(-9999, -9999);
            }            
            if (k.kms != null)
            {
                foreach (var item in k.kms)
                {
                    List<LimitesDivision>? lista_divis = limitesDiv.FindAll(x => x.Division == item.DIV);
                    // A division without limits gets an entry with a 7 km band on each side of its
                    // km and a speed scale of 80. For example, km 200 gives minval 193 and maxval
                    // 207.
                    if (lista_divis == null || lista_divis.Count == 0)
                    {
                        //Armo miembro de la clase limites, para luego crear un scatter
                        limitesDiv.Add(new LimitesDivision(item.DIV)
                        {
                            Actual = new OxyPlot.DataPoint(item.VELOCIDAD, (item.DIRECCION * item.KM)),
                            maxval = item.KM + 7.0,
                            minval = item.KM - 7.0,
                            maxvalvel = 80.0,
                            Sentido = item.DIRECCION
                        });

                    }
                    else
                    {
                        foreach (var limite_div in lista_divis)
                        {
                            limite_div.Actual = new OxyPlot.DataPoint(item.VELOCIDAD, (item.DIRECCION * item.KM));
                            // The direction overwrites Sentido, which decides in AgregarSeries
                            // whether the limits and axis bounds are drawn mirrored.
                            limite_div.Sentido = item.DIRECCION;
                        }
                    }
                }
            }
            Divisiones.Clear();
            foreach (string divi_string in limitesDiv.Select(x => x.Division))
            {
                Divisiones.Add(divi_string);
            }           
            try
            {
                // && binds tighter than ||, so the first division is chosen when nothing was
                // selected or the old choice is no longer listed. With an empty list, First throws
                // and the catch keeps the old value.
                if ((division_original == null) && (limitesDiv.Count > 0) || (!Divisiones.Contains(division_original)))
                    division_original = limitesDiv.First().Division;
            }
            catch (Exception)
            {
            }
            // Assigning the property raises OnDivisionChanged only when the value differs from the
            // current one.
            Division = division_original;
        }
    }
}
