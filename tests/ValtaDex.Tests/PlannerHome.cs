// The one member of the Planner window (PlannerHome.xaml.cs, a WPF window Mono cannot load) that ReportViewInfo uses.
namespace ValtaDex
{
    public static class PlannerHome
    {
        public static bool IsRefreshReportList = false;
    }
}
