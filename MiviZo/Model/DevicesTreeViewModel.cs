/*
 * Acts as the WPF view model behind the device tree, the report settings, the chart and the data
 * table. Devices and their measures are loaded from SNMPGuard into a two-level tree, and checked
 * nodes are mirrored into a ReportModel. That ReportModel holds the period, the display flags and
 * the chosen measures, and it is saved to or loaded from XML. Period selectors snap the start and
 * stop times through RoundDates. Chart data is gathered on a background task into a timestamp
 * dictionary and a DataTable; raising OpacityMask then makes its getter redraw the chart and
 * rebind the grid. A recent-report list is read from application settings in the constructor and
 * written back in the finalizer.
 */
using MiviZo.Model;
using SNMPGuard;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Printing;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Forms.DataVisualization.Charting;
using System.Windows.Media;
using System.Xml.Serialization;

namespace MiviZo.Model
{
    /// <summary>
    /// Most report-related properties pass straight through to the current ReportModel. Replacing
    /// that model (LoadReport, NewReport) is followed by UpdateReportProperties so bindings re-read
    /// every value.
    /// </summary>
    public class DevicesTreeViewModel : ViewModelBase
    {
        /// <summary>
        /// Backing field for the shared instance handed out by devicesTreeViewModel; it stays null
        /// until that property is first read.
        /// </summary>
        private static DevicesTreeViewModel _devicesViewModel;

        public static string PName = "MiviZo";


        private string prgName = DevicesTreeViewModel.PName;

        public string PrgName
        {
            get { return prgName; }
            set
            {
                if (prgName != value)
                {
                    prgName = value;
                    OnPropertyChanged("PrgName");
                }
            }
        }

        public TreeView devicesTreeView;

        public DataGrid dataGrid;

        public bool isLoaded;
        /// <summary>
        /// Created on first read of ReportModel, with this view model as its parent. LoadReport and
        /// NewReport replace it directly.
        /// </summary>
        private ReportModel _reportModel;

        public ReportModel ReportModel
        {
            get
            {
                return _reportModel ?? (_reportModel = new ReportModel(this));
            }
            set
            {
                _reportModel = value;
            }
        }
        /// <summary>
        /// Returns one shared instance, created on first access. SaveReport records file names
        /// through this instance rather than through this, so the recent list it updates is the
        /// shared one.
        /// </summary>
        public static DevicesTreeViewModel devicesTreeViewModel
        {
            get
            {
                return _devicesViewModel ?? (_devicesViewModel = new DevicesTreeViewModel());
            }
        }

        /// <summary>
        /// Six display labels for the report period choices. The bound selector index reaches
        /// ReportTypeSelector, which casts it directly to EReportTypes.
        /// </summary>
        public static string[] ReportTypes = {
            "Произвольный период",
            "За час",
             "За день",
             "За за месяц",
             "За квартал",
             "За год"
        };

        public ObservableCollection<DeviceViewModel> _devices;
        /// <summary>
        /// Set when the chart and grid must be rebuilt. The OpacityMask getter consumes it and
        /// clears it before doing the rebuild.
        /// </summary>
        private bool isNeedUpdateChart;
        /// <summary>
        /// True while LoadChartData is collecting data. IsLegendShow checks it so that it does not
        /// trigger a redraw in the middle of a load.
        /// </summary>
        private bool isChartLoading;

        public EReportTypes ReportType
        {
            get
            {
                return ReportModel.ReportType;
            }

            set
            {
                ReportModel.ReportType = value;
            }
        }
        public bool devicesTreeViewModelUpdateDisabled;

        /// <summary>
        /// Reads 0 until the device tree has loaded. Setting it changes the report type, raises
        /// change notices for every date-panel property that depends on the type, and then snaps
        /// the dates for the new type.
        /// </summary>
        public int ReportTypeSelector
        {
            get
            {
                if (!isLoaded)
                    return 0;
                return (int)ReportType;
            }

            set
            {
                ReportType = (EReportTypes)value;
                OnPropertyChanged("HeightDatePanel");
                OnPropertyChanged("HeightDatePartPanel");
                OnPropertyChanged("IsShowDatePartPanel");
                OnPropertyChanged("IsShowDatePanel");
                OnPropertyChanged("IsShowHour");
                OnPropertyChanged("IsShowDay");
                OnPropertyChanged("IsShowMonth");
                OnPropertyChanged("IsShowQuad");
                OnPropertyChanged("VisibleDatePanel");
                OnPropertyChanged("VisibleDatePartPanel");
                OnPropertyChanged("HourValue");
                OnPropertyChanged("DayValue");
                OnPropertyChanged("MonthValue");
                OnPropertyChanged("QuadValue");
                OnPropertyChanged("YearValue");
                OnPropertyChanged("StartDate");
                OnPropertyChanged("EndDate");
                OnPropertyChanged("ReportTypeSelector");
                // Runs after the notifications, so bound date views are told of the change before
                // the start and stop times are snapped.
                RoundDates();
            }
        }
        public bool IsReportChanged
        {
            get
            {
                return ReportModel.IsReportChanged;
            }
            set
            {
                if (ReportModel.IsReportChanged != value)
                {
                    ReportModel.IsReportChanged = value;
                    OnPropertyChanged("IsReportChanged");
                }
            }
        }

