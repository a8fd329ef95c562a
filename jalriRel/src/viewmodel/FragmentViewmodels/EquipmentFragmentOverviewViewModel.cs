/*
 * Builds the job and fault charts and supplies the label texts for an equipment overview screen.
 * The constructor captures the equipment selected in DataStorage. The caller must then await
 * ResumeAsync before any chart exists. ResumeAsync first builds a job pie chart from
 * ListJobsController data, then a fault column chart from DataController data. The plot models,
 * the graph flag and the job total are bound properties that raise PropertyChanged when set.
 * Counts arrive as strings and are parsed while the charts are built, so badly formed values
 * surface as exceptions from ResumeAsync.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using jalriRel.controller.view;
using jalriRel.datamodel;
using jalriRel.dataproxy;
using OxyPlot;
using OxyPlot.Series;
using jalriRel.Dataproxy;
using jalriRel.Resources;
using OxyPlot.Axes;

namespace jalriRel.Viewmodel.FragmentViewmodels
{
    public class EquipmentFragmentOverviewViewModel : INotifyPropertyChanged
    {
        private readonly DataController _dataController;
        private readonly ListJobsController _jobController;
        /// <summary>
        /// Starting value for the running minimum in CreateFaultPlotModel, so the first count read
        /// replaces it whenever it is smaller.
        /// </summary>
        private const int BigValue = 99999999;

        private bool _displayGraph;
        private PlotModel _jobPlotModel;
        private PlotModel _faultPlotModel;
        private int _totalJobs;

        /// <summary>
        /// Captured once in the constructor and used by the job chart, while ResumeAsync's fault
        /// query reads DataStorage.Storage.SelectedEquipment again at call time.
        /// </summary>
        public GaltaZoEquipment SelectedEquipment { get; private set; }

        public EquipmentFragmentOverviewViewModel (ICredentialsHandler credentialsHandler)
        {
            if (credentialsHandler == null)
            {
                throw new ArgumentNullException(nameof(credentialsHandler));
            }

            // Both controllers are built from the same credentials handler.
            _dataController = new DataController(credentialsHandler);
            _jobController = new ListJobsController(credentialsHandler);

            SelectedEquipment = DataStorage.Storage.SelectedEquipment;
        }


        public async Task ResumeAsync()
        {
            // The job chart is built before the fault fetch, so an exception from the job fetch
            // stops ResumeAsync before any fault data is requested.
            JobPlotModel = await CreateJobPlotModel();
            var faultData = await _dataController.GetFaultsByGroupAsync(DataStorage.Storage.SelectedEquipment.Id);
            // A null or empty fault list only hides the graph and does not touch FaultPlotModel,
            // so a chart built on an earlier resume stays in the property.
            if (faultData == null || faultData.Count <= 0)
            {
                DisplayGraph = false;
            }
            else
            {
                DisplayGraph = true;
                FaultPlotModel = CreateFaultPlotModel(faultData);
            }
        }

        public string OrganisationString => AppResources.Organisation;
        public string TypeString => AppResources.Type;
        public string CurrentStateString => AppResources.CurrentState;
        public string InstallDateString => AppResources.InstallDate;
        public string AndonString => AppResources.Andon;
        public string StatusString => AppResources.Status;
        public string MessageString => AppResources.Message;
        public string FaultsString => AppResources.Faults;
        public string JobsString => AppResources.Jobs;
        public string TotalString => AppResources.Total;
        public string DocumentsString => AppResources.Documents;
        public string LogisticsString => AppResources.Logistics;
        public string NoActiveRequestsString => AppResources.NoActiveRequests;
        public string NoDataToDisplayString => AppResources.NoDataToDisplay;
        public string ResponseString => AppResources.Response;
        public string NoResponsesString => AppResources.NoResponsesYet;
        public string OeeString => AppResources.Oee;

        /// <summary>
        /// Raises PropertyChanged on every assignment, even when the value is unchanged.
        /// </summary>
        public bool DisplayGraph
        {
            get { return _displayGraph; }
            set
            {
                _displayGraph = value;
                OnPropertyChanged(nameof(DisplayGraph));
            }
        }

        public PlotModel JobPlotModel
        {
            get { return _jobPlotModel; }
            set
            {
                // A null assignment is ignored without notification, so once a model is set the
                // property can only be replaced, never cleared.
                if (value != null)
                {
                    _jobPlotModel = value;
                    OnPropertyChanged(nameof(JobPlotModel));
                }
            }
        }

        public PlotModel FaultPlotModel
        {
            get { return _faultPlotModel; }
            set
            {
                if (value != null)
                {
                    _faultPlotModel = value;
                    OnPropertyChanged(nameof(FaultPlotModel));
                }
            }
        }

        /// <summary>
        /// Builds one column per entry, using the key as the category label and the value as the
        /// height, then derives the left axis step from the spread of the values. Each value must
        /// parse as an int as well as a double, or int.Parse throws. ResumeAsync calls this only
        /// with a non-empty list.
        /// </summary>
        private PlotModel CreateFaultPlotModel(List<KeyValuePair<string, string>> faultData)
        {
            var model = new PlotModel();
            double maxVal = 0.0;
            double minVal = BigValue;
            var colItems = new List<ColumnItem>();
            var items = new List<string>();

            foreach (var t in faultData)
            {
                // The column height comes from double.Parse, but the min and max tracking below
                // uses int.Parse, so a value such as "2.5" throws at the first comparison.
                colItems.Add(new ColumnItem { Value = double.Parse(t.Value) });
                items.Add(t.Key);
                if (int.Parse(t.Value) > maxVal)
                {
                    maxVal = int.Parse(t.Value);
                }
                if (int.Parse(t.Value) < minVal)
                {
                    minVal = int.Parse(t.Value);
                }
            }

            // Splits the range into four intervals, e.g. counts 2, 5 and 14 give (14 - 2) / 4 = 3,
            // which the ceiling keeps as 3.
            var stepVal = (maxVal - minVal) / 4;
            // With all counts equal the spread is zero, so the maximum is divided instead, e.g.
            // all 6 gives 1.5, rounded up to 2.
            if (maxVal == minVal)
            {
                stepVal = maxVal / 4;
            }
            var finalStep = Math.Ceiling(stepVal);
            // All counts zero gives a step of 0, which is replaced by 1 so the axis still gets
            // ticks.
            if (finalStep == 0.0)
            {
                finalStep = 1.0;
            }
            // A maximum of exactly 1 overrides any earlier step, e.g. counts 0 and 1 give
            // ceiling(0.25) = 1, which becomes 0.5.
            if (maxVal == 1.0)
            {
                finalStep = 0.5;
            }

            var barSeries = new ColumnSeries
            {
                ItemsSource = colItems,
                LabelPlacement = LabelPlacement.Base,
                LabelFormatString = "{0}",
                FillColor = OxyColors.SkyBlue
            };

            // The top of the axis is one above the highest count, e.g. 15 for a maximum of 14,
            // leaving room above the tallest column.
            model.Axes.Add(new LinearAxis
            {
                Position = AxisPosition.Left,
                Key = "Count",
                Maximum = maxVal + 1.0,
                MajorStep = finalStep,
                MajorTickSize = 2.5,
                MajorGridlineStyle = LineStyle.Solid,
                MajorGridlineThickness = 1.0,
                MajorGridlineColor = OxyColors.LightGray,
                AxislineThickness = 1.0,
                AxislineColor = OxyColors.Transparent,
                TickStyle = TickStyle.None
            }); ;
            model.PlotAreaBackground = OxyColors.White;
            model.Series.Add(barSeries);

            // The labels are listed in the same order as colItems, so each key sits under its own
            // column.
            model.Axes.Add(new CategoryAxis { ItemsSource = items, Key = "Faults", Position = AxisPosition.Bottom });
            return model;
        }

        /// <summary>
        /// Adds one unlabelled slice per item, filled with the colour at the same index in
        /// data.Colors, so Colors needs at least as many entries as Items. Every value must parse
        /// as a double for its slice. The try covers only the int sum, so "3.5" still gets a slice
        /// but is left out of TotalJobs.
        /// </summary>
        private async Task<PlotModel> CreateJobPlotModel()
        {
            var data = await _jobController.GetJobsPieChartDataAsync(SelectedEquipment.Id);

            var model = new PlotModel();
            var series = new PieSeries
            {
                InsideLabelPosition = 0.0,
                InsideLabelFormat = null,
                OutsideLabelFormat = null
            };

            var i = 0;
            // Reset before the loop so a repeated ResumeAsync does not add to the previous total.
            // Subscribers see 0 and then each partial sum, since every set raises PropertyChanged.
            TotalJobs = 0;
            foreach (var kvp in data.Items)
            {
                series.Slices.Add(new PieSlice(kvp.Key, double.Parse(kvp.Value)));
                // i indexes the slice just added, which works because the slice list starts empty.
                series.Slices[i].Fill = OxyColor.Parse(data.Colors[i]);
                try
                {
                    TotalJobs = TotalJobs + int.Parse(kvp.Value);
                }
                catch (Exception)
                {
                    // if not parsable, skip it
                }
                i++;
            }
            model.Series.Add(series);
            model.Background = OxyColor.FromUInt32(0x0161C4FF);
            return model;
        }

        public int TotalJobs
        {
            get { return _totalJobs; }
            private set
            {
                _totalJobs = value;
                OnPropertyChanged(nameof(TotalJobs));
            }
        }


        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// All callers here pass nameof explicitly, so CallerMemberName is not relied on.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
