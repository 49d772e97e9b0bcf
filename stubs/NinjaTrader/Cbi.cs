// Stand-in for NinjaTrader 8's NinjaTrader.Cbi (accounts, orders, positions, instruments): only the
// members ElmeBex01 calls, and a simulated account doing the host's part. Not NinjaTrader's code.
using System;
using System.Collections.Generic;
using System.Linq;
using NinjaTrader.NinjaScript.Strategies;

namespace NinjaTrader.Cbi
{
    public enum AccountItem { CashValue, NetLiquidation, ExcessIntradayMargin, InitialMargin }
    public enum Currency { UsDollar }
    public enum OrderAction { Buy, Sell }
    public enum OrderType { Market, Limit, StopMarket }
    public enum OrderState
    {
        Initialized, Submitted, Accepted, Working, PendingSubmit, PendingReplace, PendingUpdate,
        TriggerPending, TriggerPendingReplace, TriggerPendingSubmit, Filled, Cancelled
    }
    public enum MarketPosition { Flat, Long, Short }
    public enum ErrorCode { NoError }
    public enum LogLevel { Information, Alert }
    public enum TimeInForce { Gtc }
    public enum PerformanceUnit { Currency }

    public class MasterInstrument
    {
        public double TickSize { get; set; }
    }

    public class Instrument
    {
        static readonly Dictionary<string, Instrument> known = new Dictionary<string, Instrument>();

        public string FullName { get; }
        public MasterInstrument MasterInstrument { get; }
        // The market: ask and bid alike, moved by Account.Update_Price.
        public double Price { get; internal set; }

        public Instrument(string full_name, double tick_size, double price)
        {
            FullName = full_name;
            MasterInstrument = new MasterInstrument { TickSize = tick_size };
            Price = price;
            lock (known) known[full_name] = this;
        }

        public static Instrument GetInstrument(string name)
        {
            lock (known) return known.TryGetValue(name, out Instrument found) ? found : null;
        }
    }

    public class Order
    {
        public string Name { get; internal set; }
        public Instrument Instrument { get; internal set; }
        public OrderType OrderType { get; internal set; }
        public OrderAction OrderAction { get; internal set; }
        public OrderState OrderState { get; internal set; }
        public int Quantity { get; internal set; }
        public double LimitPrice { get; internal set; }
        public double StopPrice { get; internal set; }
        public double AverageFillPrice { get; internal set; }
        public string Oco { get; internal set; }
        internal Strategy owner;

        public override string ToString()
        {
            return OrderAction + " " + Quantity + " " + Instrument.FullName + " " + OrderType +
                (OrderType == OrderType.Limit ? " @" + LimitPrice : OrderType == OrderType.StopMarket ? " @" + StopPrice : "") +
                " " + OrderState + (OrderState == OrderState.Filled ? " at " + AverageFillPrice : "") + " '" + Name + "'";
        }
    }

    public class Position
    {
        public Instrument Instrument { get; internal set; }
        public MarketPosition MarketPosition { get; internal set; }
        public int Quantity { get; internal set; }
        public double AveragePrice { get; internal set; }

        /// <summary>
        /// The unit argument is ignored here and no point value is applied, so a long 2 bought at
        /// 100 with the market at 101 gives 2, the price difference times the quantity. NinjaTrader
        /// converts the profit into the unit asked, using the instrument's point value for
        /// currency.
        /// </summary>
        public double GetUnrealizedProfitLoss(PerformanceUnit unit, double price = 0)
        {
            int sign = MarketPosition == MarketPosition.Long ? 1 : MarketPosition == MarketPosition.Short ? -1 : 0;
            return ((price == 0 ? Instrument.Price : price) - AveragePrice) * Quantity * sign;
        }

        public override string ToString()
        {
            return Instrument.FullName + " " + MarketPosition + " " + Quantity + " avg " + AveragePrice;
        }
    }

    // A simulated account: market orders fill at once at the market, Limit and StopMarket orders stay
    // Working until Update_Price crosses them, a fill cancels the rest of its OCO. Thread-safe.
    public class Account
    {
        public static readonly List<Account> All = new List<Account>();

        readonly object sync = new object();
        readonly List<Order> orders = new List<Order>();
        readonly List<Position> positions = new List<Position>();
        double cash;

