/*
 * Holds a report's settings and four rich-text sections (title, resume, header, footer), each
 * stored as XAML-serialized FlowDocument bytes, and moves them between those bytes and WPF rich
 * text boxes. Content comes in through the Set...Content(FlowDocument) methods, which serialize
 * with XamlWriter. It goes back out either through the GetFlowDoc-based getters or through
 * SetRichTextBoxContent, which parses with XamlReader and then passes the loaded blocks and the
 * describes array to RichTextBoxConversions.internalConvertFromRunToTextBox. The display toggles,
 * the period, the report type and every content setter feed IsReportChanged, which notifies
 * parentModel when the flag flips. Members marked XmlIgnore are left out of XML serialization, so
 * the period dates, page counters, describes and the parent link are not persisted.
 */
using System;
using System.Collections.Generic;
using System.Windows.Documents;
using System.Windows.Markup;
using System.IO;
using System.Xml.Serialization;
using MiviZo;



namespace MiviZo.Model
{
    [Serializable()]
    public class ReportModel
    {
        #region properties

        /// <summary>
        /// Read by the PageNo and PageCount describe lambdas each time those lambdas run, not when
        /// CreateDescribes builds them.
        /// </summary>
        [XmlIgnore]
        public int PageNo = 0;
        [XmlIgnore]
        public int PageCount = 0;
        /// <summary>
        /// Defaults are table off, showChat and showLegend on; the constructor assigns these same
        /// values, so its assignments raise no change flag.
        /// </summary>
        private bool _showTable = false;
        private bool _showChat = true;
        private bool _showLegend = true;

        /// <summary>
        /// Assigned only by the DevicesTreeViewModel constructor; while it is null, IsReportChanged
        /// still records changes but notifies no one.
        /// </summary>
        [XmlIgnore]
        public DevicesTreeViewModel parentModel;

        public string Describe { get; set; }

        public string Version { get; set; }

        /// <summary> Период отчета: начало </summary>
        [XmlIgnore]
        public DateTime StartTime { get; set; }
        /// <summary> Период отчета: конец </summary>
        [XmlIgnore]
        public DateTime StopTime { get; set; }
        /// <summary> Дата создания </summary>
        [XmlIgnore]
        public DateTime CreateDate { get; set; }
        /// <summary> Период отчета - интервал наблюдений </summary>
        [XmlIgnore]
        private long _wsaSnmpTimePeriod = 60 * 60;


        /// <summary>
        /// Each content property holds a FlowDocument serialized to XAML bytes, the form
        /// GetRichTextBoxContent produces; XmlSerializer writes byte arrays as base64 text.
        /// </summary>
        public byte[] TitleContent { get; set; }

        public byte[] ResumeContent { get; set; }

        public byte[] HeaderContent { get; set; }

        public byte[] FooterContent { get; set; }

        public bool showTable
        {
            get { return _showTable; }
            set
            {
                // Comparing first means re-assigning the current value does not mark the report
                // changed.
                if (_showTable != value)
                {
                    _showTable = value;
                    IsReportChanged = true;
                }
            }
        }
        public bool showChat
        {
            get { return _showChat; }
            set
            {
                if (_showChat != value)
                {
                    _showChat = value;
                    IsReportChanged = true;
                }
            }
        }
        public bool showLegend
        {
            get { return _showLegend; }
            set {
                if (_showLegend != value)
                {
                    _showLegend = value;
                    IsReportChanged = true;
                }
            }
        }

        /// <summary>
        /// Unlike the toggles, this setter flags the report changed even when the value is
        /// unchanged; IsReportChanged itself suppresses repeated notifications.
        /// </summary>
        public long WSASnmpTimePeriod
        {
            get { return _wsaSnmpTimePeriod; }
            set
            {
                _wsaSnmpTimePeriod = value;
                IsReportChanged = true;
            }
        }

        /// <summary>
        /// Starts empty so SetRichTextBoxContent can run before CreateDescribes, which replaces the
        /// whole array.
        /// </summary>
        [XmlIgnore]
        public ReportDescribe[] describes = new ReportDescribe[0];
        /// <summary>
        /// The backing field is public but excluded from XML, so the list is serialized once,
        /// through Measures.
        /// </summary>
        [XmlIgnore]
        public List<MeasureModel> _measures;
        public List<MeasureModel> Measures
        {
            get
            {
                // Created lazily so the getter never returns null, even after the setter assigns
                // null.
                _measures = _measures ?? new List<MeasureModel>();
                return _measures;
            }
            set { _measures = value; }
        }

