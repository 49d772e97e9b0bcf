using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using NinjaTrader.Cbi;

namespace Tests
{
    // Trade messages through the relay stand-in, checked on the stand-in account and the log.
    public class TradeTests
    {
        /// <summary>
        /// Flat means no position at all. Any other side must match both the direction and the
        /// quantity. Gives false after Wait's 10 seconds.
        /// </summary>
        static bool Holds(Session session, Instrument instrument, MarketPosition side, int quantity)
        {
            return Session.Wait(() => side == MarketPosition.Flat
                ? session.Position_Of(instrument) == null
                : session.Position_Of(instrument)?.MarketPosition == side && session.Position_Of(instrument).Quantity == quantity);
        }

        /// <summary>
        /// Gives null if no such working order appears within 10 seconds, and the caller's property
        /// access then fails the test.
        /// </summary>
        static Order Working(Session session, OrderAction action, OrderType type)
        {
            Order found = null;
            Session.Wait(() => (found = session.Working.FirstOrDefault(o => o.OrderAction == action && o.OrderType == type)) != null);
            return found;
        }

        [Fact]
        public void Market_entries_and_their_refusals()
        {
            using Session session = new Session().Connected();
            // SHORT acts as a market sell of 3.
            session.Send("N_SIGNAL=SHORT|N_SYMBOL=ES 12-26|N_QTY=3|");
            Assert.True(Holds(session, session.instrument, MarketPosition.Short, 3));
            // This line has no symbol, the next has no quantity, and CL is not in the empty
            // symbols.txt. All three are refused, so the single order on the account is the
            // SHORT's.
            session.Send("N_SIGNAL=BUY|N_QTY=1|");
            session.Send("N_SIGNAL=BUY|N_SYMBOL=ES 12-26|");
            session.Send("N_SIGNAL=BUY|N_SYMBOL=CL 01-27|N_QTY=1|");
            Assert.True(Session.Wait(() => session.Logged("The symbol CL 01-27 is not in symbols.txt.")));
            Assert.True(session.Logged("No n_symbol in Ninja message!") && session.Logged("No n_qty in Ninja message!"));
            Assert.Single(session.account.Orders);
        }

        [Fact]
        public void Brackets_follow_the_fill_and_cancel_each_other()
        {
            using Session session = new Session().Connected();
            // From the 6000 fill, the stop sits 8 pips (2 points) below at 5998 and the target 16
            // pips (4 points) above at 6004. Both cover the full 2 and share one OCO id.
            session.Send("N_SIGNAL=BUY|N_SYMBOL=ES 12-26|N_QTY=2|N_SL_PIPS=8|N_TP_PIPS=16|");
            Order take_profit = Working(session, OrderAction.Sell, OrderType.Limit);
            Order stop_loss = Working(session, OrderAction.Sell, OrderType.StopMarket);
            Assert.Equal((6004, 5998, 2), (take_profit.LimitPrice, stop_loss.StopPrice, stop_loss.Quantity));
            Assert.Equal(take_profit.Oco, stop_loss.Oco);
            // 5997 crosses the 5998 stop, which flattens the long, and the OCO link cancels the
            // target.
            session.account.Update_Price(session.instrument, 5997);
            Assert.True(Holds(session, session.instrument, MarketPosition.Flat, 0));
            Assert.Equal(OrderState.Cancelled, take_profit.OrderState);

            // The short fills at 5997. A 1% stop above it is 5997 × 1.01 = 6056.97, compared to
            // six decimals, while N_TP_PRICE places the target at an absolute 5900.
            session.Send("N_SIGNAL=SELL|N_SYMBOL=ES 12-26|N_QTY=1|N_SL_PCT=1|N_TP_PRICE=5900|");
            Assert.Equal(5900, Working(session, OrderAction.Buy, OrderType.Limit).LimitPrice);
            Assert.Equal(5997 * 1.01, Working(session, OrderAction.Buy, OrderType.StopMarket).StopPrice, 6);
        }

        [Fact]
        public void Dotted_prices_read_the_same_under_a_comma_decimal_culture()
        {
            // Set before the Session is built, so threads it starts use de-DE by default, where
            // the decimal mark is a comma. The dotted prices must still read as 6002.5 and 5990.5.
            CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("de-DE");
            try
            {
                using Session session = new Session().Connected();
                session.Send("N_SIGNAL=SELL|N_SYMBOL=ES 12-26|N_QTY=1|N_SL_PRICE=6002.5|N_TP_PRICE=5990.5|");
                Assert.Equal(5990.5, Working(session, OrderAction.Buy, OrderType.Limit).LimitPrice);
                Assert.Equal(6002.5, Working(session, OrderAction.Buy, OrderType.StopMarket).StopPrice);
            }
            finally
            {
                // Restores the default so later tests run under the system culture.
                CultureInfo.DefaultThreadCurrentCulture = null;
            }
        }

