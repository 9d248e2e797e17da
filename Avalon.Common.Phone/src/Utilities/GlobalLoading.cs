/*
 * Keeps one shared set of named loading tokens and mirrors it onto a system-tray progress
 * indicator. Initialize creates the indicator and hooks frame navigation so each new page is given
 * it. Each token added or removed then refreshes the indicator's animation and text.
 */
using Avalon.Common.ViewModels;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using System.Collections.Generic;
using System.Windows.Navigation;

namespace Avalon.Common.Utilities
{
    public class GlobalLoading : ViewModelBase
    {
        #region Constructor

        private GlobalLoading() { }

        /// <summary>
        /// Created on first access, with no locking around the check and assignment.
        /// </summary>
        public static GlobalLoading Instance { get { return _instance ?? (_instance = new GlobalLoading()); } }

        #endregion

        #region Fields

        private static GlobalLoading _instance;
        private int _loadingCount;
        private ProgressIndicator _mangoIndicator;
        private string _loadingTokenType;
        /// <summary>
        /// Duplicate names are allowed; each add needs its own remove, since List.Remove drops only
        /// the first match.
        /// </summary>
        private readonly List<string> _tokens = new List<string>();

        #endregion

        #region Properties

        public bool IsLoading { get { return _tokens.Count > 0; } }

        #endregion

        #region Methods

        public void Initialize(PhoneApplicationFrame frame, string loadingTokenType)
        {
            _mangoIndicator = new ProgressIndicator() ;
            _loadingTokenType = loadingTokenType;
            frame.Navigated += OnRootFrameNavigated;
        }

        public void AddLoadingToken(string tokenName)
        {
            _tokens.Add(tokenName);
            NotifyValueChanged();
        }

        public void RemoveLoadingToken(string tokenName)
        {
            // Removing a name that is not present changes nothing but still refreshes the
            // indicator.
            _tokens.Remove(tokenName);
            NotifyValueChanged();
        }

        private void NotifyValueChanged()
        {
            // Before Initialize the indicator is null, so token changes are only recorded.
            if(_mangoIndicator != null)
            {
                _mangoIndicator.IsIndeterminate = IsLoading;
                _mangoIndicator.Text = IsLoading ? LoadingText : "";
                // Once shown, the indicator stays visible; with no tokens it just stops animating
                // and shows empty text.
                if(!_mangoIndicator.IsVisible)
                {
                    _mangoIndicator.IsVisible = true;
                }
            }
        }

        private string LoadingText
        {
            get
            {
                // Read only while tokens exist. With tokens ["Feed"] this gives "Loading Feed...";
                // with three tokens and type "Item" it gives "Loading 3 items...".
                return string.Format(
                    _tokens.Count > 1 ? "Loading {0} {1}s..." : "Loading {2}...",
                    _tokens.Count.ToString(),
                    _loadingTokenType.ToLower(),
                    _tokens[0]);
            }
        }

        #endregion
        
        #region Event Handlers

        private void OnRootFrameNavigated(object sender, NavigationEventArgs e)
        {
            var page = e.Content as PhoneApplicationPage;
            if(page != null)
            {
                // Every page receives the same indicator instance, so the loading state carries
                // across navigation.
                page.SetValue(SystemTray.ProgressIndicatorProperty, _mangoIndicator);
            }
        }
        
        #endregion
    }

}
