/*
 * Holds one record of readings as plain settable properties: a DateTime stamp plus fifteen string
 * fields, with no parsing or validation, so callers must convert the text values themselves.
 */
using System;

namespace Phoneword
{
    public class Data900
    {
        /// <summary>
        /// Stays DateTime.MinValue until a caller sets it.
        /// </summary>
        public DateTime CurrentDate { get; set; }
        /// <summary>
        /// Each string property stays null until assigned.
        /// </summary>
        public string ErrorCode { get; set; }
        public string RampFlag { get; set; }
        public string Mode { get; set; }
        public string RPM { get; set; }
        public string RawEncoder { get; set; }
        public string ShearStress { get; set; }
        public string ShearRate { get; set; }
        public string Viscosity { get; set; }
        public string SampleTemp { get; set; }
        public string DisplayTemp { get; set; }
        public string DR { get; set; }
        public string PID_P { get; set; }
        public string PID_I { get; set; }
        public string PID_D { get; set; }
        public string SetTemp { get; set; }
    }
}