        [Fact]
        public void Pending_entries_at_their_price_with_brackets_on_fill()
        {
            using Session session = new Session().Connected();
            // The buy limit sits 4 pips (1 point) below 6000 at 5999. Its 8-pip target is not
            // placed until the entry fills (707).
            session.Send("N_SIGNAL=BUYLIMIT|N_SYMBOL=ES 12-26|N_QTY=1|N_PRICE_PIPS=4|N_TP_PIPS=8|");
            Assert.Equal(5999, Working(session, OrderAction.Buy, OrderType.Limit).LimitPrice);
            // N_PRICE_EXACT is an absolute price, and at 700 N_PRICE_PCT=1 puts the buy stop 1%
            // above 6000 at 6060.
            session.Send("N_SIGNAL=SELLSTOP|N_SYMBOL=ES 12-26|N_QTY=1|N_PRICE_EXACT=5990|");
            Assert.Equal(5990, Working(session, OrderAction.Sell, OrderType.StopMarket).StopPrice);
            session.Send("N_SIGNAL=BUYSTOP|N_SYMBOL=ES 12-26|N_QTY=1|N_PRICE_PCT=1|");
            Assert.Equal(6060, Working(session, OrderAction.Buy, OrderType.StopMarket).StopPrice, 6);
            // A pending entry with no price field is refused.
            session.Send("N_SIGNAL=SELLLIMIT|N_SYMBOL=ES 12-26|N_QTY=1|");
            Assert.True(Session.Wait(() => session.Logged("No n_price parameter in Ninja message!")));

            // 5999 fills the buy limit. The target is then 8 pips (2 points) above the fill, at
            // 6001.
            session.account.Update_Price(session.instrument, 5999);
            Assert.True(Holds(session, session.instrument, MarketPosition.Long, 1));
            Assert.Equal(6001, Working(session, OrderAction.Sell, OrderType.Limit).LimitPrice);
        }

        [Fact]
        public void Close_flattens_the_symbol_and_cancels_its_brackets()
        {
            using Session session = new Session().Connected();
            session.Send("N_SIGNAL=BUY|N_SYMBOL=ES 12-26|N_QTY=2|N_SL_PIPS=8|N_TP_PIPS=16|");
            Assert.NotNull(Working(session, OrderAction.Sell, OrderType.StopMarket));
            // CLOSE flattens the ES position and cancels both of its brackets.
            session.Send("N_SIGNAL=CLOSE|N_SYMBOL=ES 12-26|");
            Assert.True(Holds(session, session.instrument, MarketPosition.Flat, 0));
            Assert.True(Session.Wait(() => session.Working.Length == 0));
            // With nothing left to close, CLOSESELL still opens a short of 1.
            session.Send("N_SIGNAL=CLOSESELL|N_SYMBOL=ES 12-26|N_QTY=1|");
            Assert.True(Holds(session, session.instrument, MarketPosition.Short, 1));
        }

        [Fact]
        public void Close_all_cancels_every_order_and_flattens_every_position()
        {
            using Session session = new Session(symbols: "NQ 12-26").Connected();
            Instrument nasdaq = Instrument.GetInstrument("NQ 12-26");
            // NQ is listed in symbols.txt and is given a price before it trades, for its market
            // entry and 40-pip target.
            session.account.Update_Price(nasdaq, 21000);
            session.Send("N_SIGNAL=BUY|N_SYMBOL=NQ 12-26|N_QTY=1|N_TP_PIPS=40|");
            session.Send("N_SIGNAL=SELL|N_SYMBOL=ES 12-26|N_QTY=2|");
            session.Send("N_SIGNAL=BUYLIMIT|N_SYMBOL=ES 12-26|N_QTY=1|N_PRICE_PIPS=4|");
            // Two working orders, the NQ target and the ES buy limit, and two positions, NQ long
            // and ES short.
            Assert.True(Session.Wait(() => session.Working.Length == 2 && session.account.Positions.Count() == 2));
            // CLOSEALL naming a symbol other than the chart's is refused and changes nothing.
            session.Send("N_SIGNAL=CLOSEALL|N_SYMBOL=NQ 12-26|");
            Assert.True(Session.Wait(() => session.Logged("n_symbol is not the chart symbol!")));
            // With the chart symbol, CLOSEALLEAOFF cancels every order, flattens both symbols and
            // halts the strategy.
            session.Send("N_SIGNAL=CLOSEALLEAOFF|N_SYMBOL=ES 12-26|");
            Assert.True(Session.Wait(() => session.Working.Length == 0 && !session.account.Positions.Any()));
            Assert.True(Session.Wait(() => session.Chart.Contains("halted by closealleaoff message")));
        }

