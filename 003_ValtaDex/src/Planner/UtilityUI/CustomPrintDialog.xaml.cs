/*
 * Previews Gantt chart page images in a window and prints them through the system print dialog.
 * The constructor turns the exporter's image infos into bitmaps and numbers them from 1 as
 * PreviewPage items for the list box. It keeps the bitmap sequence so the print button can pass it
 * to PrintingService.PrintAdvanced. PrintingService.Print instead exports straight from a
 * RadGanttView and paginates the image infos.
 */
using MahApps.Metro.Controls;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Telerik.Windows.Controls.GanttView;

namespace ValtaDex.Planner.UtilityUI
{
    /// <summary>
    /// Interaction logic for CustomPrintDialog.xaml
    /// </summary>
    public partial class CustomPrintDialog : MetroWindow
    {
        /// <summary>
        /// Deferred query, so each enumeration runs Export again for every image info.
        /// </summary>
        private IEnumerable<BitmapSource> exportImages;

        public CustomPrintDialog(IImageExporter imageExporter)
        {
            InitializeComponent();

            // ToList fixes the set of image infos now, while Select stays lazy until enumerated.
            this.exportImages = imageExporter.ImageInfos.ToList().Select(info => info.Export());

            var pages = new ObservableCollection<PreviewPage>();
            // Page numbers start at 1, so three images become pages 1, 2 and 3.
            var counter = 1;
            foreach (var exportImage in this.exportImages)
            {
                pages.Add(new PreviewPage
                {
                    BitmapSource = exportImage,
                    PageNumber = counter
                });

                counter++;
            }

            this.listBox.ItemsSource = pages;

        }

        private void ButtonPrintClick(object sender, RoutedEventArgs e)
        {
            PrintingService.PrintAdvanced(this.exportImages);

            this.Close();
        }
    }

    public class PrintingService
    {
        public static void PrintAdvanced(IEnumerable<BitmapSource> exportImages)
        {
            PrintDialog printDialog = new PrintDialog();
            // ShowDialog returns a nullable bool, and a cancelled or closed dialog skips printing.
            if (printDialog.ShowDialog() == true)
            {
                GanttPaginatorAdvanced paginator = new GanttPaginatorAdvanced(exportImages);
                printDialog.PrintDocument(paginator, "Ganttt");
            }
        }

        public static void Print(Telerik.Windows.Controls.RadGanttView ganttView, bool showHeaders, Telerik.Windows.Controls.GanttView.GanttArea ganttArea)
        {
            PrintDialog printDialog = new PrintDialog();
            if (printDialog.ShowDialog() == true)
            {
                var info = Enumerable.Empty<ImageInfo>();
                // Every page image is requested at a fixed 860 by 1023 size.
                var settings = new ImageExportSettings(new Size(860, 1023), showHeaders, ganttArea);
                using (var imageSource = ganttView.ExportingService.BeginExporting(settings))
                {
                    // Image infos are read while the exporting source is still open, before using
                    // disposes it.
                    info = imageSource.ImageInfos;
                }

                GanttPaginator paginator = new GanttPaginator(info);
                printDialog.PrintDocument(paginator, "Ganttt");
            }
        }
    }
}
