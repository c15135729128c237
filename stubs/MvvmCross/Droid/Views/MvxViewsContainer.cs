// Stand-in for MvvmCross 3.5 (Cirrious.MvvmCross.Droid): the views container that pairs views and view models by name. Written from this project's callers.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Cirrious.CrossCore.Exceptions;

namespace Cirrious.MvvmCross.Droid.Views
{
    /// <summary>
    /// Pairs each activity type of the view assembly with the view model of the app assembly named
    /// like it: XView or XActivity -> XViewModel.
    /// </summary>
    internal sealed class MvxViewsContainer
    {
        private readonly Dictionary<Type, Type> _viewModelByView = new Dictionary<Type, Type>();
        private readonly Dictionary<Type, Type> _viewByViewModel = new Dictionary<Type, Type>();

        internal MvxViewsContainer(Assembly viewAssembly, Assembly viewModelAssembly)
        {
            var viewModels = viewModelAssembly.GetTypes()
                .Where(type => !type.IsAbstract && type.Name.EndsWith("ViewModel", StringComparison.Ordinal))
                .GroupBy(type => type.Name)
                .ToDictionary(group => group.Key, group => group.First());
            foreach (var view in viewAssembly.GetTypes().Where(type => !type.IsAbstract && typeof(MvxActivity).IsAssignableFrom(type)))
            {
                if (viewModels.TryGetValue(ViewModelName(view), out var viewModel))
                {
                    _viewModelByView[view] = viewModel;
                    _viewByViewModel[viewModel] = view;
                }
            }
        }

        internal static MvxViewsContainer Current { get; set; }

        internal Type GetViewType(Type viewModelType)
        {
            if (!_viewByViewModel.TryGetValue(viewModelType, out var viewType))
            {
                throw new MvxException("View not found for " + viewModelType.FullName);
            }

            return viewType;
        }

        internal Type GetViewModelType(Type viewType)
        {
            if (!_viewModelByView.TryGetValue(viewType, out var viewModelType))
            {
                throw new MvxException("View model not found for " + viewType.FullName);
            }

            return viewModelType;
        }

        private static string ViewModelName(Type viewType)
        {
            var name = viewType.Name;
            foreach (var postfix in new[] { "View", "Activity" })
            {
                if (name.EndsWith(postfix, StringComparison.Ordinal))
                {
                    return name.Substring(0, name.Length - postfix.Length) + "ViewModel";
                }
            }

            return name + "ViewModel";
        }
    }
}
