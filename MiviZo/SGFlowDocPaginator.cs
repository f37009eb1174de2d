/*
 * Wraps a DocumentPaginator for the report's FlowDocument and builds each printed page from three
 * stacked visuals. The header holds header text, a title on the first page, and the table's column
 * captions when a table is shown. The middle holds the wrapped paginator's body page. The footer
 * holds footer text, preceded by a resume block when there is no table. The constructor builds
 * these parts once through prepareHeaderFooter to measure them, then shrinks the wrapped paginator
 * and FlowDocument to the height left over. GetPage rebuilds header and footer for its page number
 * and positions every part with translate transforms; when the chart is shown, page 0 is laid out
 * landscape with a bitmap chart in place of the body.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Printing;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Interop;
using System.Windows.Threading;
using Point = System.Windows.Point;
using HorizontalAlignment = System.Windows.HorizontalAlignment;
using VerticalAlignment = System.Windows.VerticalAlignment;
using MiviZo.Model;

namespace MiviZo
{
    public class SGFlowDocPaginator : DocumentPaginator
    {
        /// <summary>
        /// Printable area: the page size passed to the constructor minus the left, right, top and
        /// bottom of thickness.
        /// </summary>
        private Size _pageSize;
        private DocumentPaginator _paginator;
        private ReportModel _report;

        /// <summary>
        /// Measured heights of the header text, footer text, title and resume; they are subtracted
        /// from the body height and used to offset each part in GetPage.
        /// </summary>
        public Size headerSize;
        public Size footerSize;
        public Size titleSize;
        public Size resumeSize;
        private Size gridHeaderSize;
        Thickness thickness;
        /// <summary>
        /// The full paper size before margins, reported as the size of portrait pages.
        /// </summary>
        Size _realPageSize;
        PrintTicket pt;

        Dispatcher dispatcher;

        public override Size PageSize
        {
            get { return _pageSize; }
            set { _pageSize = value; }
        }

        public override bool IsPageCountValid => _paginator.IsPageCountValid;

        public override int PageCount
        {
            get
            {
                // Without a table only one page is reported, whatever the wrapped paginator
                // counts.
                if (!_report.showTable)
                    return 1;
                return _paginator.PageCount;
            }
        }

        public override IDocumentPaginatorSource Source => _paginator.Source;

        RichTextBox rtbHeader = new RichTextBox();
        RichTextBox rtbFooter = new RichTextBox();
        RichTextBox rtbTitle = null;
        RichTextBox rtbResume = null;

        Grid gridHeader = null;
        /// <summary>
        /// Copied from the header document after prepareHeaderFooter sets its top and bottom
        /// padding to zero.
        /// </summary>
        double pagePaddingTop = 0f;
        double pagePaddingBottom = 0f;
        double pagePaddingRight = 0f;

        System.Drawing.Bitmap bmp = null;

        IDocumentPaginatorSource paginatorHeader;
        IDocumentPaginatorSource paginatorChart;
        IDocumentPaginatorSource paginatorFooter;

        /// <summary>
        /// Worked example: an 816 x 1056 page with margins of 48 on every side gives a PageSize of
        /// 720 x 960, while _realPageSize stays 816 x 1056. The body then gets 960 minus the
        /// header, footer, column caption, title and resume heights.
        /// </summary>
        public SGFlowDocPaginator(DocumentPaginator paginator, Size pageSize, ReportModel report, FlowDocument fd, Thickness _thickness, PrintTicket _pt, Dispatcher _dispatcher, System.Drawing.Bitmap _bmp)
        {
            bmp = _bmp;
            pt = _pt;
            dispatcher = _dispatcher;
            thickness = _thickness;
            _realPageSize = new Size(pageSize.Width, pageSize.Height);
            pageSize.Width = pageSize.Width - thickness.Left - thickness.Right;
            pageSize.Height = pageSize.Height - thickness.Top - thickness.Bottom;
            _pageSize = pageSize;
            paginator.PageSize = pageSize;
            _paginator = paginator;
            _report = report;

            headerSize = PageSize;

            // Page number 999 builds every part once, including the title and, with a table, the
            // column captions, so their desired sizes can be measured below. It also leaves 999 as
            // the report's page count until the first GetPage call.
            prepareHeaderFooter(999, 999);

            rtbHeader.Measure(new Size(PageSize.Width, PageSize.Height));
            rtbHeader.Arrange(new Rect(0, 0, PageSize.Width, 0.0));
            headerSize = rtbHeader.DesiredSize;
            rtbHeader.Width = headerSize.Width;
            rtbHeader.Height = headerSize.Height;

            rtbFooter.Measure(new Size(PageSize.Width, PageSize.Height));
            rtbFooter.Arrange(new Rect(0, 0, PageSize.Width, 0.0));
            rtbFooter.BorderThickness = new Thickness(3);
            footerSize = rtbFooter.DesiredSize;

            rtbTitle.Measure(new Size(PageSize.Width, PageSize.Height));
            rtbTitle.Arrange(new Rect(0, 0, PageSize.Width, 0.0));
            titleSize = rtbTitle.DesiredSize;

            // The caption grid exists only with a table and the resume only without one, so only
            // one of the two is measured and the other size is zero.
            if (_report.showTable)
            {

                gridHeader.Measure(new Size(PageSize.Width, PageSize.Height));
                gridHeader.Arrange(new Rect(0, 0, PageSize.Width, 0.0));
                gridHeaderSize = gridHeader.DesiredSize;
                gridHeader.Height = gridHeader.DesiredSize.Height;
                resumeSize = new Size(0, 0);
            }
            else
            {
                gridHeaderSize = new Size(0, 0);

                rtbResume.Measure(new Size(PageSize.Width, PageSize.Height));
                rtbResume.Arrange(new Rect(0, 0, PageSize.Width, 0.0));
                resumeSize = rtbResume.DesiredSize;
            }


            // Giving the FlowDocument the same reduced size makes it paginate into the space left
            // between header and footer before the page count is computed.
            _paginator.PageSize = new Size(_pageSize.Width, _pageSize.Height - headerSize.Height - footerSize.Height - gridHeaderSize.Height - titleSize.Height - resumeSize.Height);
            fd.PageHeight = _paginator.PageSize.Height;
            fd.PageWidth = _paginator.PageSize.Width;
            _paginator.ComputePageCount();

        }

        /// <summary>
        /// The report's PageNo (one-based) and PageCount are stored before the header and footer
        /// contents are filled in. New RichTextBoxes are made on each call, and the finished header
        /// and footer documents are kept in paginatorHeader and paginatorFooter for GetPage.
        /// </summary>
        private void prepareHeaderFooter(int pageNo, int pageCount)
        {
            _report.PageNo = pageNo + 1;
            _report.PageCount = pageCount;

            rtbHeader = new RichTextBox();
            rtbFooter = new RichTextBox();

            rtbHeader.Document.PageHeight = PageSize.Height;
            rtbHeader.Document.PageWidth = PageSize.Width;
            // A column width far above the page width stops FlowDocument from splitting the
            // content into several columns; the 7680 widths below serve the same purpose.
            rtbHeader.Document.ColumnWidth = PageSize.Width * 4.0;
            rtbHeader.HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled;

            rtbFooter.Document.PageHeight = PageSize.Height;
            rtbFooter.Document.PageWidth = PageSize.Width;
            rtbFooter.Document.ColumnWidth = PageSize.Width;
            rtbFooter.HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled;
            rtbFooter.HorizontalAlignment = HorizontalAlignment.Stretch;
            rtbFooter.VerticalAlignment = VerticalAlignment.Stretch;


            _report.SetRichTextBoxContent(rtbHeader, _report.HeaderContent);
            _report.SetRichTextBoxContent(rtbFooter, _report.FooterContent);


            rtbHeader.BorderThickness = rtbFooter.BorderThickness = new Thickness(0);
            FlowDocument fdHeader = new FlowDocument();
            fdHeader.FontFamily = new FontFamily("Palatino Linotype");
            fdHeader.Background = Brushes.White;
            var HeadPar = new Paragraph();
            HeadPar.Margin = new Thickness(0, 0, 0, 0);
            fdHeader.ColumnWidth = 7680.0;
            HeadPar.Inlines.Add(rtbHeader);
            fdHeader.Blocks.Add(HeadPar);

            // The title goes on the first page and into the measuring pass that uses 999.
            if (pageNo == 0 || pageNo == 999)
            {

                var TitlePar = new Paragraph();
                TitlePar.Margin = new Thickness(0, 0, 0, 0);
                fdHeader.Blocks.Add(TitlePar);
                rtbTitle = new RichTextBox();
                rtbTitle.Margin = new Thickness(0, 0, 0, 0);
                rtbTitle.HorizontalAlignment = HorizontalAlignment.Stretch;
                rtbTitle.ClipToBounds = true;
                rtbTitle.BorderThickness = new Thickness(0);
                TitlePar.Inlines.Add(rtbTitle);
                _report.SetRichTextBoxContent(rtbTitle, _report.TitleContent);
                rtbTitle.Measure(new Size(PageSize.Width, PageSize.Height));
                rtbTitle.Arrange(new Rect(0, 0, PageSize.Width, 0.0));
                titleSize = rtbTitle.DesiredSize;
            }

            // Column captions appear on every page except a chart page 0, with one white TextBlock
            // per DataTable column; the black grid background shows through the 1-unit margins as
            // cell borders.
            if ((pageNo > 0 || !_report.showChat))
            {
                if (_report.showTable)
                {
                    gridHeader = new Grid();
                    gridHeader.RowDefinitions.Add(new RowDefinition());
                    gridHeader.Background = Brushes.Black;
                    gridHeader.HorizontalAlignment = HorizontalAlignment.Stretch;
                    gridHeader.VerticalAlignment = VerticalAlignment.Bottom;
                    int column;
                    column = 0;
                    foreach (var caption in DevicesTreeViewModel.devicesTreeViewModel.table.Columns)
                    {
                        gridHeader.ColumnDefinitions.Add(new ColumnDefinition());
                        TextBlock tb = new TextBlock();
                        tb.TextWrapping = TextWrapping.WrapWithOverflow;
                        tb.Text = (caption as System.Data.DataColumn).Caption;
                        tb.Background = Brushes.White;
                        tb.HorizontalAlignment = HorizontalAlignment.Stretch;
                        tb.VerticalAlignment = VerticalAlignment.Stretch;
                        tb.Margin = new Thickness(1);
                        tb.Padding = new Thickness(5);
                        gridHeader.Children.Add(tb);
                        Grid.SetColumn(tb, column);
                        Grid.SetRow(tb, 0);
                        column++;
                    }
                    var GridOwnerH = new BlockUIContainer(gridHeader);
                    GridOwnerH.Margin = new Thickness(0, 0, 0, 0);
                    fdHeader.Blocks.Add(GridOwnerH);

                }




            }


            fdHeader.PagePadding = new Thickness(fdHeader.PagePadding.Left, 0.0, fdHeader.PagePadding.Right, 0.0);

            pagePaddingTop = fdHeader.PagePadding.Top;
            pagePaddingBottom = fdHeader.PagePadding.Bottom;
            pagePaddingRight = fdHeader.PagePadding.Right;

            paginatorHeader = (fdHeader as IDocumentPaginatorSource);

            // On a landscape chart page the width is the portrait height. The height adds the
            // measured header and title, the caption grid where it appears, and a 50-unit
            // allowance.
            paginatorHeader.DocumentPaginator.PageSize = new Size((pageNo > 0 || !_report.showChat) ? PageSize.Width : PageSize.Height, headerSize.Height + titleSize.Height + ((pageNo > 0 || !_report.showChat) ? gridHeaderSize.Height : 0.0) + 50.0);


            rtbFooter.Document.IsColumnWidthFlexible = true;
            FlowDocument fd = new FlowDocument();
            fd.FontFamily = new FontFamily("Palatino Linotype");
            fd.PagePadding = new Thickness(fdHeader.PagePadding.Left, 0.0, fdHeader.PagePadding.Right, 0.0);
            fd.Background = Brushes.White;

            // Without a table the resume block sits above the footer text in the same document.
            if (!_report.showTable)
            {

                var FooterPar1 = new Paragraph();
                FooterPar1.Margin = new Thickness(0, 0, 0, 0);
                fd.Blocks.Add(FooterPar1);
                rtbResume = new RichTextBox();
                rtbResume.HorizontalAlignment = HorizontalAlignment.Stretch;
                rtbResume.BorderThickness = new Thickness(0);
                FooterPar1.Inlines.Add(rtbResume);
                _report.SetRichTextBoxContent(rtbResume, _report.ResumeContent);

            }

            var FooterPar = new Paragraph();
            FooterPar.Margin = new Thickness(0, 0, 0, 0);
            FooterPar.Inlines.Add(rtbFooter);
            fd.Blocks.Add(FooterPar);
            fd.ColumnWidth = 7680.0;

            paginatorFooter = (fd as IDocumentPaginatorSource);
            // The height covers the footer, the resume when there is no table, and 10 extra units.
            paginatorFooter.DocumentPaginator.PageSize = new Size((pageNo > 0 || !_report.showChat) ? PageSize.Width : PageSize.Height, footerSize.Height + ((!_report.showTable)?resumeSize.Height:0.0)+10.0);


        }

        /// <summary>
        /// Builds a one-paragraph document that holds the chart bitmap as an Image stretched to
        /// fill; it is used for page 0 when the chart is shown, and GetPage sets its page size to
        /// the space between title and footer.
        /// </summary>
        private void prepareHeaderChart()
        {

            FlowDocument BodyDoc = new FlowDocument();
            BodyDoc.FontFamily = new FontFamily("Palatino Linotype");

            BodyDoc.Background = Brushes.White;

            BodyDoc.PagePadding = new Thickness(0, 0.0, 0, 0.0);

            var par = new Paragraph();
            par.Margin = new Thickness(0, 0, 0, 0);
            par.Padding = new Thickness(0, 0, 0, 0);
            BodyDoc.Blocks.Add(par);
            BodyDoc.ColumnWidth = 7680.0;

            // GetHbitmap returns a GDI handle that the caller must free; it is passed to
            // ReportCreater.DeleteObject once the BitmapSource has been created from it.
            IntPtr hBitmap = bmp.GetHbitmap();
            BitmapSource BmpImage = Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
            ReportCreater.DeleteObject(hBitmap);
            Image img = null;
            par.KeepTogether = true;

            img = new Image();
            img.Source = BmpImage;
            img.HorizontalAlignment = HorizontalAlignment.Stretch;
            img.VerticalAlignment = VerticalAlignment.Stretch;
            img.Stretch = Stretch.Fill;
            par.Inlines.Add(img);

            paginatorChart = (BodyDoc as IDocumentPaginatorSource);


        }

        /// <summary>
        /// Progress runs from 50 to 100 across the pages: with 4 pages, page 2 posts 50*2/4+50 =
        /// 75. The count comes from the report as the previous prepareHeaderFooter call left it,
        /// which for the first page is the constructor's 999. The update is posted through the
        /// dispatcher rather than set directly.
        /// </summary>
        public override DocumentPage GetPage(int pageNumber)
        {
            dispatcher.BeginInvoke(new Action(() => DevicesTreeViewModel.devicesTreeViewModel.ReportProgress = 50.0 * pageNumber / _report.PageCount + 50.0));
            _paginator.GetPage(pageNumber);

            var source = _paginator.GetPage(pageNumber).Visual;

            ContainerVisual containerVisual = new ContainerVisual();

            // This must run before layout so the header, title and footer documents match this
            // page number.
            prepareHeaderFooter(pageNumber, PageCount);

            // Chart page: width and height are read swapped, so PageSize.Width acts as the page
            // height, and the wrapped paginator's page is not placed.
            if (pageNumber == 0 && _report.showChat)
            {
                double headerTop = thickness.Top + pagePaddingTop, headerLeft = thickness.Left;
                double chartTop = headerTop + headerSize.Height + titleSize.Height + 10.0;
                // Places the footer so it ends at the bottom margin, e.g. width 720, top margin 48
                // and footer height 60 give 708.
                double footerTop = PageSize.Width + thickness.Top - footerSize.Height;

                ContainerVisual contHeader = new ContainerVisual();
                contHeader.Transform = new TranslateTransform(headerLeft, headerTop);
                prepareHeaderChart();

                // The chart takes the full landscape width and all the height between its top and
                // the footer.
                paginatorChart.DocumentPaginator.PageSize = new Size(PageSize.Height, footerTop - chartTop);

                contHeader.Children.Add(paginatorHeader.DocumentPaginator.GetPage(0).Visual);
                containerVisual.Children.Add(contHeader);


                ContainerVisual contChart = new ContainerVisual();
                contChart.Transform = new TranslateTransform(headerLeft, chartTop);
                contChart.Children.Add(paginatorChart.DocumentPaginator.GetPage(0).Visual);
                containerVisual.Children.Add(contChart);


                ContainerVisual contFooter = new ContainerVisual();
                contFooter.Transform = new TranslateTransform(headerLeft, footerTop);
                contFooter.Children.Add(paginatorFooter.DocumentPaginator.GetPage(0).Visual);
                containerVisual.Children.Add(contFooter);

            }
            else
            {
                ContainerVisual container = new ContainerVisual();
                double headerTop = thickness.Top, headerLeft = thickness.Left;
                // The body starts below the header and column captions, and on page 0 also below
                // the title.
                double chartTop = headerTop + headerSize.Height + gridHeaderSize.Height + ((pageNumber == 0) ? titleSize.Height : 0.0) + pagePaddingTop;
                // Footer and resume end at the bottom of the printable area: height 960, top
                // margin 48, footer 60 and no resume give 948.
                double footerTop = ((pageNumber == 0 && _report.showChat) ? PageSize.Width + thickness.Top : PageSize.Height + thickness.Top) - footerSize.Height - ((!_report.showTable)?resumeSize.Height:0.0);


                ContainerVisual contHeader = new ContainerVisual();
                contHeader.Transform = new TranslateTransform(headerLeft, headerTop);
                contHeader.Children.Add(paginatorHeader.DocumentPaginator.GetPage(0).Visual);
                containerVisual.Children.Add(contHeader);

                container.Children.Add(source);
                TransformGroup transforms = new TransformGroup();

                // The scale differs from 1.0 only for a chart page 0, which the branch above
                // handles, so here the body is only translated.
                var scale = ((pageNumber == 0 && _report.showChat) ? (PageSize.Width - headerSize.Height - footerSize.Height - thickness.Top - thickness.Bottom - ((_report.showTable)?0.0:resumeSize.Height)) / _realPageSize.Width : 1.0);
                transforms.Children.Add(new ScaleTransform(1.0, scale));
                transforms.Children.Add(new TranslateTransform(headerLeft, chartTop));
                container.Transform = transforms;

                containerVisual.Children.Add(container);



                ContainerVisual contFooter = new ContainerVisual();
                contFooter.Transform = new TranslateTransform(headerLeft, footerTop);
                contFooter.Children.Add(paginatorFooter.DocumentPaginator.GetPage(0).Visual);
                containerVisual.Children.Add(contFooter);

            }

            // Portrait pages report the full paper size, with the printable area as the bleed and
            // content boxes; the chart page swaps both dimensions so it prints landscape.
            if (pageNumber > 0 || !_report.showChat)
                return new DocumentPage(containerVisual, _realPageSize, new Rect(new Point(), PageSize), new Rect(new Point(), PageSize));
            else
                return new DocumentPage(containerVisual, new Size(_realPageSize.Height, _realPageSize.Width), new Rect(new Point(), new Size(PageSize.Height, PageSize.Width)), new Rect(new Point(), new Size(PageSize.Height, PageSize.Width)));
        }
    }
}
