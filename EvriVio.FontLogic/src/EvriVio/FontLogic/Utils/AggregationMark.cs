/*
 * Holds an id and a name as plain settable string properties, with no logic.
 */
namespace EvriVio.FontLogic.Utils
{
    public class AggregationMark
    {
        public string id { get; set; }
        public string name { get; set; }
    }
}
