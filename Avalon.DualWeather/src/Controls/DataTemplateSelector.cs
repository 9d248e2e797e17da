using System.Windows.Controls;

namespace Avalon.DualWeather.Controls
{
    /// <summary>
    /// Shows its content through a template that a subclass picks in OnContentChanged.
    /// </summary>
    public abstract class DataTemplateSelector : ContentControl
    {
    }
}
