/*
 * Stores one test builder step as a SQLite row. ID is the auto-incremented primary key that SQLite
 * assigns on insert, and Capturing starts true as in TestBuilderStep. It raises no change events.
 */
using SQLite;

namespace Phoneword.Models
{
    public class TestBuilderItem
    {
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }
        public string Name { get; set; }
        public int StepNumber { get; set; }
        public string State { get; set; }
        public string StepDisplay { get; set; }
        public string GelStep { get; set; }
        public double RPM { get; set; }
        public double Duration { get; set; }
        public double Temperature { get; set; }
        public double RampTime { get; set; }
        public bool Capturing { get; set; } = true;
        public bool IsAverage { get; set; }
        public int TempCheckMode { get; set; }
    }
}
