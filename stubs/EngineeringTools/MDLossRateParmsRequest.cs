// Stands in for EngineeringTools.Models.HydraulicsModel.MDLossRateParmsRequest, one pressure
// loss calculation's values: only the ones HydraulicsResult.setHydValues shows.
namespace EngineeringTools.Models.HydraulicsModel
{
    public class MDLossRateParmsRequest
    {
        public double PV { get; set; }
        public double YP { get; set; }
        public double LSYP { get; set; }
        public double MPLN { get; set; }
        public double MPLK { get; set; }
        public double MPLTy { get; set; }
        public double PressureLossAnn { get; set; }
        public double PressureLossBit { get; set; }
        public double PressureLossPipe { get; set; }
        public double ECD { get; set; }
    }
}
