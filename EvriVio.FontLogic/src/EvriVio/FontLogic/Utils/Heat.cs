/*
 * Pairs a double num with a string fid as settable properties, with no logic.
 */
using System;

namespace EvriVio.FontLogic.Utils
{
    public class Heat
    {
        public double num { get; set; }
        public String fid { get; set; }
    }
}
