/*
 * Records details of each navigation made through these extensions in Cache under four fixed
 * string keys, so the page being shown can read them afterward. Navigate and GoBackToLastPage
 * store the current page's URI and a direction before asking NavigationService to move, and
 * Navigate also stores its parameters and sets the type. The getters read those shared entries
 * back, and each navigation overwrites them.
 */
using System;
using System.Windows.Navigation;

namespace Avalon.Common.Utilities
{
  public static class NavigationServiceExtensions
  {
    private const string LastLocationUri = "LastLocationUri";
    private const string LastNavigationDirection = "LastNavigationDirection";
    private const string LastNavigationType = "LastNavigationType";
    private const string NavigationParameters = "NavigationParameters";

    public static Uri GetLastLocationUri(this NavigationService service)
    {
      return Cache.Get(LastLocationUri) as Uri;
    }

    public static NavigationDirection GetLastNavigationDirection(this NavigationService service)
    {
      // Falls back to Forward when nothing has been stored yet.
      return (NavigationDirection)(Cache.Get(LastNavigationDirection) ?? NavigationDirection.Forward);
    }

    public static NavigationType GetLastNavigationType(this NavigationService service)
    {
      // With no default, unboxing a missing (null) entry throws.
      return (NavigationType)Cache.Get(LastNavigationType);
    }

    public static object[] GetLastPassedNavigationParameters(this NavigationService service)
    {
      return Cache.Get(NavigationParameters) as object[];
    }

    /// <summary>
    /// Leaves the stored parameters and type as they were, so they still hold values from the
    /// previous Navigate.
    /// </summary>
    public static void GoBackToLastPage(this NavigationService service)
    {
      if (service.CanGoBack)
      {
        SetLastLocationUri(service.CurrentSource);
        SetLastNavigationDirection(NavigationDirection.Back);
        service.GoBack();
      }
    }

    public static void Navigate(this NavigationService service, string destinationUri, params object[] parameters)
    {
      Cache.Add(NavigationParameters, parameters);
      SetLastLocationUri(service.CurrentSource);
      SetLastNavigationDirection(NavigationDirection.Forward);
      SetLastNavigationType(NavigationType.Navigation);
      service.Navigate(new Uri(destinationUri, UriKind.RelativeOrAbsolute));
    }

    /// <summary>
    /// Public so other code can record Deactivated or Closed.
    /// </summary>
    public static void SetLastNavigationType(NavigationType type)
    {
      Cache.Add(LastNavigationType, type);
    }

    #region Helpers

    private static void SetLastLocationUri(Uri uri)
    {
      Cache.Add(LastLocationUri, uri);
    }

    private static void SetLastNavigationDirection(NavigationDirection direction)
    {
      Cache.Add(LastNavigationDirection, direction);
    }

    #endregion
  }

  public enum NavigationDirection
  {
    Forward,
    Back
  }

  public enum NavigationType
  {
    Navigation,
    Deactivated,
    Closed
  }
}
