/*
 * Extends the plugin's local notification interface with overloads that show a notification now or
 * at a given time, and cancel one by id.
 */
using System;

namespace RenneDex.DeviceInterface
{
    public interface ILocalNotifications : Plugin.LocalNotifications.Abstractions.ILocalNotifications
    {
        void Show(string title, string body, int id = 0);
        void Show(string title, string body, int id, DateTime notifyTime);

        void Cancel(int id);
    }
}
