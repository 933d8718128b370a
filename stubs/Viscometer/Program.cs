// Stands in for the viscometer instrument: starts Viscometer.Device (Device.cs) from the command line.
//   Viscometer --port PORT --model M900|800E (--newtonian CP | --hb TAUY,K,N) [--tau SECONDS] [--version V]
// --hb is yield stress + power law: τ = TAUY + K·γ^N in lb/100ft², γ = 1.7023·RPM s⁻¹.
// --tau is the heater time constant; --version is what "V" reports (default 1.0). Port 0 takes a
// free port; the chosen port is printed.
using System;
using System.Globalization;
using System.Threading;

namespace Viscometer
{
    static class Program
    {
        static int Main(string[] args)
        {
            int port = -1;
            string model = null;
            Fluid fluid = null;
            double tau = 20;
            string version = "1.0";
            try
            {
                for (int i = 0; i + 1 < args.Length; i += 2)
                {
                    string v = args[i + 1];
                    switch (args[i])
                    {
                        case "--port": port = int.Parse(v, CultureInfo.InvariantCulture); break;
                        case "--model": model = v; break;
                        case "--newtonian": fluid = Fluid.Newtonian(Num(v)); break;
                        case "--tau": tau = Num(v); break;
                        case "--version": version = v; break;
                        case "--hb":
                            string[] p = v.Split(',');
                            fluid = new Fluid(Num(p[0]), Num(p[1]), Num(p[2]));
                            break;
                        default: throw new FormatException("unknown option " + args[i]);
                    }
                }
                if (args.Length % 2 != 0 || port < 0 || (model != "M900" && model != "800E") || fluid == null || tau <= 0)
                    throw new FormatException("missing or odd arguments");
            }
            catch (Exception e) when (e is FormatException || e is OverflowException || e is IndexOutOfRangeException)
            {
                Console.Error.WriteLine(e.Message);
                Console.Error.WriteLine("usage: Viscometer --port PORT --model M900|800E (--newtonian CP | --hb TAUY,K,N) [--tau SECONDS] [--version V]");
                return 2;
            }

            Device device = new Device { HeatTimeConstant = tau, Version = version, Log = Console.Out };
            int bound = device.Start(port, model, fluid);
            Console.WriteLine("Viscometer " + model + " listening on 127.0.0.1:" + bound);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }

        static double Num(string s)
        {
            return double.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture);
        }
    }
}