        public bool IsShowDatePanel
        {
            get { return ReportType == EReportTypes.free; }
        }

        public bool IsShowDatePartPanel
        {
            get { return !IsShowDatePanel; }
        }

        /// <summary>
        /// A height of NaN lets WPF size the panel automatically; 0 collapses it. The same applies
        /// to HeightDatePartPanel.
        /// </summary>
        public double HeightDatePanel
        {
            get { return IsShowDatePanel ? double.NaN : 0; }
        }

        public double HeightDatePartPanel
        {
            get { return IsShowDatePartPanel ? double.NaN : 0; }
        }

        public Visibility IsShowHour
        {
            get { return ReportType == EReportTypes.hour ? Visibility.Visible : Visibility.Collapsed; }
        }

        /// <summary>
        /// Visibility here depends on the ordering of EReportTypes: the day selector shows for
        /// every type not greater than day. IsShowMonth works the same way with month.
        /// </summary>
        public Visibility IsShowDay
        {
            get { return ReportType <= EReportTypes.day ? Visibility.Visible : Visibility.Collapsed; }
        }

        public Visibility IsShowMonth
        {
            get { return ReportType <= EReportTypes.month ? Visibility.Visible : Visibility.Collapsed; }
        }

        public Visibility IsShowQuad
        {
            get { return ReportType == EReportTypes.quad ? Visibility.Visible : Visibility.Collapsed; }
        }

        public Visibility VisibleDatePanel
        {
            get { return IsShowDatePanel ? Visibility.Visible : Visibility.Collapsed; }
        }

        public Visibility VisibleDatePartPanel
        {
            get { return IsShowDatePartPanel ? Visibility.Visible : Visibility.Collapsed; }
        }


        /// <summary>
        /// Snaps StartTime down to the start of the chosen unit and sets StopTime one unit later.
        /// For example, under hour, 14:37:12 becomes 14:00:00 with a stop at 15:00:00. Under quad,
        /// the start only moves to the first day of its current month; the quarter shift itself is
        /// done by the QuadValue setter. Any type without a case, such as free, leaves both times
        /// untouched.
        /// </summary>
        void RoundDates()
        {
            switch (ReportType)
            {
                case EReportTypes.hour:
                    ReportModel.StartTime = ReportModel.StartTime.Date.AddHours(ReportModel.StartTime.Hour);
                    ReportModel.StopTime = ReportModel.StartTime.AddHours(1);
                    break;
                case EReportTypes.day:
                    ReportModel.StartTime = ReportModel.StartTime.Date;
                    ReportModel.StopTime = ReportModel.StartTime.AddDays(1);
                    break;
                case EReportTypes.month:
                    ReportModel.StartTime = new DateTime(ReportModel.StartTime.Year, ReportModel.StartTime.Month, 1);
                    ReportModel.StopTime = ReportModel.StartTime.AddMonths(1);
                    break;
                case EReportTypes.quad:
                    ReportModel.StartTime = new DateTime(ReportModel.StartTime.Year, ReportModel.StartTime.Month, 1);
                    ReportModel.StopTime = ReportModel.StartTime.AddMonths(3);
                    break;
                case EReportTypes.year:
                    ReportModel.StartTime = new DateTime(ReportModel.StartTime.Year, 1, 1);
                    ReportModel.StopTime = ReportModel.StartTime.AddYears(1);
                    break;
            }
        }

