/*
 * Shows the connection state of the link returned by OptionsInterface.GetWifiInterface as a
 * colored status label. The constructor binds lblStatus to this view, subscribes to the link's
 * connect, disconnect and failure events, and starts a one-second timer. Each of these runs
 * UpdateConnection, which sets StatusText and StatusColor; their setters raise PropertyChanged so
 * the label refreshes. The timer is static, so a new instance stops and disposes the previous one,
 * and only the newest view is polled.
 */
namespace Phoneword {
    using System.Timers;
    using Phoneword.Data;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    
    
    [XamlCompilationAttribute(XamlCompilationOptions.Compile)]
    public partial class InterfaceStatus : ContentView {
        private Interface900 m900;
        
        private string deviceModel = "Model M900";
        
        private string statusText = "Status";
        
        private static Timer timer;
        
        private Color statusColor = Color.White;
        
        public string StatusText {
            get {
                return statusText;
            }
            set {
                statusText = value;
                OnPropertyChanged(nameof(StatusText));
            }
        }
        
        public Color StatusColor {
            get {
                return statusColor;
            }
            set {
                statusColor = value;
                OnPropertyChanged(nameof(StatusColor));
            }
        }
        
        public InterfaceStatus() {
            this.InitializeComponent();
            // Bindings declared on lblStatus resolve against this view's StatusText and
            // StatusColor properties.
            this.lblStatus.BindingContext = this;
            this.m900 = OptionsInterface.GetWifiInterface();
            this.m900.OnConnected += this.M900_OnConnected;
            this.m900.OnDisconnected += this.M900_OnDisconnected;
            this.m900.OnConnectionFailed += this.M900_OnConnectionFailed;
            // Sets the real state at once, so the label does not keep its default white "Status"
            // text until the first tick a second later.
            this.UpdateConnection();
            if ((timer != null)) {
                timer.Stop();
                timer.Dispose();
                timer = null;
            }
            timer = new Timer();
            timer.Interval = 1000.0;
            timer.Elapsed += this.Timer_Elapsed;
            timer.Start();
        }

        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, so the update that sets the
        /// bound properties is handed to the UI thread.
        /// </summary>
        private void Timer_Elapsed(object sender, ElapsedEventArgs e) {
            Device.BeginInvokeOnMainThread(this.UpdateConnection);
        }

        private void UpdateConnection() {
            // Re-read on every update, so a changed DefaultDevice setting appears within one tick.
            this.deviceModel = ReadProperty.ReadString(ReadProperty.GetProperty("DefaultDevice", ""));
            if (this.m900.SocketActive) {
                this.StatusColor = Color.LimeGreen;
                // A model "X" with ConnectionType "Y" gives the text "X - Y Connected".
                this.StatusText = ((this.deviceModel + " - ") 
                            + (this.m900.ConnectionType + " Connected"));
            }
            else {
                this.StatusColor = Color.Red;
                this.StatusText = "No Connection";
            }
        }

        /// <summary>
        /// Refreshes on the event instead of waiting up to a second for the next tick.
        /// </summary>
        private void M900_OnConnected(string HostAddress, int PortNumber) {
            this.UpdateConnection();
        }

        private void M900_OnDataUpdated(ProcessedData ProcessedData) {
        }
        
        private void M900_OnDisconnected(string HostAddress, int PortNumber) {
            // Raised on the link's timer thread when its watchdog drops the link.
            Device.BeginInvokeOnMainThread(this.UpdateConnection);
        }

        private void M900_OnConnectionFailed(string HostAddress, int PortNumber) {
            this.UpdateConnection();
        }
    }
}
