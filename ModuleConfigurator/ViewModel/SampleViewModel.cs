/*
 * One recorded reading: its sequence number, numeric value and time of reading.
 */
using System;

namespace ModuleConfigurator.ViewModel
{
    public class SampleViewModel
    {
        public int Number { get; set; }

        public double Value { get; set; }

        public DateTime DateTime { get; set; }

        public string DateTimeString => DateTime.ToLongTimeString();
    }
}
