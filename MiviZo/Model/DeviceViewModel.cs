/*
 * Represents one node of a checkable device tree whose children sit in Devices. Changing IsChecked
 * pushes the same value down through every descendant. A flag shared on the owning
 * DevicesTreeViewModel suppresses updates during that cascade, so only the outermost change clears
 * it and sends one selection notification. Each real change also marks the report model as
 * changed.
 */
using System;
using System.Windows.Media;
using System.Windows;
using System.Collections.ObjectModel;
using System.Timers;
using Xceed.Wpf.Toolkit;

namespace MiviZo.Model
{
    public class   DeviceViewModel : ViewModelBase
    {

        private bool isChecked;
        public  static Color defaultMeasureColor = Colors.Black;
        /// <summary>
        /// Every node starts with the shared default color, black unless defaultMeasureColor is
        /// reassigned first.
        /// </summary>
        public        Color _color               = defaultMeasureColor;
        
        
        

        private DevicesTreeViewModel devicesTreeViewModel;
        public DeviceViewModel(DevicesTreeViewModel _devicesTreeViewModel)
        {
            devicesTreeViewModel = _devicesTreeViewModel;
        }

    
    
        #region //Public PROPERTIES
        public String Name        { get; set; }
        public Int32  ID          { get; set; }
        public Int32  IconID      { get; set; }
        public ObservableCollection<DeviceViewModel> Devices     { get; set; }
        public Color  color       { get => _color; set => _color = value; }
        public Visibility IsMeasure   {get; set; }
        /// <summary>
        /// Builds a new brush from color on each read.
        /// </summary>
        public Brush Foreground => new SolidColorBrush(color);

    
        public bool IsExpanded { get; set; }
        public  bool IsChecked
        {
            get => isChecked;
            set
            {
                if (isChecked != value)
                {
                    // b records whether a cascade was already running; only the call that found
                    // the flag clear will clear it and notify.
                    Boolean b = devicesTreeViewModel.devicesTreeViewModelUpdateDisabled;
                    if (!devicesTreeViewModel.devicesTreeViewModelUpdateDisabled)devicesTreeViewModel.devicesTreeViewModelUpdateDisabled = true;
                    
                    isChecked = value;
                    if (Devices != null)
                    {
                        foreach (DeviceViewModel device in Devices)
                        {
                            // Recursion stops at children already holding value, since their
                            // setter skips equal values.
                            device.IsChecked = value;
                        }
                    }
                    if (!b)
                    {
                        devicesTreeViewModel.devicesTreeViewModelUpdateDisabled = false;
                        devicesTreeViewModel.NotifyPropertyChangedIsSelected();
                        
                    }
                    devicesTreeViewModel.ReportModel.IsReportChanged = true;
                }
            }
        }
        public String FolderIcon => "pack://application:,,,/Images/" + IconID.ToString() + "b.bmp";
      

#endregion //Public PROPERTIES

    }
}//namespace
