// Stand-in for Xamarin.CommunityToolkit.ObjectModel (AsyncCommand, AsyncCommand<T>, IAsyncCommand<T>) and
// ObjectModel.Internals.BaseCommand<T>: a command that runs its task and reports whether it can execute.
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.CommunityToolkit.ObjectModel.Internals;

namespace Xamarin.CommunityToolkit.ObjectModel.Internals
{
    public abstract class BaseCommand<TCanExecute> : ICommand
    {
        readonly Func<TCanExecute, bool> canExecute;
        readonly bool allowsMultipleExecutions;
        int executions;

        protected BaseCommand(Func<TCanExecute, bool> canExecute, bool allowsMultipleExecutions)
        {
            this.canExecute = canExecute ?? (_ => true);
            this.allowsMultipleExecutions = allowsMultipleExecutions;
        }

        public event EventHandler CanExecuteChanged;

        public bool IsExecuting => executions > 0;

        public bool AllowsMultipleExecutions => allowsMultipleExecutions;

        public bool CanExecute(object parameter)
        {
            if (!allowsMultipleExecutions && IsExecuting)
                return false;
            return canExecute(parameter is TCanExecute value ? value : default);
        }

        public void ChangeCanExecute() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);

        public abstract void Execute(object parameter);

        protected async Task RunAsync(Func<Task> run, Action<Exception> onException, bool continueOnCapturedContext)
        {
            executions++;
            if (executions == 1 && !allowsMultipleExecutions)
                ChangeCanExecute();
            try
            {
                await run().ConfigureAwait(continueOnCapturedContext);
            }
            catch (Exception ex) when (onException != null)
            {
                onException(ex);
            }
            finally
            {
                executions--;
                if (executions == 0 && !allowsMultipleExecutions)
                    ChangeCanExecute();
            }
        }
    }
}

namespace Xamarin.CommunityToolkit.ObjectModel
{
    public interface IAsyncCommand : ICommand
    {
        Task ExecuteAsync();
        void ChangeCanExecute();
    }

    public interface IAsyncCommand<in T> : ICommand
    {
        Task ExecuteAsync(T parameter);
        void ChangeCanExecute();
    }

    public class AsyncCommand : BaseCommand<object>, IAsyncCommand
    {
        readonly Func<Task> execute;
        readonly Action<Exception> onException;
        readonly bool continueOnCapturedContext;

        public AsyncCommand(Func<Task> execute, Func<object, bool> canExecute = null, Action<Exception> onException = null,
            bool continueOnCapturedContext = false, bool allowsMultipleExecutions = true)
            : base(canExecute, allowsMultipleExecutions)
        {
            this.execute = execute ?? throw new ArgumentNullException(nameof(execute));
            this.onException = onException;
            this.continueOnCapturedContext = continueOnCapturedContext;
        }

        public AsyncCommand(Func<Task> execute, Func<bool> canExecute, Action<Exception> onException = null,
            bool continueOnCapturedContext = false, bool allowsMultipleExecutions = true)
            : this(execute, canExecute == null ? null : new Func<object, bool>(_ => canExecute()), onException, continueOnCapturedContext, allowsMultipleExecutions)
        {
        }

        public Task ExecuteAsync() => RunAsync(execute, onException, continueOnCapturedContext);

        public override async void Execute(object parameter) => await ExecuteAsync();
    }

    public class AsyncCommand<T> : BaseCommand<object>, IAsyncCommand<T>
    {
        readonly Func<T, Task> execute;
        readonly Action<Exception> onException;
        readonly bool continueOnCapturedContext;

        public AsyncCommand(Func<T, Task> execute, Func<object, bool> canExecute = null, Action<Exception> onException = null,
            bool continueOnCapturedContext = false, bool allowsMultipleExecutions = true)
            : base(canExecute, allowsMultipleExecutions)
        {
            this.execute = execute ?? throw new ArgumentNullException(nameof(execute));
            this.onException = onException;
            this.continueOnCapturedContext = continueOnCapturedContext;
        }

        public AsyncCommand(Func<T, Task> execute, Func<bool> canExecute, Action<Exception> onException = null,
            bool continueOnCapturedContext = false, bool allowsMultipleExecutions = true)
            : this(execute, canExecute == null ? null : new Func<object, bool>(_ => canExecute()), onException, continueOnCapturedContext, allowsMultipleExecutions)
        {
        }

        public Task ExecuteAsync(T parameter) => RunAsync(() => execute(parameter), onException, continueOnCapturedContext);

        public override async void Execute(object parameter) => await ExecuteAsync(ToParameter(parameter));

        // A XAML CommandParameter arrives as text: turn it into T the way a binding would.
        static T ToParameter(object parameter)
        {
            // A parameter that is neither a T nor null goes through T's TypeConverter here, so "3"
            // becomes 3 for an int command. The toolkit instead throws
            // InvalidCommandParameterException for a parameter of the wrong type. It also throws
            // for null when T is a non-nullable value type, where this stub passes default(T).
            if (parameter is T value)
                return value;
            if (parameter == null)
                return default;
            var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            var converter = TypeDescriptor.GetConverter(type);
            if (converter.CanConvertFrom(parameter.GetType()))
                return (T)converter.ConvertFrom(parameter);
            throw new InvalidCastException($"Command parameter of type {parameter.GetType()} is not a {typeof(T)}");
        }
    }
}
