/*
 * Creates an ElmeBex01 on the given instrument and chart, using the first account in Account.All,
 * or null if that list is empty. It then steps the strategy through SetDefaults, the inputs,
 * Configure and DataLoaded in that order. The inputs come after SetDefaults so they replace its
 * defaults, and before Configure so they are in place when it runs.
 */
using System;
using System.ComponentModel;
using System.Linq;
using NinjaTrader.Cbi;
using NinjaTrader.Gui.Chart;
using NinjaTrader.NinjaScript;
using NinjaTrader.NinjaScript.Strategies;

namespace Example
{
    // NinjaTrader's part in opening a chart with the strategy on it.
    public static class Host
    {
        // inputs: "name=value", applied through each property's TypeConverter as the strategy dialog does.
        public static ElmeBex01 Load(Instrument instrument, ChartControl chart, params string[] inputs)
        {
            ElmeBex01 strategy = new ElmeBex01 { Instrument = instrument, ChartControl = chart, Account = Account.All.FirstOrDefault() };
            strategy.SetState(State.SetDefaults);
            PropertyDescriptorCollection properties = TypeDescriptor.GetProperties(strategy);
            foreach (string input in inputs)
            {
                int equal = input.IndexOf('=');
                // For "Qty=2", equal is 3 and "Qty" is looked up. An input with no '=' or with '='
                // first leaves property null and is rejected.
                PropertyDescriptor property = equal > 0 ? properties[input.Substring(0, equal)] : null;
                if (property == null) throw new ArgumentException("No strategy input " + input);
                property.SetValue(strategy, property.Converter.ConvertFromInvariantString(input.Substring(equal + 1)));
            }
            strategy.SetState(State.Configure);
            strategy.SetState(State.DataLoaded);
            return strategy;
        }
    }
}
