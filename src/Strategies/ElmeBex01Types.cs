/*
 * Parses the optional name/value fields of an incoming trade message into typed values, each with
 * a presence flag. It also decides from the local clock whether trading hours are open, and shows
 * enum settings in the property grid by their Description text. Settings holds the configuration:
 * Setup_Settings copies the strategy's inputs into it, turns HH:MM strings into hour and minute
 * numbers, and trims the symbol prefix and suffix. parse_remaining_fields then adds that prefix
 * and suffix to every SYMBOL and N_SYMBOL value it reads. Running_Time_Manager answers only after
 * initialize and then run, and it reads the clock through TradeAPI. TradeAPI wraps NinjaTrader
 * output, chart text, time and account queries behind names the rest of the strategy calls.
 */
#region Using declarations
using System;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using System.Reflection;
using System.Windows.Media;
using System.Xml.Serialization;
using System.Windows;
using NinjaTrader.Cbi;
using NinjaTrader.Data;
using NinjaTrader.Gui;
using NinjaTrader.NinjaScript;
using NinjaTrader.NinjaScript.DrawingTools;
#endregion



namespace NinjaTrader.NinjaScript.Strategies
{
    /// <summary>
    /// Receives the optional name/value fields of one incoming message. Each value field is paired
    /// with an is_exist_ flag, and a value should be read only when its flag is true.
    /// parse_remaining_fields clears the flags at the start of every call but leaves the previous
    /// values in place, so a field whose flag is false can still hold a stale value from an earlier
    /// message.
    /// </summary>
    public class Remaining_Fields_Detail
    {

        public double order_volume;
        public bool is_exist_order_volume;
        public long slippage;
        public bool is_exist_slippage;
        public long sl_point;
        public bool is_exist_sl_point;
        public long tp_point;
        public bool is_exist_tp_point;
        public string comment;
        public bool is_exist_comment;
        public long magic;
        public bool is_exist_magic;
        public DateTime expiration;
        public bool is_exist_expiration;
        public string comment_close_by;
        public bool is_exist_comment_close_by;
        public string symbol; /* firstly use this field so that the message indicates explicitly the symbol */
        public bool is_exist_symbol;
        /// <summary>
        /// Set from the lifetime field. An unrecognised text still ends as GTC with its flag set,
        /// so is_exist_type_time being true does not mean the message named a valid lifetime.
        /// </summary>
        public ENUM_ORDER_TYPE_TIME type_time;
        public bool is_exist_type_time;
        public string close_comment;
        public bool is_exist_close_comment;
        public long close_slippage;
        public bool is_exist_close_slippage;
        public string tr_order_id;
        public bool is_exist_tr_order_id;
        /// <summary>
        /// The breakeven and trailing values below are unsigned, so a negative number in the
        /// message makes Convert.ToUInt64 throw an OverflowException instead of storing the value.
        /// </summary>
        public UInt64 breakeven_trigger_pips;
        public bool is_exist_breakeven_trigger_pips;
        public UInt64 breakeven_offset_pips;
        public bool is_exist_breakeven_offset_pips;
        public UInt64 sl_trailing_trigger_pips;
        public bool is_exist_sl_trailing_trigger_pips;
        public UInt64 sl_trailing_distance_pips;
        public bool is_exist_sl_trailing_distance_pips;
        public UInt64 sl_trailing_step_pips;
        public bool is_exist_sl_trailing_step_pips;

        /// <summary>
        /// Filled from the N_ prefixed message fields (N_SYMBOL, N_QTY, N_SL_PIPS and so on).
        /// n_symbol is wrapped with the configured prefix and suffix in the same way as symbol.
        /// </summary>
        public string n_symbol;
        public bool is_exist_n_symbol;
        public ulong n_sl_pips;
        public bool is_exist_n_sl_pips;
        public double n_sl_pct;
        public bool is_exist_n_sl_pct;
        public double n_sl_price;
        public bool is_exist_n_sl_price;
        public ulong n_tp_pips;
        public bool is_exist_n_tp_pips;
        public double n_tp_pct;
        public bool is_exist_n_tp_pct;
        public double n_tp_price;
        public bool is_exist_n_tp_price;
        public int n_qty;
        public bool is_exist_n_qty;
        public ulong n_price_pips;
        public bool is_exist_n_price_pips;
        public double n_price_pct;
        public bool is_exist_n_price_pct;
        public double n_price_exact;
        public bool is_exist_n_price_exact;


        /// <summary>
        /// Stop loss in four forms, one per message field: SL_PIPS as an unsigned count, and
        /// SL_PCT, SL_PRICE and plain SL as doubles. More than one may be present at once, and the
        /// parser does not choose between them.
        /// </summary>
        public ulong sl_pips;
        public bool is_exist_sl_pips;
        public double sl_pct;
        public bool is_exist_sl_pct;
        public double sl_price;
        public bool is_exist_sl_price;
        public double sl;
        public bool is_exist_sl;

        /// <summary>
        /// Take profit in the same four forms, from TP_PIPS, TP_PCT, TP_PRICE and TP. As with the
        /// stop loss, several can be flagged present together.
        /// </summary>
        public ulong tp_pips;
        public bool is_exist_tp_pips;
        public double tp_pct;
        public bool is_exist_tp_pct;
        public double tp_price;
        public bool is_exist_tp_price;
        public double tp;
        public bool is_exist_tp;


        /// <summary>
        /// Risk values from RISK_LOTS, RISK_CNCY_AMT, RISK_PCT_BAL_LOSS, RISK_PCT_BAL_MGN and RISK.
        /// All are parsed as invariant-culture doubles, so a decimal point, not a comma, is
        /// expected.
        /// </summary>
        public double risk_lots;
        public bool is_exist_risk_lots;
        public double risk_cncy_amt;
        public bool is_exist_risk_cncy_amt;
        public double risk_pct_bal_loss;
        public bool is_exist_risk_pct_bal_loss;
        public double risk_pct_bal_mgn;
        public bool is_exist_risk_pct_bal_mgn;
        public double risk;
        public bool is_exist_risk;

        /// <summary>
        /// Entry price in pips, percent, exact or plain form, from PRICE_PIPS, PRICE_PCT,
        /// PRICE_EXACT and PRICE. Names are matched as whole strings, so PRICE never catches
        /// PRICE_PIPS.
        /// </summary>
        public ulong price_pips;
        public bool is_exist_price_pips;
        public double price_pct;
        public bool is_exist_price_pct;
        public double price_exact;
        public bool is_exist_price_exact;
        public double price;
        public bool is_exist_price;

        /// <summary>
        /// From SPREAD, parsed with Convert.ToInt64 under the current culture, so it must be a
        /// whole number.
        /// </summary>
        public long spread;
        public bool is_exist_spread;

