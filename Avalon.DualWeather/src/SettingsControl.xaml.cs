/*
 * Settings body shown inside the main page's about prompt; its button opens the Marketplace review
 * page for the app.
 */
using System.IO.IsolatedStorage;
using System.Windows;
using System.Windows.Controls;
using Avalon.Common.Utilities;
using Avalon.DualWeather.Infrastructure;
using Microsoft.Phone.Tasks;

namespace Avalon.DualWeather
{
	public partial class SettingsControl : UserControl
	{
	    /// <summary>
	    /// Set before Show and never reset here, so repeated taps open the review task at most once
	    /// per control instance.
	    /// </summary>
	    private bool _isNavigating;

	    public SettingsControl()
		{
			InitializeComponent();
		}

	    private void Button_Click(object sender, RoutedEventArgs e)
	    {
	        if (!_isNavigating)
	        {
	            var myMarketplaceReviewTask = new MarketplaceReviewTask();
	            _isNavigating = true;
	            myMarketplaceReviewTask.Show();
	        }
	    }
	}
}
