/*
 * Main WPF window that moves the user between tabs of tiMain and builds, saves and prints reports
 * held by the shared DevicesTreeViewModel instance. Opening or choosing a report enables and
 * selects the editor tab, and save buttons push editor content into the model before writing the
 * file. Entering the reporter tab fills the chart, renders it into the bmp field, and
 * LoadReportData creates the report file on a background STA thread, which posts the resulting
 * path back through the dispatcher. Printing later reads that path from ReportFileName. Only the
 * selected tab stays enabled and visible, so every navigation handler re-enables its target tab
 * before selecting it.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Printing;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Forms;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using System.Windows.Xps;
using System.Windows.Xps.Serialization;
using System.Windows.Xps.Packaging;
using MiviZo.Model;
using Button = System.Windows.Controls.Button;
using Image = System.Windows.Controls.Image;
using PrintDialog = System.Windows.Controls.PrintDialog;
using ToolBar = System.Windows.Controls.ToolBar;

namespace MiviZo {
    /// <summary>
    /// Логика взаимодействия для MainWindow.xaml
    /// </summary>
    public partial class MainWindow: Window {
        /// <summary>
        /// Returns the static shared instance, so bindings and this code-behind always work on the
        /// same view model object.
        /// </summary>
        public DevicesTreeViewModel DevicesViewModel { get { return DevicesTreeViewModel.devicesTreeViewModel; } }

        /// <summary>
        /// The window stays hidden while InitializeComponent runs and then opens minimized;
        /// view_ContentRendered restores it to Normal once content has rendered.
        /// </summary>
        public MainWindow() {
            Visibility = Visibility.Hidden;
            InitializeComponent();
            tiMain.SelectedIndex = 0;
            this.WindowState = WindowState.Minimized;
            Visibility = Visibility.Visible;
        }

        #region Управление отчетом

        /// <summary>
        /// Fills the chart for the view model's current StartDate to EndDate range; Button_Click,
        /// btnFill_Click and entry to the reporter tab all refill it through this method.
        /// </summary>
        private void fillChart() {
            DevicesViewModel.FillChartMSChartAS(reportDesigner.msChart, DevicesViewModel.StartDate, DevicesViewModel.EndDate);
        }
        private void Button_Click(object sender, RoutedEventArgs e) {
            fillChart();
        }

        /// <summary>
        /// Resets every column to Auto width on each source update so columns resize to the new
        /// data.
        /// </summary>
        private void tableGrid_SourceUpdated(object sender, DataTransferEventArgs e) {
            foreach(DataGridColumn row in( reportDesigner.tableGrid.Columns)) {
                row.Width = new DataGridLength(1, DataGridLengthUnitType.Auto);
            }
        }

        /// <summary>
        /// Sets the title for tabs 1 and 2, records tab history, rebuilds the chart image when the
        /// reporter tab is entered, then hides every tab except the selected one.
        /// </summary>
        private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            int no = tiMain.SelectedIndex;
            switch(no) {
                case 1:
                    DevicesTreeViewModel.devicesTreeViewModel.PrgName = DevicesTreeViewModel.PName + " [Редактор] - " + DevicesTreeViewModel.devicesTreeViewModel.CurrentFileName;
                    break;
                case 2:
                    DevicesTreeViewModel.devicesTreeViewModel.PrgName = DevicesTreeViewModel.PName + " [Печать] - " + DevicesTreeViewModel.devicesTreeViewModel.CurrentFileName;
                    break;
                default:
                    break;
            }
            // previousPageNo changes only when the index really moves, so buttonExit_Click returns
            // to the last different tab.
            if(currentPageNo != tiMain.SelectedIndex) {
                previousPageNo = currentPageNo;
            }
            currentPageNo = tiMain.SelectedIndex;
            if(e.AddedItems.Contains(tiReporter)) {
                DevicesTreeViewModel.devicesTreeViewModel.isLoaded = false;
                fillChart();
                // Pumps window messages until the chart fill sets isLoaded back to true; the chart
                // work needs the UI thread, so a plain wait here would block it.
                while(!DevicesTreeViewModel.devicesTreeViewModel.isLoaded) {
                    System.Windows.Forms.Application.DoEvents();
                }
                var bt = DevicesTreeViewModel.devicesTreeViewModel.OpacityMask;
                int hg = reportDesigner.msChart.Height;
                int wd = reportDesigner.msChart.Width;
                // The chart is enlarged to 1920x1080 only while it draws, so the bitmap holds a
                // full-size render; its on-screen size is restored right after.
                reportDesigner.msChart.Height = 1080;
                reportDesigner.msChart.Width = 1920;
                // The previous render is disposed before being replaced, so each visit to the
                // reporter tab frees the old GDI+ bitmap.
                bmp?.Dispose();
                bmp = new Bitmap(1920, 1080);
                reportDesigner.msChart.DrawToBitmap(bmp, new System.Drawing.Rectangle(0, 0, 1920,  1080));
                reportDesigner.msChart.Height = hg;
                reportDesigner.msChart.Width = wd;
                LoadReportData(DevicesTreeViewModel.devicesTreeViewModel, reportDesigner.richTextEditTitle.Document, reportDesigner.richTextEditResume.Document);
            }
            (tiMain.SelectedItem as TabItem).Visibility = System.Windows.Visibility.Visible;
            foreach(TabItem ti in tiMain.Items) {
                if(tiMain.SelectedItem != ti) {
                    ti.IsEnabled = false;
                    ti.Visibility = System.Windows.Visibility.Collapsed;
                }
            }
        }
        /// <summary>
        /// Latest chart render, written by TabControl_SelectionChanged and read by LoadReportData;
        /// it must be set before LoadReportData runs, because a null value makes LockBits throw.
        /// </summary>
        private Bitmap bmp;

        #endregion

        /// <summary>
        /// Index of the last tab shown before the current one; buttonExit_Click returns to it.
        /// </summary>
        private int previousPageNo;
        private int currentPageNo;
        /// <summary>
        /// Sets IsReportProcessing, shows the wait screen, turns the chart bitmap and a default
        /// print ticket into byte arrays, and hands them to a worker thread that calls
        /// ReportCreater.CreateReport.
        /// </summary>
        public void LoadReportData(DevicesTreeViewModel _devicesViewModel, FlowDocument docTitle, FlowDocument docResume) {
            DevicesTreeViewModel.devicesTreeViewModel.IsReportProcessing = true;
            // The ticket is saved to bytes here and rebuilt inside the worker, so the worker
            // thread uses its own PrintTicket instance.
            PrintTicket pt = new PrintTicket();
            byte[] dataPT;
            using(MemoryStream mem = new MemoryStream()) {
                pt.SaveTo(mem);
                dataPT = mem.ToArray();
            }
            // Width and height of the printable area, passed unchanged to
            // ReportCreater.CreateReport.
            double printableAreaWidth = 793;
            double printableAreaHeight = 1193;
            // Convert the bitmap to a memory stream.
            waitScreen.Visibility = Visibility.Visible;
            var bitmapdata = bmp.LockBits(new System.Drawing.Rectangle(new System.Drawing.Point(0, 0), bmp.Size),ImageLockMode.ReadOnly,System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            // GDI+ does not save a bitmap whose bits are locked, so they are unlocked first.
            bmp.UnlockBits(bitmapdata);
            // The bitmap is copied into a BMP byte array, so the worker does not depend on bmp,
            // which the next reporter visit disposes.
            byte[] data;
            using(var ms = new MemoryStream()) {
                bmp.Save(ms, ImageFormat.Bmp);
                data = ms.ToArray();
            }
            DevicesTreeViewModel.devicesTreeViewModel.ReportModel.CreateDescribes();
            // Results and errors are posted through the captured dispatcher, because view model
            // and control updates must run on the UI thread.
            Thread td = new Thread(new ThreadStart(()=>{
                var dispatcher = this.Dispatcher;
                try {
                    PrintTicket pt1=new PrintTicket(new MemoryStream(dataPT));
                    string path = ReportCreater.CreateReport(data, printableAreaWidth, printableAreaHeight, pt1, this.Dispatcher);
                    Thread.Sleep(1000);
                    // Publishing the path through the dispatcher applies ReportFileName on the UI
                    // thread.
                    dispatcher.BeginInvoke(new Action(()=> {
                        DevicesTreeViewModel.devicesTreeViewModel.ReportFileName = path;
                    }));
                } catch(Exception ex) {
                    // The wait screen hides itself only at progress 100, which a failed report never
                    // reaches.
                    dispatcher.BeginInvoke(new Action(()=> {
                        waitScreen.Visibility = Visibility.Collapsed;
                        Xceed.Wpf.Toolkit.MessageBox.Show(ex.Message, "Ошибка формирования отчета", MessageBoxButton.OK);
                    }));
                }
                // Runs after both the success and the failure branch, so IsReportProcessing is
                // cleared either way.
                dispatcher.BeginInvoke(new Action(()=> {
                    DevicesTreeViewModel.devicesTreeViewModel.IsReportProcessing = false;
                }));
            }));
            // STA is set before Start because WPF objects created on this thread need a
            // single-threaded apartment.
            td.SetApartmentState(System.Threading.ApartmentState.STA);
            td.Start();
        }

        /// <summary>
        /// Renders the enlarged chart into a WPF BitmapSource through a GDI HBITMAP and then
        /// restores the chart size.
        /// </summary>
        private void Print_Click(object sender, RoutedEventArgs e) {
            int hg = reportDesigner.msChart.Height;
            int wd = reportDesigner.msChart.Width;
            reportDesigner.msChart.Height = 1080;
            reportDesigner.msChart.Width = 1920;

            Bitmap bt = new Bitmap(1920, 1080);
            reportDesigner.msChart.DrawToBitmap(bt, new System.Drawing.Rectangle(0, 0, 1920, 1024));
            IntPtr hBitmap = bt.GetHbitmap();
            BitmapSource mySource = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, System.Windows.Int32Rect.Empty, System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
            // The handle made by GetHbitmap is a GDI object that garbage collection does not free,
            // so it is released explicitly once the BitmapSource copy exists.
            ReportCreater.DeleteObject(hBitmap);
            bt.Dispose();
            reportDesigner.msChart.Height = hg;
            reportDesigner.msChart.Width = wd;
        }
        /// <summary>
        /// The editor tab is disabled while another tab is shown, so it is enabled before being
        /// selected.
        /// </summary>
        private void mainPage_OpenReport(object sender, RoutedEventArgs e) {
            tiConstruct.IsEnabled = true;
            tiConstruct.IsSelected = true;
        }

        /// <summary>
        /// Loads the chosen .sgr report into the view model, then opens the editor tab; a cancelled
        /// dialog changes nothing.
        /// </summary>
        private void mainPage_ChooseFile(object sender, RoutedEventArgs e) {
            OpenFileDialog openFile = new OpenFileDialog();
            openFile.Filter = "SGR files(*.sgr)|*.sgr";
            if(openFile.ShowDialog() == System.Windows.Forms.DialogResult.OK) {
                DevicesTreeViewModel.devicesTreeViewModel.LoadReport(openFile.FileName);
                tiConstruct.IsEnabled = true;
                tiConstruct.IsSelected = true;
            }
        }
        /// <summary>
        /// Sets CurrentFileName and then calls btnSave_Click, which now finds a name and saves. If
        /// the dialog is cancelled, IsReportChanged stays true, and btnReturn_Click relies on that.
        /// </summary>
        private void btnSaveAs_Click(object sender, RoutedEventArgs e) {
            SaveFileDialog saveFile = new SaveFileDialog();
            saveFile.Filter = "SGR files(*.sgr)|*.sgr";
            if(saveFile.ShowDialog() == System.Windows.Forms.DialogResult.OK) {
                DevicesTreeViewModel.devicesTreeViewModel.CurrentFileName = saveFile.FileName;
                btnSave_Click(sender, e);
                DevicesViewModel.IsReportChanged = false;
            }
        }

        /// <summary>
        /// A blank file name sends the call to Save As. The two handlers stop calling each other
        /// because Save As sets a name before calling back.
        /// </summary>
        private void btnSave_Click(object sender, RoutedEventArgs e) {
            if(string.IsNullOrWhiteSpace(DevicesTreeViewModel.devicesTreeViewModel.CurrentFileName)) {
                btnSaveAs_Click(sender, e);
            } else {
                // Copies the date range and the four rich text editors into the model before
                // SaveReport writes the file.
                DevicesTreeViewModel.devicesTreeViewModel.UpdateReportData(DevicesViewModel.StartDate, DevicesViewModel.EndDate, reportDesigner.richTextEditTitle, reportDesigner.richTextEditResume, reportDesigner.richTextEditHeader, reportDesigner.richTextEditFooter);
                DevicesTreeViewModel.devicesTreeViewModel.SaveReport(DevicesTreeViewModel.devicesTreeViewModel.CurrentFileName);
                tiConstruct.IsSelected = true;
                DevicesViewModel.IsReportChanged = false;
            }
        }

        /// <summary>
        /// Hands the tree view and table grid to the view model; LoadData runs only after both
        /// controls are assigned.
        /// </summary>
        private void DeviceTreeView_Initialized(object sender, EventArgs e) {
            DevicesViewModel.devicesTreeView = DeviceTreeView;
            DevicesViewModel.dataGrid = reportDesigner.tableGrid;
            DevicesViewModel.LoadData();
        }
        private void btnFill_Click(object sender, RoutedEventArgs e) {
            fillChart();
        }

        /// <summary>
        /// Yes saves first, No discards the changes, and Cancel or closing the box stays on the
        /// current tab. Only then is tab 0 re-enabled and selected.
        /// </summary>
        private void btnReturn_Click(object sender, RoutedEventArgs e) {
            if(DevicesViewModel.IsReportChanged) { 
                MessageBoxResult result = Xceed.Wpf.Toolkit.MessageBox.Show("Сохранить изменения?", "Сохранить?", MessageBoxButton.YesNoCancel);
                if(result == MessageBoxResult.Yes) {
                    btnSave_Click(sender, e);
                    // Save As was cancelled: nothing was saved, so the editor stays.
                    if(DevicesViewModel.IsReportChanged) return;
                }
                else if(result == MessageBoxResult.No) {

                } else return;
            }
            (tiMain.Items[0] as TabItem).IsEnabled = true;
            tiMain.SelectedIndex = 0;
            
        }

        /// <summary>
        /// Re-enables the remembered tab first, because the selection handler disables every tab
        /// that is not selected.
        /// </summary>
        private void buttonExit_Click(object sender, RoutedEventArgs e) {
            (tiMain.Items[previousPageNo] as TabItem).IsEnabled = true;
            tiMain.SelectedIndex = previousPageNo;
        }

        /// <summary>
        /// Prints the report file at ReportFileName. XPS devices, or reports without a chart, get
        /// the whole file as one job; otherwise pages are sent one by one.
        /// </summary>
        private void buttonPrint_Click(object sender, RoutedEventArgs e) {
            PrintDialog printDlg = new PrintDialog();
            if(printDlg.ShowDialog() == true) {
                PrintQueue printQueue = printDlg.PrintQueue;
                if(printDlg.PrintQueue.IsXpsDevice == true || DevicesTreeViewModel.devicesTreeViewModel.IsChartShow == false) {
                    printQueue.AddJob("SNMPGuard Report", DevicesTreeViewModel.devicesTreeViewModel.ReportFileName, false);
                } 
                else {
                    using(XpsDocument xpsDoc = new XpsDocument(DevicesTreeViewModel.devicesTreeViewModel.ReportFileName, FileAccess.Read)) {
                        FixedDocument fDoc = xpsDoc.GetFixedDocumentSequence().References.First().GetDocument(false);

                        // Exactly two pages are printed, page 0 portrait and page 1 landscape. The
                        // document must hold at least two pages, or Pages[1] throws.
                        var maxPage = 2;
                        for(Int32 ii = 0; ii < maxPage; ii++) {
                            FixedPage fx = fDoc.Pages[ii].GetPageRoot(false);
                            // Each page is written to its own temporary XPS file, so every job can
                            // carry its own orientation.
                            string tempFile = System.IO.Path.GetTempFileName();
                            XpsDocument doc = new XpsDocument(tempFile, FileAccess.Write);
                            XpsDocumentWriter writer = XpsDocument.CreateXpsDocumentWriter(doc);
                            writer.Write(fx);
                            doc.Close();
                            printQueue.UserPrintTicket.PageOrientation = ii > 0 ? PageOrientation.Landscape : PageOrientation.Portrait; 
                            // The user ticket with the new orientation is merged with the queue
                            // default and checked by the queue before the job is added.
                            printDlg.PrintTicket = printDlg.PrintQueue.MergeAndValidatePrintTicket(printDlg.PrintQueue.DefaultPrintTicket, printQueue.UserPrintTicket).ValidatedPrintTicket;
                            printQueue.AddJob(string.Format("SNMPGuard Report Page #{0}", ii), tempFile, false);
                            File.Delete(tempFile);
                        }

                        xpsDoc.Close();
                    }
                }
            }
            // Marks the routed event handled so it does not bubble further.
            e.Handled=true;
        }

        /// <summary>
        /// Runs its body once, while buttonExit is still null, and only for a toolbar whose first
        /// item's name contains "PrintButton" in any letter case. It appends an exit button and
        /// replaces that first item with this window's print button, both matching its height.
        /// </summary>
        private void ToolBar_Loaded(object sender, RoutedEventArgs e) {
            if((buttonExit == null) && (sender as ToolBar).Items.Count>0 && ((sender as ToolBar).Items[0] as Button).Name.IndexOf("PrintButton",StringComparison.InvariantCultureIgnoreCase)>=0) { 
                buttonExit = new Button();
                Image im=new Image(); im.Source = new BitmapImage(new Uri(@"pack://application:,,,/Images/i__logout.png"));
                buttonExit.Content = im;
                buttonExit.Height = (((sender as ToolBar).Items[0] as Button)).Height;
                buttonExit.Click += new RoutedEventHandler(buttonExit_Click);
                (sender as ToolBar).Items.Add(buttonExit);
                buttonPrint = new Button();
                im = new Image(); im.Source = new BitmapImage(new Uri(@"pack://application:,,,/Images/i__print.png"));
                buttonPrint.Content = im;
                buttonPrint.Height = (((sender as ToolBar).Items[0] as Button)).Height;
                buttonPrint.Click += new RoutedEventHandler(buttonPrint_Click);
                (sender as ToolBar).Items[0] = buttonPrint;
            }
        }
        private Button buttonExit;
        private Button buttonPrint;

        /// <summary>
        /// Tab 2 is enabled before selection for the same reason as in buttonExit_Click.
        /// </summary>
        private void btnPrint_Click(object sender, RoutedEventArgs e) {
            (tiMain.Items[2] as TabItem).IsEnabled = true;
            tiMain.SelectedIndex = 2;
        }

        /// <summary>
        /// Hides the wait screen only when progress reaches exactly 100; the failure path in
        /// LoadReportData hides it itself.
        /// </summary>
        private void progressReport_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e) {
            if(e.NewValue == 100.0) {
                waitScreen.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Restores the window from the minimized state set in the constructor once its content has
        /// rendered.
        /// </summary>
        private void view_ContentRendered(object sender, EventArgs e) {
            WindowState = WindowState.Normal;
        }
    }
}
