// Stand-in for NinjaTrader 8's NinjaScript base (NinjaScript.Log, State, the strategy's settings enums,
// Strategy, Draw.TextFixed, PriceLevel): only the members ElmeBex01 calls, and the few the host runs
// the strategy with (SetState). Not NinjaTrader's code.
using System;
using System.Collections.Generic;
using System.Linq;
using NinjaTrader.Cbi;
using NinjaTrader.Data;
using NinjaTrader.Gui.Chart;
using NinjaTrader.Gui.Tools;
using NinjaTrader.NinjaScript.Strategies;
using System.Windows.Media;

namespace NinjaTrader.NinjaScript
{
    public enum State { SetDefaults, Configure, DataLoaded, Terminated }
    public enum Calculate { OnEachTick }
    public enum EntryHandling { AllEntries }
    public enum MaximumBarsLookBack { Infinite }
    public enum OrderFillResolution { High }
    public enum StartBehavior { WaitUntilFlat }
    public enum RealtimeErrorHandling { StopCancelClose }
    public enum StopTargetHandling { PerEntryExecution }

    public class NinjaScript
    {
        // The host's log: the example prints it, the tests read it.
        public static event Action<string, LogLevel> Logged;

        public static void Log(string message, LogLevel logLevel)
        {
            Logged?.Invoke(message, logLevel);
        }
    }
}

namespace NinjaTrader.NinjaScript.Strategies
{
    public abstract class Strategy
    {
        public string Description { get; set; }
        public string Name { get; set; }
        public Calculate Calculate { get; set; }
        public int EntriesPerDirection { get; set; }
        public EntryHandling EntryHandling { get; set; }
        public bool IsExitOnSessionCloseStrategy { get; set; }
        public int ExitOnSessionCloseSeconds { get; set; }
        public bool IsFillLimitOnTouch { get; set; }
        public MaximumBarsLookBack MaximumBarsLookBack { get; set; }
        public OrderFillResolution OrderFillResolution { get; set; }
        public int Slippage { get; set; }
        public StartBehavior StartBehavior { get; set; }
        public TimeInForce TimeInForce { get; set; }
        public bool TraceOrders { get; set; }
        public RealtimeErrorHandling RealtimeErrorHandling { get; set; }
        public StopTargetHandling StopTargetHandling { get; set; }
        public int BarsRequiredToTrade { get; set; }
        public bool IsInstantiatedOnEachOptimizationIteration { get; set; }
        public bool IsUnmanaged { get; set; }

        public State State { get; private set; }
        public Instrument Instrument { get; set; }
        public Account Account { get; set; }
        public ChartControl ChartControl { get; set; }
        public Bars[] BarsArray { get; private set; } = new Bars[0];

        readonly List<Instrument> added_series = new List<Instrument>();

        // The host moves the strategy from state to state; BarsArray is built before DataLoaded.
        public void SetState(State state)
        {
            if (state == State.DataLoaded)
            {
                BarsArray = new[] { Instrument }.Concat(added_series).Select(i => new Bars { Instrument = i }).ToArray();
            }
            State = state;
            OnStateChange();
        }

        // An instrument the host does not know yet gets the primary instrument's tick size.
        public void AddDataSeries(string instrumentName, BarsPeriodType periodType, int period)
        {
            added_series.Add(Instrument.GetInstrument(instrumentName) ??
                new Instrument(instrumentName, Instrument.MasterInstrument.TickSize, 0));
        }

        public Order SubmitOrderUnmanaged(int selectedBarsInProgress, OrderAction orderAction, OrderType orderType,
            int quantity, double limitPrice, double stopPrice, string oco, string signalName)
        {
            return Account.Submit(this, BarsArray[selectedBarsInProgress].Instrument, orderAction, orderType,
                quantity, limitPrice, stopPrice, oco, signalName);
        }

        public void CancelOrder(Order order)
        {
            Account.Cancel(order);
        }

        public double GetCurrentAsk(int barsSeriesIndex)
        {
            return BarsArray[barsSeriesIndex].Instrument.Price;
        }

        /// <summary>
        /// Bid and ask are the same single price here, so the spread is always zero, unlike
        /// NinjaTrader, where they come apart from market data.
        /// </summary>
        public double GetCurrentBid(int barsSeriesIndex)
        {
            return BarsArray[barsSeriesIndex].Instrument.Price;
        }

        /// <summary>
        /// The body is empty here. In NinjaTrader this asks the chart to repaint.
        /// </summary>
        public void ForceRefresh()
        {
        }

        protected virtual void OnStateChange()
        {
        }

        protected virtual void OnOrderUpdate(Order order, double limitPrice, double stopPrice, int quantity, int filled,
            double averageFillPrice, OrderState orderState, DateTime time, ErrorCode error, string nativeError)
        {
        }

        internal void Order_Updated(Order order)
        {
            OnOrderUpdate(order, order.LimitPrice, order.StopPrice, order.Quantity,
                order.OrderState == OrderState.Filled ? order.Quantity : 0, order.AverageFillPrice,
                order.OrderState, DateTime.Now, ErrorCode.NoError, "");
        }
    }
}

namespace NinjaTrader.NinjaScript.DrawingTools
{
    public class PriceLevel
    {
    }

    public static class Draw
    {
        // Keeps the text on the strategy's chart under its tag. The position is the product's own TextPosition.
        public static void TextFixed(Strategy owner, string tag, string text, Enum textPosition, Brush textBrush,
            SimpleFont font, Brush outlineBrush, Brush areaBrush, int areaOpacity)
        {
            // Only the tag and text are kept, and position, font, brushes and opacity are ignored.
            // Nothing is returned, whereas NinjaTrader draws the text and returns its TextFixed
            // object.
            owner.ChartControl.Set_Text(tag, text);
        }
    }
}
