#region Using declarations
using System.Xml.Serialization;
using System.ComponentModel; // Only required for user parameters
using System.ComponentModel.DataAnnotations; // Only required for user parameters
using System.Windows;
using NinjaTrader.Cbi;
using NinjaTrader.NinjaScript.DrawingTools;
#endregion

// This namespace holds NinjaScript drawing tools used in NinjaTrader
namespace NinjaTrader.NinjaScript.DrawingTools
{
    /// <summary>
    /// Adds no members; it behaves exactly as PriceLevel under its own type name.
    /// </summary>
    public class TrendLevel : PriceLevel
    {
        public TrendLevel()
        {
        }
    }
}
