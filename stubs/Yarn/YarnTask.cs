// Stand-in for Yarn Spinner for Unity (Yarn.Unity): YarnTask / YarnTask<T> wrap a Task. A default
// (task-less) value counts as complete and gives default(T).
using System.Threading.Tasks;

namespace Yarn.Unity
{
    public readonly struct YarnTask
    {
        public YarnTask(Task task) { Task = task; }
        public Task Task { get; }
        public bool IsCompleted => Task == null || Task.IsCompleted;
        public static YarnTask CompletedTask => new YarnTask(System.Threading.Tasks.Task.CompletedTask);
        public static implicit operator YarnTask(Task task) => new YarnTask(task);
    }

    public readonly struct YarnTask<T>
    {
        public YarnTask(Task<T> task) { Task = task; }
        public Task<T> Task { get; }
        public bool IsCompleted => Task == null || Task.IsCompleted;
        // Read once complete; default(T) for a default, failed or cancelled task.
        public T Result => Task != null && Task.IsCompletedSuccessfully ? Task.Result : default;
        public static implicit operator YarnTask<T>(Task<T> task) => new YarnTask<T>(task);
    }
}
