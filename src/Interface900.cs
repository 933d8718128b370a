/*
 * Drives a measuring device over either a USB serial link, reached through the platform's
 * IUSBSerial service, or a TCP socket, and turns its fixed-width text replies into ProcessedData
 * events. Connect tries USB first and falls back to the socket, then starts a 500 ms timer. Each
 * tick sends "U", appends the reply to a shared buffer guarded by BufferMutexLock, and, once a ">"
 * marker has arrived, parses a packet through ParseString and ProcessData. Request-reply calls
 * such as Get800EPIDCalibration and getVersion set disableUCommand so the ticks pause while they
 * read the buffer themselves. A watchdog in the tick disconnects after 10 s without a good packet.
 */
using Phoneword.Data;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Timers;
using Xamarin.Forms;

namespace Phoneword
{
    /// <summary>
    /// The socket field is static, so every instance shares one TCP link: Connect on one instance
    /// disconnects and replaces the socket another instance opened.
    /// </summary>
    public class Interface900
    {
        public delegate void ConnectedHandler(string HostAddress, int PortNumber);
        public delegate void DisconnectedHandler(string HostAddress, int PortNumber);
        public delegate void DataUpdatedHandler(ProcessedData ProcessedData);
        public delegate void ConnectionFailed(string HostAddress, int PortNumber);

        /// <summary>
        /// OnConnected fires only on the TCP path, not for USB. OnConnectionFailed fires on a
        /// connect timeout or exception, and OnDisconnected only when Disconnect finds the link up.
        /// OnDataUpdated is raised from the timer's thread-pool thread, so handlers run off the UI
        /// thread.
        /// </summary>
        public event ConnectedHandler OnConnected;
        public event DisconnectedHandler OnDisconnected;
        public event DataUpdatedHandler OnDataUpdated;
        public event ConnectionFailed OnConnectionFailed;

        public static Socket socket;

        /// <summary>
        /// Created by Connect and torn down by ClearTimer; its Elapsed handler does all periodic
        /// polling and the watchdog check.
        /// </summary>
        Timer timer;
        /// <summary>
        /// Accumulates received text with CR, LF and commas already stripped. The timer and the
        /// request-reply methods read and clear it, always while holding BufferMutexLock.
        /// </summary>
        string buffer = string.Empty;
        /// <summary>
        /// Set by ProcessReceiveBytes when a chunk contains "&gt;" and cleared by the timer after
        /// each parse attempt, so parsing is tried only on ticks that brought a marker.
        /// </summary>
        bool markerSeen;
        Data900 displayData;
        string ipAddress;
        int portNumber;
        string tempUnit;
        readonly object BufferMutexLock = new object();
        /// <summary>
        /// Last temperature accepted by ProcessData. It replaces readings of 2 or below while it is
        /// itself above 2; Disconnect resets it to 0.
        /// </summary>
        double lastValidTemp;
        bool disableUCommand; //disables sending 'U' command while listening for a response
        /// <summary>
        /// Stored as an OLE Automation date, counted in days, so time differences are multiplied by
        /// 86400 to get seconds.
        /// </summary>
        double lastSuccessfulPacket;
        /// <summary>
        /// Compared as an exact string: only "Model 800E" selects the 800E layout, and "Model M900"
        /// alone enables the extra command in Disconnect.
        /// </summary>
        string deviceModel = "Model M900";
        /// <summary>
        /// Minimum number of buffered characters a tick needs before it parses; chosen per model by
        /// UpdateDeviceInterface.
        /// </summary>
        int devicePayloadSize = Constants.DeviceCommUPayloadSize.M900;
        double fluidDR;
        public Interface900()
        {

        }

        /// <summary>
        /// Stores the target without connecting; nothing goes out until Connect is called.
        /// </summary>
        public Interface900(string HostAddress, int PortNumber, string DeviceModel = "Model M900")
        {
            UpdateSettings(HostAddress, PortNumber, DeviceModel);
        }

        /// <summary>
        /// The new host and port take effect on the next Connect. The model and payload size change
        /// at once, so packets parsed after this call use the new layout.
        /// </summary>
        public void UpdateSettings(string HostAddress, int PortNumber, string DeviceModel = "Model M900")
        {
            ipAddress = HostAddress;
            portNumber = PortNumber;
            deviceModel = DeviceModel;

            UpdateDeviceInterface();
        }

        /// <summary>
        /// Any other string, including a differently cased "Model 800e", falls back to the M900
        /// payload size.
        /// </summary>
        void UpdateDeviceInterface()
        {
            //update device interface here
            if (deviceModel == "Model 800E")
            {
                devicePayloadSize = Constants.DeviceCommUPayloadSize.E800;
            }
            else
            {
                devicePayloadSize = Constants.DeviceCommUPayloadSize.M900;
            }
        }

