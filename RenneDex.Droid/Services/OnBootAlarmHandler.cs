using System;
using Android.App;
using Android.App.Job;
using Android.Content;
using Java.Lang;

namespace RenneDex.Droid.Services
{
    //
    // This handler listens for Android to broadcast that is has rebooted. We will
    // never know about any local notifications that might have been schedule or in
    // the process of being serviced at the time of shutdown. So, each time we are
    // started we schedule a job that re-schedules them.

    [BroadcastReceiver(Name = "com.renvitra.branelin.OnBootAlarmHandler", Enabled = true, Exported = true, Label = "Local Notifications On Boot Broadcast Receiver")]
    [IntentFilter(new[] { "android.intent.action.BOOT_COMPLETED" })]
    public class OnBootAlarmHandler : BroadcastReceiver
    {
        public override void OnReceive(Context context, Intent intent)
        {
            try
            {
                Class cls = Class.FromType(typeof(LocalNotificationRescheduleService));
                var jobName = new ComponentName(context, cls);

                var builder = new JobInfo.Builder(1, jobName);

                builder.SetOverrideDeadline(5000);

                JobInfo job = builder.Build();
                if (job != null)
                {
                    //
                    // Schedule the ReScheduler service
                    //

                    var jobScheduler = (JobScheduler)Android.App.Application.Context.GetSystemService(Context.JobSchedulerService);

                    int result = jobScheduler?.Schedule(job) ?? 0;

                    if (result == JobScheduler.ResultSuccess)
                        System.Console.WriteLine("Scheduled OK");
                    else
                        System.Console.WriteLine("Scheduled FAILED");
                }
            }
            catch (System.Exception ex)
            {
                System.Console.WriteLine("Branelin: Caught exception in OnBootAlarmHandler::OnReceive {0}", ex.Message);
            }
        }
    }
}