        /// <summary>
        /// Set directly by the constructor, which bypasses the setter and so raises no change flag.
        /// </summary>
        EReportTypes reportType;
        public EReportTypes ReportType
        {
            get { return reportType; }
            set
            {
                reportType = value;
                IsReportChanged = true;
            }
        }


        #endregion

        #region Constructors

        public ReportModel()
        {
            // The default period spans the day before construction; DateTime.Now is read twice, so
            // the two ends can differ by a few ticks beyond one day.
            StartTime = DateTime.Now.AddDays(-1);
            StopTime = DateTime.Now;
            // Assigned through the properties, but because these equal the field defaults,
            // IsReportChanged stays false.
            showTable = false;
            showChat = true;
            showLegend = true;
            // 60 * 60 = 3600, written to the field rather than through WSASnmpTimePeriod, whose
            // setter would flag a change.
            this._wsaSnmpTimePeriod = 60 * 60;
            this.reportType = EReportTypes.free;


            // Default section contents are embedded as base64 and decoded into the byte form that
            // the content properties always hold, ready for XamlReader to parse later.
            this.TitleContent = Convert.FromBase64String("PEZsb3dEb2N1bWVudCB4bWxucz0iaHR0cDovL3NjaGVtYXMubWljcm9zb2Z0LmNvbS93aW5meC8yMDA2L3hhbWwvcHJlc2VudGF0aW9uIj48UGFyYWdyYXBoIFRleHRBbGlnbm1lbnQ9IkNlbnRlciIgRm9udEZhbWlseT0iU2Vnb2UgVUkiIEZvbnRTaXplPSIxMiIgTnVtYmVyU3Vic3RpdHV0aW9uLkN1bHR1cmVTb3VyY2U9IlVzZXIiPjxSdW4gRm9udFdlaWdodD0iQm9sZCIgRm9udFNpemU9IjE2LjUiIHhtbDpzcGFjZT0icHJlc2VydmUiPjxSdW4uVGV4dERlY29yYXRpb25zPjxUZXh0RGVjb3JhdGlvbkNvbGxlY3Rpb24gLz48L1J1bi5UZXh0RGVjb3JhdGlvbnM+0J7RgtGH0LXRgiDQv9C+INGA0LXQt9GD0LvRjNGC0LDRgtCw0LwgPC9SdW4+PFJ1biBGb250V2VpZ2h0PSJCb2xkIiBGb250U2l6ZT0iMTYuNSIgeG1sOmxhbmc9InJ1LXJ1Ij48UnVuLlRleHREZWNvcmF0aW9ucz48VGV4dERlY29yYXRpb25Db2xsZWN0aW9uIC8+PC9SdW4uVGV4dERlY29yYXRpb25zPtC8PC9SdW4+PFJ1biBGb250V2VpZ2h0PSJCb2xkIiBGb250U2l6ZT0iMTYuNSIgeG1sOnNwYWNlPSJwcmVzZXJ2ZSI+PFJ1bi5UZXh0RGVjb3JhdGlvbnM+PFRleHREZWNvcmF0aW9uQ29sbGVjdGlvbiAvPjwvUnVuLlRleHREZWNvcmF0aW9ucz7QvtC90LjRgtC+0YDQuNC90LPQsCDQt9CwINC/0LXRgNC40L7QtCDRgSA8L1J1bj48UnVuIEZvbnRXZWlnaHQ9IkJvbGQiIEZvbnRTaXplPSIxNi41Ij48UnVuLlRleHREZWNvcmF0aW9ucz48VGV4dERlY29yYXRpb25Db2xsZWN0aW9uIC8+PC9SdW4uVGV4dERlY29yYXRpb25zPlsjIyMqKirQktGA0LXQvNGPINC90LDRh9Cw0LvQsCoqKiMjI108L1J1bj48UnVuIEZvbnRXZWlnaHQ9IkJvbGQiIEZvbnRTaXplPSIxNi41IiB4bWw6c3BhY2U9InByZXNlcnZlIj48UnVuLlRleHREZWNvcmF0aW9ucz48VGV4dERlY29yYXRpb25Db2xsZWN0aW9uIC8+PC9SdW4uVGV4dERlY29yYXRpb25zPiDQv9C+IDwvUnVuPjxSdW4gRm9udFdlaWdodD0iQm9sZCIgRm9udFNpemU9IjE2LjUiPjxSdW4uVGV4dERlY29yYXRpb25zPjxUZXh0RGVjb3JhdGlvbkNvbGxlY3Rpb24gLz48L1J1bi5UZXh0RGVjb3JhdGlvbnM+WyMjIyoqKtCS0YDQtdC80Y8g0L7QutC+0L3Rh9Cw0L3QuNGPKioqIyMjXTwvUnVuPjwvUGFyYWdyYXBoPjwvRmxvd0RvY3VtZW50Pg==");
            this.ResumeContent = Convert.FromBase64String("PEZsb3dEb2N1bWVudCB4bWxucz0iaHR0cDovL3NjaGVtYXMubWljcm9zb2Z0LmNvbS93aW5meC8yMDA2L3hhbWwvcHJlc2VudGF0aW9uIj48UGFyYWdyYXBoIFRleHRBbGlnbm1lbnQ9IlJpZ2h0IiBGb250RmFtaWx5PSJTZWdvZSBVSSIgRm9udFNpemU9IjEyIiBOdW1iZXJTdWJzdGl0dXRpb24uQ3VsdHVyZVNvdXJjZT0iVXNlciI+PFJ1biBGb250U3R5bGU9Ikl0YWxpYyIgRm9udFNpemU9IjEyLjc1IiB4bWw6c3BhY2U9InByZXNlcnZlIj48UnVuLlRleHREZWNvcmF0aW9ucz48VGV4dERlY29yYXRpb25Db2xsZWN0aW9uIC8+PC9SdW4uVGV4dERlY29yYXRpb25zPtCe0YLRh9C10YIg0YHRhNC+0YDQvNC40YDQvtCy0LDQvSA8L1J1bj48UnVuIEZvbnRTdHlsZT0iSXRhbGljIiBGb250U2l6ZT0iMTIuNzUiPjxSdW4uVGV4dERlY29yYXRpb25zPjxUZXh0RGVjb3JhdGlvbkNvbGxlY3Rpb24gLz48L1J1bi5UZXh0RGVjb3JhdGlvbnM+WyMjIyoqKtCU0LDRgtCwINGB0L7Qt9C00LDQvdC40Y8qKiojIyNdPC9SdW4+PC9QYXJhZ3JhcGg+PC9GbG93RG9jdW1lbnQ+");
            this.HeaderContent = Convert.FromBase64String("PEZsb3dEb2N1bWVudCB4bWxucz0iaHR0cDovL3NjaGVtYXMubWljcm9zb2Z0LmNvbS93aW5meC8yMDA2L3hhbWwvcHJlc2VudGF0aW9uIj48UGFyYWdyYXBoIE1hcmdpbj0iMCwwLDAsMTAuNjciIFBhZGRpbmc9IjEuMzMsMS4zMywxLjMzLDEuMzMiIEJvcmRlclRoaWNrbmVzcz0iMCwwLDAsMSIgQm9yZGVyQnJ1c2g9IiNGRjAwMDAwMCIgVGV4dEFsaWdubWVudD0iUmlnaHQiIEZvbnRGYW1pbHk9IkNhbGlicmkiIEZvbnRTaXplPSIxNC42NjY2NjY2NjY2NjY3IiBOdW1iZXJTdWJzdGl0dXRpb24uQ3VsdHVyZVNvdXJjZT0iVXNlciI+PFNwYW4geG1sOmxhbmc9InJ1LXJ1IiB4bWw6c3BhY2U9InByZXNlcnZlIj7QntGC0YfQtdGCINGB0LjRgdGC0LXQvNGLINC80L7QvdC40YLQvtGA0LjQvdCz0LAgPC9TcGFuPlNOTVBHdWFyZDxTcGFuIHhtbDpsYW5nPSJydS1ydSIgeG1sOnNwYWNlPSJwcmVzZXJ2ZSI+IDwvU3Bhbj48L1BhcmFncmFwaD48L0Zsb3dEb2N1bWVudD4=");
            this.FooterContent = Convert.FromBase64String("PEZsb3dEb2N1bWVudCB4bWxucz0iaHR0cDovL3NjaGVtYXMubWljcm9zb2Z0LmNvbS93aW5meC8yMDA2L3hhbWwvcHJlc2VudGF0aW9uIj48UGFyYWdyYXBoIE1hcmdpbj0iMCwwLDAsMTAuNjciIFBhZGRpbmc9IjEuMzMsMS4zMywxLjMzLDEuMzMiIEJvcmRlclRoaWNrbmVzcz0iMCwwLDAsMSIgQm9yZGVyQnJ1c2g9IiNGRjAwMDAwMCIgVGV4dEFsaWdubWVudD0iUmlnaHQiIEZvbnRGYW1pbHk9IkNhbGlicmkiIEZvbnRTaXplPSIxNC42NjY2NjY2NjY2NjY3IiBOdW1iZXJTdWJzdGl0dXRpb24uQ3VsdHVyZVNvdXJjZT0iVXNlciIgLz48UGFyYWdyYXBoIFRleHRBbGlnbm1lbnQ9IkNlbnRlciIgRm9udEZhbWlseT0iU2Vnb2UgVUkiIEZvbnRTaXplPSIxMiIgTnVtYmVyU3Vic3RpdHV0aW9uLkN1bHR1cmVTb3VyY2U9IlVzZXIiPjxSdW4geG1sOnNwYWNlPSJwcmVzZXJ2ZSI+PFJ1bi5UZXh0RGVjb3JhdGlvbnM+PFRleHREZWNvcmF0aW9uQ29sbGVjdGlvbiAvPjwvUnVuLlRleHREZWNvcmF0aW9ucz7QodGC0YDQsNC90LjRhtCwIDwvUnVuPjxSdW4+PFJ1bi5UZXh0RGVjb3JhdGlvbnM+PFRleHREZWNvcmF0aW9uQ29sbGVjdGlvbiAvPjwvUnVuLlRleHREZWNvcmF0aW9ucz5bIyMjKioq4oSWINGB0YLQsNC90LjRhtGLKioqIyMjXTwvUnVuPjxSdW4geG1sOnNwYWNlPSJwcmVzZXJ2ZSI+PFJ1bi5UZXh0RGVjb3JhdGlvbnM+PFRleHREZWNvcmF0aW9uQ29sbGVjdGlvbiAvPjwvUnVuLlRleHREZWNvcmF0aW9ucz4g0LjQtyA8L1J1bj48UnVuPjxSdW4uVGV4dERlY29yYXRpb25zPjxUZXh0RGVjb3JhdGlvbkNvbGxlY3Rpb24gLz48L1J1bi5UZXh0RGVjb3JhdGlvbnM+WyMjIyoqKtCa0L7Quy3QstC+INGB0YLRgNCw0L3QuNGGKioqIyMjXTwvUnVuPjxSdW4geG1sOnNwYWNlPSJwcmVzZXJ2ZSI+PFJ1bi5UZXh0RGVjb3JhdGlvbnM+PFRleHREZWNvcmF0aW9uQ29sbGVjdGlvbiAvPjwvUnVuLlRleHREZWNvcmF0aW9ucz48L1J1bj48L1BhcmFncmFwaD48L0Zsb3dEb2N1bWVudD4=");
        }



