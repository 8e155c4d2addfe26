using System;

namespace RenneDex.DeviceInterface
{
    public interface ILocalNotifications
    {
        void Show(string title, string body, int id = 0);
        void Show(string title, string body, int id, DateTime notifyTime);

        void Cancel(int id);
    }
}
