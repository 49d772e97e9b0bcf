// Stand-in for NinjaTrader 8's chart, data and GUI types that ElmeBex01 names (ChartControl, SimpleFont,
// CategoryOrderAttribute, Bars, BarsPeriodType, Globals), and for the two WPF brushes its chart text
// call names: WPF does not exist on this machine. Only the members ElmeBex01 calls. Not NinjaTrader's code.
using System;
using System.Collections.Generic;
using NinjaTrader.Cbi;
using NinjaTrader.Gui.Tools;
using System.Windows.Media;

namespace System.Windows.Media
{
    public class Brush
    {
    }

    public static class Brushes
    {
        public static readonly Brush Blue = new Brush();
        public static readonly Brush Transparent = new Brush();
    }
}

namespace NinjaTrader.Core
{
    public static class Globals
    {
        // NinjaTrader's user folder, ending in a separator; here the folder the host starts in.
        public static string UserDataDir = Environment.CurrentDirectory + System.IO.Path.DirectorySeparatorChar;
    }
}

namespace NinjaTrader.Data
{
    public enum BarsPeriodType { Minute }

    public class Bars
    {
        public Instrument Instrument { get; internal set; }
    }
}

namespace NinjaTrader.Gui
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class CategoryOrderAttribute : Attribute
    {
        public CategoryOrderAttribute(string category, int order)
        {
        }
    }
}

namespace NinjaTrader.Gui.Tools
{
    public class SimpleFont
    {
    }
}

namespace NinjaTrader.Gui.Chart
{
    public class ChartControlProperties
    {
        public Brush ChartText { get; } = Brushes.Blue;
        public SimpleFont LabelFont { get; } = new SimpleFont();
    }

    // The chart: keeps the fixed texts drawn on it by tag, and tells the host when one changes.
    public class ChartControl
    {
        readonly Dictionary<string, string> texts = new Dictionary<string, string>();

        public ChartControlProperties Properties { get; } = new ChartControlProperties();
        public event Action<string> TextChanged;

        public string Text(string tag)
        {
            lock (texts) return texts.TryGetValue(tag, out string text) ? text : null;
        }

        internal void Set_Text(string tag, string text)
        {
            lock (texts)
            {
                if (Text(tag) == text) return;
                texts[tag] = text;
            }
            TextChanged?.Invoke(text);
        }
    }
}
