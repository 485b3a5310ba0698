// Stand-in for the Xceed.Wpf.Toolkit assembly (Extended WPF Toolkit; not served by the package
// registry): maps "http://schemas.xceed.com/wpf/xaml/toolkit" to the stand-in controls. Only the types
// and members that 001_PlannerAddIn and 003_ValtaDex use exist.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]
[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit.Primitives")]

namespace Xceed.Wpf.Toolkit.PropertyGrid.Attributes
{
    // SelectObject.xaml.cs imports this namespace but uses none of its attributes.
    internal static class NoneUsed
    {
    }
}
