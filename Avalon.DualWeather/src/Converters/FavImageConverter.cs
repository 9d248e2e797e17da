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
            // A null or false value gives the "addto" icon. Only true gives "removefrom". A value
            // that is not a bool makes the cast throw.
            var inFavourites = (bool?) value;
            var isFavourtite = "addto";
            if (inFavourites != null && inFavourites.Value)
            {
                isFavourtite = "removefrom";
            }
            var uriPath = $"\\appbar.favs.{isFavourtite}.rest.png";
            return new BitmapImage(new Uri(uriPath, UriKind.Relative));
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Binding is one way only.
            throw new NotSupportedException();
        }
    }
}
