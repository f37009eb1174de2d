/*
 * Sets up the year, quarter, month, day and hour pickers of a report parameter panel with today's
 * values. It keeps the day list matched to the chosen year and month. It moves the start and stop
 * times between two date pickers and the shared DevicesTreeViewModel instance: the ValueChanged
 * handlers write to it, and a visibility change reads back from it.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows;
using System.Globalization;
using System.CodeDom.Compiler;
using System.Runtime.CompilerServices;
using System.Windows.Markup;
using System.Windows.Threading;
using MiviZo.Model;

namespace MiviZo
{
    public partial class ReportParams : UserControl
    {
        /// <summary>
        /// Every ReportParams reads and writes the same static view model instance, which also
        /// becomes the DataContext once the control loads.
        /// </summary>
        public DevicesTreeViewModel DevicesViewModel => DevicesTreeViewModel.devicesTreeViewModel;

        public ReportParams()
        {
            InitializeComponent();

            // Twenty years starting ten years back: in year Y the list runs from Y-10 to Y+9, so
            // index 10 below selects Y.
            for (int i = 0; i < 20; i++)
                cbYear.Items.Add(i + DateTime.Now.AddYears(-10).Year);

            cbYear.SelectedIndex = 10;

            cbQuad.Items.Add("I квартал");
            cbQuad.Items.Add("II квартал");
            cbQuad.Items.Add("III квартал");
            cbQuad.Items.Add("IV квартал");
            // Integer division maps months to quarters, e.g. May gives (5-1)/3 = 1, the "II
            // квартал" entry.
            cbQuad.SelectedIndex = (DateTime.Now.Month - 1) / 3;

            for (int i = 1; i <= 12; i++)
            {
                cbMonth.Items.Add(CultureInfo.CurrentCulture.DateTimeFormat.GetAbbreviatedMonthName( i));
            }
            cbMonth.SelectedIndex = DateTime.Now.Month - 1;

            // Passing today's zero-based day forces today as the selection instead of keeping an
            // earlier one.
            setupDays(DateTime.Now.Day-1);

            // The loop is inclusive, so there are 25 entries from "00" to "24" and the selected
            // index equals the current hour.
            for (int i = 0; i <= 24; i++)
                cbHour.Items.Add(i.ToString("D2"));

            cbHour.SelectedIndex = DateTime.Now.Hour;
        }

        /// <summary>
        /// Rebuilds the day list for the chosen year and month. A val of 0 or more selects that
        /// index; otherwise the previous index is kept but clamped to the last day, so day 31
        /// followed by a switch to a 28-day February gives index 27, day 28. Nothing happens until
        /// both year and month have a selection.
        /// </summary>
        private void setupDays(int val = -1)
        {
            if (cbYear.SelectedIndex >= 0 && cbMonth.SelectedIndex >= 0)
            {
                var currDay = cbDay.SelectedIndex;
                cbDay.Items.Clear();
                // The year items were added as ints with no value path, so SelectedValue is the
                // year itself and casts straight to int.
                for (int i = 1; i <= DateTime.DaysInMonth((int)cbYear.SelectedValue, cbMonth.SelectedIndex + 1); i++)
                {
                    cbDay.Items.Add(i);
                }
                cbDay.SelectedIndex = (val >= 0) ? val : (currDay >= cbDay.Items.Count) ? cbDay.Items.Count - 1 : currDay;
                cbDay.SelectedValue = cbDay.SelectedIndex + 1;

            }
        }

        private void cbYear_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            setupDays(-1);
        }

        private void cbMonth_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            setupDays(-1);
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            this.DataContext = DevicesViewModel;
        }

        private void StartTime_ValueChanged(object sender, System.EventArgs e)
        {
            DevicesViewModel.StartDate = dtpStartTime.Value; 
        }
        private void EndTime_ValueChanged(object sender, System.EventArgs e)
        {
            DevicesViewModel.ReportModel.StopTime = dtpEndTime.Value;
        }

        /// <summary>
        /// Refreshes both pickers from the view model whenever the host's visibility changes, the
        /// reverse direction of the two ValueChanged handlers above.
        /// </summary>
        private void WindowsFormsHost_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            dtpStartTime.Value = DevicesViewModel.StartDate;
            dtpEndTime.Value = DevicesViewModel.ReportModel.StopTime;
        }
    }
}