        /// <summary>
        /// Account filter thresholds from ACCFILTER_BAL, ACCFILTER_EQT, ACCFILTER_MGN,
        /// ACCFILTER_MGN_PCT and ACCFILTER, each read as an invariant-culture double.
        /// </summary>
        public double accfilter_bal;
        public bool is_exist_accfilter_bal;
        public double accfilter_eqt;
        public bool is_exist_accfilter_eqt;
        public double accfilter_mgn;
        public bool is_exist_accfilter_mgn;
        public double accfilter_mgn_pct;
        public bool is_exist_accfilter_mgn_pct;
        public double accfilter;
        public bool is_exist_accfilter;

        /// <summary>
        /// Walks the first number_of_remaining_fields entries of the two parallel arrays. Each name
        /// is matched exactly and case-sensitively against the known field names, and the converted
        /// value is stored along with its flag. Unknown names are skipped silently, and if a name
        /// repeats the later value wins. Both arrays must hold at least number_of_remaining_fields
        /// entries. A value that fails conversion throws out of the method: fields set earlier in
        /// the loop keep their values and later ones are never read. tr supplies the error output
        /// used for a bad lifetime.
        /// </summary>
        public void parse_remaining_fields(string[] remaining_field_names, string[] remaining_field_values, int number_of_remaining_fields, Settings the_settings, ElmeBex01 tr)
        {

            // Clearing every presence flag first stops a field from a previous message from
            // looking present in this one. The stored values themselves are not reset.
            is_exist_order_volume = false;
            is_exist_slippage = false;
            is_exist_tp = false;
            is_exist_sl_point = false;
            is_exist_tp_point = false;
            is_exist_comment = false;
            is_exist_magic = false;
            is_exist_expiration = false;
            is_exist_comment_close_by = false;
            is_exist_symbol = false;
            is_exist_type_time = false;
            is_exist_n_symbol = false;
            is_exist_n_qty = false;
            is_exist_n_sl_pips = false;
            is_exist_n_sl_pct = false;
            is_exist_n_sl_price = false;
            is_exist_n_tp_pips = false;
            is_exist_n_tp_pct = false;
            is_exist_n_tp_price = false;
            is_exist_n_price_pips = false;
            is_exist_n_price_pct = false;
            is_exist_n_price_exact = false;
            is_exist_close_comment = false;
            is_exist_close_slippage = false;
            is_exist_tr_order_id = false;

            is_exist_breakeven_trigger_pips = false;
            is_exist_breakeven_offset_pips = false;
            is_exist_sl_trailing_trigger_pips = false;
            is_exist_sl_trailing_distance_pips = false;
            is_exist_sl_trailing_step_pips = false;

            is_exist_sl_pips = false;
            is_exist_sl_pct = false;
            is_exist_sl_price = false;
            is_exist_sl = false;

            is_exist_tp_pips = false;
            is_exist_tp_pct = false;
            is_exist_tp_price = false;
            is_exist_tp = false;

            is_exist_risk_lots = false;
            is_exist_risk_cncy_amt = false;
            is_exist_risk_pct_bal_loss = false;
            is_exist_risk_pct_bal_mgn = false;
            is_exist_risk = false;

            is_exist_price_pips = false;
            is_exist_price_pct = false;
            is_exist_price_exact = false;
            is_exist_price = false;
            is_exist_spread = false;

            is_exist_accfilter_bal = false;
            is_exist_accfilter_eqt = false;
            is_exist_accfilter_mgn = false;
            is_exist_accfilter_mgn_pct = false;

            is_exist_accfilter = false;

            // With number_of_remaining_fields at zero or less the loop does nothing, and every
            // flag cleared above stays false.
            for (int i = 0; i < number_of_remaining_fields; ++i)
            {
                if (remaining_field_names[i] == "SLIPPAGE")
                {
                    // Convert.ToInt64 here uses the current culture, whereas the double fields
                    // below pass InvariantCulture. A value such as "3.0" throws a FormatException
                    // rather than being truncated.
                    slippage = Convert.ToInt64(remaining_field_values[i]);
                    is_exist_slippage = true;
                }
                else if (remaining_field_names[i] == "SPREAD")
                {
                    spread = Convert.ToInt64(remaining_field_values[i]);
                    is_exist_spread = true;
                }
                else if (remaining_field_names[i] == "TP")
                {
                    // InvariantCulture makes "1.2345" parse as 1.2345 on any machine. On a system
                    // whose culture uses a comma for decimals, parsing without it could misread or
                    // reject the value.
                    tp = Convert.ToDouble(remaining_field_values[i], CultureInfo.InvariantCulture);
                    is_exist_tp = true;
                }
                else if (remaining_field_names[i] == "COMMENT")
                {
                    // Stored exactly as received, with no trimming or length check.
                    comment = remaining_field_values[i];
                    is_exist_comment = true;
                }
                else if (remaining_field_names[i] == Common.PARAMETER_NAME_TYPE_TIME)
                {
                    // Four lifetime words are recognised, each compared exactly: GTC, DAY, SPEC
                    // and SPECDAY.
                    if (remaining_field_values[i] == "GTC")
                    {
                        type_time = ENUM_ORDER_TYPE_TIME.ORDER_TIME_GTC;
                        is_exist_type_time = true;
                    }
                    else if (remaining_field_values[i] == "DAY")
                    {
                        type_time = ENUM_ORDER_TYPE_TIME.ORDER_TIME_DAY;
                        is_exist_type_time = true;
                    }
                    else if (remaining_field_values[i] == "SPEC")
                    {
                        type_time = ENUM_ORDER_TYPE_TIME.ORDER_TIME_SPECIFIED;
                        is_exist_type_time = true;
                    }
                    else if (remaining_field_values[i] == "SPECDAY")
                    {
                        type_time = ENUM_ORDER_TYPE_TIME.ORDER_TIME_SPECIFIED_DAY;
                        is_exist_type_time = true;
                    }
                    else
                    {
                        // An unknown lifetime is reported through the strategy's alert and then
                        // replaced by GTC, so the message is still processed rather than rejected.
                        tr.the_trade_API.MY_Show_Error(tr, "Error: Invalid lifetime " + remaining_field_values[i] + " in message. GTC is used");
                        type_time = ENUM_ORDER_TYPE_TIME.ORDER_TIME_GTC;
                        is_exist_type_time = true;
                    }
                }
                else if (remaining_field_names[i] == "EXPIRATION")
                {
                    // DateTime.Parse uses the current culture, so the accepted date format depends
                    // on the machine's regional settings. It throws a FormatException on text it
                    // cannot read.
                    expiration = DateTime.Parse(remaining_field_values[i]);
                    is_exist_expiration = true;
                }
                else if (remaining_field_names[i] == "SYMBOL")
                {
                    // The configured prefix and suffix are added around the received name. For
                    // example, with prefix "m." and suffix ".x", ABC becomes m.ABC.x.
                    symbol = remaining_field_values[i];
                    // An empty prefix or suffix is skipped. Setup_Settings stores "" rather than a
                    // blank-padded string when the setting has no visible characters, which is
                    // what these comparisons test for.
                    if (the_settings.prefix != "")
                    {
                        symbol = the_settings.prefix + symbol;
                    }
                    if (the_settings.suffix != "")
                    {
                        symbol = symbol + the_settings.suffix;
                    }
                    is_exist_symbol = true;
                }
                else if (remaining_field_names[i] == "N_SYMBOL")
                {
                    n_symbol = remaining_field_values[i];
                    if (the_settings.prefix != "")
                    {
                        n_symbol = the_settings.prefix + n_symbol;
                    }
                    if (the_settings.suffix != "")
                    {
                        n_symbol = n_symbol + the_settings.suffix;
                    }
                    is_exist_n_symbol = true;
                }
                else if (remaining_field_names[i] == "N_QTY")
                {
                    // N_QTY is parsed as a 32-bit int, so values beyond the Int32 range throw an
                    // OverflowException.
                    n_qty = Convert.ToInt32(remaining_field_values[i]);
                    is_exist_n_qty = true;
                }
                else if (remaining_field_names[i] == "N_SL_PIPS")
                {
                    // Pip counts are unsigned, so "-10" throws an OverflowException rather than
                    // being stored.
                    n_sl_pips = Convert.ToUInt64(remaining_field_values[i]);
                    is_exist_n_sl_pips = true;
                }
                else if (remaining_field_names[i] == "N_SL_PCT")
                {
                    n_sl_pct = Convert.ToDouble(remaining_field_values[i], CultureInfo.InvariantCulture);
                    is_exist_n_sl_pct = true;
                }
                else if (remaining_field_names[i] == "N_SL_PRICE")
                {
                    n_sl_price = Convert.ToDouble(remaining_field_values[i], CultureInfo.InvariantCulture);
                    is_exist_n_sl_price = true;
                }
                else if (remaining_field_names[i] == "N_TP_PIPS")
                {
                    n_tp_pips = Convert.ToUInt64(remaining_field_values[i]);
                    is_exist_n_tp_pips = true;
                }
                else if (remaining_field_names[i] == "N_TP_PCT")
                {
                    n_tp_pct = Convert.ToDouble(remaining_field_values[i], CultureInfo.InvariantCulture);
                    is_exist_n_tp_pct = true;
                }
                else if (remaining_field_names[i] == "N_TP_PRICE")
                {
                    n_tp_price = Convert.ToDouble(remaining_field_values[i], CultureInfo.InvariantCulture);
                    is_exist_n_tp_price = true;
                }
                else if (remaining_field_names[i] == "N_PRICE_PIPS")
                {
                    n_price_pips = Convert.ToUInt64(remaining_field_values[i]);
                    is_exist_n_price_pips = true;
                }
                else if (remaining_field_names[i] == "N_PRICE_PCT")
                {
                    n_price_pct = Convert.ToDouble(remaining_field_values[i], CultureInfo.InvariantCulture);
                    is_exist_n_price_pct = true;
                }
                else if (remaining_field_names[i] == "N_PRICE_EXACT")
                {
                    n_price_exact = Convert.ToDouble(remaining_field_values[i], CultureInfo.InvariantCulture);
                    is_exist_n_price_exact = true;
                }
                else if (remaining_field_names[i] == "BETRIGGER")
                {
                    breakeven_trigger_pips = Convert.ToUInt64(remaining_field_values[i]);
                    is_exist_breakeven_trigger_pips = true;
                }
                else if (remaining_field_names[i] == "BEOFFSET")
                {
                    breakeven_offset_pips = Convert.ToUInt64(remaining_field_values[i]);
                    is_exist_breakeven_offset_pips = true;
                }
                else if (remaining_field_names[i] == "TRAILTRIG")
                {
                    sl_trailing_trigger_pips = Convert.ToUInt64(remaining_field_values[i]);
                    is_exist_sl_trailing_trigger_pips = true;
                }
                else if (remaining_field_names[i] == "TRAILDIST")
                {
                    sl_trailing_distance_pips = Convert.ToUInt64(remaining_field_values[i]);
                    is_exist_sl_trailing_distance_pips = true;
                }
                else if (remaining_field_names[i] == "TRAILSTEP")
                {
                    sl_trailing_step_pips = Convert.ToUInt64(remaining_field_values[i]);
                    is_exist_sl_trailing_step_pips = true;
                }
                else if (remaining_field_names[i] == "RISK_LOTS")
                {
                    risk_lots = Convert.ToDouble(remaining_field_values[i], CultureInfo.InvariantCulture);
                    is_exist_risk_lots = true;
                }
                else if (remaining_field_names[i] == "RISK_CNCY_AMT")
                {
                    risk_cncy_amt = Convert.ToDouble(remaining_field_values[i], CultureInfo.InvariantCulture);
                    is_exist_risk_cncy_amt = true;
                }
                else if (remaining_field_names[i] == "RISK_PCT_BAL_LOSS")
                {
                    risk_pct_bal_loss = Convert.ToDouble(remaining_field_values[i], CultureInfo.InvariantCulture);
                    is_exist_risk_pct_bal_loss = true;
                }
                else if (remaining_field_names[i] == "RISK_PCT_BAL_MGN")
                {
                    risk_pct_bal_mgn = Convert.ToDouble(remaining_field_values[i], CultureInfo.InvariantCulture);
                    is_exist_risk_pct_bal_mgn = true;
                }
                else if (remaining_field_names[i] == "RISK")
                {
                    // RISK is matched only by its full name, so it never collides with the RISK_
                    // variants above.
                    risk = Convert.ToDouble(remaining_field_values[i], CultureInfo.InvariantCulture);
                    is_exist_risk = true;
                }
                else if (remaining_field_names[i] == "SL_PIPS")
                {
                    sl_pips = Convert.ToUInt64(remaining_field_values[i]);
                    is_exist_sl_pips = true;
                }
                else if (remaining_field_names[i] == "SL_PCT")
                {
                    sl_pct = Convert.ToDouble(remaining_field_values[i], CultureInfo.InvariantCulture);
                    is_exist_sl_pct = true;
                }
                else if (remaining_field_names[i] == "SL_PRICE")
                {
                    sl_price = Convert.ToDouble(remaining_field_values[i], CultureInfo.InvariantCulture);
                    is_exist_sl_price = true;
                }
                else if (remaining_field_names[i] == "SL")
                {
                    // Plain SL sits beside SL_PIPS, SL_PCT and SL_PRICE, and each sets only its
                    // own flag.
                    sl = Convert.ToDouble(remaining_field_values[i], CultureInfo.InvariantCulture);
                    is_exist_sl = true;
                }
                else if (remaining_field_names[i] == "PRICE_PIPS")
                {
                    price_pips = Convert.ToUInt64(remaining_field_values[i]);
                    is_exist_price_pips = true;
                }
                else if (remaining_field_names[i] == "PRICE_PCT")
                {
                    price_pct = Convert.ToDouble(remaining_field_values[i], CultureInfo.InvariantCulture);
                    is_exist_price_pct = true;
                }
                else if (remaining_field_names[i] == "PRICE_EXACT")
                {
                    price_exact = Convert.ToDouble(remaining_field_values[i], CultureInfo.InvariantCulture);
                    is_exist_price_exact = true;
                }
                else if (remaining_field_names[i] == "PRICE")
                {
                    price = Convert.ToDouble(remaining_field_values[i], CultureInfo.InvariantCulture);
                    is_exist_price = true;
                }
                else if (remaining_field_names[i] == "TP_PIPS")
                {
                    tp_pips = Convert.ToUInt64(remaining_field_values[i]);
                    is_exist_tp_pips = true;
                }
                else if (remaining_field_names[i] == "TP_PCT")
                {
                    tp_pct = Convert.ToDouble(remaining_field_values[i], CultureInfo.InvariantCulture);
                    is_exist_tp_pct = true;
                }
                else if (remaining_field_names[i] == "TP_PRICE")
                {
                    tp_price = Convert.ToDouble(remaining_field_values[i], CultureInfo.InvariantCulture);
                    is_exist_tp_price = true;
                }
                else if (remaining_field_names[i] == "ACCFILTER_BAL")
                {
                    accfilter_bal = Convert.ToDouble(remaining_field_values[i], CultureInfo.InvariantCulture);
                    is_exist_accfilter_bal = true;
                }
                else if (remaining_field_names[i] == "ACCFILTER_EQT")
                {
                    accfilter_eqt = Convert.ToDouble(remaining_field_values[i], CultureInfo.InvariantCulture);
                    is_exist_accfilter_eqt = true;
                }
                else if (remaining_field_names[i] == "ACCFILTER_MGN")
                {
                    accfilter_mgn = Convert.ToDouble(remaining_field_values[i], CultureInfo.InvariantCulture);
                    is_exist_accfilter_mgn = true;
                }
                else if (remaining_field_names[i] == "ACCFILTER_MGN_PCT")
                {
                    accfilter_mgn_pct = Convert.ToDouble(remaining_field_values[i], CultureInfo.InvariantCulture);
                    is_exist_accfilter_mgn_pct = true;
                }
                else if (remaining_field_names[i] == "ACCFILTER")
                {
                    accfilter = Convert.ToDouble(remaining_field_values[i], CultureInfo.InvariantCulture);
                    is_exist_accfilter = true;
                }
            }

        }
    }

