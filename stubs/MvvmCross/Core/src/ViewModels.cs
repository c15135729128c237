// Stand-in for MvvmCross 3.5 (Cirrious.MvvmCross): Cirrious.MvvmCross.ViewModels (view models, commands, navigation requests, application). Written from this project's callers.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Windows.Input;
using Cirrious.CrossCore;
using Cirrious.CrossCore.Core;
using Cirrious.CrossCore.Platform;
using Cirrious.MvvmCross.Views;

namespace Cirrious.MvvmCross.ViewModels
{
    public interface IMvxViewModel
    {
        void Start();
    }

    public interface IMvxApplication
    {
        void Initialize();
    }

    public interface IMvxAppStart
    {
        void Start(object hint = null);
    }

    public interface IMvxBundle
    {
        IDictionary<string, string> Data { get; }
    }

    public interface IMvxCommand : ICommand
    {
        void Execute();

        void RaiseCanExecuteChanged();
    }

    public interface IMvxNavigationSerializer
    {
        IMvxTextSerializer Serializer { get; }
    }

    /// <summary>
    /// Who asked for a navigation; carries nothing here.
    /// </summary>
    public class MvxRequestedBy
    {
    }

    public abstract class MvxPresentationHint
    {
    }

    public class MvxClosePresentationHint : MvxPresentationHint
    {
        public MvxClosePresentationHint(IMvxViewModel viewModelToClose)
        {
            ViewModelToClose = viewModelToClose;
        }

        public IMvxViewModel ViewModelToClose { get; private set; }
    }

    public class MvxBundle : IMvxBundle
    {
        public MvxBundle(IDictionary<string, string> data)
        {
            Data = new Dictionary<string, string>(data ?? new Dictionary<string, string>());
        }

        public IDictionary<string, string> Data { get; private set; }
    }

    public class MvxViewModelRequest
    {
        public MvxViewModelRequest(Type viewModelType, IDictionary<string, string> presentationValues)
        {
            ViewModelType = viewModelType;
            PresentationValues = presentationValues;
        }

        public Type ViewModelType { get; }

        public IDictionary<string, string> PresentationValues { get; set; }
    }

    public class MvxViewModelRequest<TViewModel> : MvxViewModelRequest where TViewModel : IMvxViewModel
    {
        private MvxViewModelRequest()
            : base(typeof(TViewModel), null)
        {
        }

        public static MvxViewModelRequest GetDefaultRequest()
        {
            return new MvxViewModelRequest<TViewModel>();
        }
    }

    /// <summary>
    /// Raises PropertyChanged on the main thread (inline while no dispatcher exists).
    /// </summary>
    public abstract class MvxNotifyPropertyChanged : MvxMainThreadDispatchingObject, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged<T>(Expression<Func<T>> property)
        {
            var body = property.Body is UnaryExpression unary ? unary.Operand : property.Body;
            var args = new PropertyChangedEventArgs(((MemberExpression)body).Member.Name);
            InvokeOnMainThread(() => PropertyChanged?.Invoke(this, args));
        }
    }

    /// <summary>
    /// Navigation goes to the view dispatcher, which is MvxSingleton&lt;IMvxMainThreadDispatcher&gt;.Instance.
    /// Parameter values are not passed on: no view model here reads them.
    /// </summary>
    public abstract class MvxNavigatingObject : MvxNotifyPropertyChanged
    {
        protected bool ShowViewModel<TViewModel>(object parameterValuesObject = null, IMvxBundle presentationBundle = null,
            MvxRequestedBy requestedBy = null) where TViewModel : IMvxViewModel
        {
            var request = new MvxViewModelRequest(typeof(TViewModel), presentationBundle?.Data ?? new Dictionary<string, string>());
            var dispatcher = ViewDispatcher;
            return dispatcher != null && dispatcher.ShowViewModel(request);
        }

        protected bool Close(IMvxViewModel viewModel)
        {
            var dispatcher = ViewDispatcher;
            return dispatcher != null && dispatcher.ChangePresentation(new MvxClosePresentationHint(viewModel));
        }

        private static IMvxViewDispatcher ViewDispatcher
        {
            get { return MvxSingleton<IMvxMainThreadDispatcher>.Instance as IMvxViewDispatcher; }
        }
    }

    public abstract class MvxViewModel : MvxNavigatingObject, IMvxViewModel
    {
        public virtual void Start()
        {
        }
    }

    public abstract class MvxApplication : IMvxApplication
    {
        public virtual void Initialize()
        {
        }

        protected void RegisterAppStart(IMvxAppStart appStart)
        {
            Mvx.RegisterSingleton(appStart);
        }
    }

    /// <summary>
    /// A command whose CanExecuteChanged is raised on the main thread.
    /// </summary>
    public class MvxCommand : MvxMainThreadDispatchingObject, IMvxCommand
    {
        private readonly Action _execute;
        private readonly Func<bool> _canExecute;

        public MvxCommand(Action execute)
            : this(execute, null)
        {
        }

        public MvxCommand(Action execute, Func<bool> canExecute)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            return _canExecute == null || _canExecute();
        }

        public void Execute(object parameter)
        {
            if (CanExecute(parameter))
            {
                _execute();
            }
        }

        public void Execute()
        {
            Execute(null);
        }

        public void RaiseCanExecuteChanged()
        {
            InvokeOnMainThread(() => CanExecuteChanged?.Invoke(this, EventArgs.Empty));
        }
    }

    /// <summary>
    /// Plain text form of a navigation request, e.g. for an intent extra: the view model's
    /// assembly-qualified type name, all that the activity it starts reads.
    /// </summary>
    public class MvxNavigationSerializer : IMvxNavigationSerializer, IMvxTextSerializer
    {
        public IMvxTextSerializer Serializer
        {
            get { return this; }
        }

        public string SerializeObject(object toSerialise)
        {
            if (!(toSerialise is MvxViewModelRequest request))
            {
                throw new NotSupportedException("MvxNavigationSerializer.SerializeObject for " + toSerialise?.GetType().FullName);
            }

            return request.ViewModelType.AssemblyQualifiedName;
        }

        public T DeserializeObject<T>(string inputText)
        {
            if (!typeof(T).IsAssignableFrom(typeof(MvxViewModelRequest)))
            {
                throw new NotSupportedException("MvxNavigationSerializer.DeserializeObject for " + typeof(T).FullName);
            }

            return (T)(object)new MvxViewModelRequest(Type.GetType(inputText, true), null);
        }
    }
}

namespace Cirrious.MvvmCross.Views
{
    using Cirrious.MvvmCross.ViewModels;

    public interface IMvxViewPresenter
    {
        void Show(MvxViewModelRequest request);

        void ChangePresentation(MvxPresentationHint hint);
    }

    /// <summary>
    /// The main thread dispatcher that also shows view models; view models reach it through
    /// MvxSingleton&lt;IMvxMainThreadDispatcher&gt;.Instance.
    /// </summary>
    public interface IMvxViewDispatcher : IMvxMainThreadDispatcher
    {
        bool ShowViewModel(MvxViewModelRequest request);

        bool ChangePresentation(MvxPresentationHint hint);
    }
}
