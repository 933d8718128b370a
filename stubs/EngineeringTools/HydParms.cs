// Stands in for EngineeringTools.Models.HydParms, the hydraulics report parameters: only the
// values HydraulicsResult.setHydRptParms binds its twelve labels to.
namespace EngineeringTools.Models
{
    public class HydParms
    {
        public double PV { get; set; }
        public double YP { get; set; }
        public double LSYP { get; set; }
        public double MPLN { get; set; }
        public double MPLK { get; set; }
        public double MPLTy { get; set; }
        public double TotalLoss { get; set; }
        public double AnnLoss { get; set; }
        public double ECDCsg { get; set; }
        public double BitLoss { get; set; }
        public double PipeLoss { get; set; }
        public double ECDTD { get; set; }
    }
}