    /// <summary>
    /// Decides whether the current local time falls inside the configured daily trading window.
    /// initialize converts the bounds to minutes after midnight, run recomputes status from the
    /// clock, and is_in_running_time only reports the result of the last run. run must therefore be
    /// called on each check for the answer to stay current.
    /// </summary>
    public class Running_Time_Manager
    {
        /// <summary>
        /// Minutes after midnight, from 0 to 1440. Start 0 and end 1440 are the fallbacks for
        /// invalid input, and together they give a window that covers every minute of the day.
        /// </summary>
        public int start_time_in_mins;
        public int end_time_in_mins;

        public bool status; /* true: run, false: no run */

        /// <summary>
        /// Returns the cached status without reading the clock. Before the first run it is false,
        /// the default for a bool field.
        /// </summary>
        public bool is_in_running_time()
        {
            return status;
        }

        /// <summary>
        /// Validates each bound with Common.is_correct_24_hour_min. A bad start falls back to
        /// midnight (0) and a bad end to 1440, so one bad bound widens the window instead of
        /// stopping trading. For example, 9:30 to 17:00 gives 570 and 1020.
        /// </summary>
        public void initialize(int start_hour, int start_min, int end_hour, int end_min)
        {
            if (Common.is_correct_24_hour_min(start_hour, start_min) == true)
            {
                start_time_in_mins = start_hour * 60 + start_min;
            }
            else
            {
                start_time_in_mins = 0;
            }

            if (Common.is_correct_24_hour_min(end_hour, end_min) == true)
            {
                end_time_in_mins = end_hour * 60 + end_min;
            }
            else
            {
                end_time_in_mins = 24 * 60;
            }
        }