        /// <summary>
        /// Chains to the default constructor first, so all defaults are in place before parentModel
        /// is set; no notification fires during that defaulting.
        /// </summary>
        public ReportModel(DevicesTreeViewModel model) : this()
        {
            this.parentModel = model;
        }

        public void CreateDescribes()
        {
            // Each entry pairs a Describes key and a string key with a lambda that builds a Run.
            // The lambdas capture this, so values are read when they are invoked: setting PageNo
            // to 3 before rendering yields a Run of "3". Version falls back to "1.0.0" when it is
            // null or empty.
            this.describes = new ReportDescribe[] {
                new ReportDescribe(ReportDescribe.Describes.StartTime, "ReportDescribes.StartTime", null, () => new Run(StartTime.ToString()), null),
                new ReportDescribe(ReportDescribe.Describes.StopTime, "ReportDescribes.StopTime", null, () => new Run(StopTime.ToString()), null),
                new ReportDescribe(ReportDescribe.Describes.CreateDate, "ReportDescribes.CreateDate", null, () => new Run(CreateDate.ToShortDateString()), null),
                new ReportDescribe(ReportDescribe.Describes.PageNo, "ReportDescribes.PageNo", null, () => new Run(PageNo.ToString()), null),
                new ReportDescribe(ReportDescribe.Describes.PageCount, "ReportDescribes.PageCount", null, () => new Run(PageCount.ToString()), null),
                new ReportDescribe(ReportDescribe.Describes.Describe, "ReportDescribes.Describe", null, () => new Run(""), null),
                new ReportDescribe(ReportDescribe.Describes.Version, "ReportDescribes.Version", null, () => new Run(String.IsNullOrEmpty(Version) ? "1.0.0" : Version), null)
            };
        }