        [Fact]
        public void Cancel_removes_one_side_of_pending_entries_and_keeps_brackets()
        {
            using Session session = new Session().Connected();
            session.Send("N_SIGNAL=SELL|N_SYMBOL=ES 12-26|N_QTY=1|N_TP_PIPS=8|");
            session.Send("N_SIGNAL=BUYLIMIT|N_SYMBOL=ES 12-26|N_QTY=1|N_PRICE_PIPS=4|");
            session.Send("N_SIGNAL=SELLLIMIT|N_SYMBOL=ES 12-26|N_QTY=1|N_PRICE_PIPS=4|");
            // The short's target is a buy limit, and the two pending entries are at 5999 (buy) and
            // 6001 (sell).
            Assert.True(Session.Wait(() => session.Working.Length == 3));
            // CANCELLONG removes only the pending buy entry. The target, also a buy limit, stays,
            // which the TP name check confirms.
            session.Send("N_SIGNAL=CANCELLONG|N_SYMBOL=ES 12-26|");
            Assert.True(Session.Wait(() => session.Working.Length == 2));
            Assert.Contains(session.Working, o => o.Name.StartsWith("TP"));
            // Cancels the pending sell limit and places a sell stop 4 pips below the price, at
            // 5999.
            session.Send("N_SIGNAL=CANCELSHORTSELLSTOP|N_SYMBOL=ES 12-26|N_QTY=1|N_PRICE_PIPS=4|");
            Assert.Equal(5999, Working(session, OrderAction.Sell, OrderType.StopMarket).StopPrice);
            Assert.DoesNotContain(session.Working, o => o.OrderAction == OrderAction.Sell && o.OrderType == OrderType.Limit);
        }

        [Fact]
        public void A_halt_by_message_ignores_trades_until_EAON()
        {
            using Session session = new Session().Connected();
            // EAOFF halts the strategy, so the BUY after it places no order.
            session.Send("N_SIGNAL=EAOFF|");
            session.Send("N_SIGNAL=BUY|N_SYMBOL=ES 12-26|N_QTY=1|");
            Assert.True(Session.Wait(() => session.Logged("Message is ignored because strategy is halted")));
            Assert.True(Session.Wait(() => session.Chart.Contains("Strategy is halted by eaoff message")));
            Assert.Empty(session.account.Orders);
            session.Send("N_SIGNAL=EAON|");
            // After EAON, LONG opens a market long like BUY.
            session.Send("N_SIGNAL=LONG|N_SYMBOL=ES 12-26|N_QTY=1|");
            Assert.True(Holds(session, session.instrument, MarketPosition.Long, 1));
        }

        [Fact]
        public void Outside_the_active_hours_messages_are_ignored()
        {
            // A window from two to three hours ahead leaves out the current time.
            DateTime start = DateTime.Now.AddHours(2), end = DateTime.Now.AddHours(3);
            using Session session = new Session().Connected("input_start_time=" + start.ToString("HH:mm"), "input_end_time=" + end.ToString("HH:mm"));
            Assert.True(Session.Wait(() => session.Chart.Contains("Strategy in Active Hour: No")));
            session.Send("N_SIGNAL=BUY|N_SYMBOL=ES 12-26|N_QTY=1|");
            // An order that never comes cannot be polled for, so the test waits a fixed 300 ms.
            Thread.Sleep(300);
            Assert.Empty(session.account.Orders);
        }

        [Fact]
        public void Prefix_and_suffix_are_added_to_the_symbol()
        {
            using Session session = new Session().Connected("input_prefix= E ", "input_suffix=6");
            Assert.True(Session.Wait(() => session.Chart.Contains("Prefix: E  Suffix: 6")));
            // With the prefix and suffix added, "S 12-2" must resolve to ES 12-26 for the long to
            // open.
            session.Send("N_SIGNAL=BUY|N_SYMBOL=S 12-2|N_QTY=1|");
            Assert.True(Holds(session, session.instrument, MarketPosition.Long, 1));
        }

        [Fact]
        public void Symbols_listed_in_symbols_txt_trade_on_their_own_series()
        {
            using Session session = new Session(symbols: "NQ 12-26, YM 12-26\nES 12-26").Connected();
            // The chart's instrument comes first, then the listed ones in file order, split on
            // commas and newlines, without a second ES series.
            Assert.Equal(new[] { "ES 12-26", "NQ 12-26", "YM 12-26" }, session.strategy.BarsArray.Select(b => b.Instrument.FullName));
            session.Send("N_SIGNAL=SELL|N_SYMBOL=YM 12-26|N_QTY=1|");
            Assert.True(Holds(session, Instrument.GetInstrument("YM 12-26"), MarketPosition.Short, 1));
        }

        [Fact]
        public void An_unknown_signal_is_an_error_unless_the_message_extends()
        {
            using Session session = new Session().Connected();
            // EXTEND=1 lets the unknown PING pass without an error, while the unknown FOO below is
            // logged as one.
            session.Send("N_SIGNAL=PING|EXTEND=1|");
            session.Send("N_SIGNAL=FOO|N_SYMBOL=ES 12-26|");
            Assert.True(Session.Wait(() => session.Logged("Error: Unknown signal FOO")));
            Assert.False(session.Logged("Unknown signal PING"));
        }
    }
}
