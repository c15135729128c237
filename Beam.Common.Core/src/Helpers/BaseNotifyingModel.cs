/*
 * Raises PropertyChanged by name, taking the name from a property lambda, from the calling member,
 * or as an empty name that means all properties.
 */
namespace Beam.Common.Core.Helpers
{
	using System;
	using System.ComponentModel;
	using System.Linq.Expressions;
	using System.Runtime.CompilerServices;

	public class BaseNotifyingModel : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		protected virtual void OnPropertyChanged<T>(Expression<Func<T>> selectorExpression)
		{
			if (selectorExpression == null)
			{
				throw new ArgumentNullException("selectorExpression");
			}

			// For () => Title the body is a member access and yields "Title". A method call, or a
			// boxing conversion when T is object and the property is a value type, fails this cast
			// and throws.
			var body = selectorExpression.Body as MemberExpression;

			if (body == null)
			{
				throw new ArgumentException("The body must be a member expression");
			}

			OnPropertyChanged(body.Member.Name);
		}

		protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		protected virtual void RaiseAllPropertiesChanged()
		{
			// An empty name tells INotifyPropertyChanged listeners that every property may have
			// changed.
			OnPropertyChanged(string.Empty);
		}
	}
}
