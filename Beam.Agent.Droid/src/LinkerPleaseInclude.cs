/*
 * Holds methods that subscribe to events and read or write members of Android widgets, collection
 * and property-change interfaces, commands and the MvvmCross property injector, so these members
 * are referenced from code.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows.Input;
using Android.App;
using Android.Content;
using Android.Text;
using Android.Views;
using Android.Widget;
using Cirrious.CrossCore.IoC;
using Cirrious.MvvmCross.Binding.Droid.Views;
using CompoundButton = Android.Widget.CompoundButton;

namespace Beam.Agent.Droid
{
	// This class is never actually executed, but when Xamarin linking is enabled it does how to ensure types and properties
	// are preserved in the deployed app
	public class LinkerPleaseInclude
	{
		public void Include(Button button)
		{
			// Assigning a property to itself inside the handler references both its getter and its
			// setter without changing the value.
			button.Click += (s, e) => button.Text = button.Text;
		}

		public void Include(CheckBox checkBox)
		{
			// Toggling Checked references both the getter and the setter; Switch and
			// CompoundButton use the same pattern.
			checkBox.CheckedChange += (sender, args) => checkBox.Checked = !checkBox.Checked;
		}

		public void Include(Switch @switch)
		{
			@switch.CheckedChange += (sender, args) => @switch.Checked = !@switch.Checked;
		}

		public void Include(View view)
		{
            view.Click += (s, e) => view.ContentDescription = view.ContentDescription;
        }

        public void Include(TextView text)
		{
			text.TextChanged += (sender, args) => text.Text = text.Text;
			// Concatenating with an empty string reads Hint and then writes it back, which
			// references both accessors.
			text.Hint = "" + text.Hint;
		}
		public void Include(CheckedTextView text)
		{
			text.TextChanged += (sender, args) => text.Text = text.Text;
			text.Hint = "" + text.Hint;
		}

		public void Include(CompoundButton cb)
		{
			cb.CheckedChange += (sender, args) => cb.Checked = !cb.Checked;
		}

		public void Include(SeekBar sb)
		{
			sb.ProgressChanged += (sender, args) => sb.Progress += 1;
		}

		public void Include(Activity act)
		{
			act.Title += "";
		}

		public void Include(INotifyCollectionChanged changed)
		{
			// The format call reads every property of the collection-change event arguments.
			changed.CollectionChanged += (s, e) => string.Format("{0}{1}{2}{3}{4}", e.Action, e.NewItems, e.NewStartingIndex, e.OldItems, e.OldStartingIndex);
		}

		public void Include(ICommand command)
		{
			// The handler references CanExecute and Execute as well as the CanExecuteChanged
			// event.
			command.CanExecuteChanged += (s, e) => { if (command.CanExecute(null)) { command.Execute(null); } };
		}

		public void Include(MvxPropertyInjector injector)
		{
			// Creating an instance references the parameterless constructor.
			injector = new MvxPropertyInjector();
		}

		public void Include(INotifyPropertyChanged changed)
		{
			changed.PropertyChanged += (sender, e) => { var test = e.PropertyName; };
		}
	}
}
