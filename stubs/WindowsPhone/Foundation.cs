// Stand-in for the Windows Phone 8 platform: the Windows Runtime async types and geometry of
// Windows.Foundation, and the await support the runtime gives them. Plain: each operation wraps a
// .NET task.
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace Windows.Foundation
{
    public enum AsyncStatus
    {
        Started = 0,
        Completed = 1,
        Canceled = 2,
        Error = 3,
    }

    public delegate void TypedEventHandler<TSender, TResult>(TSender sender, TResult args);

    /// <summary>
    /// An asynchronous action: a task that can be cancelled and tells its status.
    /// </summary>
    public interface IAsyncAction
    {
        AsyncStatus Status { get; }

        void Cancel();

        Task AsTask();
    }

    /// <summary>
    /// An asynchronous operation with a result, read by GetResults once it has completed.
    /// </summary>
    public interface IAsyncOperation<TResult>
    {
        AsyncStatus Status { get; }

        void Cancel();

        TResult GetResults();

        Task<TResult> AsTask();
    }

    /// <summary>
    /// Runs a body that is given a cancellation token; Cancel trips the token.
    /// </summary>
    public class AsyncOperation<TResult> : IAsyncOperation<TResult>, IAsyncAction
    {
        private readonly CancellationTokenSource cancellation = new CancellationTokenSource();
        private readonly Task<TResult> task;

        public AsyncOperation(Func<CancellationToken, Task<TResult>> body)
        {
            task = body(cancellation.Token);
        }

        public AsyncStatus Status
        {
            get
            {
                if (!task.IsCompleted)
                {
                    return AsyncStatus.Started;
                }
                if (task.IsCanceled)
                {
                    return AsyncStatus.Canceled;
                }
                return task.IsFaulted ? AsyncStatus.Error : AsyncStatus.Completed;
            }
        }

        public void Cancel()
        {
            cancellation.Cancel();
        }

        public TResult GetResults()
        {
            return task.GetAwaiter().GetResult();
        }

        public Task<TResult> AsTask()
        {
            return task;
        }

        Task IAsyncAction.AsTask()
        {
            return task;
        }

        public static AsyncOperation<TResult> FromResult(TResult result)
        {
            return new AsyncOperation<TResult>(token => Task.FromResult(result));
        }
    }

    public struct Size
    {
        public Size(double width, double height)
        {
            Width = width;
            Height = height;
        }

        public double Width { get; set; }

        public double Height { get; set; }
    }

    public struct Rect
    {
        public Rect(double x, double y, double width, double height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        public double X { get; set; }

        public double Y { get; set; }

        public double Width { get; set; }

        public double Height { get; set; }
    }
}

namespace System
{
    /// <summary>
    /// Lets the Windows Runtime async types be awaited.
    /// </summary>
    public static class WindowsRuntimeSystemExtensions
    {
        public static TaskAwaiter GetAwaiter(this global::Windows.Foundation.IAsyncAction action)
        {
            return action.AsTask().GetAwaiter();
        }

        public static TaskAwaiter<TResult> GetAwaiter<TResult>(this global::Windows.Foundation.IAsyncOperation<TResult> operation)
        {
            return operation.AsTask().GetAwaiter();
        }
    }
}
