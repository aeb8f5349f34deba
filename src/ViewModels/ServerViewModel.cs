/*
 * Lets the user enter a server address, port and HTTPS choice, checks through the mobile service
 * that the server can be reached, and saves the settings only when that check succeeds.
 * Construction loads any saved settings and, if they exist, checks them at once on a background
 * task; the status shows connecting until the result is posted back to the main thread. Each
 * ConnectionStatus value maps to a localized ConnectionStatusText. The same mapping is repeated on
 * appearing and on each language toggle, so the text follows the current language while the page
 * is shown.
 */
using CyreRo.Helpers;
using CyreRo.Languages;
using CyreRo.ServiceModels;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace CyreRo.ViewModels
{
    public class ServerViewModel : ViewModelBase
    {
        #region Properties

        private ServerConnectionStatus _connectionStatus;

        private string _serverIP;
        public string ServerIP
        {
            // Null reads as an empty string, so the ServerSettings objects built below never
            // receive a null address or port.
            get => _serverIP != null ? _serverIP : string.Empty;
            set
            {
                _serverIP = value;
                RaisePropertyChanged(() => ServerIP);
            }
        }

        private string _serverPort;
        public string ServerPort
        {
            get => _serverPort != null ? _serverPort : string.Empty;
            set
            {
                _serverPort = value;
                RaisePropertyChanged(() => ServerPort);
            }
        }

        private bool _isHttps;
        public bool IsHttps
        {
            get => _isHttps;
            set
            {
                _isHttps = value; 
                RaisePropertyChanged(() => IsHttps);
            }
        }

        private string _connectionStatusText;
        /// <summary>
        /// Setting the status also sets its text. Connected and NotConnected each have their own
        /// text, and any other value is shown as connecting.
        /// </summary>
        public ServerConnectionStatus ConnectionStatus
        {
            get => _connectionStatus;
            set
            {
                _connectionStatus = value;

                if (_connectionStatus == ServerConnectionStatus.Connected)
                {
                    ConnectionStatusText = AppResources.ConnectedStatus;
                }
                else if (_connectionStatus == ServerConnectionStatus.NotConnected)
                {
                    ConnectionStatusText = AppResources.NotConnectedStatus;
                }
                else
                {
                    ConnectionStatusText = AppResources.ConnectingStatus;
                }

                RaisePropertyChanged(() => ConnectionStatus);
            }
        }

        public string ConnectionStatusText
        {
            get => _connectionStatusText;
            set
            {
                _connectionStatusText = value;
                RaisePropertyChanged(() => ConnectionStatusText);
            }
        }

        public Command ValidateServerAddressCommand { get; }
        #endregion

        public override void OnAppearing()
        {
            base.OnAppearing();
            IsDataSyncPending = false;
            Title = LocalizationResourceManager.Instance["ServerPageTitle"];

            // The text is rebuilt from the stored status, because the resource language may have
            // changed since the status was last set.
            if (_connectionStatus == ServerConnectionStatus.Connected)
            {
                ConnectionStatusText = AppResources.ConnectedStatus;
            }
            else if (_connectionStatus == ServerConnectionStatus.NotConnected)
            {
                ConnectionStatusText = AppResources.NotConnectedStatus;
            }
            else
            {
                ConnectionStatusText = AppResources.ConnectingStatus;
            }

            MessagingCenter.Subscribe<LocalizationResourceManager>(this, "toggle_lang", (_) =>
            {
                OnLanguageChange();
            });
        }
        
        public override void OnDisappearing()
        {
            base.OnDisappearing();
            MessagingCenter.Unsubscribe<LocalizationResourceManager>(this, "toggle_lang");
        }

        public ServerViewModel()
        {
            Title = LocalizationResourceManager.Instance["ServerPageTitle"];
            IsBackButtonVisible = false;
            ValidateServerAddressCommand = new Command(ServerConnectionHandler);

            // When nothing has been saved, the fields stay empty and no check runs, so the status
            // text shown on appearing comes from the status field's initial value.
            var savedSettings = PreferenceService.GetServerSettings();

            if (savedSettings != null)
            {
                ServerIP = savedSettings.ServerIP;
                ServerPort = savedSettings.ServerPort;
                IsHttps = savedSettings.IsHttps;

                IsBusy = true;

                ConnectionStatus = ServerConnectionStatus.Connecting;

                // The check is not awaited, so the constructor returns at once. The result is
                // applied on the main thread because it updates bound properties.
                _ = Task.Run(async () =>
                    {
                        bool status = await ValidateServerConnection();

                        Device.BeginInvokeOnMainThread(() =>
                        {
                            IsBusy = false;
                            ConnectionStatus = status ? ServerConnectionStatus.Connected : ServerConnectionStatus.NotConnected;
                        });
                    });
            }
        }

        /// <summary>
        /// Runs when the user asks to validate the address. For example, a reachable server saves
        /// the fields and ends as Connected. An unreachable one saves nothing, so any earlier saved
        /// settings remain, and the status ends as NotConnected.
        /// </summary>
        private async void ServerConnectionHandler()
        {
            IsBusy = true;

            ConnectionStatus = ServerConnectionStatus.Connecting;

            var isConnected = await ValidateServerConnection();

            if (isConnected)
            {
                // SaveServerSettings is async void and cannot be awaited, so the status below is
                // set to Connected before the save has completed.
                SaveServerSettings();
            }

            ConnectionStatus = isConnected ? ServerConnectionStatus.Connected : ServerConnectionStatus.NotConnected;

            IsBusy = false;
        }

        private async void SaveServerSettings()
        {
            await PreferenceService.SaveServerSettingsAsync(new ServerSettings()
            {
                IsHttps = IsHttps,
                ServerIP = ServerIP,
                ServerPort = ServerPort
            });
        }

        private async Task<bool> ValidateServerConnection()
        {
            // The settings are built from the current field values rather than the saved ones, so
            // the check tests what is on screen.
            return await MobileService.CheckServerConnectionAsync(new ServerSettings()
            {
                IsHttps = IsHttps,
                ServerIP = ServerIP,
                ServerPort = ServerPort
            });
        }

        private void OnLanguageChange()
        {
            // This repeats the status-to-text mapping from the ConnectionStatus setter, so the
            // text is re-read in the newly chosen language without changing the status.
            Title = LocalizationResourceManager.Instance["ServerPageTitle"];

            if (_connectionStatus == ServerConnectionStatus.Connected)
            {
                ConnectionStatusText = AppResources.ConnectedStatus;
            }
            else if(_connectionStatus == ServerConnectionStatus.NotConnected)
            {
                ConnectionStatusText = AppResources.NotConnectedStatus;
            }
            else
            {
                ConnectionStatusText = AppResources.ConnectingStatus;
            }
        }
    }
}