        public event Action<Order> OrderUpdate;
        public event Action<Position> PositionUpdate;

        public Account(double cash_value)
        {
            cash = cash_value;
        }

        public IEnumerable<Order> Orders { get { lock (sync) return orders.ToArray(); } }

        public IEnumerable<Position> Positions
        {
            get { lock (sync) return positions.Where(p => p.MarketPosition != MarketPosition.Flat).ToArray(); }
        }

        public double Get(AccountItem item, Currency currency)
        {
            lock (sync)
            {
                if (item == AccountItem.CashValue) return cash;
                // This stub holds no margin. InitialMargin is always 0, and NetLiquidation and
                // ExcessIntradayMargin both fall through to cash plus open profit. In NinjaTrader,
                // excess intraday margin is kept apart from net liquidation, less the margin in
                // use.
                if (item == AccountItem.InitialMargin) return 0;
                return cash + positions.Sum(p => p.GetUnrealizedProfitLoss(PerformanceUnit.Currency));
            }
        }

        internal Order Submit(Strategy owner, Instrument instrument, OrderAction action, OrderType type,
            int quantity, double limit_price, double stop_price, string oco, string name)
        {
            lock (sync)
            {
                Order order = new Order { owner = owner, Instrument = instrument, OrderAction = action, OrderType = type,
                    Quantity = quantity, LimitPrice = limit_price, StopPrice = stop_price, Oco = oco, Name = name };
                orders.Add(order);
                Change(order, OrderState.Submitted);
                if (type == OrderType.Market) Fill(order);
                else Change(order, OrderState.Working);
                return order;
            }
        }

        internal void Cancel(Order order)
        {
            lock (sync)
            {
                if (order.OrderState == OrderState.Working) Change(order, OrderState.Cancelled);
            }
        }

        public void Update_Price(Instrument instrument, double price)
        {
            lock (sync)
            {
                instrument.Price = price;
                foreach (Order order in orders.ToArray())
                {
                    if (order.OrderState != OrderState.Working || order.Instrument != instrument) continue;
                    bool buy = order.OrderAction == OrderAction.Buy;
                    bool crossed = order.OrderType == OrderType.Limit
                        ? (buy ? price <= order.LimitPrice : price >= order.LimitPrice)
                        : (buy ? price >= order.StopPrice : price <= order.StopPrice);
                    if (crossed) Fill(order);
                }
            }
        }

        void Fill(Order order)
        {
            order.AverageFillPrice = order.Instrument.Price;
            Position position = positions.FirstOrDefault(p => p.Instrument == order.Instrument);
            if (position == null)
            {
                position = new Position { Instrument = order.Instrument };
                positions.Add(position);
            }
            int held = position.MarketPosition == MarketPosition.Short ? -position.Quantity : position.Quantity;
            int delta = order.OrderAction == OrderAction.Buy ? order.Quantity : -order.Quantity;
            if (held != 0 && Math.Sign(held) != Math.Sign(delta))
            {
                cash += (order.AverageFillPrice - position.AveragePrice) * Math.Min(Math.Abs(held), Math.Abs(delta)) * Math.Sign(held);
                if (Math.Abs(delta) > Math.Abs(held)) position.AveragePrice = order.AverageFillPrice;
            }
            else
            {
                position.AveragePrice = (position.AveragePrice * Math.Abs(held) + order.AverageFillPrice * Math.Abs(delta)) / Math.Abs(held + delta);
            }
            held += delta;
            position.Quantity = Math.Abs(held);
            position.MarketPosition = held > 0 ? MarketPosition.Long : held < 0 ? MarketPosition.Short : MarketPosition.Flat;
            PositionUpdate?.Invoke(position);
            Change(order, OrderState.Filled);
            if (string.IsNullOrEmpty(order.Oco)) return;
            foreach (Order other in orders.ToArray())
            {
                if (other != order && other.Oco == order.Oco && other.OrderState == OrderState.Working) Change(other, OrderState.Cancelled);
            }
        }

        void Change(Order order, OrderState state)
        {
            order.OrderState = state;
            OrderUpdate?.Invoke(order);
            order.owner?.Order_Updated(order);
        }
    }
}
