namespace PlannerLib.PlannerEntities
{
    /// <summary>
    /// A task as the dashboard's work items show it. eAttrbuteName names its columns in the
    /// "Power BI" target's view (vw_PowerBI) and in the task reports the calendar is opened on.
    /// </summary>
    public class DashboardWorkItem
    {
        public enum eAttrbuteName
        {
            EntityId,
            Bucket,
            AssignedPersonFriendlyName,
            PlanName,
            PlanId
        }
    }
}