        /// <summary>
        /// Negative values are ignored. Any other value moves StartTime to that hour of the same
        /// day before the dates are re-snapped.
        /// </summary>
        public int HourValue
        {
            get
            {
                return ReportModel.StartTime.Hour;
            }
            set
            {
                if (value >= 0)
                {
                    ReportModel.StartTime = ReportModel.StartTime.AddHours(value - ReportModel.StartTime.Hour);
                    RoundDates();
                }
            }
        }
        /// <summary>
        /// Zero-based day of the month. With StartTime on the 10th, the getter gives 9; setting 14
        /// adds 14 - 10 + 1 = 5 days, which lands on the 15th.
        /// </summary>
        public int DayValue
        {
            get
            {
                return ReportModel.StartTime.Day - 1;
            }
            set
            {
                if (value >= 0)
                {
                    ReportModel.StartTime = ReportModel.StartTime.AddDays(value - ReportModel.StartTime.Day + 1);
                    RoundDates();
                }
            }
        }
        /// <summary>
        /// Zero-based month: 0 means January. The setter adds value - Month + 1 months, so setting
        /// 0 from May adds -4 months and gives January.
        /// </summary>
        public int MonthValue
        {
            get
            {
                return ReportModel.StartTime.Month - 1;
            }
            set
            {
                if (value >= 0)
                {
                    ReportModel.StartTime = ReportModel.StartTime.AddMonths(value - ReportModel.StartTime.Month + 1);
                    RoundDates();
                }
            }
        }
        /// <summary>
        /// Zero-based quarter taken from the start month. From May with value 2, the setter adds
        /// 2*3 - 5 + 1 = 2 months, giving July, whose index (7 - 1) / 3 is 2; RoundDates then makes
        /// the span three months long.
        /// </summary>
        public int QuadValue
        {
            get
            {
                return (ReportModel.StartTime.Month - 1) / 3;
            }
            set
            {
                if (value >= 0)
                {
                    ReportModel.StartTime = ReportModel.StartTime.AddMonths((value) * 3 - ReportModel.StartTime.Month + 1);
                    RoundDates();
                }
            }
        }
        public int YearValue
        {
            get
            {
                return ReportModel.StartTime.Year;
            }
            set
            {
                if (value >= 0)
                {
                    ReportModel.StartTime = ReportModel.StartTime.AddYears(value - ReportModel.StartTime.Year);
                    RoundDates();
                }
            }
        }

        /// <summary>
        /// Writes bypass RoundDates, so a date set here stays exactly as given until a selector or
        /// the report type changes it.
        /// </summary>
        public DateTime StartDate
        {
            get { return ReportModel.StartTime; }
            set { ReportModel.StartTime = value; }
        }

        private ObservableCollection<ReportFileName> _reportSourceFileNames = new ObservableCollection<ReportFileName>();

        /// <summary>
        /// Builds a list entry for a real report file. Entries made here have isFile set to true,
        /// unlike the placeholder added in the constructor.
        /// </summary>
        private ReportFileName getReportSourceFileName(string filename)
        {
            return new ReportFileName()
            {
                FileName = filename,
                ImagePath = "pack://application:,,,/Images/i__dashboard.png",
                isFile = true
            };
        }

        /// <summary>
        /// Keeps a most-recent-first list just after the placeholder at index 0. A name already
        /// present (compared ignoring case) is moved to the top. Otherwise the last entry is
        /// dropped once Count exceeds 10. For example, 11 entries become 10 after the removal and
        /// 11 again after the insert.
        /// </summary>
        public void AddReportSourceFileName(string filename)
        {
            var isitInTheList = _reportSourceFileNames.FirstOrDefault(v => v.FileName.Equals(filename, StringComparison.CurrentCultureIgnoreCase));
            if (isitInTheList != null)
                _reportSourceFileNames.Remove(isitInTheList);
            else
            {
                if (_reportSourceFileNames.Count > 10)
                    _reportSourceFileNames.Remove(_reportSourceFileNames.Last());
            }
            // Inserting at 1 rather than 0 keeps the placeholder first, which the finalizer
            // depends on when it removes index 0.
            _reportSourceFileNames.Insert(1, getReportSourceFileName(filename));
        }

        public DateTime EndDate
        {
            get { return ReportModel.StopTime; }
            set { ReportModel.StopTime = value; }
        }

