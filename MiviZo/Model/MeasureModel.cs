/*
 * Serializable record pairing an integer ID with a WPF Color, collected in ReportModel.Measures.
 */
using System;
using System.Windows.Media;

namespace MiviZo.Model
{
    [Serializable]
    public class MeasureModel
    {
        public int MeasureID { get; set; }
        public Color MeasureColor { get; set; }
    }
}