        /// <summary>
        /// Resolved once, when the instance is created. Every connection check, send and receive in
        /// this class asks it first, so USB wins whenever it reports a connection.
        /// </summary>
        IUSBSerial usb = DependencyService.Get<IUSBSerial>();

        /// <summary>
        /// Any existing socket is closed first, and the USB attempt is always awaited before TCP is
        /// tried. After a link is up, the motor is stopped with "S0", "U" is sent once, and the
        /// polling timer is restarted.
        /// </summary>
        public async System.Threading.Tasks.Task Connect()
        {
            if (socket != null)
            {
                Disconnect();
            }

            //check if on Android USB or not
            await usb.Connect();

            if (usb.IsConnected())
            {
                //We're connected to USB and we don't need to set up the whole Wi-Fi socket
                Console.WriteLine("USB CONNECTED");
            }
            else
            {
                // ipAddress must hold a dotted address set through the constructor or
                // UpdateSettings; a host name is not resolved here.
                IPEndPoint m_EndPoint = new IPEndPoint(IPAddress.Parse(ipAddress), portNumber);
                socket = new Socket(m_EndPoint.AddressFamily, SocketType.Stream, ProtocolType.Tcp);

                try
                {
                    IAsyncResult result = socket.BeginConnect(m_EndPoint.Address, m_EndPoint.Port, null, null);
                    // Blocks the caller for up to 5 s; on timeout the socket is closed and
                    // OnConnectionFailed is raised below, not an exception.
                    result.AsyncWaitHandle.WaitOne(5000, true);

                    if (socket.Connected)
                    {
                        // EndConnect is called only when Connected is already true, so it
                        // completes the pending connect rather than waiting for it.
                        socket.EndConnect(result);

                        OnConnected?.Invoke(ipAddress, portNumber);

                        System.Threading.Thread.Sleep(100);
                    }
                    else
                    {
                        socket.Close();

                        OnConnectionFailed?.Invoke(ipAddress, portNumber);
                    }
                }
                catch (Exception e)
                {
                    OnConnectionFailed?.Invoke(ipAddress, portNumber);
                    Console.WriteLine(e.ToString());
                }
            }

            // Re-checked because the TCP branch may have failed; on failure no timer is started
            // and no commands are sent.
            if (IsConnected)
            {
                SetSpeed(0);
                SendData("U"); //change unit to SI unit (kPa)

                // Starting the watchdog window here gives the first ticks 10 s to deliver a packet
                // before Timer_Elapsed calls Disconnect.
                lastSuccessfulPacket = DateTime.Now.ToOADate();
                ClearTimer();

                // System.Timers.Timer with no synchronizing object fires on pool threads, so a
                // slow tick can overlap the next one; the buffer lock keeps their buffer edits
                // apart.
                timer = new System.Timers.Timer();
                timer.Interval = 500;
                timer.Elapsed += Timer_Elapsed;
                timer.Start();
            }
        }

        /// <summary>
        /// Also called by the watchdog from a timer thread. It blocks for about one second in total
        /// through the two 500 ms pauses while the stop commands go out.
        /// </summary>
        public void Disconnect()
        {
            // The timer is stopped first so no tick sends "U" or touches the buffer while the link
            // is being shut down.
            ClearTimer();

            if (IsConnected)
            {
                try
                {
                    // A failure to send the stop command is ignored so the link is still torn
                    // down.
                    SetSpeed(0);
                }
                catch (Exception e)
                {

                }

                // The pauses give the device time to act on "S0" and on the M900 display reset
                // before the link closes.
                System.Threading.Thread.Sleep(500);

                //reset temperature display
                if (deviceModel == "Model M900")
                    SendData("WPH610,0");

                System.Threading.Thread.Sleep(500);

                // On USB the socket is normally null, so only the USB branch below runs.
                if (socket != null)
                {
                    socket.Shutdown(SocketShutdown.Both);
                    socket.Disconnect(true);
                }

                if (usb.IsConnected())
                {
                    usb.Disconnect();
                }

                // Raised only on this connected path; a Disconnect call with no live link raises
                // nothing.
                OnDisconnected?.Invoke(ipAddress, portNumber);

                // The temperature history is cleared with lastValidTemp so a later session does
                // not substitute readings from this one.
                Data.TemperatureInterface.TempBufferReset();
                lastValidTemp = 0;

            }

            // Closed and cleared even when the link was already down, so the next Connect starts
            // from a clean state.
            socket?.Close();
            socket = null;
        }

