/*
 * Each test opens a one-lot ES long at the 6000 starting price through Long_One_Then_Price. It
 * then moves the price to 5900 or 6100, which changes the account's equity and triggers the
 * configured target. It checks the halt text on the chart, the position, and the due time kept by
 * the strategy's halt manager.
 */
using System;
using System.Linq;
using System.Threading;
using NinjaTrader.Cbi;

namespace Tests
{
    // Daily and cumulative targets, with the equity moved by price updates on the stand-in account.
    public class RiskTests
    {
        /// <summary>
        /// Waits only for the fill before it moves the price, so the profit or loss comes from this
        /// one price change.
        /// </summary>
        static Session Long_One_Then_Price(double price, params string[] inputs)
        {
            Session session = new Session().Connected(inputs);
            session.Send("N_SIGNAL=BUY|N_SYMBOL=ES 12-26|N_QTY=1|");
            Assert.True(Session.Wait(() => session.Position != null));
            session.account.Update_Price(session.instrument, price);
            return session;
        }

        [Fact]
        public void A_daily_loss_closes_all_and_halts_until_its_period_is_over()
        {
            using Session session = Long_One_Then_Price(5900, "input_daily_loss=50", "input_daily_loss_type=Currency",
                "input_daily_loss_target_action=Close All Positions and Halt EA", "input_daily_profit_loss_check_time=" + DateTime.Now.ToString("HH:mm"));
            // The check time is the current minute, and the test expects the halt to lift again
            // within Wait's 10 second limit.
            Assert.True(Session.Wait(() => session.Chart.Contains("Strategy is halted by daily loss target")));
            // The Close All Positions action leaves the account with no ES position.
            Assert.Null(session.Position);
            session.Send("N_SIGNAL=SELL|N_SYMBOL=ES 12-26|N_QTY=1|");
            // The wait is still inside the halt, so this SELL is logged as ignored.
            Assert.True(Session.Wait(() => session.Logged("Message is ignored because strategy is halted")));
            Assert.True(Session.Wait(() => session.Chart.Contains("Strategy is active")));
            // The second identical SELL is already matched by the first one's log line, so Send
            // returns at once. The wait for the short then proves this line was acted on after the
            // halt ended.
            session.Send("N_SIGNAL=SELL|N_SYMBOL=ES 12-26|N_QTY=1|");
            Assert.True(Session.Wait(() => session.Position?.MarketPosition == MarketPosition.Short));
        }

        [Fact]
        public void A_daily_profit_in_percent_is_checked_from_the_start()
        {
            using Session session = Long_One_Then_Price(6100, "input_daily_profit=0.05", "input_daily_profit_target_halt_ea_hours=1",
                "input_check_daily_profit_loss_on_start=On", "input_daily_profit_loss_check_time=" + DateTime.Now.AddHours(3).ToString("HH:mm"));
            // The check time is three hours ahead, so only the check on start can find the 0.05
            // percent profit and halt here.
            Assert.True(Session.Wait(() => session.Chart.Contains("Strategy is halted by daily profit target")));
            // This halt keeps the long open, unlike the close-all action in the first test.
            Assert.NotNull(session.Position);
        }

        [Fact]
        public void Cumulative_targets_halt_for_a_day_a_set_time_or_until_EAON()
        {
            // Each action is paired with the hours its halt should last. Day gives 24 even though
            // the halt_ea_hours input is 2, and Specify Time uses that input's 2.
            foreach ((string action, double hours) in new[] { ("Halt EA (Day)", 24.0), ("Halt EA (Specify Time)", 2.0) })
            {
                using Session session = Long_One_Then_Price(6100, "input_cumulative_profit=50", "input_cumulative_profit_type=Currency",
                    "input_cumulative_profit_target_action=" + action, "input_cumulative_profit_target_halt_ea_hours=2");
                Assert.True(Session.Wait(() => session.Chart.Contains("Strategy is halted by cumulative profit target")));
                // The due time was set a moment before this line runs, so it must fall in the 0.1
                // hour (six minutes) before now plus the expected hours.
                Assert.InRange(session.strategy.the_ea_halt_activate_manager.halt_due_time_, DateTime.Now.AddHours(hours - 0.1), DateTime.Now.AddHours(hours));
            }
            using Session persistent = Long_One_Then_Price(5900, "input_cumulative_loss=0.05", "input_cumulative_loss_target_action=Halt EA (Persistent)");
            Assert.True(Session.Wait(() => persistent.Chart.Contains("Strategy is halted by cumulative loss target")));
            // After 1.5 seconds the persistent halt is still shown, so it has no timed end. Only
            // the EAON message below lifts it.
            Thread.Sleep(1500);
            Assert.Contains("halted by cumulative loss target", persistent.Chart);
            persistent.Send("N_SIGNAL=EAON|");
            Assert.True(Session.Wait(() => persistent.Chart.Contains("Strategy is active")));
        }
    }
}
