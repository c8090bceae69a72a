/*
 * Produces an iCalendar download for one task of the current instance, chosen by the TaskID query
 * value. The task's due date becomes a 15-minute event at 18:00 local time, plus a to-do due at
 * the same moment, and both carry the task text. Times are converted to UTC and written in the
 * yyyyMMddTHHmm00Z form. A task without a due date, or no matching row, gives an empty response.
 */
using System;
using System.Data.SqlClient;
using System.Diagnostics.CodeAnalysis;
using System.Text;
using System.Web;
using System.Web.SessionState;
using NorviNix;

namespace ZendeBex
{
    public class GetICalendarTask : IHttpHandler, IReadOnlySessionState
    {
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public void ProcessRequest(HttpContext context)
        {
            HttpResponse response = context.Response;

            // Int32.Parse throws on a missing or non-numeric TaskID, so such requests end in an
            // exception.
            int taskID = Int32.Parse(context.Request.QueryString["TaskID"]);

            using (SqlCommand cmd = DBUtils.GetNewCommandObject())
            using (cmd.Connection)
            {
                cmd.Connection.Open();

                cmd.CommandText = "SELECT * FROM crmTasks WHERE TaskID=" + taskID + " AND InstanceID=@InstanceID";
                cmd.Parameters.AddWithValue("@InstanceID", Instance.CurrentInstanceID);
                SqlDataReader r = cmd.ExecuteReader();
                //a task without a due date has no time for the event
                if (r.Read() && !(r["DueDate"] is DBNull))
                {
                    // On a server at UTC+2 any due date gives a start of 1600Z and an end of 1615Z
                    // on that day.
                    DateTime startTime = Convert.ToDateTime(r["DueDate"]).Date.AddHours(18).ToUniversalTime(),
                        endTime = startTime.AddMinutes(15),
                        currentTime = DateTime.Now.ToUniversalTime();

                    StringBuilder sb = new StringBuilder();
                    sb.AppendLine("BEGIN:VCALENDAR");
                    sb.AppendLine("VERSION:2.0");
                    sb.AppendLine("PRODID:-//Jitbit//CRM//EN");
                    sb.AppendLine("METHOD:REQUEST");
                    sb.AppendLine("BEGIN:VEVENT");
                    // Seconds are always written as 00, so every stamp carries minute precision
                    // only.
                    sb.AppendLine("DTSTART:" + startTime.ToString("yyyyMMdd") + "T" + startTime.ToString("HHmm") + "00Z");
                    sb.AppendLine("DTEND:" + endTime.ToString("yyyyMMdd") + "T" + endTime.ToString("HHmm") + "00Z");
                    sb.AppendLine("SEQUENCE:0");
                    sb.AppendLine("UID:1");
                    sb.AppendLine("DTSTAMP:" + currentTime.ToString("yyyyMMdd") + "T" + currentTime.ToString("HHmm") + "00Z");
                    sb.AppendLine("DESCRIPTION:" + r["TaskText"]);
                    sb.AppendLine("SUMMARY:" + r["TaskText"]);
                    sb.AppendLine("END:VEVENT");
                    sb.AppendLine("BEGIN:VTODO");
                    sb.AppendLine("DTSTAMP:" + currentTime.ToString("yyyyMMdd") + "T" + currentTime.ToString("HHmm") + "00Z");
                    sb.AppendLine("SEQUENCE:2");
                    sb.AppendLine("UID:2");
                    sb.AppendLine("DUE:" + startTime.ToString("yyyyMMdd") + "T" + startTime.ToString("HHmm") + "00Z");
                    sb.AppendLine("STATUS:NEEDS-ACTION");
                    sb.AppendLine("SUMMARY:" + r["TaskText"]);
                    sb.AppendLine("END:VTODO");
                    sb.AppendLine("END:VCALENDAR");


                    response.ContentType = "text/calendar";

                    // The attachment header makes browsers save the text as CalendarEvent.ics.
                    response.AddHeader("content-disposition", "attachment; filename=CalendarEvent.ics");

                    response.Write(sb);

                }
                r.Close();
                cmd.Connection.Close();
            }
        }

        public bool IsReusable { get { return true; } }
    }
}
