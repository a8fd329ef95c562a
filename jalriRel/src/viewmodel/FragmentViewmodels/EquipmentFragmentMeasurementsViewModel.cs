/*
 * Backs the measurements view of the selected equipment. It loads the equipment's active
 * measurements and gives each one its type description, a paged list of values, a latest value and
 * a plotted graph. ResumeAsync runs these loads in order and can be stopped between steps by
 * Pause. The paging methods and RefreshButtonClickAsync reload Values for one measurement id, and
 * UpdateMeasurementGraphData redraws graphs for a date range. Every load dereferences
 * DataStorage.Storage.SelectedEquipment, so it must be set first.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using jalriRel.controller.view;
using jalriRel.Datamodel;
using jalriRel.datamodel;
using jalriRel.dataproxy;
using jalriRel.Dataproxy;
using jalriRel.Resources;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;

namespace jalriRel.Viewmodel.FragmentViewmodels
{
    public class EquipmentFragmentMeasurementsViewModel : INotifyPropertyChanged
    {
        public string NoMeasurementsFoundString => AppResources.NoDataToDisplay;

        /// <summary>
        /// Page size, sent to the controller as a string on every page request.
        /// </summary>
        public const int ItemsPerPage = 5;
        /// <summary>
        /// Fraction of the data range added below the minimum and above the maximum of each value
        /// axis.
        /// </summary>
        private const double GraphPaddingModifier = 0.1;

        public string NextPageString
        {
            get { return AppResources.NextPage; }
        }

        public string PreviousPageString
        {
            get { return AppResources.PreviousPage; }
        }

        public string ValueString
        {
            get { return AppResources.Value; }
        }

        public string TimeString
        {
            get { return AppResources.Time; }
        }

        public string CreatedByString
        {
            get { return AppResources.CreatedBy; }
        }

        public List<GaltaZoMeasurement> Measurements
        {
            get { return _measurements; }
            set
            {
                if (value != _measurements)
                {
                    _measurements = value;
                    OnPropertyChanged("Measurements");
                }
            }
        }

        /// <summary>
        /// The paging methods write _page directly, so only assignments through this setter raise
        /// PropertyChanged. Unlike the other setters, it raises even when the value is unchanged.
        /// </summary>
        public int Page
        {
            get { return _page; }
            set
            {
                _page = value;
                OnPropertyChanged(nameof(Page));
            }
        }

        /// <summary>
        /// Computed on each read from Measurements, and null while Measurements is null. No change
        /// notification is raised for it.
        /// </summary>
        public List<string> MeasurementStrings => Measurements?.Select(x => x.TypeName).ToList();

        public List<GaltaZoMeasurementValue> Values
        {
            get { return _values; }
            set
            {
                if (value != _values)
                {
                    _values = value;
                    OnPropertyChanged("Values");
                }
            }
        }

        public GaltaZoMeasurement SelectedMeasurement
        {
            get { return _selectedMeasurement; }
            set
            {
                if (value != _selectedMeasurement)
                {
                    _selectedMeasurement = value;
                    OnPropertyChanged("SelectedMeasurement");
                }
            }
        }

        private readonly DataController _controller;
        /// <summary>
        /// Pause replaces this source after cancelling it, so each ResumeAsync captures the token
        /// that is current when it starts.
        /// </summary>
        private CancellationTokenSource _cts;
        private List<GaltaZoMeasurement> _measurements;
        private int _page = 1;
        private List<GaltaZoMeasurementValue> _values;
        private GaltaZoMeasurement _selectedMeasurement;

        public EquipmentFragmentMeasurementsViewModel(ICredentialsHandler credentialsHandler)
        {
            _controller = new DataController(credentialsHandler);
            Values = new List<GaltaZoMeasurementValue>();
            Measurements = new List<GaltaZoMeasurement>();
            _cts = new CancellationTokenSource();
        }

        public async Task ResumeAsync()
        {
            // The token is not passed to the controller calls, so a Pause takes effect only at the
            // checks between steps. The resulting exception is swallowed by the catch below.
            var ct = _cts.Token;

            try
            {
                Measurements = await _controller.GetActiveMeasurementsAsync(DataStorage.Storage.SelectedEquipment.Id, "7");
                ct.ThrowIfCancellationRequested();

                // With no list returned, types, values and graphs are skipped, and the previous
                // Values stay as they are.
                if (Measurements == null)
                {
                    return;
                }
                // SetMeasurementTypesAndDescriptions reads DataStorage.Storage.MeasurementTypes,
                // so descriptions are requested first when that list is null.
                if (DataStorage.Storage.MeasurementTypes == null)
                {
                    await _controller.GetMeasurementDescriptions();
                }

                ct.ThrowIfCancellationRequested();
                SetMeasurementTypesAndDescriptions();

                if (Measurements.Count > 0)
                {
                    // Fills Values with the first page of the first measurement without changing
                    // SelectedMeasurement. An empty list skips both value loads.
                    await LoadMeasurementValuesAsync(Measurements[0]?.TypeId);
                    ct.ThrowIfCancellationRequested();
                    await LoadLatestMeasurementValuesAsync(Measurements);
                }

                ct.ThrowIfCancellationRequested();

                // Graphs are requested after the latest values are loaded because each value's
                // Time is passed to the request. A null LatestValueData passes null.
                foreach (var item in Measurements)
                {
                    try
                    {
                        item.GraphData =
                            await _controller.GetInitialMeasurementGraphDataAsync(
                                DataStorage.Storage.SelectedEquipment?.Id, item.TypeId,
                                item.LatestValueData?.Time);

                        item.GraphPlotModel = CreatePlotModel(item);
                    }
                    catch (Exception)
                    {
                        item.GraphPlotModel = new PlotModel();
                    }

                    ct.ThrowIfCancellationRequested();
                }
            }
            catch (OperationCanceledException)
            {
            }
        }

        public void Pause()
        {
            _cts.Cancel();
            _cts = new CancellationTokenSource();
        }

        /// <summary>
        /// This method has no cancellation and no catch, so controller errors reach the caller.
        /// Every measurement with a matching TypeId gets the new data and a rebuilt plot.
        /// </summary>
        public async Task UpdateMeasurementGraphData(string measurementId, DateTime startDateTime, DateTime endDateTime)
        {
            var data =
                await
                    _controller.GetMeasurementGraphDataBetweenDates(DataStorage.Storage.SelectedEquipment.Id,
                        measurementId, startDateTime, endDateTime);

            foreach (var item in Measurements)
            {
                if (item.TypeId == measurementId)
                {
                    item.GraphData = data;
                    item.GraphPlotModel = CreatePlotModel(item);
                }
            }
        }

        private void SetMeasurementTypesAndDescriptions()
        {
            foreach (var item in Measurements)
            {
                // Only the first type whose TypesId matches is used. A measurement with no match
                // keeps its previous TypeData, and a null TypeData makes CreatePlotModel return an
                // empty plot.
                foreach (var data in DataStorage.Storage.MeasurementTypes.Where(measurementType => measurementType.TypesId == item.TypeId))
                {
                    item.TypeData = data;
                    break;
                }
            }
        }

        private PlotModel CreatePlotModel(GaltaZoMeasurement measurement)
        {
            // Any exception, such as Max on an empty DataPoints list or a null GraphData, yields
            // an empty PlotModel.
            try
            {
                var max = measurement.GraphData.DataPoints.Max(x => x.Y);
                var min = measurement.GraphData.DataPoints.Min(x => x.Y);
                double dif = max - min;

                // Example: values from 20 to 30 give dif 10, so the axis runs from 19 to 31 with a
                // step of (31 - 19) / 4 = 3. The labels show two decimals because dif is at most
                // 10.
                min = min - (dif*GraphPaddingModifier);
                max = max + (dif*GraphPaddingModifier);

                // When all values are zero, min and max are both 0. Setting max to 1 gives the
                // axis a range and a step of 0.25.
                if (max == 0 && min == 0)
                    max = 1;

                var stepSize = Math.Abs((max - min)/4);

                // Reached when all values are equal and nonzero. For example, all 5 leaves min and
                // max at 5, so the step becomes 5.
                if (stepSize == 0)
                {
                    stepSize = max;
                }

                // Labels drop decimals when the data range exceeds 10.
                string stringFormat = "##";
                if (dif <= 10)
                    stringFormat = "##.##";
                var plotModel = new PlotModel {Title = measurement.TypeName};
                plotModel.Axes.Add(
                    new DateTimeAxis
                    {
                        StringFormat = "HH:mm",
                        Position = AxisPosition.Bottom,
                        AxislineThickness = 1,
                        AxislineColor = OxyColors.Transparent,
                        IsZoomEnabled = false,
                        IsPanEnabled = false
                    });
                // Zoom and pan are off on both axes, so the computed range and step stay fixed.
                plotModel.Axes.Add(
                    new LinearAxis
                    {
                        Position = AxisPosition.Left,
                        Title = measurement.TypeData.UnitName,
                        MajorTickSize = 2.5,
                        MajorGridlineStyle = LineStyle.Solid,
                        MajorGridlineThickness = 1,
                        MajorGridlineColor = OxyColors.LightGray,
                        AxislineThickness = 1,
                        AxislineColor = OxyColors.Transparent,
                        MajorStep = stepSize,
                        Minimum = min,
                        Maximum = max,
                        IsZoomEnabled = false,
                        IsPanEnabled = false,
                        StringFormat = stringFormat,
                        TickStyle = TickStyle.None
                    });
                plotModel.LegendBorderThickness = 0;
                plotModel.PlotAreaBorderThickness = new OxyThickness(0);
                plotModel.PlotAreaBorderColor = OxyColors.Transparent;
                plotModel.IsLegendVisible = true;

                var lineSerie = new LineSeries
                {
                    MarkerType = MarkerType.Circle,
                    MarkerSize = 0,
                    MarkerStroke = OxyColors.White,
                    StrokeThickness = 1,
                    Color = OxyColors.Teal,
                    InterpolationAlgorithm = InterpolationAlgorithms.CatmullRomSpline
                };

                foreach (var item in measurement.GraphData.DataPoints)
                {
                    lineSerie.Points.Add(item);
                }
                plotModel.Series.Add(lineSerie);

                return plotModel;
            }
            catch (Exception)
            {
                return new PlotModel();
            }
        }

        /// <summary>
        /// Passes a null id when no measurement is selected. The counter is reset after the load
        /// completes, and no PropertyChanged is raised.
        /// </summary>
        public async Task RefreshButtonClickAsync()
        {
            await LoadMeasurementValuesAsync(SelectedMeasurement?.TypeId);
            _page = 1;
        }

        /// <summary>
        /// Requests page 1 with page size 1 for each measurement and keeps that single value.
        /// LatestValueData is left unchanged when nothing comes back.
        /// </summary>
        private async Task LoadLatestMeasurementValuesAsync(List<GaltaZoMeasurement> measurements)
        {
            foreach (var item in measurements)
            {
                var values =
                    await _controller.GetMeasurementValuesAsync(DataStorage.Storage.SelectedEquipment.Id, item.TypeId,
                        "1", "1");

                if (values.Count > 0)
                {
                    item.LatestValueData = values[0];
                }
            }
        }

        private async Task LoadMeasurementValuesAsync(string measurementId)
        {
            Values = await
                _controller.GetMeasurementValuesAsync(DataStorage.Storage.SelectedEquipment.Id, measurementId, "1",
                    ItemsPerPage.ToString());
        }

        public async Task LoadFirstPageAsync(string measurementId)
        {
            _page = 1;
            Values = await
                _controller.GetMeasurementValuesAsync(DataStorage.Storage.SelectedEquipment.Id, measurementId,
                    _page.ToString(), ItemsPerPage.ToString());
        }

        public async Task LoadNextPageAsync(string measurementId)
        {
            // No upper bound is checked, so the counter grows with every call.
            _page++;
            Values = await
                _controller.GetMeasurementValuesAsync(DataStorage.Storage.SelectedEquipment.Id, measurementId,
                    _page.ToString(), ItemsPerPage.ToString());
        }

        public async Task LoadPreviousPageAsync(string measurementId)
        {
            // Page 1 is the lowest page, so the call returns without a request.
            if (_page == 1)
            {
                return;
            }

            _page--;
            Values = await
                _controller.GetMeasurementValuesAsync(DataStorage.Storage.SelectedEquipment.Id, measurementId,
                    _page.ToString(), ItemsPerPage.ToString());
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName supplies the calling property's name when no name is passed.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
