/*
 * Turns a bound favourite flag into the app bar icon: true gives the removefrom image, and null or
 * false gives a relative URI such as \appbar.favs.addto.rest.png.
 */
using System;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using Avalon.Common.Utilities;

namespace Avalon.DualWeather.Converters
{
    public class FavImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A non-null value that is not a bool makes this cast throw InvalidCastException.
            var inFavourites = (bool?) value;
            var iconAction = "addto";
            if (inFavourites != null && inFavourites.Value)
            {
                iconAction = "removefrom";
            }
            var uriPath = $"\\appbar.favs.{iconAction}.rest.png";
            return new BitmapImage(new Uri(uriPath, UriKind.Relative));
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Works one way only; a TwoWay binding throws on write-back.
            throw new NotSupportedException();
        }
    }
}
