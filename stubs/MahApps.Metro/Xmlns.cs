// Stand-in for the MahApps.Metro 1.x assembly (not served by the package registry): maps the XAML
// namespace "http://metro.mahapps.com/winfx/xaml/controls" to the stand-in controls. Only the types and
// members that 001_PlannerAddIn and 003_ValtaDex use exist; each derives from the nearest WPF control.
using System.Windows.Markup;

[assembly: XmlnsDefinition(MahApps.Metro.Xmlns.Controls, "MahApps.Metro.Controls")]
[assembly: XmlnsDefinition(MahApps.Metro.Xmlns.Controls, "MahApps.Metro.Controls.Dialogs")]

namespace MahApps.Metro
{
    internal static class Xmlns
    {
        public const string Controls = "http://metro.mahapps.com/winfx/xaml/controls";
    }
}
