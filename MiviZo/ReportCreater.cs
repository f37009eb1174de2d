/*
 * Renders a report into a temporary XPS file and returns that file's path. CreateReport decodes
 * the image bytes into a bitmap, then builds a FlowDocument whose optional parts follow the
 * showChat and showTable flags of the shared report model: page-break paragraphs for the chart,
 * and a table filled from the shared data table followed by a rich text box holding the resume
 * content. The page size is set to the printable area, and the document's paginator is wrapped in
 * SGFlowDocPaginator with the model, margins, print ticket and bitmap, which the XPS writer then
 * drives. Progress goes to the shared view model through the dispatcher: up to 50 while rows are
 * added, then 100 once the file is written.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Printing;
using System.Windows.Threading;
using System.Windows.Documents;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Data;
using System.Windows.Xps.Packaging;

namespace MiviZo
{
    public class ReportCreater
    {
        /// <summary>
        /// Imported so the GDI handle made by GetHbitmap can be released.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("gdi32.dll")]
        public static extern bool DeleteObject(IntPtr hObject);

        /// <summary>
        /// data must hold an image format System.Drawing can decode, or the Bitmap constructor
        /// throws before any file is made. The caller owns the returned temp file, which is not
        /// deleted here.
        /// </summary>
        public static string CreateReport(byte[] data, double printableAreaWidth, double printableAreaHeight, PrintTicket printTicket, Dispatcher dispatcher)
        {
            string tempFilename;
            System.Drawing.Bitmap imgres = new Bitmap(new System.IO.MemoryStream(data));
            // GetHbitmap allocates a GDI object that the caller must free, so DeleteObject below
            // runs right after the conversion; without it each report leaks a GDI handle.
            IntPtr hBitmap = imgres.GetHbitmap();
            ImageBrush returnBrush = new ImageBrush(System.Windows.Interop.
                Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, Int32Rect.Empty,
                    System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions()));
            DeleteObject(hBitmap);

            Model.DevicesTreeViewModel.devicesTreeViewModel.ReportModel.CreateDate = DateTime.Now;

            FlowDocument doc = new FlowDocument();
            doc.FontFamily = new System.Windows.Media.FontFamily("Palatino Linotype");
            doc.Background = System.Windows.Media.Brushes.White;
            // 30 × 128 gives 3840; this width is replaced later, once the printable area is
            // applied.
            doc.ColumnWidth = 30f * 128f;
            if (Model.DevicesTreeViewModel.devicesTreeViewModel.ReportModel.showChat)
            {
                Paragraph paraImage = new Paragraph();
                paraImage.Margin = new Thickness(0, 0, 0, 0);
                paraImage.KeepTogether = true;
                doc.Blocks.Add(paraImage);
                // Second chart paragraph starts a new page. With BlockLineHeight its tiny
                // LineHeight applies to every line, so it takes almost no vertical space.
                Paragraph paraImage1 = new Paragraph();
                paraImage1.BreakPageBefore = true;
                paraImage1.Margin = new Thickness(0, 0, 0, 0);
                paraImage1.Padding = new Thickness(0, 0, 0, 0);
                paraImage1.LineHeight = 0.0034;
                paraImage1.MinOrphanLines = 0;
                paraImage1.TextIndent = 0;
                paraImage1.OverridesDefaultStyle = true;
                paraImage1.LineStackingStrategy = LineStackingStrategy.BlockLineHeight;
                doc.Blocks.Add(paraImage1);
            }

            RichTextBox textBox_Content = null;
            Table table = null;
            if (Model.DevicesTreeViewModel.devicesTreeViewModel.ReportModel.showTable)
            {
                table = new Table();
                table.CellSpacing = 1;
                table.Margin = new Thickness(0, 0, 0, 0);
                doc.Blocks.Add(table);

                Paragraph paraText1 = new Paragraph();
                paraText1.Margin = new Thickness(0, 0, 0, 0);
                doc.Blocks.Add(paraText1);

                // The box is only created when showTable is set, which is why the same flag guards
                // the call that fills it.
                textBox_Content = new RichTextBox();
                textBox_Content.HorizontalAlignment = HorizontalAlignment.Stretch;
                textBox_Content.VerticalAlignment = VerticalAlignment.Stretch;
                textBox_Content.BorderThickness = new Thickness(0);

                // Adding a UIElement to Inlines wraps it in an InlineUIContainer, so the box flows
                // as part of the paragraph.
                paraText1.Inlines.Add(textBox_Content);
            }
            if (Model.DevicesTreeViewModel.devicesTreeViewModel.ReportModel.showTable)
            {
                Model.DevicesTreeViewModel.devicesTreeViewModel.ReportModel.SetRichTextBoxContent(textBox_Content, Model.DevicesTreeViewModel.devicesTreeViewModel.ReportModel.ResumeContent);
            }

            SolidColorBrush headerBrush = new SolidColorBrush(System.Windows.Media.Color.FromRgb(0, 0, 0));

            SolidColorBrush alternateBrush = new SolidColorBrush(System.Windows.Media.Color.FromRgb(255, 255, 255));

            if (Model.DevicesTreeViewModel.devicesTreeViewModel.ReportModel.showTable)
            {
                table.RowGroups.Clear();
                table.Columns.Clear();

                TableRow headerRow = new TableRow();
                headerRow.Background = headerBrush;

                foreach (DataColumn column in Model.DevicesTreeViewModel.devicesTreeViewModel.table.Columns)
                {
                    // The "C" prefix makes each column name begin with a letter, as WPF element
                    // names require.
                    table.Columns.Add(new TableColumn { Name = "C" + column.ColumnName.ToString() });
                    var c = new TableCell(new Paragraph(new Run(column.Caption)));
                    c.FontFamily = new System.Windows.Media.FontFamily("Palatino Linotype");
                    c.Background = alternateBrush;
                    headerRow.Cells.Add(c);
                }
                table.RowGroups.Add(new TableRowGroup());
                int rNo = 0;
                int rCount = Model.DevicesTreeViewModel.devicesTreeViewModel.table.Rows.Count;
                // Each data row goes into its own TableRowGroup; the table is already in the
                // document, so the rows appear there.
                foreach (DataRow dataRow in Model.DevicesTreeViewModel.devicesTreeViewModel.table.Rows)
                {
                    table.RowGroups.Add(new TableRowGroup());
                    TableRowGroup rowGroup = table.RowGroups.Last();
                    TableRow tRow = new TableRow();
                    tRow.Background = headerBrush;
                    rowGroup.Rows.Add(tRow);
                    int colIndex = 0;
                    foreach (DataColumn column in Model.DevicesTreeViewModel.devicesTreeViewModel.table.Columns)
                    {
                        var c = new TableCell((new Paragraph(new Run(dataRow[column].ToString())) { KeepTogether = true }));
                        // The first column is left-aligned and the rest are centred.
                        c.TextAlignment = colIndex == 0 ? TextAlignment.Left : TextAlignment.Center;
                        c.Background = alternateBrush;
                        tRow.Cells.Add(c);
                        colIndex++;
                    }

                    rNo++;
                    if (rNo % 10 == 0)
                    {
                        // The lambda runs later on the dispatcher thread, so it captures this
                        // per-iteration copy instead of rNo, which keeps changing. With 40 rows,
                        // row 10 posts 50 × 10 / 40 = 12.5 and row 40 posts 50; an empty table
                        // never enters the loop, so there is no division by zero.
                        int progressRowNo = rNo;
                        dispatcher.BeginInvoke(new Action(() => { Model.DevicesTreeViewModel.devicesTreeViewModel.ReportProgress = 50.0 * progressRowNo / rCount; }));
                    }
                }


            }

            // Only the top padding is cleared; the other three sides are kept.
            doc.PagePadding = new System.Windows.Thickness(doc.PagePadding.Left, 0, doc.PagePadding.Right, doc.PagePadding.Bottom);

            {
                // Page size and paginator size both come from the printable area, so pagination
                // matches the printer's page.
                doc.PageHeight = printableAreaHeight;
                doc.PageWidth = printableAreaWidth;

                doc.ColumnWidth = printableAreaHeight;
                ((IDocumentPaginatorSource)doc).DocumentPaginator.PageSize = new System.Windows.Size(printableAreaWidth, printableAreaHeight);
            }

            // The paginator is given the bitmap, so the bitmap stays alive until Write has
            // finished.
            SGFlowDocPaginator pageCreator = new SGFlowDocPaginator(((IDocumentPaginatorSource)doc).DocumentPaginator, new System.Windows.Size(printableAreaWidth, printableAreaHeight), Model.DevicesTreeViewModel.devicesTreeViewModel.ReportModel, doc, new Thickness(80, 40, 40, 40), printTicket, dispatcher, imgres);
            tempFilename = System.IO.Path.GetTempFileName();

            // GetTempFileName creates an empty file at that name; it is removed so the XPS package
            // is created fresh at the same path.
            if (File.Exists(tempFilename))
            {
                File.Delete(tempFilename);
            }

            XpsDocument xpsDoc = new XpsDocument(tempFilename, System.IO.FileAccess.ReadWrite);

            XpsDocument.CreateXpsDocumentWriter(xpsDoc).Write(pageCreator);
            xpsDoc.Close();
            // Disposed only after Write, because the writer drives the paginator that holds this
            // bitmap.
            imgres.Dispose();
            // Queued behind the progress posted while building, so none of them overwrites the 100.
            dispatcher.BeginInvoke(new Action(() => { Model.DevicesTreeViewModel.devicesTreeViewModel.ReportProgress = 100; }));

            return tempFilename;


        }
    }
}