        public void run(ElmeBex01 trading_router)
        {
            // Uses the machine's local time through TradeAPI, not exchange or bar time.
            DateTime local_time = trading_router.the_trade_API.MY_LocalTime();
            // Seconds are dropped, so the current minute runs from 0 to 1439. An end of 1440
            // therefore still includes 23:59.
            int current_time_in_mins = local_time.Hour * 60 + local_time.Minute;

	        // When end is not before start, the window lies within one day and both bounds are
	        // inclusive. With 570 and 1020, 10:00 (600) runs and 17:01 (1021) does not. Equal
	        // start and end take this branch, so only that single minute runs.
	        if (end_time_in_mins >= start_time_in_mins)
	        {
		        status = (start_time_in_mins <= current_time_in_mins && current_time_in_mins <= end_time_in_mins);
	        }
	        else
	        {
		        // Otherwise the window crosses midnight and either side counts. With start 22:00
		        // (1320) and end 06:00 (360), both 23:15 (1395) and 05:00 (300) run, while noon
		        // (720) does not.
		        status = (start_time_in_mins <= current_time_in_mins || current_time_in_mins <= end_time_in_mins);
	        }
        }
    }

    /// <summary>
    /// Lets the property grid show and accept an enum's Description attribute text instead of its
    /// member name. Members without a Description fall back to their name in both directions, and
    /// GetStandardValues supplies the dropdown list in the same text form.
    /// </summary>
    public class EnumDescriptionConverter : EnumConverter
    {
        private Type enumType;
        public EnumDescriptionConverter(Type type)
            : base(type)
        {
            enumType = type;
        }

        /// <summary>
        /// Only string input is accepted, so the grid can turn edited text back into a value. Other
        /// source types are reported as unsupported.
        /// </summary>
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type srcType)
        {
            return srcType == typeof(string);
        }

        public override bool CanConvertTo(ITypeDescriptorContext context, Type destType)
        {
            return destType == typeof(string);
        }

        /// <summary>
        /// Searches the enum's fields for one whose Description equals the text and parses that
        /// field's name. If none matches, the text is parsed as a member name, and text matching
        /// neither makes Enum.Parse throw an ArgumentException. Both comparisons are exact and
        /// case-sensitive, and culture is not used.
        /// </summary>
        public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
        {
            foreach (var fieldInfo in enumType.GetFields())
            {
                DescriptionAttribute attribute = (DescriptionAttribute)Attribute.GetCustomAttribute(fieldInfo, typeof(DescriptionAttribute));
                if (attribute != null)
                    if ((string)value == attribute.Description)
                        return Enum.Parse(enumType, fieldInfo.Name);
            }
            return Enum.Parse(enumType, (string)value);
        }