        #region Constructor and Destructor
        public DevicesTreeViewModel()
        {
            // The saved list in settings is the XML form of a List<string>, the same shape the
            // finalizer writes.
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(List<string>));
            // The placeholder must stay first: AddReportSourceFileName inserts after it and the
            // finalizer drops it before saving.
            _reportSourceFileNames.Add(new ReportFileName()
            {
                FileName = "Выбрать существующий файл",
                ImagePath = "pack://application:,,,/Images/i__open-folder-with-document.png",
                isFile = false
            });
            if (!String.IsNullOrWhiteSpace(MiviZo.Properties.Settings.Default.ReportList))
            {
                using (StringReader textReader = new StringReader(MiviZo.Properties.Settings.Default.ReportList))
                {
                    foreach (var item in ((List<string>)xmlSerializer.Deserialize(textReader)))
                    {
                        _reportSourceFileNames.Add(getReportSourceFileName(item));
                    }
                }
            }
            PrgName = DevicesTreeViewModel.PName;
        }
        /// <summary>
        /// Deletes the current temporary XPS report file, if there is one, and then stores the
        /// recent-file names in user settings.
        /// </summary>
        ~DevicesTreeViewModel()
        {
            if (!String.IsNullOrWhiteSpace(reportFileName) && File.Exists(reportFileName))
            {
                ReportDoc = null;
                xpsDoc.Close();
                xpsDoc = null;
                File.Delete(reportFileName);
            }
            var fileNames = _reportSourceFileNames.Select(v => v.FileName).ToList();
            // Index 0 is the placeholder entry, which is not a file name, so it is left out of the
            // saved list.
            fileNames.RemoveAt(0);
            XmlSerializer xmlSerializer = new XmlSerializer(fileNames.GetType());
            StringBuilder sw = new StringBuilder();
            using (StringWriter textWriter = new StringWriter(sw))
            {
                xmlSerializer.Serialize(textWriter, fileNames);
            }

            MiviZo.Properties.Settings.Default.ReportList = sw.ToString();
            MiviZo.Properties.Settings.Default.Save();
        }
        #endregion Constructor


        /// <summary>
        /// Plot data keyed by timestamp. Each list holds one nullable value per series, in the
        /// order they were appended, and null marks a missing sample.
        /// </summary>
        private Dictionary<DateTime, List<double?>> chartData = new Dictionary<DateTime, List<double?>>();

        /// <summary>
        /// Bound to the grid through its DefaultView. LoadChartData replaces it with a new table
        /// whose column 0 is the date and whose other columns hold one measure each.
        /// </summary>
        public DataTable table = new DataTable("TestTable");

        public ObservableCollection<DeviceViewModel> Devices
        {
            get { return _devices ?? (_devices = new ObservableCollection<DeviceViewModel>()); }
            set { _devices = value; }
        }

        /// <summary>
        /// Used as a redraw trigger: reading it while isNeedUpdateChart is set redraws the chart
        /// and rebinds the grid to the current table. It always returns a black brush.
        /// </summary>
        public System.Windows.Media.Brush OpacityMask
        {
            get
            {

                if (isNeedUpdateChart)
                {
                    isNeedUpdateChart = false;
                    UpdateChart();
                    // Clearing the selection and setting ItemsSource to null before rebinding
                    // makes the grid regenerate its columns for the new table.
                    dataGrid.SelectedIndex = -1;
                    dataGrid.ItemsSource = null;
                    dataGrid.ItemsSource = table.DefaultView;
                    // Headers are taken by index from the table captions, which assumes the
                    // generated columns follow the table's column order.
                    for (int i = 0; i < dataGrid.Columns.Count; i++)
                    {
                        var column = dataGrid.Columns[i];
                        column.Width = new DataGridLength(1, DataGridLengthUnitType.Star);
                        column.Header = table.Columns[i].Caption;
                    }
                    // Column 0 is the Date column, so its binding gets a date-time format.
                    if (dataGrid.Columns.Count > 0)
                        (((dataGrid.Columns[0] as DataGridTextColumn)).Binding as System.Windows.Data.Binding).StringFormat = "dd.MM.yyyy HH:mm:ss";
                }
                return System.Windows.Media.Brushes.Black;
            }
        }

