/*
 * Fits rheology models to dial readings and uses the fitted model to estimate circulating pressure
 * losses in a two-section wellbore. SetRheology, PowerLawFit, BinghamPlasticFit and HBFit each
 * replace the shared testData with a new TestData and store the model's n, K and yield in MPLN,
 * MPLK and MPLTy alongside readings, PV, YP and LSYP. GetGeometricSections turns well depths into
 * two GeometrySection records, and GetPressures runs those through PressureLoss, which reads the
 * current rheology, then writes losses and ECDs into that same testData. A fit method must run
 * before GetPressures, since testData starts null; ContinuousRheologyFit and NozzlePressureLoss
 * use no shared state.
 */
using Phoneword.Models;
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace Phoneword
{
    public class Calculations
    {
        /// <summary>
        /// Null until a fit method runs; each fit assigns a new instance rather than editing the
        /// old one, so a reference taken from TestData earlier keeps the previous results.
        /// </summary>
        private TestData testData;
        public TestData TestData { get { return testData; } }

        /// <summary>
        /// Stores the six readings, then SetHBParameters fits a yield-bearing curve and overwrites
        /// every reading with its fitted value, so afterwards R600 through R3 in TestData are model
        /// values, not these arguments.
        /// </summary>
        public void SetRheology(double R600, double R300, double R200, double R100, double R6, double R3)
        {
            testData = new TestData();
            testData.Rheology.R600 = R600;
            testData.Rheology.R300 = R300;
            testData.Rheology.R200 = R200;
            testData.Rheology.R100 = R100;
            testData.Rheology.R6 = R6;
            testData.Rheology.R3 = R3;
            SetHBParameters();
        }
        /// <summary>
        /// Returns two sections split at casing depth CsgD: GetSurvey supplies TVD at the kickoff
        /// point, the landing depth and TD, and the shoe's TVD is interpolated linearly within
        /// whichever vertical, build or tangent segment holds CsgD.
        /// </summary>
        public List<GeometrySection> GetGeometricSections(double TD, double KOP, double LD, double MaxA, double CsgD, double CsgID, double POD, double PID, double BitD)
        {
            List<GeometrySection> Results = new List<GeometrySection>();
            double[] Survey = GetSurvey(TD, KOP, LD, MaxA);
            double BottomTVD = Survey[2];

            double TopOuterHoleTVD;
            if (CsgD <= KOP)
            {
                TopOuterHoleTVD = CsgD;
            }
            else if (CsgD > KOP && CsgD <= LD)
            {
                // Example: TD 5000, KOP 1000, LD 2000, MaxA 0 gives Survey {1000, 2000, 5000};
                // CsgD 1500 then yields m = 1000/1000 = 1 and a shoe TVD of 1500.
                double m = (Survey[1] - Survey[0]) / (LD - KOP);
                TopOuterHoleTVD = KOP + m * (CsgD - KOP);
            }
            else
            {
                double m = (Survey[2] - Survey[1]) / (TD - LD);
                TopOuterHoleTVD = Survey[1] + m * (CsgD - LD);
            }

            // The upper section uses the casing ID as its hole size and the lower one uses BitD;
            // both carry the same pipe dimensions.
            GeometrySection Section1 = new GeometrySection
            {
                StartDepth = 0,
                StartTVD = 0,
                EndDepth = CsgD,
                EndTVD = TopOuterHoleTVD,
                HoleSize = CsgID,
                PipeID = PID,
                PipeOD = POD,
                WellboreType = 0
            };
            Results.Add(Section1);

            GeometrySection Section2 = new GeometrySection
            {
                StartDepth = CsgD,
                StartTVD = TopOuterHoleTVD,
                EndDepth = TD,
                EndTVD = BottomTVD,
                HoleSize = BitD,
                PipeID = PID,
                PipeOD = POD,
                WellboreType = 1
            };
            Results.Add(Section2);

            return Results;
        }
        /// <summary>
        /// Reads only ListOfWellbores[0] and [1], so a list shorter than two throws and any further
        /// sections are ignored; testData must already hold a fit, because PressureLoss reads its
        /// rheology and the results are written into it.
        /// </summary>
        public void GetPressures(double Flowrate, double Density, double BitTFA, List<GeometrySection> ListOfWellbores)
        {
            GeometrySection Section1 = ListOfWellbores[0];
            // The annulus loss passes HoleSize with PipeOD as the inner diameter, while the bore
            // loss passes PipeID with inner diameter 0, which switches ReynoldsNumber's geometry
            // flag; length is the measured-depth difference, not TVD.
            double Section1AnnLoss = PressureLoss(Flowrate, Section1.HoleSize, Section1.PipeOD, Section1.EndDepth - Section1.StartDepth, Density);
            double Section1PipeLoss = PressureLoss(Flowrate, Section1.PipeID, 0, Section1.EndDepth - Section1.StartDepth, Density);

            GeometrySection Section2 = ListOfWellbores[1];
            double Section2AnnLoss = PressureLoss(Flowrate, Section2.HoleSize, Section2.PipeOD, Section2.EndDepth - Section2.StartDepth, Density);
            double Section2PipeLoss = PressureLoss(Flowrate, Section2.PipeID, 0, Section2.EndDepth - Section2.StartDepth, Density);

            double AnnLoss = Section1AnnLoss + Section2AnnLoss;
            double PipeLoss = Section1PipeLoss + Section2PipeLoss;
            double BitLoss = NozzlePressureLoss(Flowrate, BitTFA, Density);

            double ECDCsg;
            // ECD adds to the density the annular loss divided by EndTVD·12/231; a zero TVD leaves
            // ECD at 0 instead of dividing by zero. Example: density 10, loss 100, TVD 1000 gives
            // a divisor of about 51.95 and an ECD of about 11.93.
            if (Section1.EndTVD != 0)
            {
                ECDCsg = Density + Section1AnnLoss / (Section1.EndTVD * 12.0 / 231.0);
            }
            else
            {
                ECDCsg = 0;
            }

            double ECDTD;
            if (Section2.EndTVD != 0)
            {
                // At TD the annular loss of both sections counts, while at the casing only the
                // upper section's loss does.
                ECDTD = Density + AnnLoss / (Section2.EndTVD * 12.0 / 231.0);
            }
            else
            {
                ECDTD = 0;
            }

            testData.AnnLoss = Section1AnnLoss + Section2AnnLoss;
            testData.PipeLoss = Section1PipeLoss + Section2PipeLoss;
            testData.BitLoss = BitLoss;
            testData.ECDCsg = ECDCsg;
            testData.ECDTD = ECDTD;
            testData.TotalLoss = AnnLoss + PipeLoss + BitLoss;
        }

        /// <summary>
        /// Fits with zero yield: n comes from the R600/R300 ratio and K = R300/511^n. Example: R600
        /// 60 and R300 40 give n ≈ 0.585 and K ≈ 1.04. MPLN, MPLK and MPLTy are also written into
        /// the caller's Rheology, and the readings are copied unchanged, unlike SetRheology.
        /// </summary>
        public void PowerLawFit(Rheology InputRheology)
        {
            double Ty = 0;
            InputRheology.MPLN = 3.321928 * Math.Log10((InputRheology.R600 - Ty) / (InputRheology.R300 - Ty));
            InputRheology.MPLK = (InputRheology.R300 - Ty) / Math.Pow(511, InputRheology.MPLN);
            InputRheology.MPLTy = 0;
            testData = new TestData();
            testData.Rheology.R600 = InputRheology.R600;
            testData.Rheology.R300 = InputRheology.R300;
            testData.Rheology.R200 = InputRheology.R200;
            testData.Rheology.R100 = InputRheology.R100;
            testData.Rheology.R6 = InputRheology.R6;
            testData.Rheology.R3 = InputRheology.R3;
            // PV, YP and LSYP are plain differences of the readings: with 60 and 40, PV = 20 and
            // YP = 20.
            testData.Rheology.PV = InputRheology.R600 - InputRheology.R300;
            testData.Rheology.YP = 2 * InputRheology.R300 - InputRheology.R600;
            testData.Rheology.LSYP = 2 * InputRheology.R3 - InputRheology.R6;
            testData.Rheology.MPLN = InputRheology.MPLN;
            testData.Rheology.MPLK = InputRheology.MPLK;
            testData.Rheology.MPLTy = InputRheology.MPLTy;
        }

        /// <summary>
        /// Fits with n fixed at 1 and yield 2·R300 − R600 clamped at zero, so K = (R300 −
        /// yield)/511. Example: 60 and 40 give yield 20 and K ≈ 0.039; with R600 above twice R300
        /// the yield is 0 and K = R300/511. The caller's Rheology is written to as well.
        /// </summary>
        public void BinghamPlasticFit(Rheology InputRheology)
        {
            double Ty = 2 * InputRheology.R300 - InputRheology.R600;

            if (Ty < 0)
            {
                Ty = 0;
            }

            InputRheology.MPLN = 1;
            InputRheology.MPLK = (InputRheology.R300 - Ty) / Math.Pow(511, InputRheology.MPLN);
            InputRheology.MPLTy = Ty;
            testData = new TestData();
            testData.Rheology.R600 = InputRheology.R600;
            testData.Rheology.R300 = InputRheology.R300;
            testData.Rheology.R200 = InputRheology.R200;
            testData.Rheology.R100 = InputRheology.R100;
            testData.Rheology.R6 = InputRheology.R6;
            testData.Rheology.R3 = InputRheology.R3;
            testData.Rheology.PV = InputRheology.R600 - InputRheology.R300;
            testData.Rheology.YP = 2 * InputRheology.R300 - InputRheology.R600;
            testData.Rheology.LSYP = 2 * InputRheology.R3 - InputRheology.R6;
            testData.Rheology.MPLN = InputRheology.MPLN;
            testData.Rheology.MPLK = InputRheology.MPLK;
            testData.Rheology.MPLTy = InputRheology.MPLTy;
        }
        /// <summary>
        /// Fits yield, n and k to paired RPM and Dial arrays with at least two rows. n and k pass
        /// exactly through the first two rows for any trial yield, and the yield is bisected until
        /// the curve at the mean rpm of the last two rows matches their mean dial.
        /// </summary>
        public double[] ContinuousRheologyFit(double[] RPM, double[] Dial)
        {
            double[] Results = new double[12];
            int NumRows = RPM.GetUpperBound(0)+1;
            double LastRPM = RPM[NumRows - 1];
            double SecondLastRPM = RPM[NumRows - 2];
            double FirstRPM = RPM[0];
            double SecondRPM = RPM[1];
            double LastDial = Dial[NumRows - 1];
            double SecondLastDial = Dial[NumRows - 2];
            double FirstDial = Dial[0];
            double SecondDial = Dial[1];

            double AvgGammaRPM = 0.5 * (LastRPM + SecondLastRPM);
            double AvgGammaDial = 0.5 * (LastDial + SecondLastDial);


            int iter = 0; 

            bool m_stop = false; 
            double Ty,n,k;
            // The bracket runs from 0 to 2·Dial[1] − Dial[0], clamped at zero; a prediction above
            // the target moves the upper bound down to the midpoint, otherwise the lower bound
            // moves up.
            double Tyhigh = 2 * SecondDial - FirstDial;
            if (Tyhigh < 0) { Tyhigh = 0; }
            double Tylow = 0;
            double Phimid;
            do
            {
                Ty = 0.5*(Tyhigh + Tylow);
                n = Math.Log((FirstDial - Ty) / (SecondDial - Ty)) / (Math.Log(FirstRPM / SecondRPM));
                k = (SecondDial - Ty) / (Math.Pow(1.7023 * (SecondRPM), n));
               
                // The last pair is averaged in rpm and converted to shear rate, as k above is.
                Phimid = Ty + k * Math.Pow(1.7023 * AvgGammaRPM, n);
                
                // The loop ends on a match within 0.01, a bracket narrower than 0.01 or the
                // eleventh pass; the bounds still move after the stop flag is set, but Ty keeps
                // the last midpoint, which is what the final n and k use.
                if ((Math.Abs(Phimid - AvgGammaDial) < 0.01) || Math.Abs(Tyhigh - Tylow) < 0.01)
                {
                    m_stop = true;
                }
                
                iter = iter + 1;
                if (iter > 10)
                {
                    m_stop = true;
                }
                
                if (Phimid > AvgGammaDial)
                {
                    Tyhigh = Ty;
                }
                else
                {
                    Tylow = Ty;
                }
            } while (m_stop == false);

            n = Math.Log((FirstDial - Ty) / (SecondDial - Ty)) / Math.Log(FirstRPM / SecondRPM);
            k = (SecondDial - Ty) / (Math.Pow(1.7023 * SecondRPM, n));
            
            // The constants are 1.7023 times 600, 300, 200, 100, 6 and 3, so Results[0..5] are
            // fitted readings at those speeds; [6..8] are PV, YP and 2·[5] − [4] from them, and
            // [9..11] hold n, k and Ty.
            Results[0] = Ty + k * Math.Pow(1021.38, n);
            Results[1] = Ty + k * Math.Pow(510.69, n);
            Results[2] = Ty + k * Math.Pow(340.46, n);
            Results[3] = Ty + k * Math.Pow(170.23, n);
            Results[4] = Ty + k * Math.Pow(10.2138, n);
            Results[5] = Ty + k * Math.Pow(5.1069, n);
            Results[6] = Results[0] - Results[1];
            Results[7] = 2 * Results[1] - Results[0];
            Results[8] = 2 * Results[5] - Results[4];
            Results[9] = n;
            Results[10] = k;
            Results[11] = Ty;
            return Results;
        }
        /// <summary>
        /// Herschel-Bulkley fit: log(τ − τy) is regressed on log(shear rate) and the best r² wins.
        /// NumFractions trial yields are tried, from 0 in steps of 1% of the dial YP (2·R300 − R600).
        /// </summary>
        public void HBFit(Rheology InputRheology)
        { 
            double[] Y = new double[6]; 

            double Tyhigh = 2 * InputRheology.R300 - InputRheology.R600; 
            // A negative dial YP sets the top trial yield to 0.1 rather than 0, so the trials
            // still span a small non-zero range.
            if (Tyhigh < 0) { Tyhigh = 0.1; }
            double Phimid;
            double nOptimum = 1;

            // Readings are scaled by 1.067 before fitting, and the regenerated readings are
            // divided by 1.067 again at the end.
            double[] Phicalc = { 1.067 * InputRheology.R600, 1.067 * InputRheology.R300, 1.067 * InputRheology.R200, 1.067 * InputRheology.R100, 1.067 * InputRheology.R6, 1.067 * InputRheology.R3 }; 
            // The x values are natural logs of the same six shear rates the readings are
            // regenerated at, which is why K comes back as e raised to the intercept.
            double[] gammaconvert = { Math.Log(1021.8), Math.Log(510.9), Math.Log(340.6), Math.Log(170.3), Math.Log(10.218), Math.Log(5.109) }; 
            double[,] gammaconvert2 = new double[1, 6]; 
            double b1, r;
                        
            b1 = 0; 
            r = 0; 
            double YOpt = 0;
            double[] sigma = { 0.5, 0.25, 0.1, 0.05, 0.05, 0.05};

            for (int i = 0; i < 6; i++)
            {
                gammaconvert2[0, i] = gammaconvert[i];
            }

            int NumFractions = 100;
            
            for (int i = 0; i < NumFractions; i++)
            {
                Phimid = i * Tyhigh / 100.0; 
                Y = new double[6];

                for (int j = 0; j < 6; j++)
                {
                    // A reading below the trial yield is clamped to 1e-6 instead of taking the log
                    // of a negative. A difference of exactly zero is not clamped: its log is
                    // negative infinity, r² becomes NaN, and that trial is never chosen because
                    // NaN > r is false.
                    if (Phicalc[j] - Phimid < 0)
                    {
                        Y[j] = 0.000001;
                    }
                    else
                    {
                        Y[j] = Math.Log(Phicalc[j] - Phimid);
                    }
                    
                }
                LinearRegression Regression = new LinearRegression();
                Regression.Regress(Y, gammaconvert2, sigma);
                double rSquared, intercept, slope;
                LinearRegression2(gammaconvert, Y, out rSquared, out intercept, out slope);
                // The strict comparison keeps the earliest trial yield on ties; if no trial beats
                // r² = 0, the defaults leave n = 1, K = e^0 = 1 and yield 0.
                if (rSquared > r)
                {
                    r = rSquared;
                    YOpt = Phimid;
                    b1 = intercept;
                    nOptimum = slope;
                }
                
            }

                       
            // TestData is replaced only after the search, and every reading, PV, YP and LSYP is
            // regenerated from the fitted model, so the input readings are not kept.
            testData = new TestData();
            testData.Rheology.MPLN = nOptimum;
            testData.Rheology.MPLK = Math.Exp(b1);
            testData.Rheology.MPLTy = YOpt;

            
            testData.Rheology.R600 = (testData.Rheology.MPLTy + testData.Rheology.MPLK * Math.Pow(1021.8, testData.Rheology.MPLN)) / 1.067;
            testData.Rheology.R300 = (testData.Rheology.MPLTy + testData.Rheology.MPLK * Math.Pow(510.9, testData.Rheology.MPLN)) / 1.067;
            testData.Rheology.R200 = (testData.Rheology.MPLTy + testData.Rheology.MPLK * Math.Pow(340.6, testData.Rheology.MPLN)) / 1.067;
            testData.Rheology.R100 = (testData.Rheology.MPLTy + testData.Rheology.MPLK * Math.Pow(170.3, testData.Rheology.MPLN)) / 1.067;
            testData.Rheology.R6 = (testData.Rheology.MPLTy + testData.Rheology.MPLK * Math.Pow(10.218, testData.Rheology.MPLN)) / 1.067;
            testData.Rheology.R3 = (testData.Rheology.MPLTy + testData.Rheology.MPLK * Math.Pow(5.109, testData.Rheology.MPLN)) / 1.067;
            testData.Rheology.PV = testData.Rheology.R600 - testData.Rheology.R300;
            testData.Rheology.YP = 2 * testData.Rheology.R300 - testData.Rheology.R600;
            testData.Rheology.LSYP = 2 * testData.Rheology.R3 - testData.Rheology.R6;

           

        }

        /// <summary>
        /// Velocity is flow over D1² − D2²; equal diameters return 0 rather than dividing by zero.
        /// Example: 400 gpm with 8.5 and 5 gives 24.51·400/47.25 ≈ 207.5. A negative flow yields a
        /// negative velocity.
        /// </summary>
        private double FluidVelocity(double FlowrateGPM, double D1Inches, double D2Inches)
        {
            if (D1Inches == D2Inches)
            {
                return 0;
            }
            return 24.51 * FlowrateGPM / (D1Inches * D1Inches - D2Inches * D2Inches);

        }
        /// <summary>
        /// Uses the current testData: a geometry flag, 0 when the inner diameter is 0 and 1
        /// otherwise, combines with MPLN, MPLK and MPLTy to give a shear rate, then a stress, and
        /// finally density·v²/(19.36·stress).
        /// </summary>
        private double ReynoldsNumber(double FlowrateGPM, double D1Inches, double D2Inches, double Density)
        {
            if (D1Inches == D2Inches)
            {
                return 0;
            }

            double Cylindrical = 1;
            if (D2Inches == 0.0)
            {
                Cylindrical = 0;
            }
            
            double b = testData.Rheology.MPLN;
            double d = testData.Rheology.MPLK;
            double ty = testData.Rheology.MPLTy;

            // Example: with MPLN = 1 this factor is 1·4/4 = 1 when the inner diameter is 0 and
            // 1.5·3/3 = 1.5 otherwise.
            double phix2 = (1 + 0.5 * Cylindrical) * ((3 - Cylindrical) * b + 1) / ((4 - Cylindrical) * b);

            // This n is recomputed from the raw R600/R300 ratio rather than taken from MPLN;
            // PressureLoss returns before calling here when R600 equals R300, which keeps n from
            // being zero in the 2/n exponents.
            double n = 3.321928 * Math.Log10(testData.Rheology.R600 / testData.Rheology.R300);
            double RubyK = 1.0678;
            double fn = Math.Pow(RubyK, 2 / n) / ((n * RubyK) * RubyK) * ((RubyK * RubyK - 1) / (Math.Pow(RubyK, 2 / n) - 1));
            if (fn == 0) { fn = 1; }

            double nprime = phix2 / fn;

            double velocity = FluidVelocity(FlowrateGPM, D1Inches, D2Inches);
            double gamma = 1.6 * nprime * velocity / (D1Inches - D2Inches);
            double apparentviscosity = Math.Pow((4 - Cylindrical) / (3 - Cylindrical), b) * ty + d * Math.Pow(gamma, b);
            double yshear = 1.067 * apparentviscosity;
            

            // A zero stress returns 0, which PressureLoss in turn reports as a zero loss.
            if (yshear == 0) { return 0; }
            else
            {

                return Density * velocity * velocity / (19.36 * yshear);
                
            }

        }
        /// <summary>
        /// Falls linearly with MPLN: n = 1 gives 2100 and n = 0.5 gives 2785.
        /// </summary>
        private double CriticalReynoldsNumber()
        {
            return 3470.0 - 1370.0 * testData.Rheology.MPLN;

        }
        /// <summary>
        /// Returns a signed friction loss over LengthFt; near-zero flow, an inner diameter at or
        /// above the outer, zero density, R600 equal to R300 or a zero Reynolds number all return
        /// 0. testData must already be set.
        /// </summary>
        private double PressureLoss(double FlowrateGPM, double D1Inches, double D2Inches, double LengthFt, double Density)
        {
           /**** FlowrateGPM Flowrate in Gallons per Minute ****/
           /**** D1Inches Is the flow "Hole"OD or Casing ID in Inches ****/
           /**** D2 Inches Is the flow "PipeOD"ID  in Inches ****/
           /**** Lengthft Is the pipe length in feet ****/
           /**** Density is the Mud Density in ppg****/

           /**** Start Calculation ****/
           
            if (Math.Abs(FlowrateGPM) < 0.1)
            {
                return 0;
            }

            if (D2Inches >= D1Inches)
            {
                return 0;
            }
            if (Density == 0)
            {
                return 0;
            }
            if (testData.Rheology.R600 == testData.Rheology.R300)
            {
                return 0;
            }

            
           
            

            double Ploss = 0;
            double flowdirection = 1;
            // The loss is computed from absolute flow and velocity and only takes the flow's sign
            // at the end.
            if (FlowrateGPM < 0) { flowdirection = -1; }  
            double ReynoldsNum = ReynoldsNumber(Math.Abs(FlowrateGPM), D1Inches, D2Inches, Density);

            if (ReynoldsNum == 0)
            {
                return 0;
            }

            double Recrit = CriticalReynoldsNumber();
            
            double A1 = 16 / ReynoldsNum;
            double A2 = 16 * ReynoldsNum / (Recrit * Recrit);
            double n = 3.321928 * Math.Log10(testData.Rheology.R600 / testData.Rheology.R300);

            double B = (Math.Log10(n) + 3.93) / 50;
            double m = (1.75 - Math.Log10(n)) / 7;
            double B1 = B / Math.Pow(ReynoldsNum, m);
            // The nested powers act as a smooth min and max: (A2^−8 + B1^−8)^(−1/8) is close to
            // the smaller of A2 and B1, and combining that with A1 through 12th powers and a 12th
            // root is close to the larger of it and 16/Re.
            double f = Math.Pow(Math.Pow(Math.Pow(Math.Pow(A2, -8) + Math.Pow(B1, -8), -0.125), 12) + Math.Pow(A1, 12), 1.0 / 12);
            double v = Math.Abs(FluidVelocity(FlowrateGPM, D1Inches, D2Inches));
            Ploss = 1.076*Density * v * v * f * LengthFt / (1e5  * (D1Inches - D2Inches));
            return flowdirection * Ploss;
        }

       
        /// <summary>
        /// Does not touch testData, so it can run before any fit. Zero TFA returns 0; otherwise the
        /// loss grows with flow squared and falls with TFA squared. Example: density 10, 300 gpm,
        /// TFA 0.5 gives 900000/(12042·0.9604·0.25) ≈ 311.
        /// </summary>
        public double NozzlePressureLoss(double FlowrateGPM, double TFA, double Density)
        {
            double Coefficient = 0.98;
            if (TFA == 0)
            {
                return 0;
            }

            return Density * FlowrateGPM* FlowrateGPM / (12042.0 * Coefficient * Coefficient * TFA*TFA);
        }
        /// <summary>
        /// These values are overwritten when NormalizeRheology rebuilds PV, YP and LSYP from its
        /// fitted readings.
        /// </summary>
        private void SetHBParameters()
        {
            testData.Rheology.PV = testData.Rheology.R600 - testData.Rheology.R300;
            testData.Rheology.YP = 2 * testData.Rheology.R300 - testData.Rheology.R600;
            testData.Rheology.LSYP = 2 * testData.Rheology.R3 - testData.Rheology.R6;
            NormalizeRheology();
        }
        /// <summary>
        /// Bisects the yield so the curve through R600 and R300 hits the mean of R3 and R6 at
        /// 1.703·4.5, then rewrites every reading from that fit; R200 and R100 take no part and are
        /// replaced too. Example: R600 60, R300 40, first midpoint 10 gives n ≈ 0.737, k ≈ 0.303
        /// and a fitted 11.36; a target of 8 moves the upper bound to 10.
        /// </summary>
        private void NormalizeRheology()
        {
            double r = 4.5;
            double TargetDial = 0.5 * (testData.Rheology.R3 + testData.Rheology.R6);
            int iter = 0; 
            bool m_stop = false;
            
            double Tyhigh = 2 * testData.Rheology.R300 - testData.Rheology.R600;
            if (Tyhigh < 0) { Tyhigh = 0; }
            double Tylow = 0;
            double Phit, n, k;

            do
            {
                // Bisection on yield between 0 and the YP-based bound. The bounds are named Tylow
                // (lower) and Tyhigh (upper).
                Phit = 0.5 * (Tyhigh + Tylow);
                n = 3.321928 * Math.Log10((testData.Rheology.R600 - Phit) / (testData.Rheology.R300 - Phit));
                k = (testData.Rheology.R300 - Phit) / (Math.Pow(511, n));
                double FittedDial = Phit + k * (Math.Pow(1.703 * r, n));

                if (Math.Abs(FittedDial - TargetDial) < 0.01 || Math.Abs(Tyhigh - Tylow) < 0.01)
                {
                    m_stop = true;
                }

                iter = iter + 1;
                // At most 21 passes run.
                if (iter > 20)
                {
                    m_stop = true;
                }
                if (FittedDial > TargetDial)
                {
                    Tyhigh = Phit;
                }
                else
                {
                    Tylow = Phit;
                }
            } while (m_stop == false);

            // n and k are recomputed from the final midpoint so they match the yield being stored.
            n = 3.321928 * Math.Log10((testData.Rheology.R600 - Phit) / (testData.Rheology.R300 - Phit));
            k = (testData.Rheology.R300 - Phit) / (Math.Pow(511, n));

            testData.Rheology.MPLN = n;
            testData.Rheology.MPLK = k;
            testData.Rheology.MPLTy = Phit;
            testData.Rheology.R600 = testData.Rheology.MPLTy + testData.Rheology.MPLK * Math.Pow(1021.8, testData.Rheology.MPLN);
            testData.Rheology.R300 = testData.Rheology.MPLTy + testData.Rheology.MPLK * Math.Pow(510.9, testData.Rheology.MPLN);
            testData.Rheology.R200 = testData.Rheology.MPLTy + testData.Rheology.MPLK * Math.Pow(340.6, testData.Rheology.MPLN);
            testData.Rheology.R100 = testData.Rheology.MPLTy + testData.Rheology.MPLK * Math.Pow(170.3, testData.Rheology.MPLN);
            testData.Rheology.R6 = testData.Rheology.MPLTy + testData.Rheology.MPLK * Math.Pow(10.218, testData.Rheology.MPLN);
            testData.Rheology.R3 = testData.Rheology.MPLTy + testData.Rheology.MPLK * Math.Pow(5.109, testData.Rheology.MPLN);
            testData.Rheology.PV = testData.Rheology.R600 - testData.Rheology.R300;
            testData.Rheology.YP = 2 * testData.Rheology.R300 - testData.Rheology.R600;
            testData.Rheology.LSYP = 2 * testData.Rheology.R3 - testData.Rheology.R6;
        }
        
        /// <summary>
        /// Returns TVD at the kickoff point, the end of the build and TD. The build uses the factor
        /// (2/θ)·tan(θ/2), with θ = 0 giving 1 so a vertical well keeps TVD equal to measured
        /// depth. Example: θ = 90° gives 4/π ≈ 1.273, so a build of 1000 adds 0.5·1000·1.273·1 ≈
        /// 637 of TVD and the tangent adds none.
        /// </summary>
        private double[] GetSurvey(double WellDepth, double KickoffPoint, double LandingDepth, double MaxAngle)
        {
            double[] MyResult = new double[3];


            // Calculate end of vertical section

            MyResult[0] = KickoffPoint;
            double MyAngle = MaxAngle * Math.PI / 180.0;
            double COR = 1;
            if (MyAngle > 0)
            {
                COR = 2 / MyAngle * Math.Tan(0.5 * MyAngle);
            }

            // Calculate end of build section

            double tempCalc = 0.5 * (LandingDepth - KickoffPoint) * COR * (1 + Math.Cos(MaxAngle * Math.PI / 180.0));
            MyResult[1] = MyResult[0] + tempCalc;

            // Calculate end of tangent section

            tempCalc = (WellDepth - LandingDepth) * Math.Cos(MaxAngle * Math.PI / 180.0);
            MyResult[2] = MyResult[1] + tempCalc;
            return MyResult;
        }
        /// <summary>
        /// Least squares on paired arrays; unequal lengths throw. r comes from the raw sums, slope
        /// is Sxy/Sxx and the intercept is meanY − slope·meanX. Equal y values make r's denominator
        /// zero and r² NaN, which HBFit never selects; equal x values would make the slope
        /// non-finite.
        /// </summary>
        private void LinearRegression2(double[] xVals, double[] yVals,
                               out double rSquared, out double yIntercept,
                               out double slope)
        {

            
                if (xVals.Length != yVals.Length)
                {
                    throw new Exception("Input values should be with the same length.");
                }

                double sumOfX = 0;
                double sumOfY = 0;
                double sumOfXSq = 0;
                double sumOfYSq = 0;
                double sumOfXY = 0;
                double count = 0;
                for (int ctr = 0; ctr < xVals.Length; ctr++)
                {
                    double x = xVals[ctr];
                    double y = yVals[ctr];
                    sumOfXY += x * y;
                    sumOfX = sumOfX + x;
                    sumOfY = sumOfY + y;
                    sumOfXSq = sumOfXSq + x * x;
                    sumOfYSq = sumOfYSq + y * y;
                }
                count = xVals.Length;
                double sxx = sumOfXSq - ((sumOfX * sumOfX) / count);
                double sxy = sumOfXY - ((sumOfX * sumOfY) / count);
                double nSxx = count * sumOfXSq - (sumOfX * sumOfX);
                double nSyy = count * sumOfYSq - (sumOfY * sumOfY);
                double sx = sumOfXY - ((sumOfX * sumOfY) / count);
                double meanX = sumOfX / count;
                double meanY = sumOfY / count;
                double r = (count * sumOfXY - sumOfX * sumOfY) / Math.Sqrt(nSxx * nSyy);
                rSquared = r * r;
                yIntercept = meanY - ((sx / sxx) * meanX);
                slope = sx / sxx;
            
        }
        
        
    }

}