        #endregion

        #region methods

        /// <summary>
        /// Static: writes the document's XAML into a memory stream and returns the bytes, the
        /// inverse of GetFlowDoc.
        /// </summary>
        public static Byte[] GetRichTextBoxContent(FlowDocument doc)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                XamlWriter.Save(doc, ms);
                return ms.ToArray();
            }
        }

        public void SetRichTextBoxContent(System.Windows.Controls.RichTextBox rtb, Byte[] data)
        {
            // Null data leaves the box untouched. If parsing throws, rtb keeps its previous
            // document. If the conversion throws after assignment, the newly loaded document stays
            // in place.
            if (data != null)
            {
                try
                {
                    using (MemoryStream ms = new MemoryStream(data))
                    {
                        rtb.Document = (FlowDocument)XamlReader.Load(ms);
                        // Uses the current describes, so CreateDescribes must run first; otherwise
                        // the array passed in is empty.
                        RichTextBoxConversions.internalConvertFromRunToTextBox(rtb.Document.Blocks, describes, false);
                    }
                }
                catch (Exception) { }
            }
        }


        [XmlIgnore]
        bool _isReportChanged;
        /// <summary>
        /// Notifies only on transitions: once the flag is true, further true assignments are silent
        /// until something sets it back to false.
        /// </summary>
        [XmlIgnore]
        public bool IsReportChanged
        {
            get { return _isReportChanged; }
            set
            {
                if (_isReportChanged != value)
                {
                    _isReportChanged = value;
                    if (parentModel != null)
                    {
                        //поменялся состав отчета. Перерисовать список в редакторе.
                        parentModel.OnPropertyChanged("IsReportChanged");
                    }
                }
            }
        }

        /// <summary>
        /// Each Set...Content method serializes the editor's document into its section and marks
        /// the report changed.
        /// </summary>
        public void SetTitleContent(FlowDocument doc)
        {
            this.TitleContent = GetRichTextBoxContent(doc);
            this.IsReportChanged = true;
        }

        public void SetResumeContent(FlowDocument doc)
        {
            this.ResumeContent = GetRichTextBoxContent(doc);
            this.IsReportChanged = true;
        }

        public void SetHeaderContent(FlowDocument doc)
        {
            this.HeaderContent = GetRichTextBoxContent(doc);
            this.IsReportChanged = true;
        }

        public void SetFooterContent(FlowDocument doc)
        {
            this.FooterContent = GetRichTextBoxContent(doc);
            this.IsReportChanged = true;
        }

        /// <summary>
        /// Each SetRTB... method loads the stored bytes into the box and also marks the report
        /// changed, even when loading fails or data is null.
        /// </summary>
        public void SetRTBTitleContent(System.Windows.Controls.RichTextBox rtb)
        {
            SetRichTextBoxContent(rtb, this.TitleContent);
            this.IsReportChanged = true;
        }

        public void SetRTBResumeContent(System.Windows.Controls.RichTextBox rtb)
        {
            SetRichTextBoxContent(rtb, this.ResumeContent);
            this.IsReportChanged = true;
        }

        public void SetRTBHeaderContent(System.Windows.Controls.RichTextBox rtb)
        {
            SetRichTextBoxContent(rtb, this.HeaderContent);
            this.IsReportChanged = true;
        }

        public void SetRTBFooterContent(System.Windows.Controls.RichTextBox rtb)
        {
            SetRichTextBoxContent(rtb, this.FooterContent);
            this.IsReportChanged = true;
        }

        /// <summary>
        /// Null data yields a new empty document. Otherwise the bytes are parsed, and parse
        /// exceptions propagate to the caller, unlike in SetRichTextBoxContent. Each call returns a
        /// fresh document, so editing it does not alter the stored bytes.
        /// </summary>
        FlowDocument GetFlowDoc(Byte[] data)
        {
            FlowDocument doc;

            if (data != null)
            {
                using (MemoryStream ms = new MemoryStream(data))
                {
                    doc = (FlowDocument)XamlReader.Load(ms);
                }
            }
            else
                return new FlowDocument();

            return doc;
        }

        /// <summary>
        /// The four section getters each parse their own byte property through GetFlowDoc.
        /// </summary>
        public FlowDocument GetTitleFlowDoc()
        {
            return GetFlowDoc(this.TitleContent);
        }

        public FlowDocument GetResumeFlowDoc()
        {
            return GetFlowDoc(this.ResumeContent);
        }

        public FlowDocument GetHeaderFlowDoc()
        {
            return GetFlowDoc(this.HeaderContent);
        }

        public FlowDocument GetFooterFlowDoc()
        {
            return GetFlowDoc(this.FooterContent);
        }
        #endregion
    }
}
