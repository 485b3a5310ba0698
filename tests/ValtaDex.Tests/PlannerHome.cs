// The one member of the Planner window (PlannerHome.xaml.cs, not built yet) that ReportViewInfo uses.
namespace ValtaDex
{
    public static class PlannerHome
    {
        public static bool IsRefreshReportList = false;
    }
}
