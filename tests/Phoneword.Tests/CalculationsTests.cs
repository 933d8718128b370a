using Phoneword;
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
