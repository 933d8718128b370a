using System;
using System.Linq;
using Phoneword;
using Phoneword.Models;
using Viscometer;
using Xunit;

namespace Phoneword.Tests
{
    public class CalculationsTests
    {
        // Dial readings of a power-law fluid τ = 2·γ^0.6 (lbf/100ft²), divided by 1.067, at
        // 1021.8, 510.9, 340.6, 170.3, 10.218 and 5.109 s⁻¹.
        static readonly double[] PowerLaw = { 119.8078, 79.04367, 61.97440, 40.88786, 7.559362, 4.987319 };

        [Fact]
        public void HBFit_RecoversPowerLawFluid()
        {
            var calc = new Calculations();
            calc.SetRheology(PowerLaw[0], PowerLaw[1], PowerLaw[2], PowerLaw[3], PowerLaw[4], PowerLaw[5]);
            calc.HBFit(calc.TestData.Rheology);

            var r = calc.TestData.Rheology;
            Assert.Equal(0.6, r.MPLN, 3);
            Assert.Equal(2.0, r.MPLK, 2);
            Assert.Equal(0.0, r.MPLTy, 6);
            Assert.Equal(119.81, r.R600, 1);
            Assert.Equal(4.99, r.R3, 1);
            Assert.Equal(119.81 - 79.04, r.PV, 0.05);
            Assert.Equal(2 * 79.04 - 119.81, r.YP, 0.05);
        }

        // A yield-stress fluid: τ = 5 + 0.5·γ^0.7 lb/100ft².
        static readonly Fluid Hb = new Fluid(5, 0.5, 0.7);

        [Fact]
        public void HBFit_RecoversYieldStressFluid()
        {
            // The quick test's six readings, fitted as the result page's model picker does.
            var rheology = new Rheology { R600 = Hb.Dial(600), R300 = Hb.Dial(300), R200 = Hb.Dial(200), R100 = Hb.Dial(100), R6 = Hb.Dial(6), R3 = Hb.Dial(3) };
            var calc = new Calculations();
            calc.HBFit(rheology);

            var r = calc.TestData.Rheology;
            Assert.Equal(Hb.TauY, r.MPLTy, 0.15);
            Assert.Equal(Hb.N, r.MPLN, 0.02);
        }

        [Fact]
        public void ContinuousRheologyFit_RecoversYieldStressFluid()
        {
            // The continuous sweep's 25 speeds, 600 down to 3 rpm, in the order the page keeps them.
            double[] rpm = Enumerable.Range(0, 25).Select(i => 600 / Math.Pow(200, i / 24.0)).ToArray();
            double[] d = new Calculations().ContinuousRheologyFit(rpm, rpm.Select(Hb.Dial).ToArray());

            // n, and Ty in dial units; R6 and R3 as the fluid reads them.
            Assert.Equal(Hb.N, d[9], 0.02);
            Assert.Equal(Hb.TauY / Fluid.StressPerDial, d[11], 0.15);
            Assert.Equal(Hb.Dial(6), d[4], 0.1);
            Assert.Equal(Hb.Dial(3), d[5], 0.1);
        }

        [Fact]
        public void GetPressures_VerticalWell()
        {
            var calc = new Calculations();
            calc.SetRheology(PowerLaw[0], PowerLaw[1], PowerLaw[2], PowerLaw[3], PowerLaw[4], PowerLaw[5]);
            calc.HBFit(calc.TestData.Rheology);

            // Vertical: kickoff at TD, so TVD equals measured depth.
            var sections = calc.GetGeometricSections(10000, 10000, 10000, 0, 5000, 8.5, 5, 4, 8.5);
            Assert.Equal(5000, sections[0].EndTVD, 6);
            Assert.Equal(10000, sections[1].EndTVD, 6);
            Assert.Equal(8.5, sections[1].HoleSize);

            calc.GetPressures(400, 10, 0.5, sections);
            var t = calc.TestData;
            // ρ·Q²/(12042·0.98²·TFA²) = 10·400²/(12042·0.9604·0.25) = 553.39 psi
            Assert.Equal(553.39, t.BitLoss, 1);
            Assert.Equal(t.AnnLoss + t.PipeLoss + t.BitLoss, t.TotalLoss, 6);
            Assert.True(t.AnnLoss > 0 && t.PipeLoss > t.AnnLoss);
            // ECD = ρ + annular loss / (0.052·TVD)
            Assert.Equal(10 + t.AnnLoss / (10000 * 12.0 / 231.0), t.ECDTD, 6);
            // Casing bore and bit size are equal, so the loss per foot and the ECD are the same at
            // the shoe and at TD.
            Assert.True(t.ECDTD > 10);
            Assert.Equal(t.ECDTD, t.ECDCsg, 6);
        }
    }
}
