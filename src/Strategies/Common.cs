/*
 * Static helpers for a trading strategy. They format an int as eight hex digits, check and compare
 * hour:minute clock times, close positions after setting a slippage value, build a multi-line
 * status text, and load extra instruments from a symbols file. The class keeps no mutable state of
 * its own; only the hex digit table and the name constants are shared. The other methods work on
 * the strategy object, settings and trade manager passed in, reaching the broker through the
 * strategy's trade API and its halt manager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NinjaTrader.Data;
using NinjaTrader.Cbi;
using NinjaTrader.NinjaScript.Strategies;
using NinjaTrader.NinjaScript;
using System.IO;
namespace NinjaTrader.NinjaScript.Strategies 
{
    public class Common 
    {
        public static string PARAMETER_NAME_VOLUME = "VOLUME";
        public static string PARAMETER_NAME_SL = "STOPLOSS";
        public static string PARAMETER_NAME_TP = "TAKEPROFIT";
        public static string PARAMETER_NAME_PRICE = "PRICE";
        public static string PARAMETER_NAME_TYPE_TIME = "LIFETIME";
        public static string PARAMETER_NAME_EXPIRATION_TIME = "EXPIRATION";
        /// <summary>
        /// Indexed by a 4-bit value from 0 to 15 to give its hex digit.
        /// </summary>
        static string[] int_to_hex_char = {"0", "1", "2", "3", "4", "5", "6", "7", "8", "9", "A", "B", "C", "D", "E", "F"}; 
        /// <summary>
        /// Takes the low nibble eight times and prepends each digit, so all 32 bits come out, most
        /// significant digit first. For example, 255 gives "000000FF". For a negative input the
        /// shift is arithmetic, but eight steps cover the full width, so -1 gives "FFFFFFFF".
        /// </summary>
        public static string secret_number_to_string(int input_secret_number)
        {
            string buffer = "";
            int i = 0;
            for (i = 0; i < 8; i ++)
            {
                buffer = int_to_hex_char[((input_secret_number & 0xF))] + buffer;
                input_secret_number >>= 4;
            }
            return buffer;
        }

        /// <summary>
        /// Accepts times from 0:00 to 24:00 inclusive, so 24:00 can stand for the end of the day.
        /// Any minute with hour 24 is rejected; for example, 24:30 returns false while 24:00
        /// returns true.
        /// </summary>
        public static bool is_correct_24_hour_min(int hour, int min)
        {
            if (min < 0 || min >= 60)
            {
                return false;
            }
            if (hour < 0 || hour > 24)
            {
                return false;
            }
            if (hour == 24 && min != 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Sets the allowed deviation on the trade API first, so the closing that follows uses
        /// slippage_to_send, then hands the actual closing to the strategy's close_all.
        /// </summary>
        public static void close_all_with_slippage(ElmeBex01 the_strategy, Settings the_settings, TradeManager the_trade_manager, ulong slippage_to_send)
        {
            // The array below is sized to the full position count, so it can hold every ticket
            // even when none is filtered out.
            int i = 0;
            the_strategy.the_trade_API.MY_Trade_SetDeviationInPoints(slippage_to_send);
            int positions_total = the_strategy.the_trade_API.MY_PositionsTotal();
            ulong[] positions_ticket = new ulong[positions_total];
            int positions_to_close_count = 0;
            for (i = 0; i < positions_total; i ++)
            {
                ulong position_ticket = the_strategy.the_trade_API.MY_PositionGetTicket(i);
                // A ticket of 0 is treated as "no position at this index" and skipped.
                if (position_ticket > 0)
                {
                    // magic restriction
                    if (the_settings.magic_restriction_type == MAGIC_RESTRICTION_TYPE.MAGIC_RESTRICTION_TYPE_ON)
                    {
                        // With the magic restriction on, positions whose magic number differs from
                        // the strategy's are not collected.
                        if (the_settings.ea_magic_number != the_strategy.the_trade_API.MY_PositionGetInteger_POSITION_MAGIC())
                        {
                            continue;
                        }
                    }
                    positions_ticket[positions_to_close_count] = position_ticket;
                    positions_to_close_count ++;
                }
            }
            int orders_total = the_strategy.the_trade_API.MY_OrdersTotal();
            the_strategy.close_all();
        }
        /// <summary>
        /// Converts both times to minutes since midnight and returns true when A is at or after B
        /// by no more than x_mins. For example, with B=9:50, A=10:05 and x=20, the check is 590
        /// &lt;= 605 &lt;= 610, which is true. There is no wrap past midnight: with B=23:50 and
        /// A=0:05, A is 5 and B is 1430, so the result is false.
        /// </summary>
        public static bool HourMinAfterHourMinBLessThanXMinutes(int a_hour, int a_min, int b_hour, int b_min, int x_mins)
        {
            if (b_hour * 60 + b_min <= a_hour * 60 + a_min)
            {
                if (a_hour * 60 + a_min <= b_hour * 60 + b_min + x_mins)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Builds the status text line by line. It holds the connection time, the runtime, a
        /// version line, the halt state, the active-hours window and, when set, the prefix and
        /// suffix.
        /// </summary>
        public static string get_comment_string(ElmeBex01 the_strategy, Settings the_settings, bool is_running_time, DateTime time_when_connected)
        {
            string buffer = "";
            // Date and time parts are joined without zero padding, so 9:05:03 prints as "9:5:3".
            buffer = "Successfully connected to TradingRouter's Server at " + time_when_connected.Year + "/" + time_when_connected.Month + "/" + time_when_connected.Day + " " + time_when_connected.Hour + ":" + time_when_connected.Minute + ":" + time_when_connected.Second;

            DateTime current_time = the_strategy.the_trade_API.MY_LocalTime();
            // The runtime is measured against the trade API's local time, so time_when_connected
            // should come from the same clock.
            TimeSpan running_time = current_time.Subtract(time_when_connected);

            string running_time_post = "";
            // Days appear only when at least one full day has passed. Hours and minutes always
            // appear, for example "0 hours 7 mins".
            if (running_time.Days > 0)
            {
                running_time_post += running_time.Days.ToString() + " days ";
            }
            running_time_post += running_time.Hours.ToString();
            running_time_post += " hours ";
            running_time_post += running_time.Minutes.ToString();
            running_time_post += " mins";

            running_time_post = "( Runtime: " + running_time_post + " )";
            buffer = buffer + " " + running_time_post + "\n";
            buffer += " " + "TradingRouterStrategy v2.01" + "\n";

            string halt_activate_reason = "";
            if (the_strategy.the_ea_halt_activate_manager.is_ea_active() == true)
            {
                halt_activate_reason = " Strategy is active";
            }
            else
            {
                // Turns the last halt reason into text. A reason not listed here leaves the halt
                // line empty while the strategy is inactive.
                switch (the_strategy.the_ea_halt_activate_manager.last_halt_reason_)
                {
                    case HALT_EA_REASON.HALT_EA_REASON_FROM_MESSAGE_EAOFF:
                        {
                            halt_activate_reason = " Strategy is halted by eaoff message";
                            break;
                        }
                    case HALT_EA_REASON.HALT_EA_REASON_FROM_MESSAGE_CLOSEALLEAOFF:
                        {
                            halt_activate_reason = " Strategy is halted by closealleaoff message";
                            break;
                        }
                    case HALT_EA_REASON.HALT_EA_REASON_DAILY_PROFIT_TARGET:
                        {
                            halt_activate_reason = " Strategy is halted by daily profit target";
                            break;
                        }
                    case HALT_EA_REASON.HALT_EA_REASON_DAILY_LOSS_TARGET:
                        {
                            halt_activate_reason = " Strategy is halted by daily loss target";
                            break;
                        }
                    case HALT_EA_REASON.HALT_EA_REASON_CUMULATIVE_PROFIT_TARGET_DAY:
                    case HALT_EA_REASON.HALT_EA_REASON_CUMULATIVE_PROFIT_TARGET_SPECIFIC_TIME:
                    case HALT_EA_REASON.HALT_EA_REASON_CUMULATIVE_PROFIT_TARGET_FOREVER:
                        {
                            halt_activate_reason = " Strategy is halted by cumulative profit target";
                            break;
                        }
                        
                    case HALT_EA_REASON.HALT_EA_REASON_CUMULATIVE_LOSS_TARGET_DAY:
                    case HALT_EA_REASON.HALT_EA_REASON_CUMULATIVE_LOSS_TARGET_SPECIFIC_TIME:
                    case HALT_EA_REASON.HALT_EA_REASON_CUMULATIVE_LOSS_TARGET_FOREVER:
                        {
                            halt_activate_reason = " Strategy is halted by cumulative loss target";
                            break;
                        }
                }
            }
            buffer = buffer + halt_activate_reason + "\n\n";
            buffer += "Strategy Settings" + "\n";

            string running_hours = "Yes";
            if (is_running_time)
            {
                running_hours = "Yes";
            }
            else
            {
                running_hours = "No";
            }

            // The start and end times are shown exactly as stored in the settings.
            buffer += " " + "Active Local Time From: " + the_settings.start_time + " to " + the_settings.end_time + " | Strategy in Active Hour: " + running_hours + "\n";
            String prefix_suffix = "";
            if (the_settings.prefix != "")
            {
                prefix_suffix += "Prefix: " + the_settings.prefix + "  ";
            }
            if (the_settings.suffix != "")
            {
                prefix_suffix += "Suffix: " + the_settings.suffix;
            }
            // The prefix and suffix line is added only if at least one of them is non-empty.
            if (prefix_suffix != "")
            {
                buffer = buffer + prefix_suffix + "\n";
            }
            return buffer;
        }
        /// <summary>
        /// Subscribes the strategy to each distinct symbol listed in the symbols file, using
        /// 1-minute bars.
        /// </summary>
        public static void add_allowed_symbols(ElmeBex01 tr)
        {
            NinjaScript.Log("symbols file path: " + NinjaTrader.Core.Globals.UserDataDir + "TradingRouter\\symbols.txt", NinjaTrader.Cbi.LogLevel.Information);
            // Seeded with the strategy's own instrument so that it is never added a second time
            // from the file.
            HashSet<String> added_symbols = new HashSet<string>();
            if (added_symbols.Contains(tr.Instrument.FullName) == false )
            {
                added_symbols.Add(tr.Instrument.FullName);
            }

            try
            {
                using StreamReader symbols_file = new StreamReader(NinjaTrader.Core.Globals.UserDataDir + "TradingRouter\\symbols.txt");
                string line = symbols_file.ReadLine();
                while (line != null)
                {
                    // A line may hold several comma-separated symbols. Each is trimmed, and blank
                    // entries from doubled or trailing commas are dropped; for example, " ES ,
                    // ,NQ," yields ES and NQ.
                    string[] tokens = line.Split(',');
                    List<string> ret = tokens
                            .Select(p => p.Trim())
                            .Where(p => p != "")
                            .ToList();
                    for (int i = 0; i < ret.Count; i ++)
                    {
                        // The set also removes duplicates across lines, so a symbol repeated
                        // anywhere in the file is added only once.
                        if (added_symbols.Contains(ret[i]) == false)
                        {
                            tr.my_Add(ret[i], NinjaTrader.Data.BarsPeriodType.Minute, 1);
                            added_symbols.Add(ret[i]);
                        }
                    }
                    line = symbols_file.ReadLine();
                }
                symbols_file.Close();
            }
            catch (Exception ex)
            {
                // A missing or unreadable file is only logged. Symbols added before the failure
                // stay added, and the strategy keeps running with them.
                NinjaScript.Log("Cannot read symbols file "+ NinjaTrader.Core.Globals.UserDataDir + "TradingRouter\\symbols.txt" + "  " + ex.ToString(), NinjaTrader.Cbi.LogLevel.Information);
            }
        }
    }
}
