// Stand-in for the maker's GUI messages (CVGuiMsg): alarm requests, of which the code uses the
// removal of a commcell's metrics report schedule.
using System.Collections.Generic;

namespace CVGuiMsg
{
    public enum AlarmAction
    {
        DELETE_REPORT_SCHEDULE
    }

    public class AlarmRequest
    {
        public int commUniId { get; set; }
        public AlarmAction action { get; set; }
    }

    public class ReportSchedule
    {
        public int scheduleId { get; set; }
        public string scheduleName { get; set; }
    }

    public class AlarmResponse
    {
        public int commUniId { get; set; }
        public List<ReportSchedule> removedSchedules { get; set; } = new List<ReportSchedule>();
    }
}
