// Stand-in for AndroidX.Work in the AndroidX bindings: WorkManager runs each enqueued one-time request's worker on a background thread.
using System;
using Android.Content;
using HuntTagDevice;

namespace AndroidX.Work
{
    public sealed class WorkerParameters : Java.Lang.Object
    {
        internal WorkerParameters(Guid id)
        {
            Id = id;
        }

        internal Guid Id { get; }
    }

    public abstract class ListenableWorker : Java.Lang.Object
    {
        protected ListenableWorker(Context appContext, WorkerParameters workerParams)
        {
            // The parameters are dropped and ApplicationContext is internal, so a worker here
            // cannot read its id, its input data or its context, while an AndroidX worker can read
            // all three.
            ApplicationContext = appContext;
        }

        internal Context ApplicationContext { get; }

        public sealed class Result : Java.Lang.Object
        {
            private Result(bool succeeded)
            {
                Succeeded = succeeded;
            }

            internal bool Succeeded { get; }

            public static Result InvokeSuccess() => new Result(true);
        }
    }

    public abstract class Worker : ListenableWorker
    {
        protected Worker(Context context, WorkerParameters workerParams)
            : base(context, workerParams)
        {
        }

        public abstract Result DoWork();
    }

    public abstract class WorkRequest : Java.Lang.Object
    {
        internal WorkRequest(Type workerType)
        {
            WorkerType = workerType;
        }

        internal Guid Id { get; } = Guid.NewGuid();

        internal Type WorkerType { get; }
    }

    public sealed class OneTimeWorkRequest : WorkRequest
    {
        private OneTimeWorkRequest(Type workerType)
            : base(workerType)
        {
        }

        public sealed class Builder
        {
            private readonly Type _workerType;

            private Builder(Type workerType)
            {
                _workerType = workerType;
            }

            public static Builder From<TWorker>()
                where TWorker : ListenableWorker
            {
                return new Builder(typeof(TWorker));
            }

            public OneTimeWorkRequest Build() => new OneTimeWorkRequest(_workerType);
        }
    }

    public sealed class WorkManager : Java.Lang.Object
    {
        private static readonly WorkManager Instance = new WorkManager();

        private WorkManager()
        {
        }

        /// <summary>Takes object because the Xamarin.Essentials stand-in gives Platform.CurrentActivity as object; any context gives the one WorkManager.</summary>
        public static WorkManager GetInstance(object context) => Instance;

        public void Enqueue(WorkRequest request)
        {
            Phone.Enqueue(request);
        }
    }
}
