// Stand-in for the Windows Runtime's Windows.Foundation (typed events, async operations) and for the
// AsTask/GetAwaiter extensions that .NET Framework takes from System.Runtime.WindowsRuntime.
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Windows.Foundation;

namespace Windows.Foundation
{
    public delegate void TypedEventHandler<TSender, TResult>(TSender sender, TResult args);

    public enum AsyncStatus
    {
        Started,
        Completed,
        Canceled,
        Error
    }

    public delegate void AsyncOperationCompletedHandler<TResult>(IAsyncOperation<TResult> asyncInfo, AsyncStatus asyncStatus);

    /// <summary>
    /// The Windows Runtime interface also extends IAsyncInfo (Id, ErrorCode, Cancel, Close), and
    /// this stub has none of those.
    /// </summary>
    public interface IAsyncOperation<TResult>
    {
        AsyncOperationCompletedHandler<TResult> Completed { get; set; }
        AsyncStatus Status { get; }
        TResult GetResults();
    }

    /// <summary>An operation run on the thread pool; Completed fires once it ends, at once when set afterwards.</summary>
    internal sealed class AsyncOperation<TResult> : IAsyncOperation<TResult>
    {
        private readonly Task<TResult> _task;
        private AsyncOperationCompletedHandler<TResult> _completed;

        public AsyncOperation(Func<TResult> work)
        {
            _task = Task.Run(work);
            _task.ContinueWith(t => Fire(), TaskContinuationOptions.ExecuteSynchronously);
        }

        public AsyncStatus Status
        {
            get
            {
                if (!_task.IsCompleted) return AsyncStatus.Started;
                return _task.IsFaulted ? AsyncStatus.Error : _task.IsCanceled ? AsyncStatus.Canceled : AsyncStatus.Completed;
            }
        }

        public AsyncOperationCompletedHandler<TResult> Completed
        {
            get { return _completed; }
            // Here a second assignment just replaces the handler, while the Windows Runtime throws
            // on it.
            set
            {
                lock (this)
                {
                    _completed = value;
                    if (!_task.IsCompleted) return;
                }
                Fire();
            }
        }

        public TResult GetResults()
        {
            if (_task.IsFaulted) throw _task.Exception.InnerException;
            if (Status != AsyncStatus.Completed) throw new InvalidOperationException("The operation has not completed.");
            return _task.Result;
        }

        private void Fire()
        {
            AsyncOperationCompletedHandler<TResult> handler;
            lock (this)
            {
                handler = _completed;
            }
            if (handler != null) handler(this, Status);
        }
    }
}

namespace System
{
    public static class WindowsRuntimeSystemExtensions
    {
        public static Task<TResult> AsTask<TResult>(this IAsyncOperation<TResult> source)
        {
            return AsTask(source, CancellationToken.None);
        }

        public static Task<TResult> AsTask<TResult>(this IAsyncOperation<TResult> source, CancellationToken cancellationToken)
        {
            var completion = new TaskCompletionSource<TResult>();
            // The token only cancels the returned task here, while the library's AsTask also calls
            // Cancel on the operation.
            cancellationToken.Register(() => completion.TrySetCanceled());
            source.Completed = (operation, status) =>
            {
                try
                {
                    if (status == AsyncStatus.Canceled) completion.TrySetCanceled();
                    else completion.TrySetResult(operation.GetResults());
                }
                catch (Exception ex)
                {
                    completion.TrySetException(ex);
                }
            };
            return completion.Task;
        }

        public static TaskAwaiter<TResult> GetAwaiter<TResult>(this IAsyncOperation<TResult> source)
        {
            return source.AsTask().GetAwaiter();
        }
    }
}
