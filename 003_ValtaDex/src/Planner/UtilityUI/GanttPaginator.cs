using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Imaging;
using Telerik.Windows.Controls.GanttView;

namespace ValtaDex.Planner.UtilityUI
{
    /// <summary>One page of the Gantt chart in the print dialog's preview (CustomPrintDialog).</summary>
    public class PreviewPage
    {
        public BitmapSource BitmapSource { get; set; }
        public int PageNumber { get; set; }
    }

    /// <summary>Prints the Gantt chart's page images, one image a page, at the image's size.</summary>
    public class GanttPaginatorAdvanced : DocumentPaginator
    {
        readonly List<BitmapSource> pages;

        public GanttPaginatorAdvanced(IEnumerable<BitmapSource> pageImages)
        {
            pages = pageImages.ToList();
            PageSize = pages.Count > 0 ? new Size(pages[0].Width, pages[0].Height) : Size.Empty;
        }

        public override DocumentPage GetPage(int pageNumber)
        {
            BitmapSource image = pages[pageNumber];
            Size size = new Size(image.Width, image.Height);
            Image page = new Image { Source = image, Width = size.Width, Height = size.Height };
            page.Measure(size);
            page.Arrange(new Rect(size));
            return new DocumentPage(page, size, new Rect(size), new Rect(size));
        }

        public override bool IsPageCountValid => true;
        public override int PageCount => pages.Count;
        public override Size PageSize { get; set; }
        public override IDocumentPaginatorSource Source => null;
    }

    /// <summary>The same for the page images a Gantt view exported (PrintingService.Print).</summary>
    public class GanttPaginator : GanttPaginatorAdvanced
    {
        public GanttPaginator(IEnumerable<ImageInfo> pageInfos) : base(pageInfos.Select(info => info.Export()))
        {
        }
    }
}