        /// <summary>
        /// Runs on a worker task. It loads the SNMPGuard model, builds device nodes with their
        /// measures as child nodes, copies any checked nodes into ReportModel.Measures, and finally
        /// marks the view model as loaded.
        /// </summary>
        public async Task LoadDataInternal()
        {
            await System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                SNMPGuard.SGRModel.Model.LoadData();
                foreach (var dev in SNMPGuard.SGRModel.Model.Devices)
                {
                    DeviceViewModel devw = new DeviceViewModel(this)
                    {
                        Name = dev.Name,
                        ID = dev.ID,
                        IconID = dev.IconID,
                        IsMeasure = Visibility.Hidden
                    };
                    Devices.Add(devw);

                    // Device nodes carry IsMeasure Hidden and measure nodes carry Visible; that
                    // flag is how the tree tells the two levels apart.
                    devw.Devices = new System.Collections.ObjectModel.ObservableCollection<DeviceViewModel>();
                    foreach (var measure in dev.Measures)
                    {
                        DeviceViewModel measurew = new DeviceViewModel(this)
                        {
                            Name = measure.Name,
                            ID = measure.ID,
                            IconID = measure.IconID,
                            IsMeasure = Visibility.Visible
                        };
                        devw.Devices.Add(measurew);
                    }
                }
                SetupModelFromTree(Devices);
                OnPropertyChanged("Devices");
                isLoaded = true;
            });

        }
        /// <summary>
        /// Changing it also raises the grid visibility and row-height properties, because both are
        /// derived from this flag.
        /// </summary>
        public bool IsChartShow
        {
            get { return ReportModel.showChat; }
            set
            {
                if (ReportModel.showChat != value)
                {
                    ReportModel.showChat = value;
                    OnPropertyChanged("GridVisibility");
                    OnPropertyChanged("ChartGridRowDefinitionHeight");
                }
            }
        }

        public Visibility GridVisibility
        {
            get { return IsChartShow ? Visibility.Visible : Visibility.Hidden; }
        }

        /// <summary>
        /// Same pattern as IsChartShow, but for the table row.
        /// </summary>
        public bool IsTableShow
        {
            get { return ReportModel.showTable; }
            set
            {
                if (ReportModel.showTable != value)
                {
                    ReportModel.showTable = value;
                    OnPropertyChanged("TableVisibility");
                    OnPropertyChanged("TableGridRowDefinitionHeight");
                }
            }
        }
        public Visibility TableVisibility
        {
            get { return IsTableShow ? Visibility.Visible : Visibility.Hidden; }
        }
        /// <summary>
        /// A shown part takes a star share of the height; a hidden one gets 0 pixels. When both are
        /// shown, chart and table split the space evenly.
        /// </summary>
        public GridLength TableGridRowDefinitionHeight
        {
            get { return (IsTableShow ? new GridLength(1, GridUnitType.Star) : new GridLength(0, GridUnitType.Pixel)); }
        }
        public GridLength ChartGridRowDefinitionHeight
        {
            get { return (IsChartShow ? new GridLength(1, GridUnitType.Star) : new GridLength(0, GridUnitType.Pixel)); }
        }
        public bool IsLegendShow
        {
            get { return ReportModel.showLegend; }
            set
            {
                if (ReportModel.showLegend != value)
                {
                    ReportModel.showLegend = value;
                    // Legends are rebuilt by UpdateChart, reached through the OpacityMask getter.
                    // While chart data loads, the load's own rebuild at its end picks the flag up.
                    isNeedUpdateChart = true;
                    if (!isChartLoading)
                        OnPropertyChanged("OpacityMask");
                }
            }
        }

        /// <summary>
        /// Replaces Devices before loading, so a reload starts from an empty tree. Load errors are
        /// shown in a message box instead of being passed to the caller.
        /// </summary>
        public async void LoadData()
        {
            Devices = new ObservableCollection<DeviceViewModel>();
            try
            {
                await LoadDataInternal();
            }
            catch (Exception ex)
            {
                Xceed.Wpf.Toolkit.MessageBox.Show(ex.Message, "Ошибка загрузки устройств", MessageBoxButton.OK);
            }
        }

        public FixedDocumentSequence reportDoc;
        private System.Windows.Xps.Packaging.XpsDocument xpsDoc;
        private double _reportProgress;
        private bool _isReportProcessing;

        public FixedDocumentSequence ReportDoc
        {
            get
            {
                return reportDoc;
            }
            set
            {
                reportDoc = value;
                OnPropertyChanged("ReportDoc");

            }
        }
        private string reportFileName = "";


        /// <summary>
        /// Setting a new name first closes the open XPS package and deletes the previous file. It
        /// then opens the new file read-only and publishes its document sequence through ReportDoc.
        /// </summary>
        public string ReportFileName
        {
            get
            {
                return reportFileName;
            }
            set
            {
                if (!String.IsNullOrWhiteSpace(reportFileName) && File.Exists(reportFileName))
                {
                    // ReportDoc is cleared before the package is closed, so bound views drop the
                    // document before its source goes away.
                    ReportDoc = null;
                    xpsDoc.Close();
                    xpsDoc = null;
                    File.Delete(reportFileName);
                }
                reportFileName = value;
                xpsDoc = new System.Windows.Xps.Packaging.XpsDocument(reportFileName, FileAccess.Read);
                ReportDoc = xpsDoc.GetFixedDocumentSequence();
            }
        }

        public double ReportProgress
        {
            get
            {
                return _reportProgress;
            }

            set
            {
                _reportProgress = value;
                OnPropertyChanged("ReportProgress");
            }
        }

        public bool IsReportProcessing
        {
            get
            {
                return _isReportProcessing;
            }

            set
            {
                _isReportProcessing = value;
                OnPropertyChanged("IsReportProcessing");
                OnPropertyChanged("ReportProgressVisibility");
            }
        }
        public Visibility ReportProgressVisibility
        {
            get
            {
                return IsReportProcessing ? Visibility.Visible : Visibility.Hidden;
            }
        }

        public void NotifyPropertyChangedIsSelected()
        {
            if (devicesTreeView != null)
                devicesTreeView.Items.Refresh();
        }
        /// <summary>
        /// Created on first read as a view over the adapter's list of SNMP time periods.
        /// </summary>
        private CollectionView snmpTimePeriods;
        public CollectionView SnmpTimePeriods
        {
            get
            {
                if (snmpTimePeriods == null)
                    snmpTimePeriods = new CollectionView(SNMPGuard.SGAdapter.WSASnmpTimePeriod);
                return snmpTimePeriods;
            }
        }

        public long WSASnmpTimePeriod
        {
            get { return this.ReportModel.WSASnmpTimePeriod; }
            set
            {
                if ((this.ReportModel.WSASnmpTimePeriod != value))
                {
                    this.ReportModel.WSASnmpTimePeriod = value;
                    OnPropertyChanged("WSASnmpTimePeriod");
                }
            }
        }

        private ObservableCollection<string> _SelectedTexts = new ObservableCollection<string>() { "aaa", "bbb" };
        public ObservableCollection<string> MainDataTable
        {
            get { return _SelectedTexts; }
        }
        private System.Windows.Controls.Grid printPreview = new System.Windows.Controls.Grid();
        public FlowDocument ReportTitleDocument = new FlowDocument();
        public FlowDocument ReportHeaderDocument = new FlowDocument();
        public FlowDocument ReportFooterDocument = new FlowDocument();
        public FlowDocument ReportResumeDocument = new FlowDocument();

        private System.Windows.Forms.DataVisualization.Charting.Chart localchart;

        /// <summary>
        /// Does nothing until LoadChartData has stored a chart. Otherwise it clears every series
        /// and all legends, re-adds one legend per series when legends are shown, and then plots
        /// each timestamp's value i on series i.
        /// </summary>
        void UpdateChart()
        {
            if (localchart == null)
                return;
            localchart.Legends.Clear();
            for (int i = 0; i < localchart.Series.Count; i++)
            {
                localchart.Series[i].Points.Clear();
                if (IsLegendShow)
                    localchart.Legends.Add(localchart.Series[i].LegendText);
            }

            foreach (var item in chartData.Keys)
            {
                for (int i = 0; i < chartData[item].Count; i++)
                {
                    // The series index is the position in the timestamp's list, so series order
                    // must match the order of the measures passed to LoadChartData;
                    // FillChartMSChartAS builds both in the same loop.
                    localchart.Series[i].Points.AddXY(item, chartData[item][i]);
                }
            }
        }

        public string CurrentFileName;

        /// <summary>
        /// Builds a fresh table with a Date column plus one double column per measure, named by ID
        /// and captioned with the measure name. It then fills the table and chartData on a worker
        /// task and ends by raising OpacityMask to trigger the redraw.
        /// </summary>
        public async Task LoadChartData(System.Windows.Forms.DataVisualization.Charting.Chart chart, List<DeviceViewModel> measureIDs, DateTime startTime, DateTime endTime, EWSASnmpTimePeriod period)
        {
            localchart = chart;
            isChartLoading = true;
            chartData.Clear();
            table = new DataTable();
            table.Columns.Add("Date", typeof(DateTime));
            table.Columns[table.Columns.Count - 1].Caption = "Дата и время";
            foreach (var item in measureIDs)
            {
                table.Columns.Add(item.ID.ToString(), typeof(double)).Caption = item.Name;
            }
            await System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                DataRow dr = null;
                var rows = new Dictionary<DateTime, DataRow>();
                // Uses the report's chosen period if the adapter lists it. Otherwise it falls back
                // to the entry at index 9 of the adapter's list.
                var st = SNMPGuard.SGAdapter.WSASnmpTimePeriod.FirstOrDefault(v => v.ID == WSASnmpTimePeriod) ?? SNMPGuard.SGAdapter.WSASnmpTimePeriod[9];
                SNMPGuard.SGRModel.Model.FillMSChart(measureIDs.Select(v => v.ID).ToArray(), startTime, endTime, st.eWSASnmpTimePeriod, st.Interval,
                    (startNdx, count, x, y) =>
                    {
                        // Each timestamp gets one dictionary entry and one table row the first
                        // time it appears. Later calls for the same timestamp fill further columns
                        // of that row.
                        if (!chartData.ContainsKey(x))
                        {
                            chartData.Add(x, new List<double?>());
                            rows.Add(x, table.Rows.Add(x));
                        }
                        dr = rows[x];

                        // Table column startNdx + i + 1 holds measure startNdx + i because column
                        // 0 is the date.
                        for (int i = 0; i < count; i++)
                        {
                            // Values of 1.7e+307 or more are stored as missing: as null for the
                            // chart and as DBNull in the table. The chart list is filled by
                            // appending, whereas the table column comes from startNdx.
                            chartData[x].Add(y[i] < 1.7e+307 ? (double?)y[i] : null);
                            if (y[i] < 1.7e+307)
                                dr[startNdx + i + 1] = y[i];
                            else
                                dr.SetField(startNdx + i + 1, DBNull.Value);
                        }
                    }
                );
                isChartLoading = false;
                // The rebuild flag is set only after isChartLoading is cleared, so the redraw also
                // covers any legend change made during the load.
                isNeedUpdateChart = true;
                OnPropertyChanged("OpacityMask");
                isLoaded = true;
            });
        }


        /// <summary>
        /// Creates one FastLine series for each checked measure under each device, named by the
        /// measure ID and colored with the measure's color. It then loads minute data for the same
        /// measures in the same order.
        /// </summary>
        public async void FillChartMSChartAS(System.Windows.Forms.DataVisualization.Charting.Chart chart, DateTime startTime, DateTime endTime)
        {
            List<DeviceViewModel> tmp = new List<DeviceViewModel>();
            chart.Series.Clear();
            chart.Legends.Clear();
            foreach (DeviceViewModel g in Devices)
            {
                foreach (DeviceViewModel measures in g.Devices.Where(v => v.IsChecked))
                {
                    tmp.Add(measures);
                    var series = new System.Windows.Forms.DataVisualization.Charting.Series(measures.ID.ToString());
                    series.ChartType = System.Windows.Forms.DataVisualization.Charting.SeriesChartType.FastLine;
                    series.Color = System.Drawing.Color.FromArgb(measures.color.A, measures.color.R, measures.color.G, measures.color.B);
                    series.Points.Clear();
                    series.XValueMember = "Date";
                    series.XValueType = System.Windows.Forms.DataVisualization.Charting.ChartValueType.DateTime;
                    // Spans over 48 hours get date-only axis labels: a three-day span (72 hours)
                    // shows dd.MM.yyyy, while a 24-hour span also shows hours and minutes.
                    chart.ChartAreas.First().AxisX.LabelStyle.Format = (endTime - startTime).TotalHours > 48 ? "dd.MM.yyyy" : "dd.MM.yyyy HH:mm";
                    series.Label = g.Name + "[" + measures.Name + "]";
                    series.IsXValueIndexed = true;
                    series.EmptyPointStyle = new DataPointCustomProperties();
                    series.EmptyPointStyle.Color = series.LabelBackColor;
                    chart.Series.Add(series);
                    series.ToolTip = string.Format("Name '{0}' : X - {1} , Y - {2}", series.Label, "#VALX{F2}", "#VALY{F2}");
                    series.LegendText = g.Name + "[" + measures.Name + "]";
                }
            }
            try
            {
                await LoadChartData(chart, tmp, startTime, endTime, EWSASnmpTimePeriod.WSASnmpTimePeriod_minute);
            }
            catch (Exception ex)
            {
                // MainWindow waits for isLoaded before it draws the chart, so a failed load sets it too.
                isChartLoading = false;
                isLoaded = true;
                Xceed.Wpf.Toolkit.MessageBox.Show(ex.Message, "Ошибка загрузки данных", MessageBoxButton.OK);
            }
        }
        public System.Windows.Controls.Grid PrintPreview { get; set; }
        private int _tabControlIndex;

        /// <summary>
        /// Re-syncs the tree and every bound report property after the ReportModel has been
        /// replaced. Re-assigning ReportTypeSelector fires its date-panel notifications and snaps
        /// the dates for the loaded type.
        /// </summary>
        public void UpdateReportProperties()
        {
            SetupTree(Devices);
            OnPropertyChanged("Devices");
            OnPropertyChanged("IsTableShow");
            OnPropertyChanged("IsChartShow");
            OnPropertyChanged("IsLegendShow");
            OnPropertyChanged("WSASnmpTimePeriod");
            OnPropertyChanged("GridVisibility");
            OnPropertyChanged("TableVisibility");
            OnPropertyChanged("ChartGridRowDefinitionHeight");
            OnPropertyChanged("TableGridRowDefinitionHeight");
            this.ReportTypeSelector = (int)_reportModel.ReportType;
        }
        /// <summary>
        /// Missing or blank paths are ignored. The deserialized model is re-linked to this view
        /// model, the tree is synced to it, and IsReportChanged is cleared last, after all the
        /// property updates.
        /// </summary>
        public void LoadReport(string fileName)
        {
            if (!String.IsNullOrWhiteSpace(fileName) && File.Exists(fileName))
            {
                XmlSerializer xmlSerializer = new XmlSerializer(typeof(ReportModel));
                using (Stream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read))
                {
                    _reportModel = (ReportModel)(xmlSerializer.Deserialize(fs));
                    CurrentFileName = fileName;
                }
                _reportModel.parentModel = this;
                UpdateReportProperties();
                IsReportChanged = false;
            }
        }
        public void NewReport()
        {
            // Starts a blank model with no file name, so a later save has to be given a new path.
            _reportModel = new ReportModel(this);
            CurrentFileName = null;
            UpdateReportProperties();
        }
        /// <summary>
        /// Blank names are ignored. After writing the XML, the path moves to the top of the recent
        /// list.
        /// </summary>
        public void SaveReport(string fileName)
        {
            if (!String.IsNullOrWhiteSpace(fileName))
            {
                XmlSerializer xmlSerializer = new XmlSerializer(typeof(ReportModel));
                Stream fs = new FileStream(fileName, FileMode.Create);
                xmlSerializer.Serialize(fs, ReportModel);
                fs.Close();
                devicesTreeViewModel.AddReportSourceFileName(fileName);
            }
        }

        /// <summary>
        /// Unchecks each node and resets its color, then checks and recolors the nodes found in
        /// ReportModel.Measures. It returns true only when a node in this collection itself
        /// matches; a match deeper down just expands its parent. For example, a device with one
        /// saved measure gets expanded while the device itself stays unchecked.
        /// </summary>
        bool SetupTree(Collection<DeviceViewModel> devices)
        {
            bool res = false;
            if (devices != null)
            {
                foreach (var dv in devices)
                {
                    dv.IsChecked = false;
                    dv.color = DeviceViewModel.defaultMeasureColor;
                    dv.IsExpanded |= SetupTree(dv.Devices);
                    if (ReportModel.Measures.FirstOrDefault(v => v.MeasureID == dv.ID) != null)
                    {
                        dv.IsChecked = true;
                        res = true;
                        dv.color = ReportModel.Measures.FirstOrDefault(v => v.MeasureID == dv.ID).MeasureColor;
                    }
                }
            }
            return res;
        }

        /// <summary>
        /// Walks the tree depth-first and adds each checked node not already listed. Existing
        /// entries keep their stored color.
        /// </summary>
        void SetupModelFromTree(Collection<DeviceViewModel> devices)
        {
            if (devices != null)
            {
                foreach (var dv in devices)
                {
                    if (dv.IsChecked && !ReportModel.Measures.Exists(v => v.MeasureID == dv.ID))
                        ReportModel.Measures.Add(
                            new MiviZo.Model.MeasureModel() { MeasureID = dv.ID, MeasureColor = dv.color });

                    SetupModelFromTree(dv.Devices);
                }
            }
        }
        /// <summary>
        /// Stores the period and the creation time, then rebuilds the measure list from the current
        /// checkboxes. Clearing the list first means unchecked measures are dropped.
        /// </summary>
        public void UpdateReportData(DateTime startTime, DateTime stopTime, RichTextBox richTextEditTitle, RichTextBox richTextEditResume, RichTextBox richTextEditHeader, RichTextBox richTextEditFooter)
        {
            ReportModel.StartTime = startTime;
            ReportModel.StopTime = stopTime;
            ReportModel.CreateDate = DateTime.Now;
            ReportModel.Measures.Clear();
            SetupModelFromTree(Devices);
        }

        public int tabControlIndex
        {
            get { return _tabControlIndex; }
            set
            {
                if (_tabControlIndex != value)
                {
                    _tabControlIndex = value;
                    OnPropertyChanged("tabControlIndex");
                }
            }
        }

        public ObservableCollection<ReportFileName> ReportSourceFileNames
        {
            get
            {
                return _reportSourceFileNames;
            }

            set
            {
                _reportSourceFileNames = value;
            }
        }
    }
}
