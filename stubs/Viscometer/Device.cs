// Stands in for the instrument: the rotational viscometer (Model M900 or Model 800E) that
// Interface900 drives over a TCP socket. It answers every command Interface900 sends, in the
// form Interface900 reads it; every reading comes from the fluid model below at the commanded
// speed and from a first-order heater model.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace Viscometer
{
    /// <summary>
    /// Fluid in the cup, in the app's units: shear rate γ = 1.7023·RPM s⁻¹, stress
    /// τ = τy + K·γⁿ in lb/100ft², dial reading = τ / 1.067 (as Interface900 and Calculations
    /// convert them).
    /// </summary>
    public class Fluid
    {
        public const double RatePerRpm = 1.7023, StressPerDial = 1.067;
        public readonly double TauY, K, N;

        public Fluid(double tauY, double k, double n)
        {
            TauY = tauY; K = k; N = n;
        }

        /// <summary>
        /// Newtonian of the given viscosity in cP. The app reads viscosity as 300·dial/RPM, so
        /// dial = cP·RPM/300, i.e. K = 1.067·cP/(300·1.7023) (≈ cP·0.001 Pa·s / 0.4788 Pa).
        /// </summary>
        public static Fluid Newtonian(double cP)
        {
            return new Fluid(0, StressPerDial * cP / (300 * RatePerRpm), 1);
        }

        /// <summary>Stress in lb/100ft² at the given speed; none while the rotor stands.</summary>
        public double Stress(double rpm)
        {
            return rpm > 0 ? TauY + K * Math.Pow(RatePerRpm * rpm, N) : 0;
        }

        public double Dial(double rpm)
        {
            return Stress(rpm) / StressPerDial;
        }
    }

    /// <summary>
    /// Commands end with "\r". "U" gives one fixed-width record then "&gt;"; "U5" gives "&gt;" then
    /// P, I, D; "V" gives the version; S, Q, H, t and W are taken without an answer.
    /// </summary>
    public class Device
    {
        const double RoomTemp = 25;      // °C, where the cup starts and what it cools back to
        const double CountsPerDial = 10; // encoder counts per dial division (M900 RawEncoder)

        readonly object state = new object();
        readonly List<TcpClient> clients = new List<TcpClient>();
        readonly Dictionary<string, string> settings = new Dictionary<string, string>();
        TcpListener listener;
        string model;
        Fluid fluid;
        double rpm, heaterTarget, cupTemp = RoomTemp, tempOffset = 0, tempSlope = 1;
        double pidP = 1, pidI = 0.1, pidD = 0;
        DateTime cupTime;

        /// <summary>Seconds for the cup to cover 63% of the way to the heater target.</summary>
        public double HeatTimeConstant { get; set; } = 20;
        /// <summary>The version the "V" command reports.</summary>
        public string Version { get; set; } = "1.0";
        /// <summary>While set, the device reads commands and neither acts on nor answers them.</summary>
        public bool Silent { get; set; }
        /// <summary>Milliseconds the device takes over its answers to "V" and "U5" (the "U" poll is answered at once).</summary>
        public int ReplyDelay { get; set; }
        /// <summary>Where received commands (other than the "U" poll) are written, if set, silent or not.</summary>
        public TextWriter Log { get; set; }

        /// <summary>Listens on 127.0.0.1; model "M900" or "800E"; port 0 takes a free port. Returns the port.</summary>
        public int Start(int port, string model, Fluid fluid)
        {
            if (model != "M900" && model != "800E")
                throw new ArgumentException("model must be M900 or 800E", nameof(model));
            this.model = model;
            this.fluid = fluid;
            cupTime = DateTime.UtcNow;
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            _ = Accept(listener);
            return ((IPEndPoint)listener.LocalEndpoint).Port;
        }

        public void Stop()
        {
            listener?.Stop();
            lock (clients)
            {
                foreach (TcpClient c in clients) c.Close();
                clients.Clear();
            }
        }

        async Task Accept(TcpListener l)
        {
            try
            {
                while (true)
                {
                    TcpClient c = await l.AcceptTcpClientAsync();
                    lock (clients) clients.Add(c);
                    _ = Serve(c);
                }
            }
            catch (Exception) { } // listener stopped
        }

        async Task Serve(TcpClient client)
        {
            NetworkStream stream = client.GetStream();
            StringBuilder command = new StringBuilder();
            byte[] buf = new byte[1024];
            try
            {
                int n;
                while ((n = await stream.ReadAsync(buf, 0, buf.Length)) > 0)
                {
                    foreach (char ch in Encoding.ASCII.GetString(buf, 0, n))
                    {
                        if (ch == '\n') continue;
                        if (ch != '\r') { command.Append(ch); continue; }
                        string cmd = command.ToString();
                        command.Clear();
                        if (cmd.Length > 0 && cmd != "U") Log?.WriteLine("< " + cmd);
                        string reply = Silent ? null : Answer(cmd);
                        if (reply != null)
                        {
                            if (cmd != "U") await Task.Delay(ReplyDelay);
                            byte[] b = Encoding.ASCII.GetBytes(reply);
                            await stream.WriteAsync(b, 0, b.Length);
                        }
                    }
                }
            }
            catch (Exception) { } // link dropped or device stopped
            finally
            {
                lock (clients) clients.Remove(client);
                client.Close();
            }
        }

        string Answer(string cmd)
        {
            if (cmd.Length == 0) return null;
            string[] args = cmd.Substring(1).Split(',');
            lock (state)
            {
                switch (cmd[0])
                {
                    case 'U':
                        if (cmd == "U") return Record() + ">";
                        if (cmd == "U5") return ">" + Field(pidP, 10, 4) + Field(pidI, 10, 4) + Field(pidD, 10, 4);
                        break;
                    case 'V':
                        return "VISCOMETER " + model + " VERSION " + Version + "\r\n>";
                    case 'S':
                        if (Number(cmd.Substring(1), out double r) && r >= 0) rpm = r;
                        break;
                    case 'Q':
                        if (Number(cmd.Substring(1), out double q))
                        {
                            UpdateCup();
                            heaterTarget = q;
                        }
                        break;
                    case 'H':
                        if (args.Length == 3 && Number(args[0], out double p) && Number(args[1], out double i) && Number(args[2], out double d))
                        {
                            pidP = p; pidI = i; pidD = d;
                        }
                        break;
                    case 't':
                        // The slope first, then the offset.
                        if (args.Length == 2 && Number(args[0], out double slope) && Number(args[1], out double offset))
                        {
                            tempOffset = offset; tempSlope = slope;
                        }
                        break;
                    case 'W':
                        // "WPH610,0" writes a parameter; any other W sets the WiFi name and password.
                        if (cmd.StartsWith("WPH") && args.Length == 2) settings[args[0]] = args[1];
                        else if (args.Length == 2) { settings["WifiName"] = args[0]; settings["WifiPassword"] = args[1]; }
                        break;
                }
                return null;
            }
        }

        /// <summary>
        /// M900: ErrorCode 4, RampFlag 4, Mode 4, RPM, RawEncoder, ShearStress, ShearRate,
        /// Viscosity, SampleTemp, DR (10 each) = 82. 800E: ErrorCode, RampFlag, Mode, RPM,
        /// SampleTemp, DR, SetTemp, padded to 60.
        /// </summary>
        string Record()
        {
            double dial = fluid.Dial(rpm);
            UpdateCup();
            double sample = tempSlope * cupTemp + tempOffset;
            string head = Field(0, 4, 0) + Field(0, 4, 0) + Field(0, 4, 0);
            if (model == "M900")
            {
                // Stress, rate and viscosity as the app derives them for the 800E from DR and RPM.
                double viscosity = rpm > 0 ? dial * 300 / rpm : 0;
                return head + Field(rpm) + Field(Math.Round(dial * CountsPerDial), 10, 0) + Field(Fluid.StressPerDial * dial)
                    + Field(Fluid.RatePerRpm * rpm) + Field(viscosity) + Field(sample) + Field(dial);
            }
            return (head + Field(rpm) + Field(sample) + Field(dial) + Field(heaterTarget)).PadRight(60);
        }

        /// <summary>
        /// First-order approach of the cup towards the heater target; a heater only heats, so
        /// a target below room temperature (0 = off) lets the cup settle at room temperature.
        /// </summary>
        void UpdateCup()
        {
            DateTime now = DateTime.UtcNow;
            double target = Math.Max(heaterTarget, RoomTemp);
            cupTemp = target + (cupTemp - target) * Math.Exp(-(now - cupTime).TotalSeconds / HeatTimeConstant);
            cupTime = now;
        }

        /// <summary>Right-aligned in the width, dropping decimals if the number would not fit.</summary>
        static string Field(double value, int width = 10, int decimals = 2)
        {
            string s = value.ToString("F" + decimals, CultureInfo.InvariantCulture);
            while (s.Length > width && decimals > 0)
                s = value.ToString("F" + --decimals, CultureInfo.InvariantCulture);
            return s.PadLeft(width);
        }

        static bool Number(string s, out double value)
        {
            return double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
        }
    }
}
