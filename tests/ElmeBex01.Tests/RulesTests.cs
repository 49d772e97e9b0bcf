/*
 * Calls the strategy's rule helpers directly, with no relay, Host or Session. The assembly
 * attribute runs tests one at a time because Session rewrites shared static state: Account.All,
 * Globals.UserDataDir, the Logged event and relay port 8764.
 */
using System;
using System.ComponentModel;
using System.Linq;
using NinjaTrader.Cbi;
using NinjaTrader.NinjaScript.Strategies;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    // The rules the jobs rest on, run without a relay.
    public class RulesTests
    {
        /// <summary>
        /// Builds the strategy with a single 100000 account and assigns its four managers by hand,
        /// because these tests call the managers' methods without loading the strategy.
        /// </summary>
        static ElmeBex01 New_Strategy()
        {
            Account.All.Clear();
            Account.All.Add(new Account(100000));
            ElmeBex01 strategy = new ElmeBex01 { Account = Account.All[0] };
            strategy.the_trade_API = new TradeAPI();
            strategy.the_ea_halt_activate_manager = new EaHaltActivateManager();
            strategy.the_daily_risk_management = new DailyRiskManagement();
            strategy.the_cumulative_risk_management = new CumulativeRiskManagement();
            return strategy;
        }

        [Fact]
        public void Time_strings_are_parsed_as_24_hour_hh_mm()
        {
            Settings settings = new Settings();
            // Only a two-digit hour and minute are accepted. 24:00 is allowed as the end of the
            // day, while 24:01, a one-digit hour and the empty string are refused (452).
            Assert.True(settings.get_24_hours_minutes_from_string(null, "09:30", out int hour, out int minute));
            Assert.Equal((9, 30), (hour, minute));
            Assert.True(settings.get_24_hours_minutes_from_string(null, "24:00", out hour, out minute));
            Assert.Equal((24, 0), (hour, minute));
            foreach (string refused in new[] { "24:01", "9:30", "" })
            {
                Assert.False(settings.get_24_hours_minutes_from_string(null, refused, out hour, out minute));
            }
        }

        [Fact]
        public void Running_time_holds_a_daytime_window_and_one_past_midnight()
        {
            ElmeBex01 strategy = New_Strategy();
            Running_Time_Manager manager = new Running_Time_Manager();
            DateTime now = DateTime.Now;
            // The current time as minutes since midnight, for example 13:45 gives 825.
            int current = now.Hour * 60 + now.Minute;
            Func<int, int, int, int, bool> in_window = (start_hour, start_min, end_hour, end_min) =>
            {
                manager.initialize(start_hour, start_min, end_hour, end_min);
                manager.run(strategy);
                return manager.is_in_running_time();
            };
            Assert.True(in_window(0, 0, 24, 0));
            // These are one minute after and one minute before now, wrapped into 0..1439. At 23:59
            // (1439), later is 0; at 00:00, earlier is (0 + 1439) % 1440 = 1439.
            int later = (current + 1) % 1440, earlier = (current + 1439) % 1440;
            // Builds a daytime window that leaves out now: before noon it runs from a minute ahead
            // to 24:00, from noon on it runs from 00:00 to a minute ago. Splitting at 720 keeps
            // the window from crossing midnight even at 00:00 or 23:59.
            Assert.False(current < 720 ? in_window(later / 60, later % 60, 24, 0) : in_window(0, 0, earlier / 60, earlier % 60));
            // past midnight: from a minute from now round to now, and from a minute from now round to a minute ago
            Assert.True(in_window(later / 60, later % 60, current / 60, current % 60));
            // This past-midnight window covers every minute except the current one.
            Assert.False(in_window(later / 60, later % 60, earlier / 60, earlier % 60));
        }

        [Fact]
        public void Halts_end_by_message_or_by_their_period()
        {
            ElmeBex01 strategy = New_Strategy();
            EaHaltActivateManager manager = strategy.the_ea_halt_activate_manager;

            // A message halt with a period of 0 is not lifted by run, so it has no timed end.
            manager.halt_ea(strategy, HALT_EA_REASON.HALT_EA_REASON_FROM_MESSAGE_EAOFF, 0);
            manager.run(strategy, strategy.global_the_settings);
            Assert.False(manager.is_ea_active());
            // a target halt does not replace a message halt
            manager.halt_ea(strategy, HALT_EA_REASON.HALT_EA_REASON_DAILY_LOSS_TARGET, 0);
            Assert.Equal(HALT_EA_REASON.HALT_EA_REASON_FROM_MESSAGE_EAOFF, manager.last_halt_reason_);
            // EAON lifts the message halt.
            manager.activate_ea(strategy, ACTIVATE_EA_REASON.ACTIVATE_EA_REASON_FROM_MESSAGE_EAON);
            Assert.True(manager.is_ea_active());

            // A target halt with a period of 3600 outlasts the test, so run leaves it in place.
            manager.halt_ea(strategy, HALT_EA_REASON.HALT_EA_REASON_DAILY_LOSS_TARGET, 3600);
            manager.run(strategy, strategy.global_the_settings);
            Assert.False(manager.is_ea_active());
            manager.activate_ea(strategy, ACTIVATE_EA_REASON.ACTIVATE_EA_REASON_FROM_MESSAGE_EAON);
            // A period of 0 is already due after the 20 ms sleep. Run then reactivates the
            // strategy and records that the daily loss halt came due.
            manager.halt_ea(strategy, HALT_EA_REASON.HALT_EA_REASON_DAILY_LOSS_TARGET, 0);
            System.Threading.Thread.Sleep(20);
            manager.run(strategy, strategy.global_the_settings);
            Assert.True(manager.is_ea_active());
            Assert.Equal(ACTIVATE_EA_REASON.ACTIVATE_EA_REASON_DAILY_LOSS_TARGET_DUE, manager.last_activate_reason_);
        }

        [Fact]
        public void Enum_inputs_convert_by_their_descriptions()
        {
            // ConvertFrom accepts either an enum value's description or its member name (508).
            // ConvertTo and GetStandardValues give descriptions, one for each value, keeping the
            // trailing space of the profit option (511).
            EnumDescriptionConverter converter = new EnumDescriptionConverter(typeof(PYRAMIDING_TYPE));
            Assert.Equal(PYRAMIDING_TYPE.PYRAMIDING_ONLY_ONE, converter.ConvertFrom(null, null, "Either 1 Buy Or 1 Sell"));
            Assert.Equal(PYRAMIDING_TYPE.PYRAMIDING_ALL, converter.ConvertFrom(null, null, "PYRAMIDING_ALL"));
            Assert.Equal("Only 1 Buy And 1 Sell", converter.ConvertTo(null, null, PYRAMIDING_TYPE.PYRAMIDING_ONE_BUY_ONE_SELL, typeof(string)));
            Assert.Equal(Enum.GetValues<PYRAMIDING_TYPE>().Length, converter.GetStandardValues(null).Count);
            Assert.Contains("If symbol & direction in profit ", converter.GetStandardValues(null).Cast<string>());
        }
    }
}
