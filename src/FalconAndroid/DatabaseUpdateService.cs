/*
 * Cancels the scheduled database-update job by its fixed id through JobScheduler, which exists
 * only from Lollipop on; on older versions, or when the service is unavailable, it does nothing.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Content.PM;
using Android.Util;
using Android.App.Job;


namespace FalconAndroid
{
    public class DatabaseUpdateService
    {
        private static NLog.Logger Log = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Must equal the id the job was scheduled with, or Cancel matches nothing.
        /// </summary>
        private static int JOB_DB_UPDATE_ID = 1;

        public static void CancelScheduledServices()
        {
            if (Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
            {
                var jobScheduler = (JobScheduler) Application.Context.GetSystemService(Context.JobSchedulerService);
                if (jobScheduler != null)
                {
                    jobScheduler.Cancel(JOB_DB_UPDATE_ID);
                }
            }
        }
    }
}
