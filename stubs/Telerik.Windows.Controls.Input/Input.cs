// Stand-in for Telerik UI for WPF's input controls (assembly Telerik.Windows.Controls.Input):
// RadCalendar and RadSlider are the WPF Calendar and Slider. Own code written from the ValtaDex
// callers.
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.telerik.com/2008/xaml/presentation", "Telerik.Windows.Controls")]
[assembly: XmlnsDefinition("http://schemas.telerik.com/2008/xaml/presentation", "Telerik.Windows.Controls.Calendar")]

namespace Telerik.Windows.Controls
{
    public class RadCalendar : System.Windows.Controls.Calendar
    {
    }

    public class RadSlider : Slider
    {
    }
}

namespace Telerik.Windows.Controls.Calendar
{
    public enum DisplayMode { MonthView }
}
