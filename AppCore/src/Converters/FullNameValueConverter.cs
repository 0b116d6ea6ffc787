/*
 * Joins a user's first and last name with a space; a value that is not a User gives null.
 */
using System;
using System.Globalization;
using AppCore.Data.Entities;
using MvvmCross.Platform.Converters;

namespace AppCore.Converters
{
    public class FullNameValueConverter : MvxValueConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var user = value as User;
            if (user == null)
                return null;

            // Null name parts become empty in interpolation, so a missing last name leaves a
            // trailing space.
            return $"{user.FirstName} {user.LastName}";
        }
    }
}
