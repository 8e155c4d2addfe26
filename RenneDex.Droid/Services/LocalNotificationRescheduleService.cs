using Android.App;
using Android.App.Job;
using Android.Content;

namespace RenneDex.Droid.Services
{
    //
    // This Job Service listens for the OS to reboot the Android device
    // after which it will re-schedule any notifications that would have
    // otherwise been lost.

    [Service(Name = "com.renvitra.branelin.LocalNotificationRescheduleService", Enabled = true, Exported = false, Label = "Local Notifications ReScheduler", Permission = "android.permission.BIND_JOB_SERVICE")]
    public class LocalNotificationRescheduleService : JobService
    {
        public override bool OnStartJob(JobParameters @params)
        {
            try
            {
                System.Console.WriteLine("Branelin: OnStartJob");

                //
                // We need to reschedule the daily local notifications
                //
                System.Threading.Tasks.Task.Run(async () =>
                {
                    System.Console.WriteLine("Branelin: Starting Reschduler!");
                    var rescheduler = new ReScheduler();
                    await rescheduler.ScheduleReminders();
                    System.Console.WriteLine("Branelin: ReSchedule done!");

                    // Indicate that the job has finished (not rescheduling)
                    JobFinished(@params, false);
                });
                //
                // Returning true means we are not done yet; JobFinished() is
                // called with the JobParameters once the work has completed.
                //
                return true;
            }
            catch (System.Exception ex)
            {
                System.Console.WriteLine("Branelin: Caught exception in LocalNotificationsRescheduleService::OnStartJob {0}", ex.Message);
            }

            return false;
        }

        public override bool OnStopJob(JobParameters @params)
        {
            System.Console.WriteLine("Branelin: OnStopJob");
            return false;   // Do not reschedule
        }
    }
}
