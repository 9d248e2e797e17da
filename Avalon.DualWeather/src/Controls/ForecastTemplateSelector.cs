/*
 * Picks the content template from the view model type, looking it up in the control's own
 * Resources. Content of any other type keeps the current template.
 */
using System.Windows;
using Avalon.DualWeather.ViewModels;
using Microsoft.Practices.Prism.ViewModel;

namespace Avalon.DualWeather.Controls
{
    public class ForecastTemplateSelector : DataTemplateSelector
    {
        protected override void OnContentChanged(object oldContent, object newContent)
        {
            if (newContent is CurrentWeatherViewModel)
            {
                ContentTemplate = Resources["CurrentWeatherTemplate"] as DataTemplate;
            }
            else if (newContent is ForecastViewModel)
            {
                ContentTemplate = Resources["ForecastTemplate"] as DataTemplate;
            }
        }
    }
}