        public void SetSpeed(double RPM)
        {
            // Negative speeds are ignored silently. The number is sent with a decimal point
            // whatever the culture, since the device reads a comma as a field separator.
            if (IsConnected && RPM >= 0)
            {
                SendData("S" + RPM.ToString(CultureInfo.InvariantCulture));
            }
        }
        /// <summary>
        /// No connection check here; SendData drops the command when no link is up. For example,
        /// 37.5 is sent as "Q37.5\r".
        /// </summary>
        public void SetHeating(double tempC)
        {
            SendData("Q" + tempC.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// USB takes precedence. For TCP, Socket.Connected reflects only the last operation, so a
        /// peer that has gone quiet still counts as connected until a send or receive fails.
        /// </summary>
        public bool IsConnected
        {
            get
            {

                if (usb.IsConnected())
                {
                    //USB connection on Android
                    return true;
                }
                else
                {
                    return socket != null && socket.Connected && socket.IsBound;
                }
            }
        }

        /// <summary>
        /// Reports "WiFi" whenever a socket object exists, even if it is no longer connected.
        /// </summary>
        public string ConnectionType
        {
            get
            {
                if (usb.IsConnected())
                {
                    return "USB";
                }

                if (socket != null)
                {
                    return "WiFi";
                }
                return "UNKNOWN";
            }
        }

        /// <summary>
        /// Unlike IsConnected, this probes the TCP link. A socket that polls readable with nothing
        /// available has been closed by the peer.
        /// </summary>
        public bool SocketActive
        {
            get
            {
                if (!IsConnected)
                {
                    return false;
                }

                if (usb.IsConnected())
                {
                    return true;
                }

                // Waits at most 1000 microseconds (1 ms) for the readability check.
                return !((socket.Poll(1000, SelectMode.SelectRead) && (socket.Available == 0)));
            }
        }
        /// <summary>
        /// Positive and zero values get four decimals and negative ones three, so one-digit values
        /// fill six characters: 1.5 gives "1.5000" and -1.5 gives "-1.500". A value such as 12.5
        /// gives "12.5000", seven characters.
        /// </summary>
        public string FormatTo6Char(double value)
        {
            if (value >= 0)
            {
                return string.Format(CultureInfo.InvariantCulture, "{0:F4}", value);
            }
            else
            {
                return string.Format(CultureInfo.InvariantCulture, "{0:F3}", value);
            }
        }
        public void Set800ETemperatureCalibration(double Slope, double Offset)
        {
            string SlopeString = FormatTo6Char(Slope);
            string OffsetString = FormatTo6Char(Offset);

            // Example: slope 1.02 and offset -0.5 give "t1.0200,-0.500\r". SendData sees the "\r"
            // already present and adds none.
            string myCommand = "t" + SlopeString + "," + OffsetString + "\r";

            if (IsConnected)
                SendData(myCommand);
        }

        public ProcessedData Get800EPIDCalibration()
        {
            disableUCommand = true;

            // The tick checks disableUCommand only at its start, so a tick already past that check
            // may still send and append. This pause lets it finish before the buffer is cleared.
            System.Threading.Thread.Sleep(100);

            lock (BufferMutexLock)
            {
                // Stale poll data is discarded on both paths so the search below starts with the
                // "U5" reply.
                buffer = "";

                if (usb.IsConnected())
                {
                    usb.ClearBuffer();
                }
            }
            SendData("U5");
            System.Threading.Thread.Sleep(300);

           

            bool Stop = false;

            Data900 result = new Data900();

            ProcessedData processedData = new ProcessedData();
            DateTime startTime = DateTime.Now;
            double requestStart = startTime.ToOADate();
            // Everything from here on runs under the buffer lock, so the timer cannot append while
            // the reply is being assembled.
            if (IsConnected)
            {
                lock (BufferMutexLock)
                {
                    // Receive is called only once Poll has seen data, waiting at most the rest of the
                    // 5 s, so the non-blocking socket never throws for want of data.
                    if (socket != null) socket.Blocking = false; // must be non-blocking to quit waiting at some point.

                    // keep waiting until ">" and the 30 characters of P, I and D after it are in.
                    // (waited in VHM with a 5 sec timeout.)
                    while (buffer.IndexOf(">") < 0 || buffer.Length - buffer.IndexOf(">") - 1 < Constants.DeviceCommUPayloadSize.U5)
                    {
                        if (!IsConnected)
                        {
                            disableUCommand = false;
                            return null;
                        }

                        int bytesRead = 0;
                        int Length;
                        byte[] myBytes;

                        // USB data is pulled once per pass by usb.Receive. On TCP an empty array
                        // of the socket's receive-buffer size is filled by Receive below.
                        if (usb.IsConnected())
                        {
                            myBytes = usb.Receive();

                            Length = myBytes.Length;

                            Console.WriteLine("USB: Received " + Length);
                        }
                        else
                        {
                            Length = socket.ReceiveBufferSize;
                            myBytes = new byte[Length];
                        }


                        try
                        {
                            if (IsConnected)
                            {
                                DateTime currentTime = DateTime.Now;
                                // OADate days times 86400 gives seconds. With 0.5 s gone, the Poll
                                // below waits at most 4.5 s, which is 4,500,000 microseconds.
                                double elapsedSeconds = (currentTime.ToOADate() - requestStart) * 86400;
                                if (elapsedSeconds < 5)
                                {
                                    if (usb.IsConnected())
                                    {
                                        bytesRead = Length;
                                    }
                                    else if (socket != null && socket.Poll((int)((5 - elapsedSeconds) * 1000000), SelectMode.SelectRead))
                                    {
                                        // When Poll times out, bytesRead stays 0 and the next pass
                                        // finds 5 s used up and returns null.
                                        bytesRead = socket.Receive(myBytes);
                                    }
                                }
                                else
                                {
                                    disableUCommand = false;
                                    return null;
                                }
                            }
                            else { disableUCommand = false; return null; }
                        }
                        catch (Exception exc)
                        {
                            // The timer's polls are let go again, as on success.
                            disableUCommand = false;
                            return null;
                        }

                        // Note: extra data is not actually sent, punctuation added in recBuffer just for display readability
                        string received = System.Text.Encoding.ASCII.GetString(myBytes, 0, bytesRead);
                        // Line breaks and commas are removed, so the three fields arrive packed as
                        // 10-character columns.
                        received = received.Replace("\n", string.Empty);
                        received = received.Replace("\r", string.Empty);
                        received = received.Replace(",", string.Empty);
                        buffer = buffer + received;
                    }
                    // Restored only on this path; the early returns above leave the socket
                    // non-blocking.
                    if (socket != null) socket.Blocking = true; // put back to blocking mode for the receive in Interface900_Valve.

                    // Each pass drops everything up to the current ">" and reads the 30 characters
                    // after it. Later passes start with buffer at the next ">", so the marker
                    // index is 0.
                    while (buffer.Length > 0 && !Stop)
                    {
                        int marker = buffer.IndexOf(">");
                        // Drops everything up to and including the first ">", so parsing starts at
                        // the P field. A set cut short (a later marker with fewer than 30
                        // characters after it) is asked for again below.
                        buffer = buffer.Substring(marker + 1, buffer.Length - marker - 1);
                        if (buffer.Length < Constants.DeviceCommUPayloadSize.U5) break;
                        // Example: after the marker, "    1.2500    0.3000    0.0500" gives P
                        // 1.25, I 0.3 and D 0.05 once trimmed and parsed.
                        result.PID_P = buffer.Substring(0, 10).Trim();

                        result.PID_I = buffer.Substring(10, 10).Trim();

                        result.PID_D = buffer.Substring(20, 10).Trim();

                        double PID_P = 0;
                        double PID_I = 0;
                        double PID_D = 0;

                        bool good = true;

                        // Parsing uses the invariant culture, so a comma decimal separator would
                        // fail; commas were already stripped from the buffer anyway.
                        if (double.TryParse(result.PID_P, NumberStyles.Float, CultureInfo.InvariantCulture, out double value))
                        {
                            PID_P = value;
                        }
                        else
                        {
                            good = false;
                        }

                        if (double.TryParse(result.PID_I, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                        {
                            PID_I = value;
                        }
                        else
                        {
                            good = false;
                        }

                        if (double.TryParse(result.PID_D, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                        {
                            PID_D = value;
                        }
                        else
                        {
                            good = false;
                        }
                        processedData.PID_P = PID_P;
                        processedData.PID_I = PID_I;
                        processedData.PID_D = PID_D;

                        // With no further marker, nextMarker becomes the remaining length. A
                        // 30-character tail then counts as a complete set, while extra unmarked
                        // characters leave Stop false and empty the buffer.
                        int nextMarker = buffer.IndexOf(">"); // test for end of data set (first ">")
                        if (nextMarker < 0) nextMarker = buffer.Length;

                        // A set is accepted only when all three fields parse and it ends exactly
                        // at the next marker or at the end of the data.
                        if (good && (nextMarker == Constants.DeviceCommUPayloadSize.U5 || nextMarker < 0))
                            Stop = true;

                        if (nextMarker >= 0) buffer = buffer.Substring(nextMarker, buffer.Length - nextMarker);
                        else buffer = "";
                    }
                    // The retry calls this method again on the same thread. The lock is
                    // re-entrant, so it sends "U5" afresh and its result, possibly null, replaces
                    // this one.
                    if (!Stop)
                    {
                        processedData = Get800EPIDCalibration();
                    }

                    // The buffer is left empty so the timer's next packet search does not see PID
                    // text.
                    buffer = "";

                    disableUCommand = false;
                }

                // Counts as traffic for the watchdog, which does not run while disableUCommand is
                // set.
                lastSuccessfulPacket = DateTime.Now.ToOADate();
            }

            return processedData;
        }

        public void Set800EPIDCalibration(double p, double i, double d)
        {
            string Ps = FormatTo6Char(p);
            string Is = FormatTo6Char(i);
            string Ds = FormatTo6Char(d);

            // Example: 2, 0.5 and 0 give "H2.0000,0.5000,0.0000\r", with the same width rules as
            // FormatTo6Char.
            string myCommand = "H" + Ps + "," + Is + "," + Ds + "\r";

            if (IsConnected)
                SendData(myCommand);
        }


        /// <summary>
        /// Sends "V" and reads once, returning true only when the reply contains "VERSION 1.0".
        /// </summary>
        public bool getVersion()
        {
            // Pauses the timer's polling and waits 100 ms, as Get800EPIDCalibration does, before
            // the buffer is cleared.
            disableUCommand = true;
            Byte[] myBytes;
            System.Threading.Thread.Sleep(100);

            lock (BufferMutexLock)
            {
                buffer = "";

                if (usb.IsConnected())
                {
                    usb.ClearBuffer();
                }
            }

            // The 5 s reply window below is measured from this moment, before the 300 ms pause.
            double now = DateTime.Now.ToOADate();

            string versionCommand = "V\r";

            
            if (IsConnected)
            {
                SendData(versionCommand); // reset to prevent same-string get double-detected
                System.Threading.Thread.Sleep(300);
            }

            string reply;

            lock (BufferMutexLock)
            {
                // Non-blocking so a stalled Receive cannot hang while the lock is held; Poll gates
                // the read anyway.
                if (socket != null) socket.Blocking = false;

                int bytesRead = 0;

                // Over USB the reply is pulled by usb.Receive, as in Get800EPIDCalibration.
                myBytes = usb.IsConnected() ? usb.Receive() : new Byte[socket.ReceiveBufferSize];

                if (IsConnected)
                {
                    DateTime current = DateTime.Now;
                    double elapsedSeconds = (current.ToOADate() - now) * 86400;

                    if (usb.IsConnected())
                    {
                        bytesRead = myBytes.Length;
                    }
                    else if (elapsedSeconds < 5 && socket != null && socket.Poll((int)((5 - elapsedSeconds) * 1000000), SelectMode.SelectRead))
                    {
                        // A single read after the 300 ms wait; a reply not there yet is waited
                        // for until 5 s after the request.
                        bytesRead = socket.Receive(myBytes);
                    }
                }

                // Unlike the PID and poll paths, commas are kept here, so the version text is
                // matched as sent.
                reply = System.Text.Encoding.ASCII.GetString(myBytes, 0, bytesRead);
                reply = reply.Replace("\n", string.Empty);
                reply = reply.Replace("\r", string.Empty);
                buffer = buffer + reply;

                if (socket != null) socket.Blocking = true;

                // The reply is added to the buffer and then discarded, so no version text is left
                // for the timer's parser.
                buffer = "";

                disableUCommand = false;
            }

            lastSuccessfulPacket = DateTime.Now.ToOADate();

            // The match is a substring check, so any reply containing "VERSION 1.0" passes,
            // surrounding text included.
            return (reply.Contains("VERSION 1.0"));
        }

        public void SetWifiSettings(string name, string password)
        {
            // The fields are joined with a comma, so the device sees the comma as the boundary
            // between name and password.
            string Command = "W" + name + "," + password + "\r";

            // Logging is turned off so the password is not written to the console.
            if (IsConnected)
                SendData(Command, false);
        }

        
        /// <summary>
        /// Runs when timer elapses in order to receive packet data from device
        /// </summary>
        string ProcessReceiveBytes()
        {
            // Starts empty so that when neither branch below reads, ReceivedBytes stays 0 and ""
            // is returned.
            Byte[] myBytes = new Byte[1];
            int ReceivedBytes = 0;


            try
            {
                // On TCP, Receive is reached only when data is already waiting, so a tick never
                // blocks for data. A link with nothing pending falls through to the USB check.
                if (socket != null && socket.IsBound && socket.Connected && socket.Available > 0)
                {
                    myBytes = new Byte[socket.ReceiveBufferSize];
                    ReceivedBytes = socket.Receive(myBytes);
                }
                else if (usb.IsConnected())
                {
                    //We are connected to USB Serial - on Android

                    myBytes = usb.Receive();
                    ReceivedBytes = myBytes.Length;
                }

                // Every socket or USB failure is also turned into "", so a failing link shows up
                // only through the watchdog.
                if (ReceivedBytes <= 0)
                {
                    return "";
                }
            }
            catch (SocketException e)
            {
                return "";
            }
            catch (Exception e)
            {
                return "";
            }

            string returnValue = System.Text.Encoding.ASCII.GetString(myBytes, 0, ReceivedBytes);

            // The marker is detected before stripping and is left in the returned text;
            // Timer_Elapsed removes it later.
            if (returnValue.Contains(">"))
            {
                markerSeen = true;
            }

            // Commas are dropped so the device's field separators do not shift the fixed-width
            // columns ParseString expects.
            returnValue = returnValue.Replace("\n", string.Empty);
            returnValue = returnValue.Replace("\r", string.Empty);
            returnValue = returnValue.Replace(",", string.Empty);

            return returnValue;
        }

        /// <summary>
        /// Safe to call with no timer. Disposal errors are only logged, and the field is nulled so
        /// Connect always builds a fresh timer.
        /// </summary>
        void ClearTimer()
        {
            if (timer != null)
            {
                timer.Stop();

                try
                {
                    timer.Dispose();
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message + "\n" + e.StackTrace);
                }

                timer = null;
            }
        }

        /// <summary>
        /// Sends one poll per tick and parses whatever has arrived. The reply to this tick's "U"
        /// may only come in on a later tick, because ProcessReceiveBytes reads just what is already
        /// waiting.
        /// </summary>
        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (IsConnected)
            {
                if (usb.IsConnected() || (socket != null && socket.IsBound))
                {
                    // This return also skips the watchdog below, so a long request-reply call
                    // cannot trigger a disconnect.
                    if (disableUCommand) return;

                    SendData("U");

                    string receivedOutput = ProcessReceiveBytes();

                    lock (BufferMutexLock)
                    {
                        buffer += receivedOutput;
                    }


                    if (markerSeen)
                    {
                        lock (BufferMutexLock)
                        {
                            // One character more than the payload is required, so the packet and
                            // its ">" marker can both be present.
                            if (buffer.Length >= devicePayloadSize + 1)
                            {
                                lastSuccessfulPacket = DateTime.Now.ToOADate();

                                //resolve issue where we lost a char somewhere and packets are slightly offset
                                int arrow = buffer.IndexOf(">");
                                // A marker within the first payload-size characters means a
                                // partial packet came before it; the part before and including ">"
                                // is dropped. Example: "ab>" followed by a full payload loses
                                // "ab>". A marker right after a full payload sits at index payload
                                // size and is kept here, then removed by the Replace below.
                                if (arrow >= 0 && arrow < devicePayloadSize)
                                {
                                    arrow++; //increment so we skip that arrow
                                    buffer = buffer.Substring(arrow, buffer.Length - arrow);
                                }

                                // remove any extra end characters before parsing
                                buffer = buffer.Replace(">", string.Empty);

                                // Packets shorter than the payload after cleanup stay in the
                                // buffer and grow on later ticks.
                                if (buffer.Length >= devicePayloadSize)
                                {

                                    ParseString();

                                    buffer = "";
                                }

                            }

                            // Cleared even when nothing was parsed, so a short buffer waits for a
                            // later chunk that carries another ">".
                            markerSeen = false;
                        }
                    }
                }
            }
            // watchdog
            if ((DateTime.Now.ToOADate() - lastSuccessfulPacket) * 86400 > 10)
            {
                // More than 10 s since lastSuccessfulPacket triggers a full Disconnect. Disconnect
                // stops and disposes the timer from inside its own Elapsed handler.
                Disconnect();
            }
        }

        /// <summary>
        /// Cuts the buffer into fixed-width fields, 4 characters for the flags and 10 for each
        /// number, with the layout picked by deviceModel. The raw strings then go to ProcessData.
        /// </summary>
        private void ParseString()
        {
            if (buffer.Length < devicePayloadSize)
                return;

            Data900 data = new Data900();
            // M900 layout: error, ramp and mode flags at 0, 4 and 8, then seven 10-character
            // numbers from 12 to 81, so 82 characters are read. PID and set temperature are fixed
            // at "0" so ProcessData's checks on them pass.
            if (deviceModel == "Model M900")
            {
                data.CurrentDate = DateTime.Now;
                data.ErrorCode = buffer.Substring(0, 4).Trim();
                data.RampFlag = buffer.Substring(4, 4).Trim();
                data.Mode = buffer.Substring(8, 4).Trim();
                data.RPM = buffer.Substring(12, 10).Trim();
                data.RawEncoder = buffer.Substring(22, 10).Trim();
                data.ShearStress = buffer.Substring(32, 10).Trim();
                data.ShearRate = buffer.Substring(42, 10).Trim();
                data.Viscosity = buffer.Substring(52, 10).Trim();
                data.SampleTemp = buffer.Substring(62, 10).Trim();
                // The display text is built from the sample reformatted in the current culture, or
                // from the raw field if it does not parse.
                data.DisplayTemp = TemperatureInterface.getTempUnitPreference(double.TryParse(data.SampleTemp, NumberStyles.Float, CultureInfo.InvariantCulture, out double sample) ? sample.ToString() : data.SampleTemp);
                data.DR = buffer.Substring(72, 10).Trim();
                data.SetTemp = "0";

                data.PID_P = "0";
                data.PID_I = "0";
                data.PID_D = "0";
            }
            else
            {
                // 800E layout: the flags, then RPM, sample temperature, DR and set temperature at
                // 12, 22, 32 and 42, so 52 characters are read. RawEncoder is never set here, and
                // ProcessData tolerates that.
                data.CurrentDate = DateTime.Now;
                data.ErrorCode = buffer.Substring(0, 4).Trim();
                data.RampFlag = buffer.Substring(4, 4).Trim();
                data.Mode = buffer.Substring(8, 4).Trim();
                data.RPM = buffer.Substring(12, 10).Trim();
                data.SampleTemp = buffer.Substring(22, 10).Trim();
                data.DisplayTemp = TemperatureInterface.getTempUnitPreference(double.TryParse(data.SampleTemp, NumberStyles.Float, CultureInfo.InvariantCulture, out double sample) ? sample.ToString() : data.SampleTemp);
                data.DR = buffer.Substring(32, 10).Trim();
                data.SetTemp = buffer.Substring(42, 10).Trim();
                data.PID_P = "0";
                data.PID_I = "0";
                data.PID_D = "0";

                //emulate other data from DR and RPM
                if (double.TryParse(data.DR, NumberStyles.Float, CultureInfo.InvariantCulture, out double value1))
                {
                    // These values are derived from DR and RPM. Example: DR 10 and RPM 300 give
                    // shear stress 10.67, shear rate 510.69 and viscosity 10 * 300 / 300 = 10. If
                    // either field fails to parse, the matching value stays null and ProcessData
                    // rejects the packet.
                    data.ShearStress = (1.067 * value1).ToString(CultureInfo.InvariantCulture);
                }

                if (double.TryParse(data.RPM, NumberStyles.Float, CultureInfo.InvariantCulture, out value1))
                {
                    data.ShearRate = (1.7023 * value1).ToString(CultureInfo.InvariantCulture);
                }

                if (double.TryParse(data.DR, NumberStyles.Float, CultureInfo.InvariantCulture, out value1) && double.TryParse(data.RPM, NumberStyles.Float, CultureInfo.InvariantCulture, out double value2))
                {
                    // A speed of 0 or below reports viscosity "0" instead of dividing by zero.
                    data.Viscosity = (value2 > 0) ? ((value1 * 300 / value2).ToString(CultureInfo.InvariantCulture)) : ("0");
                }
            }

           

            // The log shows the whole buffer, which can run past the fields that were parsed.
            Console.WriteLine("Received (L" + buffer.Length + ") " + buffer);
            ProcessData(data);
        }

        /// <summary>
        /// Every field except RawEncoder must parse, or the packet is dropped. Only packets whose
        /// ramp flag is 0 reach OnDataUpdated. The timestamp is refreshed first, so even a dropped
        /// packet keeps the watchdog satisfied.
        /// </summary>
        private void ProcessData(Data900 Data)
        {
            lastSuccessfulPacket = DateTime.Now.ToOADate();

            double? DialRPM = null;
            double? RawEncoder = null;
            double? ShearStress = null;
            double? ShearRate = null;
            double? Viscosity = null;
            double? SampleTemp = null;
            double? DR = null;
            int? RampFlag = null;


            // parse values into what they should be
            double parsedValue = 0;
            double PID_P = 0;
            double PID_I = 0;
            double PID_D = 0;
            double setTemp = 0;

            bool good = true;

            // Parsed with int.TryParse in the current culture, unlike the numeric fields below.
            if (int.TryParse(Data.RampFlag, out int val))
            {
                RampFlag = val;
            }
            else
            {
                good = false;
            }

            if (double.TryParse(Data.RPM, NumberStyles.Float, CultureInfo.InvariantCulture, out parsedValue))
            {
                DialRPM = parsedValue;
            }
            else
            {
                good = false;
            }



            // A missing or unparsable encoder value leaves good untouched and is reported as 0.
            if (double.TryParse(Data.RawEncoder, NumberStyles.Float, CultureInfo.InvariantCulture, out parsedValue))
            {
                RawEncoder = parsedValue;
            }



            if (double.TryParse(Data.ShearStress, NumberStyles.Float, CultureInfo.InvariantCulture, out parsedValue))
            {
                // The device's shear stress is scaled by 0.2088 on both models. Example: the 800E
                // value 10.67 becomes 2.227896.
                ShearStress = 0.2088 * parsedValue;
            }
            else
            {
                good = false;
            }

            if (double.TryParse(Data.ShearRate, NumberStyles.Float, CultureInfo.InvariantCulture, out parsedValue))
            {
                ShearRate = parsedValue;
            }
            else
            {
                good = false;
            }

            if (double.TryParse(Data.Viscosity, NumberStyles.Float, CultureInfo.InvariantCulture, out parsedValue))
            {
                Viscosity = parsedValue;
            }
            else
            {
                good = false;
            }

            if (double.TryParse(Data.PID_P, NumberStyles.Float, CultureInfo.InvariantCulture, out parsedValue))
            {
                PID_P = parsedValue;
            }
            else
            {
                good = false;
            }

            if (double.TryParse(Data.PID_I, NumberStyles.Float, CultureInfo.InvariantCulture, out parsedValue))
            {
                PID_I = parsedValue;
            }
            else
            {
                good = false;
            }

            if (double.TryParse(Data.PID_D, NumberStyles.Float, CultureInfo.InvariantCulture, out parsedValue))
            {
                PID_D = parsedValue;
            }
            else
            {
                good = false;
            }

            if (double.TryParse(Data.SetTemp, NumberStyles.Float, CultureInfo.InvariantCulture, out parsedValue))
            {
                setTemp = parsedValue;
            }
            else
            {
                good = false;
            }

            // temperature data is different - we will check if 2 for bad data and reset to last good temp
            if (double.TryParse(Data.SampleTemp, NumberStyles.Float, CultureInfo.InvariantCulture, out parsedValue))
            {
                //we occasionally get a temperature of ZERO - we will check for this and use the last known good value
                if ((parsedValue <= 2) && (lastValidTemp > 2))
                {
                    //use last valid temp
                    SampleTemp = lastValidTemp;
                    // Example: with lastValidTemp 25.3, a reading of 0.0 is reported as 25.3 and
                    // its display text rebuilt. A reading of 0 or below with no valid history
                    // leaves SampleTemp null, reported as 0.
                    Data.SampleTemp = lastValidTemp.ToString();
                    Data.DisplayTemp = TemperatureInterface.getTempUnitPreference(Data.SampleTemp);
                }
                else if (parsedValue > 0)
                {
                    // Accepted readings go through the shared temperature buffer, and the value it
                    // returns, not the raw reading, becomes both the sample and lastValidTemp.
                    TemperatureInterface.TempBufferAdd(parsedValue);
                    parsedValue = TemperatureInterface.TempBufferGet();

                    SampleTemp = parsedValue;
                    lastValidTemp = parsedValue;
                }
            }
            else
            {
                good = false;
            }

            if (double.TryParse(Data.DR, NumberStyles.Float, CultureInfo.InvariantCulture, out parsedValue))
            {
                DR = parsedValue;
            }
            else
            {
                good = false;
            }


            if (good)
            {
                // Packets that parse but carry a nonzero ramp flag are discarded without an event.
                if (RampFlag == 0)
                {
                    ProcessedData processedData = new ProcessedData();
                    processedData.CurrentDate = Data.CurrentDate;
                    processedData.ErrorCode = Data.ErrorCode;
                    processedData.RampFlag = RampFlag.GetValueOrDefault();
                    processedData.Mode = Data.Mode;
                    processedData.RPM = DialRPM.GetValueOrDefault();
                    processedData.RawEncoder = RawEncoder.GetValueOrDefault();
                    processedData.ShearStress = ShearStress.GetValueOrDefault();
                    processedData.ShearRate = ShearRate.GetValueOrDefault();
                    processedData.Viscosity = Viscosity.GetValueOrDefault();
                    processedData.SampleTemp = SampleTemp.GetValueOrDefault();
                    processedData.DisplayTemp = Data.DisplayTemp;

                    // An empty display text is replaced so subscribers always get a non-empty
                    // string.
                    if (string.IsNullOrEmpty(processedData.DisplayTemp))
                    {
                        processedData.DisplayTemp = "UNKNOWN";
                    }

                    processedData.DR = DR.GetValueOrDefault();
                    processedData.PID_P = PID_P;
                    processedData.PID_I = PID_I;
                    processedData.PID_D = PID_D;
                    processedData.SetTemp = setTemp;

                    OnDataUpdated?.Invoke(processedData);
                }
            }
        }

        /// <summary>
        /// Silently drops the command when no link is up. Over USB it goes through the service;
        /// otherwise it goes to the socket, which must then be non-null, as IsConnected guarantees.
        /// </summary>
        private void SendData(string Data, bool logData = true)
        {
            // Commands without "\r" get one appended. Commands already holding one anywhere are
            // sent as they are, so "S0" becomes "S0\r".
            if (!Data.Contains("\r")) Data = Data + "\r";
            // ASCII encoding turns any non-ASCII character, for example in Wi-Fi names, into "?".
            Byte[] myBytes = System.Text.Encoding.ASCII.GetBytes(Data);

            if (IsConnected)
            {
                if (usb.IsConnected())
                {
                    // The periodic "U\r" poll is left out of the log so it does not flood the
                    // console every 500 ms.
                    if (logData && !Data.Equals("U\r")) Console.WriteLine("USB: Sending " + Data);
                    usb.Send(myBytes);
                }
                else
                {
                    if (logData && !Data.Equals("U\r")) Console.WriteLine("Socket: Sending " + Data);
                    socket.Send(myBytes);
                }
            }
        }

    }
}
