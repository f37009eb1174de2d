using System;
using System.Windows;
using System.Windows.Controls;
using MiviZo.Model;

namespace MiviZo.View
{
    /// <summary>
    /// The start page: a new report, the "choose an existing file" entry and the recent report
    /// files. The window opens the editor through its events.
    /// </summary>
    public partial class MainPage : UserControl
    {
        public event RoutedEventHandler ChooseFile;
        public event RoutedEventHandler OpenReport;

        public MainPage()
        {
            InitializeComponent();
        }

        private void NewReport_Selected(object sender, RoutedEventArgs e)
        {
            DevicesTreeViewModel.devicesTreeViewModel.NewReport();
            OpenReport?.Invoke(sender, e);
            ClearSelection(lbNewReport);
        }

        private void ReportFile_Selected(object sender, RoutedEventArgs e)
        {
            var reportFile = (ReportFileName)((ListBoxItem)sender).DataContext;
            if (reportFile.isFile)
            {
                DevicesTreeViewModel.devicesTreeViewModel.LoadReport(reportFile.FileName);
                OpenReport?.Invoke(sender, e);
            }
            else
                ChooseFile?.Invoke(sender, e);
            ClearSelection(lbReportFiles);
        }

        /// <summary>
        /// The choice is cleared once it has been handled, so the same entry can be chosen again.
        /// </summary>
        private void ClearSelection(ListBox listBox)
        {
            Dispatcher.BeginInvoke(new Action(() => listBox.UnselectAll()));
        }
    }
}
