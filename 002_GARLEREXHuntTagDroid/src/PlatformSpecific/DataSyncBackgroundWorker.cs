/*
 * Lets WorkManager start the same sync timers that DataSyncBackgroundService sets up, at most once
 * per process.
 */
using AndroidX.Work;

namespace GARLEREX.HuntTag.Droid.PlatformSpecific
{
    public class DataSyncBackgroundWorker : Worker
    {
        private static readonly object syncObject = new object();
        private static bool workersInitialized = false;

        public DataSyncBackgroundWorker(Android.Content.Context context, WorkerParameters workerParameters)
            : base(context, workerParameters)
        {

        }

        public override AndroidX.Work.ListenableWorker.Result DoWork()
        {
            // The lock and the static flag make concurrent or repeated DoWork calls schedule the
            // timers only once; later runs just report success.
            lock (syncObject)
            {
                if (!workersInitialized)
                {
                    DataSyncBackgroundService.SetupInitialOverrideSettings();
                    DataSyncBackgroundService.SetupInitialCustomerDataSync();
                    DataSyncBackgroundService.SetupRepeatOverrideSettings();
                    DataSyncBackgroundService.SetupRepeatCustomerDataSync();

                    workersInitialized = true;
                }
            }

            // Success is reported at once, and the scheduled timers keep running after DoWork
            // returns.
            return AndroidX.Work.ListenableWorker.Result.InvokeSuccess();
        }
    }
}
