/*
 * Negates a bool for MvvmCross bindings, so a true source value shows as false in the view and a
 * false one as true.
 */
namespace Beam.Common.Core.Converters
{
	using System;
	using System.Globalization;
	using Cirrious.CrossCore.Converters;

	public class InvertBooleanValueConverter : MvxValueConverter<bool, bool>
	{
		protected override bool Convert(bool value, Type targetType, object parameter, CultureInfo culture)
		{
			return !value;
		}
	}
}
