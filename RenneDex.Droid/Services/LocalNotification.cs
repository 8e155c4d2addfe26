/*
 * Settable data for one notification, which ScheduledAlarmHandler rebuilds from XML with
 * XmlSerializer.
 */
using System;
using System.Xml.Serialization;

namespace RenneDex.Droid.Services
{
    public class LocalNotification
    {
        public string Title { get; set; }
        public string Body { get; set; }
        public int Id { get; set; }
        public int IconId { get; set; }
        public DateTime NotifyTime { get; set; }
    }
}
