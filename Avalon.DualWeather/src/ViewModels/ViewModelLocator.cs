/*
 * Builds one Ninject kernel and serves the app's services and view models from it. App reads its
 * instance from application resources under the ViewModelLocator key. The REST client, aggregator,
 * settings, main and settings view models, and the weather and location services are singletons,
 * so each property returns the same instance on every read.
 */
using System.Collections.Generic;
using Avalon.DualWeather.Infrastructure;
using Avalon.DualWeather.Model.Services;
using Microsoft.Phone.Shell;
using Microsoft.Practices.Prism.Events;
using Ninject;
using Ninject.Parameters;
using RestSharp;

namespace Avalon.DualWeather.ViewModels
{
    public class ViewModelLocator
    {
        private readonly Dictionary<string, LocationWithForecastsViewModel> _locationWithForecastsViewModels = new Dictionary<string, LocationWithForecastsViewModel>();

        readonly StandardKernel _container;
        readonly bool _useDummies;

        public ViewModelLocator()
        {
            // This is fixed to false, so the real services are bound. The dummy branch returns
            // early so no second binding is added after it.
            _useDummies = false;

            _container = new StandardKernel();
            _container.Bind<IRestClient>().To<RestClient>().InSingletonScope();

            _container.Bind<IEventAggregator>().To<EventAggregator>().InSingletonScope();
            
            _container.Bind<Settings>().ToSelf().InSingletonScope();

            _container.Bind<MainViewModel>().ToSelf().InSingletonScope();
            _container.Bind<SettingsViewModel>().ToSelf().InSingletonScope();

            if (_useDummies)
            {
                _container.Bind<IWeatherService>().To<WeatherServiceDummy>().InSingletonScope();
                _container.Bind<ILocationService>().To<LocationServiceDummy>().InSingletonScope();
                return;
            }

            _container.Bind<IWeatherService>().To<WeatherService>().InSingletonScope();
            _container.Bind<ILocationService>().To<LocationService>().InSingletonScope();
        }

        public IEventAggregator EventAggregator{get { return _container.Get<IEventAggregator>(); }}

        public ILocationService LocationService { get { return _container.Get<ILocationService>(); } }

        public MainViewModel MainViewModel { get { return _container.Get<MainViewModel>(); } }

        public LocationWithForecastsViewModel CreateOrGetLocationWithForecastsViewModel(string searchTerm)
        {
            // The argument is matched to the constructor parameter named searchTerm. No binding
            // for this type is registered here, so the kernel builds it through its implicit
            // self-binding.
            return _container.Get<LocationWithForecastsViewModel>(new ConstructorArgument("searchTerm", searchTerm));
        }

        public Settings Settings { get { return _container.Get<Settings>(); } }

        public SettingsViewModel SettingsViewModel { get { return _container.Get<SettingsViewModel>(); } }
    }
}