        /// <summary>
        /// Looks up the member field by the value's name and returns its Description when one is
        /// present, otherwise the name itself. destType is not inspected here because CanConvertTo
        /// only admits string.
        /// </summary>
        public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destType)
        {
            FieldInfo fi = enumType.GetField(value.ToString());
            DescriptionAttribute attribute = (DescriptionAttribute)Attribute.GetCustomAttribute(fi, typeof(DescriptionAttribute));
            if (attribute != null)
                return attribute.Description;
            else
                return value.ToString();
        }

        /// <summary>
        /// Builds the dropdown list in Enum.GetValues order, using the same Description-or-name
        /// text that ConvertTo produces. Every choice shown therefore converts back through
        /// ConvertFrom.
        /// </summary>
        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            ArrayList values = new ArrayList();
            foreach (object obj in Enum.GetValues(enumType))
            {
                FieldInfo fi = enumType.GetField(obj.ToString());
                DescriptionAttribute attribute = (DescriptionAttribute)Attribute.GetCustomAttribute(fi, typeof(DescriptionAttribute));
                if (attribute != null)
                {
                    values.Add(attribute.Description);
                }
                else
                {
                    values.Add(obj.ToString());
                }
            }

            return new StandardValuesCollection(values);
        }
    }

    /// <summary>
    /// Holds the strategy's configuration. The attributes set how each field is labelled and edited
    /// in the property grid, and EnumDescriptionConverter shows enum choices by their descriptions.
    /// The internal_ fields are not user inputs: Setup_Settings derives them from the HH:MM
    /// strings.
    /// </summary>
    public struct Settings
    {
        [Display(Name = "Token")]
        public string client_token;
        [Display(Name = "Price")]
        [DescriptionAttribute("Price Type: pips, percentage (with 10 for 10%) or exact price")]
        [TypeConverter(typeof(EnumDescriptionConverter))]
        public PRICE_TYPE price_type;

        [Display(Name = "S/L")]
        [RefreshProperties(RefreshProperties.All)]
        [DescriptionAttribute("Stop Loss Type: pips, percentage, exact price or the same as incoming signal")]
        [TypeConverter(typeof(EnumDescriptionConverter))]
        public SL_TYPE sl_type;

        [Display(Name = "T/P")]
        [RefreshProperties(RefreshProperties.All)]
        [DescriptionAttribute("Take Profit Type: pips, percentage, exact price or the same as incoming signal")]
        [TypeConverter(typeof(EnumDescriptionConverter))]
        public TP_TYPE tp_type;

        [Display(Name = "Risk")]
        [RefreshProperties(RefreshProperties.All)]
        [DescriptionAttribute("Risk Type: manually specified, cash amount, percentage of balance loss,\npercentage of balance for margin or the same as incoming signal")]
        [TypeConverter(typeof(EnumDescriptionConverter))]
        public RISK_TYPE risk_type;

        [Display(Name = "Account Filter")]
        [RefreshProperties(RefreshProperties.All)]
        [DescriptionAttribute("Account Filter: no filter, by balance, by equity or by free margin")]
        [TypeConverter(typeof(EnumDescriptionConverter))]
        public ACCOUNT_FILTER_TYPE account_filte_type;

        [Display(Name = "Pyramiding")]
        [RefreshProperties(RefreshProperties.All)]
        [DescriptionAttribute("Pyramiding: no restriction, only if the symbol doesn't have an open position, or don't allow with same S/L and T/P")]
        [TypeConverter(typeof(EnumDescriptionConverter))]
        public PYRAMIDING_TYPE pyramiding_type;

        [Display(Name = "Close on Reverse")]
        [RefreshProperties(RefreshProperties.All)]
        [DescriptionAttribute("Close on Reverse: no restriction or only if the signal is from the same source")]
        [TypeConverter(typeof(EnumDescriptionConverter))]
        public CLOSE_ON_REVERSE_TYPE close_on_reverse_type;

        [Display(Name = "Shadow Targets")]
        [RefreshProperties(RefreshProperties.All)]
        [DescriptionAttribute("Use shadow stop loss and take profit that are not placed with the broker")]
        [TypeConverter(typeof(EnumDescriptionConverter))]
        public SHADOW_TARGETS_TYPE shadow_targets_type;

        [Display(Name = "PCT")]
        [RefreshProperties(RefreshProperties.All)]
        [DescriptionAttribute("Percentage to close at target")]
        public double partial_close_percentage;

        [Display(Name = "Max Positions")]
        [RefreshProperties(RefreshProperties.All)]
        [DescriptionAttribute("Maximum total open positions (0 = unlimited)")]
        public UInt64 max_open_positions;

        [Display(Name = "Max Positions/Symbol")]
        [RefreshProperties(RefreshProperties.All)]
        [DescriptionAttribute("Maximum open positions per symbol (0 = unlimited)")]
        public UInt64 max_open_positions_per_symbol;

        [Display(Name = "Slippage")]
        [RefreshProperties(RefreshProperties.All)]
        [DescriptionAttribute("Price deviation in points (slippage)")]
        public UInt64 slippage;

        [Display(Name = "S/L Source")]
        [RefreshProperties(RefreshProperties.All)]
        public SL_SOURCE sl_source;

        [Display(Name = "S/L Price")]
        [RefreshProperties(RefreshProperties.All)]
        public double sl_in_EA;

        [Display(Name = "T/P Source")]
        [RefreshProperties(RefreshProperties.All)]
        public TP_SOURCE tp_source;

        [Display(Name = "T/P Price")]
        [RefreshProperties(RefreshProperties.All)]
        public double tp_in_EA;

        [Display(Name = "Risk Source")]
        [RefreshProperties(RefreshProperties.All)]
        public RISK_SOURCE risk_source;
        
        [Display(Name = "Risk Price")]
        [RefreshProperties(RefreshProperties.All)]
        public double risk_in_EA;

        [Display(Name = "Magic Number")]
        [RefreshProperties(RefreshProperties.All)]
        [DescriptionAttribute("Use as strategy identifier")]
        public long ea_magic_number;

        [Display(Name = "Magic No Restriction")]
        [RefreshProperties(RefreshProperties.All)]
        [DescriptionAttribute("No Restriction: No restriction of magic number values\nRestricted to Range: Restricted to specified number ranges\nRestricted to Tags: Restricted only to use listed tags. No Tag for backward compatibility")]
        [TypeConverter(typeof(EnumDescriptionConverter))]
        public MAGIC_RESTRICTION_TYPE magic_restriction_type;

        [Display(Name = "Daily PL")]
        [RefreshProperties(RefreshProperties.All)]
        [DescriptionAttribute("Daily Profit in percentage or cash amount\nLeave blank for no daily profit target")]
        public double daily_profit;
        [Display(Name = "Daily PL Amount")]
        [RefreshProperties(RefreshProperties.All)]
        [DescriptionAttribute("Daily Profit Target Type: in percentage or cash amount")]
        [TypeConverter(typeof(EnumDescriptionConverter))]
        public DAILY_PROFIT_TYPE daily_profit_type;
        [Display(Name = "Daily PL Action")]
        [RefreshProperties(RefreshProperties.All)]
        [DescriptionAttribute("Daily Profit Target Action: close all on chart and disable autotrading,\nclose all on chart and autotrade halt for a certain specified period,\nno action, disable autotrading or enable autotading")]
        [TypeConverter(typeof(EnumDescriptionConverter))]
        public DAILY_PROFIT_TARGET_ACTION daily_profit_target_action;
        [Display(Name = "Daily PL Halt Hours")]
        [RefreshProperties(RefreshProperties.All)]
        [DescriptionAttribute("Hours to autotrade halt for when daily profit target is achieved")]
        public UInt32 daily_profit_target_halt_ea_hours;
        [Display(Name = "Daily PL Halt Mins")]
        [RefreshProperties(RefreshProperties.All)]
        [DescriptionAttribute("Minutes to autotrade halt for when daily profit target is achieved")]
        public UInt32 daily_profit_target_halt_ea_mins;

        [Display(Name = "Daily LS")]
        [RefreshProperties(RefreshProperties.All)]
        [DescriptionAttribute("Daily Loss in percentage or cash amount\nLeave blank for no daily profit target")]
        public double daily_loss;
        [Display(Name = "Daily LS Amount")]
        [RefreshProperties(RefreshProperties.All)]
        [DescriptionAttribute("Daily Loss Target Type: in percentage or cash amount")]
        [TypeConverter(typeof(EnumDescriptionConverter))]
        public DAILY_LOSS_TYPE daily_loss_type;
        [Display(Name = "Daily LS Action")]
        [RefreshProperties(RefreshProperties.All)]
        [DescriptionAttribute("Daily loss Target Action: close all on chart and disable autotrading,\nclose all on chart and autotrade halt for a certain specified period,\nno action, disable autotrading or enable autotading")]
        [TypeConverter(typeof(EnumDescriptionConverter))]
        public DAILY_LOSS_TARGET_ACTION daily_loss_target_action;
        [Display(Name = "Daily LS Halt Hours")]
        [RefreshProperties(RefreshProperties.All)]
        [DescriptionAttribute("Hours to autotrade halt for when daily loss target is achieved")]
        public UInt32 daily_loss_target_halt_ea_hours;
        [Display(Name = "Daily LS Halt Mins")]
        [RefreshProperties(RefreshProperties.All)]
        [DescriptionAttribute("Minutes to autotrade halt for when daily loss target is achieved")]
        public UInt32 daily_loss_target_halt_ea_mins;

        /// <summary>
        /// Kept as raw text. Setup_Settings parses it into the two internal fields below and uses
        /// 00:00 when the text is blank or invalid.
        /// </summary>
        [Display(Name = "Daily PL/LS Check Time")]
        [RefreshProperties(RefreshProperties.All)]
        [DescriptionAttribute("Hour:Minute format (24-hour) Daily Loss/Profit is checked at the time")]
        public string daily_profit_loss_check_time;
        [Display(Name = "PL/LS Retry - Server Start")]
        [RefreshProperties(RefreshProperties.All)]
        [DescriptionAttribute("If last time is checked after today's check time, then retry to check daily profit/loss when the strategy is running on the server, otherwise, the next check will happen at today's check time")]
        public CHECK_DAILY_PROFIT_LOSS_ON_START check_daily_profit_loss_on_start;
        /// <summary>
        /// Derived from daily_profit_loss_check_time; both are 0 when the text does not parse.
        /// </summary>
        public int internal_dialy_profit_loss_check_hour;
        public int internal_daily_profit_loss_check_min;

        [Display(Name = "Cumulative PL")]
        [RefreshProperties(RefreshProperties.All)]
        [DescriptionAttribute("Cumulative Profit in percentage or cash amount\nLeave blank for no daily profit target")]
        public double cumulative_profit;
        [Display(Name = "Cumulative PL Amount")]
        [RefreshProperties(RefreshProperties.All)]
        [DescriptionAttribute("Cumulative Profit Target Type: in percentage or cash amount")]
        [TypeConverter(typeof(EnumDescriptionConverter))]
        public CUMULATIVE_PROFIT_TYPE cumulative_profit_type;
        [Display(Name = "Cumulative PL Action")]
        [RefreshProperties(RefreshProperties.All)]
        [DescriptionAttribute("Cumulative Profit Target Action: close all on chart and disable autotrading,\nclose all on chart and autotrade halt for a certain specified period,\nno action, disable autotrading or enable autotading")]
        [TypeConverter(typeof(EnumDescriptionConverter))]
        public CUMULATIVE_PROFIT_TARGET_ACTION cumulative_profit_target_action;
        [Display(Name = "Cumulative PL Halt Hours")]
        [RefreshProperties(RefreshProperties.All)]
        [DescriptionAttribute("Hours to autotrade halt for when cumulative profit target is achieved")]
        public UInt32 cumulative_profit_target_halt_ea_hours;
        [Display(Name = "Cumulative PL Halt Mins")]
        [RefreshProperties(RefreshProperties.All)]
        [DescriptionAttribute("Minutes to autotrade halt for when cumulative profit target is achieved")]
        public UInt32 cumulative_profit_target_halt_ea_mins;

        [Display(Name = "Cumulative LS")]
        [RefreshProperties(RefreshProperties.All)]
        [DescriptionAttribute("Cumulative Loss in percentage or cash amount\nLeave blank for no daily profit target")]
        public double cumulative_loss;
        [Display(Name = "Cumulative LS Amount")]
        [RefreshProperties(RefreshProperties.All)]
        [DescriptionAttribute("Cumulative Loss Target Type: in percentage or cash amount")]
        [TypeConverter(typeof(EnumDescriptionConverter))]
        public CUMULATIVE_LOSS_TYPE cumulative_loss_type;
        [Display(Name = "Cumulative LS Action")]
        [RefreshProperties(RefreshProperties.All)]
        [DescriptionAttribute("Cumulative loss Target Action: close all on chart and disable autotrading,\nclose all on chart and autotrade halt for a certain specified period,\nno action, disable autotrading or enable autotading")]
        [TypeConverter(typeof(EnumDescriptionConverter))]
        public CUMULATIVE_LOSS_TARGET_ACTION cumulative_loss_target_action;
        [Display(Name = "Cumulative LS Halt Hours")]
        [RefreshProperties(RefreshProperties.All)]
        [DescriptionAttribute("Hours to autotrade halt for when cumulative loss target is achieved")]
        public UInt32 cumulative_loss_target_halt_ea_hours;
        [Display(Name = "Cumulative LS Halt Mins")]
        [RefreshProperties(RefreshProperties.All)]
        [DescriptionAttribute("Minutes to autotrade halt for when cumulative loss target is achieved")]
        public UInt32 cumulative_loss_target_halt_ea_mins;

        /// <summary>
        /// Raw HH:MM text. Setup_Settings parses it into internal_start_time_hour and
        /// internal_start_time_min.
        /// </summary>
        [Display(Name = "Start Time")]
        [RefreshProperties(RefreshProperties.All)]
        [DescriptionAttribute("Hour:Minute format (24-hour)")]
        public string start_time;
        [Display(Name = "End Time")]
        [RefreshProperties(RefreshProperties.All)]
        [DescriptionAttribute("Hour:Minute foramt (24-hour)")]
        public string end_time;
        /// <summary>
        /// Derived by Setup_Settings. Start falls back to 0:00 and end to 24:00 when the text is
        /// invalid, so a blank end time means the end of the day.
        /// </summary>
        public int internal_start_time_hour;
        public int internal_start_time_min;
        public int internal_end_time_hour;
        public int internal_end_time_min;

        /// <summary>
        /// Stored with surrounding spaces removed. parse_remaining_fields adds the prefix and
        /// suffix around every SYMBOL and N_SYMBOL value in incoming messages.
        /// </summary>
        [Display(Name = "Symbol Prefix")]
        public string prefix;
        [Display(Name = "Symbol Suffix")]
        public string suffix;

        /// <summary>
        /// Accepts exactly HH:MM, two hour digits and two minute digits, after surrounding spaces
        /// are removed; for example, "  09:30 " gives 9 and 30. Anything else, including "9:30" or
        /// "9:3", returns false with hour and minute set to 0.
        /// </summary>
        public bool get_24_hours_minutes_from_string(ElmeBex01 tr, string the_time_str, out int hour, out int minute)
        {
            // The out parameters are assigned at the start because C# requires them to be set on
            // every return path.
            hour = 0;
            minute = 0;

            // An empty string is rejected before any character is indexed.
            if (the_time_str.Length == 0)
            {
                hour = 0;
                minute = 0;
                return false;
            }

            // start and end move inward to the first and last non-space characters. An all-space
            // string leaves start past end, and the length test below then fails.
            int start = 0;
	        int end = the_time_str.Length - 1;

            while (start <= end && the_time_str[start] == ' ') start++;
            while (start <= end && the_time_str[end] == ' ') end--;

            // end - start == 4 means exactly five characters remain. The first hour digit must be
            // 0 to 2 and the second any digit, which still lets through values such as 29; those
            // are handled next.
            if (end - start == 4 && '0' <= the_time_str[start] && the_time_str[start] <= '2' && '0' <= the_time_str[start + 1]
                && the_time_str[start + 1] <= '9')
            {
                // When the first digit is 2, the second may not exceed 4, so 25 to 29 fail here.
                // 24 passes and is left to Common.is_correct_24_hour_min.
                if (the_time_str[start] == '2' && the_time_str[start + 1] > '4')
                {
                    hour = 0;
                    minute = 0;

                    return false;
                }

                // The third character must be a colon and the tens digit of the minute 0 to 5, so
                // minutes above 59 fail. For "09:30" the digits yield hour 9 and minute 30.
                if (the_time_str[start + 2] == ':' && '0' <= the_time_str[start + 3] && the_time_str[start + 3] <= '5'
                    && '0' <= the_time_str[start + 4] && the_time_str[start + 4] <= '9')
                {
                    hour = (the_time_str[start] - '0') * 10 + (the_time_str[start + 1] - '0');
                    minute = (the_time_str[start + 3] - '0') * 10 + (the_time_str[start + 4] - '0');

                    // The final range check is delegated to Common.is_correct_24_hour_min. On
                    // failure the outputs are reset to 0 before returning false.
                    if (Common.is_correct_24_hour_min(hour, minute) == false)
                    {
                        hour = 0;
                        minute = 0;

                        return false;
                    }

                    return true;
                }
            }

            // Reached when the length, hour digit, colon or minute digit checks fail.
            hour = 0;
            minute = 0;

            return false;
        }

        /// <summary>
        /// Copies the strategy's input_ values into tr.global_the_settings and derives the internal
        /// time fields and the trimmed prefix and suffix. It writes through tr.global_the_settings
        /// rather than through this. Because Settings is a struct, only that stored copy is
        /// updated, not a separate copy the method may have been called on.
        /// </summary>
        public void Setup_Settings(ElmeBex01 tr)
        {
            tr.global_the_settings.client_token = tr.input_client_token;

            tr.global_the_settings.start_time = tr.input_start_time;
            tr.global_the_settings.end_time = tr.input_end_time;

            // A start time that fails to parse means midnight. Together with the end fallback,
            // this makes an unset window cover the whole day.
            if(get_24_hours_minutes_from_string(tr, tr.global_the_settings.start_time, out tr.global_the_settings.internal_start_time_hour, out tr.global_the_settings.internal_start_time_min) == false)
            {
                tr.global_the_settings.internal_start_time_hour = 0;
                tr.global_the_settings.internal_start_time_min = 0;
            }

            // A failed end time becomes 24:00, which is 24 * 60 + 0 = 1440 minutes, the same value
            // Running_Time_Manager.initialize uses as its own end fallback.
            if(get_24_hours_minutes_from_string(tr, tr.global_the_settings.end_time, out tr.global_the_settings.internal_end_time_hour, out tr.global_the_settings.internal_end_time_min) == false)
            {
                tr.global_the_settings.internal_end_time_hour = 24;
                tr.global_the_settings.internal_end_time_min = 0;
            }

            tr.global_the_settings.account_filte_type = tr.input_account_filte_type;
            tr.global_the_settings.pyramiding_type = tr.input_pyramiding_type;
            tr.global_the_settings.daily_profit = tr.input_daily_profit;
            tr.global_the_settings.daily_profit_type = tr.input_daily_profit_type;
            tr.global_the_settings.daily_profit_target_action = tr.input_daily_profit_target_action;
            tr.global_the_settings.daily_profit_target_halt_ea_hours = tr.input_daily_profit_target_halt_ea_hours;
            tr.global_the_settings.daily_profit_target_halt_ea_mins = tr.input_daily_profit_target_halt_ea_mins;
            tr.global_the_settings.daily_loss = tr.input_daily_loss;
            tr.global_the_settings.daily_loss_type = tr.input_daily_loss_type;
            tr.global_the_settings.daily_loss_target_action = tr.input_daily_loss_target_action;
            tr.global_the_settings.daily_loss_target_halt_ea_hours = tr.input_daily_loss_target_halt_ea_hours;
            tr.global_the_settings.daily_loss_target_halt_ea_mins = tr.input_daily_loss_target_halt_ea_mins;
            tr.global_the_settings.daily_profit_loss_check_time = tr.input_daily_profit_loss_check_time;
            tr.global_the_settings.check_daily_profit_loss_on_start = tr.input_check_daily_profit_loss_on_start;
            tr.global_the_settings.cumulative_profit = tr.input_cumulative_profit;
            tr.global_the_settings.cumulative_profit_type = tr.input_cumulative_profit_type;
            tr.global_the_settings.cumulative_profit_target_action = tr.input_cumulative_profit_target_action;
            tr.global_the_settings.cumulative_profit_target_halt_ea_hours = tr.input_cumulative_profit_target_halt_ea_hours;
            tr.global_the_settings.cumulative_profit_target_halt_ea_mins = tr.input_cumulative_profit_target_halt_ea_mins;
            tr.global_the_settings.cumulative_loss = tr.input_cumulative_loss;
            tr.global_the_settings.cumulative_loss_type = tr.input_cumulative_loss_type;
            tr.global_the_settings.cumulative_loss_target_action = tr.input_cumulative_loss_target_action;
            tr.global_the_settings.cumulative_loss_target_halt_ea_hours = tr.input_cumulative_loss_target_halt_ea_hours;
            tr.global_the_settings.cumulative_loss_target_halt_ea_mins = tr.input_cumulative_loss_target_halt_ea_mins;

            // An unparsable check time becomes 00:00.
            if(get_24_hours_minutes_from_string(tr, tr.global_the_settings.daily_profit_loss_check_time, out tr.global_the_settings.internal_dialy_profit_loss_check_hour, out tr.global_the_settings.internal_daily_profit_loss_check_min) == false)
            {
                tr.global_the_settings.internal_dialy_profit_loss_check_hour = 0;
                tr.global_the_settings.internal_daily_profit_loss_check_min = 0;
            }

            // remove space on both sides
            string temp_str = tr.input_prefix;
            // Only the space character is trimmed; tabs and other whitespace stay in place. A
            // blank or all-space input ends as "", so the comparisons in parse_remaining_fields
            // skip it.
            int start = 0;
	        int end = temp_str.Length - 1;
            while (start <= end && temp_str[start] == ' ') start++;
            while (start <= end && temp_str[end] == ' ') end--;
	        // start <= end means at least one non-space character remains. For " m. ", start is 1
	        // and end is 2, so the prefix becomes "m.".
	        if (start <= end)
	        {
                tr.global_the_settings.prefix = temp_str.Substring(start, end - start + 1);
	        }
	        else
	        {
                tr.global_the_settings.prefix = "";
	        }

            // remove space on both sides
            temp_str = tr.input_suffix;
            start = 0;
	        end = temp_str.Length - 1;
            while (start <= end && temp_str[start] == ' ') start++;
            while (start <= end && temp_str[end] == ' ') end--;
	        // Same trimming as the prefix above. An all-space suffix leaves start past end and
	        // ends as "".
	        if (start <= end)
	        {
		        tr.global_the_settings.suffix = temp_str.Substring(start, end - start + 1);
	        }
	        else
	        {
		        tr.global_the_settings.suffix = "";
	        }
        }
    }

    /// <summary>
    /// Bundles what is needed to describe a stop or target for one order: the series index, the
    /// quantity, the original order's direction, a TP_SL_TYPE, and two magnitude fields, pips as an
    /// unsigned count and pct_price as a double.
    /// </summary>
    public struct TP_SL_Info
    {
        public int selectedBarsInProgress;
        public int quantity;
        public TP_SL_TYPE the_type;
        public UInt64 pips;
        public double pct_price;
        public OrderAction orig_order_action;

        /// <summary>
        /// Copies each argument into its matching field. As a struct constructor, it assigns all
        /// six fields before returning.
        /// </summary>
        public TP_SL_Info(int input_selectedBarsInProgress, int input_quantity, OrderAction input_orig_order_action, TP_SL_TYPE input_the_type, UInt64 input_pips, double input_pct_price)
        {
            this.selectedBarsInProgress = input_selectedBarsInProgress;
            this.quantity = input_quantity;
            this.orig_order_action = input_orig_order_action;
            this.the_type = input_the_type;
            this.pips = input_pips;
            this.pct_price = input_pct_price;
        }
    }

    /// <summary>
    /// Wraps NinjaTrader calls behind names that the rest of the strategy uses for output, time,
    /// chart text and account figures. Each method that needs the strategy receives it as a
    /// parameter rather than storing it.
    /// </summary>
    public class TradeAPI
    {
        // math functions

        public int MY_MathRand()
        {
            Random random_number = new Random();

            return (random_number.Next());
        }

        // information functions

        public void MY_Alert(ElmeBex01 the_strategy, string message)
        {
            the_strategy.the_alert(message);
        }

        /// <summary>
        /// Errors go through the same the_alert path as MY_Alert, so they surface exactly like
        /// alerts.
        /// </summary>
        public void MY_Show_Error(ElmeBex01 the_strategy, string message)
        {
            the_strategy.the_alert(message);
        }

        /// <summary>
        /// Routes plain log text to the strategy's the_print, apart from the alert path used above.
        /// </summary>
        public void MY_Print(ElmeBex01 the_strategy, string message)
        {
            the_strategy.the_print(message);
        }

        /// <summary>
        /// Milliseconds since the Unix epoch, taken from the system clock, so the value follows any
        /// adjustment made to that clock.
        /// </summary>
        public long MY_GetTickCount64()
        {
            return (DateTimeOffset.Now.ToUnixTimeMilliseconds());
        }

        /// <summary>
        /// Nothing is drawn when the strategy has no chart. The fixed tag "comment" makes each call
        /// replace the previous text instead of adding a new drawing object.
        /// </summary>
        public void MY_Comment(ElmeBex01 the_strategy, string comment_str)
        {
            if (the_strategy.ChartControl == null) return;
            Draw.TextFixed(the_strategy, "comment", comment_str, TextPosition.TopLeft, the_strategy.ChartControl.Properties.ChartText, the_strategy.ChartControl.Properties.LabelFont, Brushes.Blue, Brushes.Transparent, 0);
        }

        /// <summary>
        /// The local wall-clock time of the machine. Running_Time_Manager.run compares trading
        /// hours against it.
        /// </summary>
        public DateTime MY_LocalTime()
        {
            return (DateTime.Now);
        }

        // trade functions

        public void MY_Trade_SetDeviationInPoints(UInt64 slippage)
        {
            ;
        }

        public Int32 MY_PositionsTotal()
        {
            return (0);
        }

        public UInt64 MY_PositionGetTicket(int pos)
        {
            return (0);
        }

        public Int64 MY_PositionGetInteger_POSITION_MAGIC()
        {
            return (0);
        }

        public bool MY_PositionSelectByTicket(UInt64 ticket)
        {
            return (true);
        }

        public string MY_PositionGetString_POSITION_SYMBOL()
        {
            return ("");
        }

        public Int32 MY_OrdersTotal()
        {
            return (0);
        }

        public void MY_Trade_SetExpertMagicNumber(Int64 magic_number)
        {
            ;
        }

        /// <summary>
        /// Balance, equity and free margin are read from the NinjaTrader Account in US dollars
        /// through Account.Get, with CashValue, NetLiquidation and ExcessIntradayMargin
        /// respectively.
        /// </summary>
        public double MY_AccountInfoDouble_ACCOUNT_BALANCE(ElmeBex01 the_strategy)
        {
            return (the_strategy.Account.Get(AccountItem.CashValue, Currency.UsDollar));
        }

        public double MY_AccountInfoDouble_ACCOUNT_EQUITY(ElmeBex01 the_strategy)
        {
            return (the_strategy.Account.Get(AccountItem.NetLiquidation, Currency.UsDollar));
        }

        public double MY_AccountInfoDouble_ACCOUNT_MARGIN_FREE(ElmeBex01 the_strategy)
        {
            return (the_strategy.Account.Get(AccountItem.ExcessIntradayMargin, Currency.UsDollar));
        }

        public double MY_AccountInfoDouble_ACCOUNT_MARGIN_LEVEL(ElmeBex01 the_strategy)
        {
            return (the_strategy.Account.Get(AccountItem.InitialMargin, Currency.UsDollar));
        }
    }


}
