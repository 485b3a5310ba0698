/*
 * Schedule appointment carrying plan, bucket, assignee, and task and plan identifiers, which can
 * be copied into a fresh instance.
 */
using Telerik.Windows.Controls.ScheduleView;

namespace ValtaDex.Planner.UtilityUI
{
    public class MyAppointment : Appointment
    {
        public string Plan { get; set; }
        public string Bucket { get; set; }
        public string AssignedTo { get; set; }
        public string TaskId { get; set; }
        public string PlanId { get; set; }

        /// <summary>
        /// Copies only the subject, start, end and the five added strings; any other inherited
        /// appointment data keeps the defaults of a new instance.
        /// </summary>
        public MyAppointment Clone()
        {
            MyAppointment newone = new MyAppointment();
            newone.Subject = Subject;
            newone.Start = Start;
            newone.AssignedTo = AssignedTo;
            newone.End = End;
            newone.Plan = Plan;
            newone.Bucket = Bucket;
            newone.TaskId = TaskId;
            newone.PlanId = PlanId;
            return newone;
        }
    }
}
