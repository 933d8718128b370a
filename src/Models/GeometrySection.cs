/*
 * Plain holder for one section's values: start and end depth, start and end TVD, hole size, pipe
 * outside and inside size, and an integer wellbore type. It raises no change events and checks
 * nothing, so a start past its end or an inside size above the outside size is stored as given.
 */
namespace Phoneword.Models
{
    public class GeometrySection
    {
        private double      startDepth;
        private double      startTVD;
        private double      endDepth;
        private double      endTVD;
        private double      holeSize;
        private double      pipeOD;
        private double      pipeID;
        private int         wellboreType;

        public double StartDepth
        {
            get { return startDepth; }
            set { startDepth = value; }
        }

        public double StartTVD
        {
            get { return startTVD; }
            set { startTVD = value; }
        }


        public double EndDepth
        {
            get { return endDepth; }
            set { endDepth = value; }
        }

        public double EndTVD
        {
            get { return endTVD; }
            set { endTVD = value; }
        }


        public double HoleSize
        {
            get { return holeSize; }
            set { holeSize = value; }
        }

        public double PipeOD
        {
            get { return pipeOD; }
            set { pipeOD = value; }
        }

        public double PipeID
        {
            get { return pipeID; }
            set { pipeID = value; }
        }

        /// <summary>
        /// Stored as a plain int; the class attaches no meaning or range to the code.
        /// </summary>
        public int WellboreType
        {
            get { return wellboreType; }
            set { wellboreType = value; }
        }

    }
}
