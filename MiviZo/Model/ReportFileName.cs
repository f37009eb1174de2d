/*
 * Models one row of a report file list, either a file or a header, and exposes a background brush
 * and date-panel visibility for binding. Changing IsSelected raises change notifications for
 * BackGround, GetDatePanelVisibility and Self, since those getters derive from it.
 */
using System.Windows.Media;
using System.Windows;

namespace MiviZo.Model
{
   public class ReportFileName :ViewModelBase
    {
        private static Brush fileBackgroundBrush = new SolidColorBrush(Color.FromRgb(255,255,255));
        private static Brush headerBackgroundBrush = new SolidColorBrush(Color.FromRgb(200,200,200));
        private static Brush selectedFileBackgroundBrush = new SolidColorBrush (Color.FromRgb(200,255,255));

        public string FileName { get; set; }
        public string ImagePath { get; set; }
        /// <summary>
        /// Selection wins over kind: a selected header also gets the selected brush.
        /// </summary>
        public Brush BackGround => IsSelected ? selectedFileBackgroundBrush :   ( isFile? fileBackgroundBrush: headerBackgroundBrush);
        public bool isFile { get; set; }
        private bool isSelected;
        public bool IsSelected
        {
            get => isSelected;
            set
            {
                if (isSelected != value)
                {
                    isSelected = value;
                    OnPropertyChanged("BackGround");
                    OnPropertyChanged("GetDatePanelVisibility");
                    // Raising Self lets bindings to the whole row re-evaluate.
                    OnPropertyChanged("Self");
                }
            }
        }

        public Visibility GetDatePanelVisibility => IsSelected ? Visibility.Visible : Visibility.Collapsed;

        public ReportFileName Self => this;
    }
}
