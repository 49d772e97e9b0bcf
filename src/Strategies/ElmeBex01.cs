/*
 * Connects to a signal relay server over TCP, registers with the client token and a random number,
 * and turns the broadcast messages it receives into unmanaged orders on the instruments loaded
 * into BarsArray. In the DataLoaded state the helper managers are built, the connection is opened,
 * and main_loop starts on its own thread, which polls the socket, splits the byte stream on zero
 * terminators and dispatches each message. Entry handlers record pending stop-loss and take-profit
 * specs in two concurrent maps keyed by the entry's signal name. OnOrderUpdate consumes a spec
 * when that entry fills and submits the exits as one OCO pair. The running-time, halt and risk
 * managers run on every loop pass and decide whether signals are acted on. Terminated stops the
 * loop, waits for the thread, then closes the socket.
 */
#region Using declarations
using NinjaTrader.Cbi;
using NinjaTrader.Data;
using NinjaTrader.Gui.Chart;
using NinjaTrader.Gui;
using System;
using System.Linq;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Xml.Serialization;
using System.Threading;
#endregion

//This namespace holds Strategies in this folder and is required. Do not change it.
namespace NinjaTrader.NinjaScript.Strategies
{
    /// <summary>
    /// Sets the order of the property groups in the strategy's settings grid; the GroupName values
    /// on the inputs below must match these strings exactly.
    /// </summary>
    [CategoryOrder("Basic Settings", 1)]
    [CategoryOrder("====== Syntax ======", 2)]
    [CategoryOrder("====== General ======", 3)]
    [CategoryOrder("====== Risk Management ======", 4)]
    [CategoryOrder("====== Multi Strategies  ======", 5)]
    [CategoryOrder("====== Miscellaneous ======", 6)]
    public class ElmeBex01 : Strategy
    {
		/// <summary>
		/// Holds the tail of a read that had no zero terminator yet; receive_mesage_end_index is
		/// its length. The tail is prepended to the next terminated piece.
		/// </summary>
		private byte[] receive_message_buffer = new byte[1024];
		/// <summary>
		/// Holds one complete message, including its terminating zero, while
		/// process_received_message and process_broad_cast_message read it; its length is kept in
		/// global_received_message_for_process_len.
		/// </summary>
		private byte[] global_received_message_for_process = new byte[1024];
		/// <summary>
		/// Pending take-profit specs keyed by entry signal name. The signal handlers on main_thread
		/// write to it and OnOrderUpdate, called by NinjaTrader on another thread, reads and
		/// removes from it, hence the concurrent dictionary.
		/// </summary>
		private ConcurrentDictionary<string, TP_SL_Info> signal_name_to_tp_map = new ConcurrentDictionary<string, TP_SL_Info>();
		/// <summary>
		/// Pending stop-loss specs, keyed and shared across threads the same way as the take-profit
		/// map; the two maps are filled and cleared together.
		/// </summary>
		private ConcurrentDictionary<string, TP_SL_Info> signal_name_to_sl_map = new ConcurrentDictionary<string, TP_SL_Info>();
		
        /// <summary>
        /// Reacts only to a Filled update. order.Name is the signal name the entry was submitted
        /// with, so it finds the spec stored by SetMarketOrderSLTP. The exit price is based on
        /// averageFillPrice, not on the price that was requested.
        /// </summary>
        protected override void OnOrderUpdate(Order order, double limitPrice, double stopPrice,
            int quantity, int filled, double averageFillPrice,
            OrderState orderState, DateTime time, ErrorCode error, string nativeError)
        {
			// Partial fills do nothing here; exits go out only on the full fill, and they use the
			// quantity stored in the spec rather than the filled argument.
			if (orderState == OrderState.Filled)
			{
				TP_SL_Info tp;
				// The exit orders are named "TP…" or "SL…" and the close orders are named "CLS…",
				// so none of them has an entry in either map, and their own fills do not start
				// another round of exits.
				if (signal_name_to_tp_map.TryGetValue(order.Name, out tp))
				{
					// A long entry takes profit above the fill with a sell limit; a short entry
					// takes profit below it with a buy limit.
					if (tp.orig_order_action == OrderAction.Buy)
					{
						double priceToUse = GetSlTpHighPrice(tp, averageFillPrice);
						// The seventh argument is the OCO id. Sharing "TPSL" plus the entry name
						// with the stop order means that when one exit fills, NinjaTrader cancels
						// the other. The "TP" name prefix is what the cancel and close handlers
						// test for.
						SubmitOrderUnmanaged(tp.selectedBarsInProgress, OrderAction.Sell, 
							OrderType.Limit, tp.quantity, priceToUse, 0, "TPSL" + order.Name,
                            "TP" + order.Name);	
					}
					else
					{
						// Short entry: take profit at the low side. For example, a fill of 4500.00
						// with 8 pips and a tick size of 0.25 gives a buy limit at 4498.00.
						double priceToUse = GetSlTpLowPrice(tp, averageFillPrice);
						SubmitOrderUnmanaged(tp.selectedBarsInProgress, OrderAction.Buy, 
							OrderType.Limit, tp.quantity, priceToUse, 0, "TPSL" + order.Name,
                            "TP" + order.Name);	
					}
					// Removing the spec makes sure a second Filled update carrying the same name
					// cannot submit a second take-profit.
					signal_name_to_tp_map.TryRemove(order.Name, out _);
				}			
				TP_SL_Info sl;
				if (signal_name_to_sl_map.TryGetValue(order.Name, out sl))
				{
					// A long entry is protected by a sell stop below the fill; a short entry is
					// protected by a buy stop above it.
					if (sl.orig_order_action == OrderAction.Buy)
					{
						double priceToUse = GetSlTpLowPrice(sl, averageFillPrice);
						// For StopMarket orders the price goes into the stopPrice argument and the
						// limit price is 0.
						SubmitOrderUnmanaged(sl.selectedBarsInProgress, OrderAction.Sell, 
							OrderType.StopMarket, sl.quantity, 0, priceToUse, "TPSL" + order.Name,
                            "SL" + order.Name);	
					}
					else
					{
						// Short entry: the stop is at the high side. For example, a fill of
						// 4500.00 with 10 pips and a tick size of 0.25 gives a buy stop at
						// 4502.50.
						double priceToUse = GetSlTpHighPrice(sl, averageFillPrice);
						SubmitOrderUnmanaged(sl.selectedBarsInProgress, OrderAction.Buy, 
							OrderType.StopMarket, sl.quantity, 0, priceToUse, "TPSL" + order.Name,
                            "SL" + order.Name);	
					}
					// Same reason as for the take-profit: consume the spec so it is used at most
					// once.
					signal_name_to_sl_map.TryRemove(order.Name, out _);
				}	
			}
        }
		
		/// <summary>
		/// Computes the price above the fill. PIPS adds pips times the instrument's tick size; PCT
		/// scales the fill up by the percentage; PRICE returns the stored absolute price whatever
		/// the fill was. For example, a fill of 100.00 with PCT 2 gives 102.00, and with PIPS 4 and
		/// a tick of 0.25 it gives 101.00.
		/// </summary>
		private double GetSlTpHighPrice(TP_SL_Info sl_tp, double averageFillPrice)
		{
			double priceToUse = 0.0;
			if (sl_tp.the_type == TP_SL_TYPE.PIPS)
			{
				// The tick size comes from the bar series of the order's own instrument, because
				// entries can be placed on any loaded series, not only the primary one.
				priceToUse = averageFillPrice + sl_tp.pips * BarsArray[sl_tp.selectedBarsInProgress].Instrument.MasterInstrument.TickSize;
			}
			else if (sl_tp.the_type == TP_SL_TYPE.PCT)
			{
				priceToUse = averageFillPrice * (1.0 + sl_tp.pct_price / 100.0);
			}
			else if (sl_tp.the_type == TP_SL_TYPE.PRICE)
			{
				// pct_price holds either a percentage or an absolute price depending on the_type;
				// for PRICE it is used as is.
				priceToUse = sl_tp.pct_price;
			}
			else
			{
				// For an unexpected type the error is shown and 0.0 is returned, and the caller
				// submits with that value.
				the_trade_API.MY_Show_Error(this, "ES0101: Internal error wrong tp_sl_type");
			}
			return priceToUse;
		}
		
		/// <summary>
		/// Mirror of GetSlTpHighPrice for the price below the fill. For example, a fill of 100.00
		/// with PCT 2 gives 98.00, and with PIPS 4 and a tick of 0.25 it gives 99.00.
		/// </summary>
		private double GetSlTpLowPrice(TP_SL_Info sl_tp, double averageFillPrice)
		{
			double priceToUse = 0.0;
			if (sl_tp.the_type == TP_SL_TYPE.PIPS)
			{
				priceToUse = averageFillPrice - sl_tp.pips * BarsArray[sl_tp.selectedBarsInProgress].Instrument.MasterInstrument.TickSize;
			}
			else if (sl_tp.the_type == TP_SL_TYPE.PCT)
			{
				priceToUse = averageFillPrice * (1.0 - sl_tp.pct_price / 100.0);
			}
			else if (sl_tp.the_type == TP_SL_TYPE.PRICE)
			{
				priceToUse = sl_tp.pct_price;
			}
			else
			{
				the_trade_API.MY_Show_Error(this, "ES0101: Internal error wrong tp_sl_type");
			}
			return priceToUse;			
		}
		
        /// <summary>
        /// Called by each of the six entry handlers before they submit, so the spec is already
        /// stored if the entry fills at once. It stores at most one stop-loss and one take-profit
        /// per signal. For each, pips takes precedence over percent, and percent over an exact
        /// price; if none of the three is present, nothing is stored for that side. Both specs use
        /// n_qty and the direction of the entry.
        /// </summary>
        private void SetMarketOrderSLTP(string signal_name, int symbol_barindex, Remaining_Fields_Detail remaining_field_detail, OrderAction order_action)
        {
			if (remaining_field_detail.is_exist_n_sl_pips)
			{
				// The TP_SL_Info constructor takes a bar index, quantity, action, type, pips and
				// then a percent-or-price value; the slot that is not used is passed as 0.
				signal_name_to_sl_map[signal_name] = new TP_SL_Info(symbol_barindex, remaining_field_detail.n_qty, order_action, TP_SL_TYPE.PIPS, remaining_field_detail.n_sl_pips, 0);
			}
			else if (remaining_field_detail.is_exist_n_sl_pct)
			{
				// A percentage goes in the last slot, with pips set to 0.
				signal_name_to_sl_map[signal_name] = new TP_SL_Info(symbol_barindex, remaining_field_detail.n_qty, order_action, TP_SL_TYPE.PCT, 0, remaining_field_detail.n_sl_pct);				
			}
			else if (remaining_field_detail.is_exist_n_sl_price)
			{
				// An exact price also goes in the last slot; GetSlTp*Price returns it unchanged.
				signal_name_to_sl_map[signal_name] = new TP_SL_Info(symbol_barindex, remaining_field_detail.n_qty, order_action, TP_SL_TYPE.PRICE, 0, remaining_field_detail.n_sl_price);				
			}
	
			// The take-profit is chosen independently of the stop-loss, so a message can set
			// either one, both, or neither.
			if (remaining_field_detail.is_exist_n_tp_pips)
			{
				signal_name_to_tp_map[signal_name] = new TP_SL_Info(symbol_barindex, remaining_field_detail.n_qty, order_action, TP_SL_TYPE.PIPS, remaining_field_detail.n_tp_pips, 0);
			}
			else if (remaining_field_detail.is_exist_n_tp_pct)
			{
				signal_name_to_tp_map[signal_name] = new TP_SL_Info(symbol_barindex, remaining_field_detail.n_qty, order_action, TP_SL_TYPE.PCT, 0, remaining_field_detail.n_tp_pct);	
			}
			else if (remaining_field_detail.is_exist_n_tp_price)
			{
				signal_name_to_tp_map[signal_name] = new TP_SL_Info(symbol_barindex, remaining_field_detail.n_qty, order_action, TP_SL_TYPE.PRICE, 0, remaining_field_detail.n_tp_price);	
			}
        }
        #region User Inputs
        /// <summary>
        /// Sent as the "t:" part of the registration message in Open_Socket_And_Register.
        /// </summary>
        [Display(Name = "AlriNo Client Token", Description = "AlriNo Client Token", GroupName = "Basic Settings", Order = 1)]
        public string input_client_token { get; set;} 
        /// <summary>
        /// Only the host can be set by the user; the port is always InpPort.
        /// </summary>
        [Display(Name = "Server Host", Description = "Signal relay server host", GroupName = "Basic Settings", Order = 2)]
        public string input_host { get; set; }
		
        /// <summary>
        /// The General, Risk Management and Miscellaneous inputs are not read directly in this
        /// class; global_the_settings.Setup_Settings receives this instance once the connection has
        /// succeeded.
        /// </summary>
        [Display(Name = "Account Filter", Description = "Account Filter: no filter, by balance, by equity or by free margin", GroupName = "====== General ======", Order = 11)]
        [TypeConverter(typeof(EnumDescriptionConverter))]
        public ACCOUNT_FILTER_TYPE input_account_filte_type { get; set; }
        [Display(Name = "Pyramiding", Description = "Pyramiding: no restriction, only if the symbol doesn't have an open position, or don't allow with same S/L and T/P", GroupName = "====== General ======", Order = 12)]
        [TypeConverter(typeof(EnumDescriptionConverter))]
        public PYRAMIDING_TYPE input_pyramiding_type { get; set; }
        /// <summary>
        /// A value of 0 is the default set in SetDefaults.
        /// </summary>
        [Display(Name = "Daily PL", Description = "Daily Profit in percentage or cash amount\nLeave blank for no daily profit target", GroupName = "====== Risk Management ======", Order = 21)]
        public double input_daily_profit { get; set; }
        [Display(Name = "Daily PL Amount", Description = "Daily Profit Target Type: in percentage or cash amount", GroupName = "====== Risk Management ======", Order = 22)]
        [TypeConverter(typeof(EnumDescriptionConverter))]
        public DAILY_PROFIT_TYPE input_daily_profit_type { get; set; }
        [Display(Name = "Daily PL Action", Description = "Daily Profit Target Action: close all on chart and disable autotrading,\nclose all on chart and autotrade halt for a certain specified period,\nno action, disable autotrading or enable autotading", GroupName = "====== Risk Management ======", Order = 23)]
        [TypeConverter(typeof(EnumDescriptionConverter))]
        public DAILY_PROFIT_TARGET_ACTION input_daily_profit_target_action { get; set; }
        /// <summary>
        /// The halt hours and minutes are unsigned, so a negative duration cannot be entered; both
        /// default to 0.
        /// </summary>
        [Display(Name = "Daily PL Halt Hours", Description = "Hours to autotrade halt for when daily profit target is achieved", GroupName = "====== Risk Management ======", Order = 24)]
        public UInt32 input_daily_profit_target_halt_ea_hours { get; set; }
        [Display(Name = "Daily PL Halt Mins", Description = "Minutes to autotrade halt for when daily profit target is achieved", GroupName = "====== Risk Management ======", Order = 25)]
        public UInt32 input_daily_profit_target_halt_ea_mins { get; set; }
        [Display(Name = "Daily LS", Description = "Daily Loss in percentage or cash amount\nLeave blank for no daily profit target", GroupName = "====== Risk Management ======", Order = 26)]
        public double input_daily_loss { get; set; }
        [Display(Name = "Daily LS Amount", Description = "Daily Loss Target Type: in percentage or cash amount", GroupName = "====== Risk Management ======", Order = 27)]
        [TypeConverter(typeof(EnumDescriptionConverter))]
        public DAILY_LOSS_TYPE input_daily_loss_type { get; set; }
        [Display(Name = "Daily LS Action", Description = "Daily loss Target Action: close all on chart and disable autotrading,\nclose all on chart and autotrade halt for a certain specified period,\nno action, disable autotrading or enable autotading", GroupName = "====== Risk Management ======", Order = 28)]
        [TypeConverter(typeof(EnumDescriptionConverter))]
        public DAILY_LOSS_TARGET_ACTION input_daily_loss_target_action { get; set; }
        [Display(Name = "Daily LS Halt Hours", Description = "Hours to autotrade halt for when daily loss target is achieved", GroupName = "====== Risk Management ======", Order = 29)]
        public UInt32 input_daily_loss_target_halt_ea_hours { get; set; }
        [Display(Name = "Daily LS Halt Mins", Description = "Minutes to autotrade halt for when daily loss target is achieved", GroupName = "====== Risk Management ======", Order = 30)]
        public UInt32 input_daily_loss_target_halt_ea_mins { get; set; }
        /// <summary>
        /// A 24-hour "HH:MM" string whose default is "00:00".
        /// </summary>
        [Display(Name = "Daily PL/LS Check Time", Description = "Hour:Minute format (24-hour) Daily Loss/Profit is checked at the time", GroupName = "====== Risk Management ======", Order = 31)]
        public string input_daily_profit_loss_check_time { get; set; }
        [Display(Name = "PL/LS Retry - Server Start", Description = "If last time is checked after today's check time, then retry to check daily profit/loss when the strategy is running on the server, otherwise, the next check will happen at today's check time", GroupName = "====== Risk Management ======", Order = 32)]
        [TypeConverter(typeof(EnumDescriptionConverter))]
        public CHECK_DAILY_PROFIT_LOSS_ON_START input_check_daily_profit_loss_on_start { get; set; }
        [Display(Name = "Cumulative PL", Description = "Cumulative Profit in percentage or cash amount\nLeave blank for no daily profit target", GroupName = "====== Risk Management ======", Order = 33)]
        public double input_cumulative_profit { get; set; }
        [Display(Name = "Cumulative PL Amount", Description = "Cumulative Profit Target Type: in percentage or cash amount", GroupName = "====== Risk Management ======", Order = 34)]
        [TypeConverter(typeof(EnumDescriptionConverter))]
        public CUMULATIVE_PROFIT_TYPE input_cumulative_profit_type { get; set; }
        [Display(Name = "Cumulative PL Action", Description = "Cumulative Profit Target Action: close all on chart and disable autotrading,\nclose all on chart and autotrade halt for a certain specified period,\nno action, disable autotrading or enable autotading", GroupName = "====== Risk Management ======", Order = 35)]
        [TypeConverter(typeof(EnumDescriptionConverter))]
        public CUMULATIVE_PROFIT_TARGET_ACTION input_cumulative_profit_target_action { get; set; }
        [Display(Name = "Cumulative PL Halt Hours", Description = "Hours to autotrade halt for when cumulative profit target is achieved", GroupName = "====== Risk Management ======", Order = 36)]
        public UInt32 input_cumulative_profit_target_halt_ea_hours { get; set; }
        [Display(Name = "Cumulative PL Halt Mins", Description = "Minutes to autotrade halt for when cumulative profit target is achieved", GroupName = "====== Risk Management ======", Order = 37)]
        public UInt32 input_cumulative_profit_target_halt_ea_mins { get; set; }
        [Display(Name = "Cumulative LS", Description = "Cumulative Loss in percentage or cash amount\nLeave blank for no daily profit target", GroupName = "====== Risk Management ======", Order = 38)]
        public double input_cumulative_loss { get; set; }
        [Display(Name = "Cumulative LS Amount", Description = "Cumulative Loss Target Type: in percentage or cash amount", GroupName = "====== Risk Management ======", Order = 39)]
        [TypeConverter(typeof(EnumDescriptionConverter))]
        public CUMULATIVE_LOSS_TYPE input_cumulative_loss_type { get; set; }
        [Display(Name = "Cumulative LS Action", Description = "Cumulative loss Target Action: close all on chart and disable autotrading,\nclose all on chart and autotrade halt for a certain specified period,\nno action, disable autotrading or enable autotading", GroupName = "====== Risk Management ======", Order = 40)]
        [TypeConverter(typeof(EnumDescriptionConverter))]
        public CUMULATIVE_LOSS_TARGET_ACTION input_cumulative_loss_target_action { get; set; }
        [Display(Name = "Cumulative LS Halt Hours", Description = "Hours to autotrade halt for when cumulative loss target is achieved", GroupName = "====== Risk Management ======", Order = 41)]
        public UInt32 input_cumulative_loss_target_halt_ea_hours { get; set; }
        [Display(Name = "Cumulative LS Halt Mins", Description = "Minutes to autotrade halt for when cumulative loss target is achieved", GroupName = "====== Risk Management ======", Order = 42)]
        public UInt32 input_cumulative_loss_target_halt_ea_mins { get; set; }
        /// <summary>
        /// The start and end default to "00:00" and "24:00". Settings turns them into the hour and
        /// minute values passed to Running_Time_Manager.initialize.
        /// </summary>
        [Display(Name = "Start Time (Local Time)", Description = "Start Time", GroupName = "====== Miscellaneous ======", Order = 44)]
        public string input_start_time { get; set; }
        [Display(Name = "End Time (Local Time)", Description = "End Time", GroupName = "====== Miscellaneous ======", Order = 45)]
        public string input_end_time { get; set; }
        /// <summary>
        /// The prefix and suffix default to empty strings.
        /// </summary>
        [Display(Name = "Prefix", Description = "Prefix", GroupName = "====== Miscellaneous ======", Order = 46)]
        public string input_prefix { get; set; }
        [Display(Name = "Suffix", Description = "Suffix", GroupName = "====== Miscellaneous ======", Order = 47)]
        public string input_suffix { get; set; }
        #endregion

		
        /// <summary>
        /// The default host, copied into input_host in SetDefaults so the user can override it.
        /// </summary>
        private const string InpHost = "webhook.signal-relay.example";
        /// <summary>
        /// The TCP port is fixed here; Open_Socket_And_Register always connects to it.
        /// </summary>
        private const UInt16 InpPort = 8764;
		
        private const long register_wait_time = 30000; // 30 seconds
        private const string MYVERSION = "2.01";
        public const string NAME_WITH_VERSION = "AlriNoStrategy v2.01";
        /// <summary>
        /// Replaced on each connection attempt by Open_Socket_And_Register. After the registration
        /// bytes have been sent it is switched to non-blocking.
        /// </summary>
        private System.Net.Sockets.Socket socket;
	
        /// <summary>
        /// Set when the server sends back a registration acknowledgement.
        /// </summary>
        private bool is_registered = false;
        //this variable is used to generate an unique number 
        //to avoid the situation multiple strategies run in same computer with same client token, 
        //and during the period time server down, both of them connect to server at the same time
        public int secret_number;

        /// <summary>
        /// Sent in every registration and compared with the first eight characters of each
        /// broadcast; broadcasts whose prefix differs are dropped by process_broad_cast_message.
        /// </summary>
        public string global_secret_number_string;

        /// <summary>
        /// These hold MY_GetTickCount64 values, which are compared with the millisecond gap
        /// constants below.
        /// </summary>
        public long last_register_sent_timestamp = 0;
        public long last_heart_beat_timestamp = 0;

        /// <summary>
        /// Separates a failure before the first acknowledged registration, which ends main_loop,
        /// from a later disconnect, which triggers a reconnect.
        /// </summary>
        private bool is_first_register_success = false;
		public Settings global_the_settings = new Settings();

        /// <summary>
        /// Time of the last reconnect attempt; re_connect waits open_connection_time_gap before
        /// trying again.
        /// </summary>
        private long last_timestamp_to_re_connection = 0;
        /// <summary>
        /// Time the "cannot connect" error was last shown; it is repeated at most once every
        /// log_time_gap.
        /// </summary>
        private long last_timestamp_to_log_cannot_connect_server = 0;

        /// <summary>
        /// The number of bytes currently held in receive_message_buffer; 0 means no partial message
        /// is waiting.
        /// </summary>
        private int receive_mesage_end_index = 0;
        private int global_received_message_for_process_len = 0;
        /// <summary>
        /// Runs main_loop; Terminated joins it before the socket is closed.
        /// </summary>
        private Thread main_thread;
        /// <summary>
        /// The local time of the latest acknowledged registration, passed to
        /// Common.get_comment_string for the chart text.
        /// </summary>
        public DateTime time_when_connected;
		
		/// <summary>
		/// Maps an instrument FullName to its BarsInProgress index. It is filled in DataLoaded, and
		/// every handler turns n_symbol into a series index through it. Only instruments added as
		/// data series can be traded; if two series share an instrument, the later index wins.
		/// </summary>
		private Dictionary<string, int> symbol_barindex_map = new Dictionary<string, int>();

		
        /// <summary>
        /// A heartbeat is sent when more than 140 s have passed since the last one or since
        /// registration.
        /// </summary>
        private static long heart_beat_time_gap = 140000; // 140 seconds
        /// <summary>
        /// The minimum interval between repeats of the reconnect error message.
        /// </summary>
        private static long log_time_gap = 7200000; // 2 hours
        /// <summary>
        /// The minimum interval between reconnect attempts.
        /// </summary>
        private static long open_connection_time_gap = 60000; // msec, 60 seconds

        public void the_alert(string message)
        {
            NinjaScript.Log(message, LogLevel.Alert);
        }
        public void the_print(string message)
        {
            NinjaScript.Log(message, LogLevel.Information);
        }
		
		/// <summary>
		/// Cleared in Terminated; main_loop checks it at the top of each pass and exits once it is
		/// false.
		/// </summary>
		private bool is_running = true;

        public ElmeBex01()
        {
        }
		
        ~ElmeBex01()
        {
        }

        /// <summary>
        /// A running counter, incremented for every generated order name. The count is followed by
        /// the digits of DateTime.Now.Ticks: a count of 5 gives "5" plus the tick digits, so names
        /// differ even when the counter restarts.
        /// </summary>
        public uint signal_name_count = 0;

        /// <summary>
        /// Created in DataLoaded, before MY_OnInit, because MY_OnInit already uses the_trade_API.
        /// </summary>
        public TradeAPI the_trade_API;
        private Running_Time_Manager the_running_time_manager;
        public EaHaltActivateManager the_ea_halt_activate_manager;
        public TradeManager global_the_trade_manager;

        public DailyRiskManagement the_daily_risk_management;
        public CumulativeRiskManagement the_cumulative_risk_management;
        long last_timestamp_ = 0;

        /// <summary>
        /// Draws the random number, connects, and sends the registration, then checks that at least
        /// one NinjaTrader account exists. It returns false on any failure, after showing the
        /// reason as an alert and as the chart comment. DataLoaded then stops before the settings
        /// are set up and before the thread starts, so the strategy stays loaded but idle.
        /// </summary>
        private bool MY_OnInit()
        {
            //this variable is used to generate an unique number 
            //to avoid the situation multiple strategies run in same computer with same client token, 
            //and during the period time server down, both of them connect to server at the same time
            secret_number = the_trade_API.MY_MathRand();
            // The string form is what goes on the wire and what the broadcast prefix is compared
            // with.
            global_secret_number_string = Common.secret_number_to_string(secret_number);

            int failing_reason = 0;
            //True if it open socket and register successfully
            if (!Open_Socket_And_Register(ref failing_reason))
            {
                // Open_Socket_And_Register reports 1 when it cannot connect and 2 when it cannot
                // send; both lead to the "cannot connect" message.
                if (failing_reason == 1 || failing_reason == 2 || failing_reason == 3)
                {
                    string strToShow = "ES0001: Cannot start strategy! Reason: cannot connect to server!";
                    the_trade_API.MY_Alert(this, strToShow);
                    the_trade_API.MY_Comment(this, strToShow);
                    this.ForceRefresh();
                }
                else if (failing_reason == 4)
                {
                    string strToShow = "ES0012: Internal Error! Cannot start strategy!";
                    the_trade_API.MY_Alert(this, strToShow);
                    the_trade_API.MY_Comment(this, strToShow);
                    this.ForceRefresh();                    
                }
                else if (failing_reason == 5)
                {
                    string strToShow = "ES0003: Internal Error! Cannot start strategy!";
                    the_trade_API.MY_Alert(this, strToShow);
                    the_trade_API.MY_Comment(this, strToShow);
                    this.ForceRefresh();                    
                }
                return false;
            }
            // This is checked only after the connection has succeeded, so a setup with no account
            // still opens the socket first.
            if (NinjaTrader.Cbi.Account.All.Count() == 0)
			{
				string strToShow = "ES0053: You don't have Ninja account. Cannot start strategy!";
				the_trade_API.MY_Alert(this, strToShow);
				the_trade_API.MY_Comment(this, strToShow);
				this.ForceRefresh();
				return false;
			}

            return true;
        }

        /// <summary>
        /// Closes any previous socket, opens a new TCP stream, connects (blocking), and sends one
        /// framed registration message. The frame is a type byte, then the UTF-8 text
        /// "t:&lt;token&gt;,m:&lt;secret&gt;", then a zero byte. Returning true means the bytes
        /// were sent; the server's acceptance arrives later as PERSISTENCE_VALID_REGISTER.
        /// </summary>
        private bool Open_Socket_And_Register(ref int failing_reason)
        {
            failing_reason = 0;
            
            try
            {
                // Exceptions from closing the old socket are swallowed so that a new connection
                // can still be made.
                if (socket != null)
                {
                    socket.Close();
                }
            }
            catch (Exception) { }

            //open socket and send register message
            socket = new System.Net.Sockets.Socket(SocketType.Stream,
                                                              ProtocolType.Tcp);

            try
            {
                // A blocking connect; any exception maps to failing_reason 1.
                socket.Connect(input_host, InpPort);
            }
            catch
            {
                failing_reason = 1; //cannot connect
                return false;
            }
            string sendingString = "t:" + input_client_token + ",m:" + global_secret_number_string;
            byte[] reqMesgBuffer = Encoding.UTF8.GetBytes(sendingString);
            // The buffer is two bytes longer than the payload, for the leading type byte and the
            // trailing zero. For a 10-byte payload it is 12 bytes, with the zero at index 11.
            byte[] baBuffer = new byte[reqMesgBuffer.Length + 2];
            baBuffer[0] = (byte)eTcpMessageType.PERSISTENCE_REGISTER;
            // The zero byte ends the frame, the same delimiter that message_procedure uses to
            // split incoming data.
            baBuffer[reqMesgBuffer.Length + 1] = 0;
            reqMesgBuffer.CopyTo(baBuffer, 1);
            try
            {
                socket.Send(baBuffer, baBuffer.Length, SocketFlags.None);
                // Resetting the heartbeat time as well means no heartbeat is sent until a full
                // heart_beat_time_gap after registration.
                last_register_sent_timestamp = the_trade_API.MY_GetTickCount64();
                last_heart_beat_timestamp = the_trade_API.MY_GetTickCount64();
                // Switched to non-blocking only after the send, so Receive in message_procedure
                // returns at once instead of waiting.
                socket.Blocking = false;
                return true;
            }
            catch
            {
                failing_reason = 2; //cannot send register message
                return false;
            }
        }
        /// <summary>
        /// Decides what a lost or refused connection means. Before any acknowledged registration it
        /// blames the token or the service, and returns false, which ends main_loop. After that it
        /// logs the disconnect, waits one second and calls re_connect, then returns true so the
        /// loop keeps running even when re_connect skipped its attempt.
        /// </summary>
        public bool process_connection_execption()
        {
            if (!is_first_register_success)
            {
                string strToShow = "ES0002: Cannot start script! Reason: cannot register. Please check if your client token is correct. " + 
                    "Please check your AlriNo dashboard to see if your service is stopped!";
                the_trade_API.MY_Alert(this, strToShow);
                the_trade_API.MY_Comment(this, strToShow);
                this.ForceRefresh();
                return false;
            }
            else
            {
                NinjaScript.Log("Disconnected from AlriNo Server", LogLevel.Information);
                Thread.Sleep(1000);
                re_connect();
                return true;
            }
        }
        /// <summary>
        /// Dispatches on the first byte of one complete message. Heartbeat replies and registration
        /// acknowledgements are exactly the type byte plus the terminator. A broadcast begins with
        /// its type byte followed by 'B' and '|'. Any other message is ignored.
        /// </summary>
        private void process_received_message()
        {
            if (global_received_message_for_process[0] == (byte)eTcpMessageType.HEART_BEAT_RESPONSE &&
                global_received_message_for_process[1] == 0)
            {
                // heart_beat
                return;
            }
            if (global_received_message_for_process[0] == (byte)eTcpMessageType.PERSISTENCE_VALID_REGISTER &&
                global_received_message_for_process[1] == 0)
            {
                // register success
                is_registered = true;

                // Refreshed on every acknowledgement, including after a reconnect.
                time_when_connected = the_trade_API.MY_LocalTime();

                if (!is_first_register_success)
                {
                    is_first_register_success = true;

                    the_trade_API.MY_Print(this, "Server is connected!");
                }
                else
                {
                    the_trade_API.MY_Print(this, "Server is connected again!");
                }
                return;
            }
            if (global_received_message_for_process[0] == (byte)eTcpMessageType.RETURN_BROADCAST &&
                global_received_message_for_process[1] == 66 && //66 is 'B'
                global_received_message_for_process[2] == 124) //124 is '|'
            {
                // The length passed still counts the trailing zero, and process_broad_cast_message
                // decodes from offset 3 with that length in mind.
                process_broad_cast_message(global_received_message_for_process,
                    global_received_message_for_process_len, global_secret_number_string);
                return;
            }
        }

        /// <summary>
        /// Poll waits up to one second (the argument is in microseconds) for the socket to become
        /// readable. Readable with no bytes available means the peer has closed, and Connected
        /// false also counts as down. When no data arrives, this wait is what paces main_loop to
        /// about one pass per second.
        /// </summary>
        private bool IsSocketConnected(Socket s)
        {
            return !((s.Poll(1000 * 1000, SelectMode.SelectRead) && (s.Available == 0)) || !s.Connected);
        }

        /// <summary>
        /// Drains the socket and splits the bytes into zero-terminated messages, joining pieces
        /// across reads. A SocketException or a dead connection goes to
        /// process_connection_execption, whose result is returned. Any other exception shows ES0023
        /// and returns false, which ends main_loop.
        /// </summary>
        public bool message_procedure()
        {
            bool bToReconnect_Server = false;
            try
            {
                if (bToReconnect_Server || IsSocketConnected(socket))
                {
                    // Each read takes at most 1024 bytes, so a large backlog is handled over
                    // several reads in this loop.
                    while (socket.Available > 0)
                    {
                        // A fresh zeroed buffer for each read, so bytes left over from an earlier
                        // read can never look like data.
                        byte[] received_message_buffer = Enumerable.Repeat<byte>(0, 1024).ToArray();

                        int nRead = socket.Receive(received_message_buffer, 1024, SocketFlags.None);
                        int last_message_start_position = 0;
                        int test_position = 0;
                        // Scans for zero terminators. For a read of [A,B,0,C,D,0,E], the messages
                        // A B 0 and C D 0 are processed, and E is kept as the tail. A following
                        // read of [F,0] then produces the message E F 0.
                        while (test_position < nRead)
                        {
                            if (received_message_buffer[test_position] == 0)
                            {
                                // A zero with nothing before it, such as a leading zero or two
                                // zeros in a row, is skipped as an empty message.
                                if (last_message_start_position < test_position)
                                {
                                    // The +1 keeps the terminator in the message, so the two-byte
                                    // checks in process_received_message can test byte [1] == 0.
                                    int received_message_for_process_len = test_position - last_message_start_position + 1;
                                    // No tail is pending, so the piece alone is a complete
                                    // message.
                                    if (receive_mesage_end_index == 0)
                                    {
                                        // when receive_mesage_end_index == 0, it means the previously received 
                                        // message are All processed

                                        Array.Copy(received_message_buffer, last_message_start_position,
                                            global_received_message_for_process, 0, received_message_for_process_len);
                                        global_received_message_for_process_len = received_message_for_process_len;
                                        process_received_message();
                                    }
                                    else if (receive_mesage_end_index + received_message_for_process_len > 1024)
                                    {
                                        // when receive_mesage_end_index != 0, it means the previously received 
                                        // message are NOT processed

                                        //it means the message has problem
                                        the_trade_API.MY_Alert(this, "Message too long");
                                        // The tail plus this piece would not fit into the
                                        // 1024-byte process buffer, so both are discarded, an
                                        // alert is raised, and scanning continues after the
                                        // terminator.
                                        receive_mesage_end_index = 0; //cannot keep the message
                                    }
                                    else
                                    {
                                        // The pending tail is copied in first and the new piece
                                        // after it, which rebuilds the message in its original
                                        // order.
                                        Array.Copy(receive_message_buffer, 0, global_received_message_for_process,
                                            0, receive_mesage_end_index);
                                        Array.Copy(received_message_buffer, last_message_start_position,
                                            global_received_message_for_process, receive_mesage_end_index, received_message_for_process_len);
                                        global_received_message_for_process_len = receive_mesage_end_index + received_message_for_process_len;
                                        // The tail has been consumed; leaving it set would prefix
                                        // the same bytes onto the next message.
                                        receive_mesage_end_index = 0;
                                        process_received_message();
                                    }
                                    test_position++;
                                    // The next message starts just after the terminator that was
                                    // found.
                                    last_message_start_position = test_position;
                                }
                                else
                                {
                                    last_message_start_position++;
                                    test_position++;
                                }
                            }
                            else
                            {
                                test_position++;
                            }
                        }
                        // Bytes after the last terminator in this read are appended to the tail
                        // buffer to wait for their terminator.
                        if (last_message_start_position < test_position)
                        {
                            Array.Copy(received_message_buffer, last_message_start_position,
                               receive_message_buffer, receive_mesage_end_index, test_position - last_message_start_position);
                            receive_mesage_end_index = receive_mesage_end_index + (test_position - last_message_start_position);
                        }
                    }
                }
                else
                {
                    // The connection is down: this falls through to process_connection_execption
                    // below.
                    bToReconnect_Server = true;
                }
            }
            catch (SocketException)
            {
                // Call process_connection_execption()
                bToReconnect_Server = true;
            }
            catch (System.Exception e2)
            {
                // Any error other than a socket error is treated as fatal for the loop; the caller
                // stops on false.
                string strToShow = "ES0023: Error " + e2.Message;
                the_trade_API.MY_Alert(this, strToShow);
                the_trade_API.MY_Comment(this, strToShow);
                this.ForceRefresh();
                return false;
            }

            if (bToReconnect_Server)
            {
                // The return value tells main_loop whether to continue.
                return process_connection_execption();
            }
            return true;
        }

        /// <summary>
        /// Runs on main_thread until is_running is cleared, message_procedure returns false, or an
        /// exception escapes a pass. Each pass updates the running-time and halt state, runs the
        /// daily and cumulative risk checks only while the strategy is active, refreshes the chart
        /// comment, processes incoming messages, and sends a heartbeat when one is due.
        /// </summary>
        public void main_loop()
        {
            while (is_running)
            {
                try
                {
                    the_running_time_manager.run(this);
                    the_ea_halt_activate_manager.run(this, global_the_settings);
                    // The risk checks are skipped while the strategy is halted.
                    if (the_ea_halt_activate_manager.is_ea_active())
                    {
                        the_daily_risk_management.run(this, global_the_settings);
                        the_cumulative_risk_management.run(this, global_the_settings);
                    }
                    the_trade_API.MY_Comment(this, Common.get_comment_string(this, global_the_settings,
                        the_running_time_manager.is_in_running_time(), time_when_connected));
                    this.ForceRefresh();
                    if (!message_procedure())
                    {
                        break;
                    }
                    long cur_timestamp = the_trade_API.MY_GetTickCount64();
                    // cur < last catches a wrapped or reset counter; otherwise a heartbeat goes
                    // out once more than 140 s have passed. For example, a last heartbeat at
                    // 1,000,000 means the next one is sent after 1,140,000.
                    if (cur_timestamp < last_heart_beat_timestamp || cur_timestamp - last_heart_beat_timestamp > heart_beat_time_gap)
                    {
                        last_heart_beat_timestamp = cur_timestamp;
                        try
                        {
                            byte[] baBufferHB = new byte[2];
                            // A heartbeat is the two bytes of type plus terminator, the same
                            // framing as every other message.
                            baBufferHB[0] = (byte)eTcpMessageType.HEART_BEAT_REQUEST;
                            baBufferHB[1] = 0;
                            // Send errors are ignored; a dead connection is noticed by
                            // IsSocketConnected on the next pass.
                            socket.Send(baBufferHB, 2, SocketFlags.None);
                        }
                        catch (System.Net.Sockets.SocketException)
                        {
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
                catch (System.Exception e3)
                {
                    // Any exception ends the loop for good: the strategy stays loaded, but it no
                    // longer reads messages or sends heartbeats.
                    NinjaScript.Log("main loop e.Message = " + e3.Message, LogLevel.Information);
                    NinjaScript.Log("main loop e.StackTrace = " + e3.StackTrace, LogLevel.Information);
                    string strToShow = "ES0024: Error " + e3.Message;
                    the_trade_API.MY_Comment(this, strToShow);
                    this.ForceRefresh();
                    break;
                }
            }
        }

        /// <summary>
        /// The thread entry point; obj is the strategy instance passed to main_thread.Start.
        /// </summary>
        public void MainThread(object obj)
        {
            ElmeBex01 ats = (ElmeBex01)obj;
            ats.main_loop();
        }
        /// <summary>
        /// Makes at most one reconnect attempt per open_connection_time_gap; calls made in between
        /// return without trying. A failed attempt shows ES0003 at most once per log_time_gap. For
        /// example, with attempts every 60 s during a two-hour outage, the message is shown once.
        /// </summary>
        private void re_connect()
        {
            long cur_timestamp = the_trade_API.MY_GetTickCount64();
            //when timestamp overflow,
            if (cur_timestamp < last_timestamp_to_re_connection ||
                    cur_timestamp - last_timestamp_to_re_connection > open_connection_time_gap)
            {
                last_timestamp_to_re_connection = cur_timestamp;
                int failing_reason = 0;
                //True if it open socket and register successfully
                if (!Open_Socket_And_Register(ref failing_reason))
                {
                    // Every failure reason leads to the same message and shares the same two-hour
                    // throttle.
                    if (failing_reason == 1 || failing_reason == 2 || failing_reason == 3)
                    {
                        if (cur_timestamp < last_timestamp_to_log_cannot_connect_server ||
                                cur_timestamp - last_timestamp_to_log_cannot_connect_server > log_time_gap)
                        {
                            last_timestamp_to_log_cannot_connect_server = cur_timestamp;
                            the_trade_API.MY_Show_Error(this, "ES0003: Cannot connect to server! Please do not stop script. Script continues running and keeps trying to connect server");
                        }
                    }
                    else if (failing_reason == 4)
                    {
                        if (cur_timestamp < last_timestamp_to_log_cannot_connect_server ||
                                cur_timestamp - last_timestamp_to_log_cannot_connect_server > log_time_gap)
                        {
                            last_timestamp_to_log_cannot_connect_server = cur_timestamp;
                            the_trade_API.MY_Show_Error(this, "ES0003: Cannot connect to server! Please do not stop script. Script continues running and keeps trying to connect server");
                        }
                    }
                    else if (failing_reason == 5)
                    {
                        if (cur_timestamp < last_timestamp_to_log_cannot_connect_server ||
                                cur_timestamp - last_timestamp_to_log_cannot_connect_server > log_time_gap)
                        {
                            last_timestamp_to_log_cannot_connect_server = cur_timestamp;
                            the_trade_API.MY_Show_Error(this, "ES0003: Cannot connect to server! Please do not stop script. Script continues running and keeps trying to connect server");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// SetDefaults fills the grid defaults, Configure adds data series, DataLoaded maps the
        /// series and starts the connection and thread, and Terminated shuts it all down.
        /// </summary>
        protected override void OnStateChange()
        {
            if (State == State.SetDefaults)
            {
                Description = @"receiving signals";
                Name = "AlriNoStrategy Nt8 v2.01";
                // OnEachTick is the calculation setting; the order flow is driven by the socket
                // thread and OnOrderUpdate, not by bar updates.
                Calculate = Calculate.OnEachTick;
                EntriesPerDirection = int.MaxValue;
                EntryHandling = EntryHandling.AllEntries;
                IsExitOnSessionCloseStrategy = false;
                ExitOnSessionCloseSeconds = 30;
                IsFillLimitOnTouch = false;
                MaximumBarsLookBack = MaximumBarsLookBack.Infinite;
                OrderFillResolution = OrderFillResolution.High;
                Slippage = 0;
                // WaitUntilFlat makes NinjaTrader wait for a flat position before the strategy
                // takes over.
                StartBehavior = StartBehavior.WaitUntilFlat;
                TimeInForce = TimeInForce.Gtc;
                TraceOrders = false;
                // StopCancelClose makes NinjaTrader stop the strategy, cancel its orders, and
                // close its positions on an order error.
                RealtimeErrorHandling = RealtimeErrorHandling.StopCancelClose;
                StopTargetHandling = StopTargetHandling.PerEntryExecution;
                BarsRequiredToTrade = 20;
                IsInstantiatedOnEachOptimizationIteration = true;
                input_client_token = "";
                input_host = InpHost;
                input_account_filte_type = ACCOUNT_FILTER_TYPE.ACCOUNT_FILTER_BALANCE;
                input_pyramiding_type = PYRAMIDING_TYPE.PYRAMIDING_ALL;
                input_daily_profit = 0;
                input_daily_profit_target_halt_ea_hours = 0;
                input_daily_profit_target_halt_ea_mins = 0;
                input_daily_loss = 0;
                input_daily_loss_target_halt_ea_hours = 0;
                input_daily_loss_target_halt_ea_mins = 0;
                input_daily_profit_loss_check_time = "00:00";
                input_cumulative_profit = 0;
                input_cumulative_profit_target_halt_ea_hours = 0;
                input_cumulative_profit_target_halt_ea_mins = 0;
                input_cumulative_loss = 0;
                input_cumulative_loss_target_halt_ea_hours = 0;
                input_cumulative_loss_target_halt_ea_mins = 0;
                input_start_time = "00:00";
                input_end_time = "24:00";
                input_prefix = "";
                input_suffix = "";

                // This must be true for the SubmitOrderUnmanaged calls used by every handler.
                IsUnmanaged = true;
            }
            else if (State == State.DataLoaded)
            {
				// Every series added in Configure, including the primary one at index 0, is mapped
				// by its full instrument name.
				for (int i = 0; i < BarsArray.Count(); i++)
				{
					symbol_barindex_map[BarsArray[i].Instrument.FullName] = i;
				}

                the_trade_API = new TradeAPI();
                the_running_time_manager = new Running_Time_Manager();
                the_ea_halt_activate_manager = new EaHaltActivateManager();
                global_the_trade_manager = new TradeManager();

                the_daily_risk_management = new DailyRiskManagement();
                the_cumulative_risk_management = new CumulativeRiskManagement();

                // When the connection or the account check fails, the method returns here: the
                // settings are not set up and the thread is not started.
                if (!MY_OnInit()) return;



                // This must come before the managers are initialized, because
                // Running_Time_Manager.initialize reads the internal start and end values that
                // Setup_Settings fills in.
                global_the_settings.Setup_Settings(this);

                the_running_time_manager.initialize(
                    global_the_settings.internal_start_time_hour,
                    global_the_settings.internal_start_time_min,
                    global_the_settings.internal_end_time_hour,
                    global_the_settings.internal_end_time_min);
                the_daily_risk_management.initialize(this, global_the_settings);
                the_cumulative_risk_management.initialize(this);

                main_thread = new Thread(new ParameterizedThreadStart(MainThread));
                // Passing this lets MainThread cast it back to the strategy and call main_loop.
                main_thread.Start(this);//pass "this"
            }
            else if (State == State.Configure)
            {
                try
                {
                    // AddDataSeries is allowed only in Configure; any SystemException is
                    // swallowed, so the strategy can continue with fewer series and unmapped
                    // symbols are later rejected.
                    Common.add_allowed_symbols(this);
                }
                catch (SystemException)
                {
                }
            }
            else if (State == State.Terminated)
            {
                // Clearing the flag first and then joining waits for the current pass, which can
                // include the one-second Poll, to finish before the socket is closed under it.
                is_running = false;
                if (main_thread != null)
                {
                    main_thread.Join();
                }
                if (socket != null)
                {
                    socket.Close();
                }
            }
        }

        /// <summary>
        /// Wraps AddDataSeries so that an instrument that cannot be added only produces a log line
        /// instead of an exception.
        /// </summary>
        public void my_Add(string instrumentName, BarsPeriodType periodType, int period)
        {
            try
            {
				AddDataSeries(instrumentName, periodType, period);
            }
            catch (Exception)
            {
                NinjaScript.Log("Cannot add symbol " + instrumentName, LogLevel.Information);
            }
        }
        /// <summary>
        /// Parses a broadcast after its three header bytes. The content starts with the
        /// eight-character secret, then one separator character at index 8, then fields of the form
        /// NAME=value, each ending with '|'. For example, "&lt;secret&gt;|N_SIGNAL=buy|N_QTY=1|"
        /// gives two fields. It returns false if the secret differs, a field is malformed, or no
        /// N_SIGNAL field is present.
        /// </summary>
        private bool process_broad_cast_message(byte[] received_message_for_process, int received_message_for_process_len, string secret_number_string)
        {
            // The length passed in includes the terminator, so the decoded string ends with a '\0'
            // character after the last '|'.
            string content_string = System.Text.Encoding.UTF8.GetString(received_message_for_process, 3, (received_message_for_process_len - 3));
            if (content_string.Substring(0, 8) != secret_number_string)
            {
                return false;
            }
            // Logs only the field part, starting after the secret and the separator.
            the_trade_API.MY_Print(this, "Received Message \"" + content_string.Substring(9) + "\"");

            int field_count = 0;
            // Counts the '|' characters from index 9; each one closes a field, so text after the
            // last '|' is never parsed.
            for (int i = 9; i < received_message_for_process_len - 3; ++i)
            {
                if (content_string[i] == '|')
                {
                    field_count++;
                }
            }

            string[] remaining_field_names = new string[field_count];
            string[] remaining_field_values = new string[field_count];
            // With no '|' at all, no field is read, N_SIGNAL stays unset, and the method returns
            // false.
            if (field_count > 0)
            {
                remaining_field_names = new string[field_count];
				remaining_field_values  = new string[field_count];
            }
            else
            {
                remaining_field_names = new string[1];
				remaining_field_values  = new string[1];
            }

            bool is_existing_extend_field = false;
            bool is_signal_in_message = false;
            string signal = "";
            int last_message_start_position = 9;
            int test_position = 0;

            // Each pass takes the text from the current start to the next '|' as one field.
            for (int i = 0; i < field_count; ++i)
            {
                test_position = content_string.IndexOf('|', last_message_start_position);
                // An empty field, such as "||", rejects the whole message.
                if (test_position == -1 || test_position == last_message_start_position)
                {
                    return false;	// Invalid parameter format
                }

                int equal_sign_pos = content_string.IndexOf('=', last_message_start_position);
                // The '=' must come after at least one name character and leave at least one value
                // character before the '|'. For "N_QTY=2|" starting at s, '=' is at s+5 and '|' at
                // s+7, so the field is accepted; "N_QTY=|" is rejected.
                if (equal_sign_pos == -1 || equal_sign_pos == last_message_start_position || equal_sign_pos >= test_position - 1)
                {
                    return false; //Invalid parameter format
                }
                string field_name = content_string.Substring(last_message_start_position, equal_sign_pos - last_message_start_position);
                string field_value = content_string.Substring(equal_sign_pos + 1, test_position - equal_sign_pos - 1);
                remaining_field_names[i] = field_name;
                remaining_field_values[i] = field_value;
                // Field names are matched case-sensitively, but the signal value is upper-cased,
                // so "buy" and "BUY" are treated alike.
                if (field_name == "N_SIGNAL")
                {
                    is_signal_in_message = true;
                    signal = field_value.ToUpper();
                }
                else if (field_name == "EXTEND")
                {
                    // EXTEND only suppresses the unknown-signal error in process_signal.
                    is_existing_extend_field = true;
                }
                last_message_start_position = test_position + 1;
            }
            if (is_signal_in_message)
            {
                // All parsed fields, N_SIGNAL included, are passed on; each handler re-parses them
                // with Remaining_Fields_Detail.
                return process_signal(signal, remaining_field_names, remaining_field_values, field_count, is_existing_extend_field);
            }
            return false;
        }
        /// <summary>
        /// Outside the running time every signal is ignored, EAON and EAOFF included, and true is
        /// returned. EAON and EAOFF work while the strategy is halted; every other signal is
        /// dropped while halted. Each composite signal runs both of its handlers in turn and
        /// returns true only when both succeed.
        /// </summary>
        private bool process_signal(string signal, string[] remaining_field_names, string[] remaining_field_values,
                                    int number_of_remaining_fields, bool is_existing_extend_field)
        {
            if (!the_running_time_manager.is_in_running_time())
            {
                return true;
            }
            if (signal == "EAON")
            {
                the_ea_halt_activate_manager.activate_ea(this,
                    ACTIVATE_EA_REASON.ACTIVATE_EA_REASON_FROM_MESSAGE_EAON);
                return true;
            }
            else if (signal == "EAOFF")
            {
                the_ea_halt_activate_manager.halt_ea(this,
                    HALT_EA_REASON.HALT_EA_REASON_FROM_MESSAGE_EAOFF, 0);
                return true;
            }
            else if (!the_ea_halt_activate_manager.is_ea_active())
            {
                the_trade_API.MY_Print(this, "Message is ignored because strategy is halted");
                return true;
            }
			
            else if (signal == "BUY" || signal == "LONG" || signal == "BULL" || signal == "BULLISH")
            {
                return signal_buy(
                    remaining_field_names, remaining_field_values, number_of_remaining_fields, global_the_settings, global_the_trade_manager);
            }
            else if (signal == "SELL" || signal == "SHORT" || signal == "BEAR" || signal == "BEARISH")
            {
                return signal_sell(
                    remaining_field_names, remaining_field_values, number_of_remaining_fields, global_the_settings, global_the_trade_manager);
            }
            else if (signal == "BUYLIMIT")
            {
                return signal_buy_limit(
                    remaining_field_names, remaining_field_values, number_of_remaining_fields, global_the_settings, global_the_trade_manager);
            }
            else if (signal == "SELLLIMIT")
            {
                return signal_sell_limit(
                    remaining_field_names, remaining_field_values, number_of_remaining_fields, global_the_settings, global_the_trade_manager);
            }
            else if (signal == "BUYSTOP")
            {
                return signal_buy_stop(
                    remaining_field_names, remaining_field_values, number_of_remaining_fields, global_the_settings, global_the_trade_manager);
            }
            else if (signal == "SELLSTOP")
            {
                return signal_sell_stop(
                    remaining_field_names, remaining_field_values, number_of_remaining_fields, global_the_settings, global_the_trade_manager);
            }
            else if (signal == "CLOSEALL")
            {
                return signal_close_all(
                    remaining_field_names, remaining_field_values, number_of_remaining_fields, global_the_settings, global_the_trade_manager);
            }
            else if (signal == "CLOSEALLEAOFF")
            {
                // The strategy is halted even when close_all failed.
                bool result = signal_close_all(
                    remaining_field_names, remaining_field_values, number_of_remaining_fields, global_the_settings, global_the_trade_manager);
                the_ea_halt_activate_manager.halt_ea(this,
                    HALT_EA_REASON.HALT_EA_REASON_FROM_MESSAGE_CLOSEALLEAOFF, 0);
                return result;
            }
            else if (signal == "CLOSE")
            {
                return signal_close(
                    remaining_field_names, remaining_field_values, number_of_remaining_fields, global_the_settings, global_the_trade_manager);
            }
            else if (signal == "CLOSEBUY")
            {
                // The entry is attempted even when the close failed; the close result only affects
                // the value returned.
                bool ret1 = signal_close(
                    remaining_field_names, remaining_field_values, number_of_remaining_fields, global_the_settings, global_the_trade_manager);
                bool ret2 = signal_buy(
                    remaining_field_names, remaining_field_values, number_of_remaining_fields, global_the_settings, global_the_trade_manager);
                if (ret1)
                {
                    return ret2;
                }
                else
                {
                    return false;
                }
            }
            else if (signal == "CLOSESELL")
            {
                bool ret1 = signal_close(
                    remaining_field_names, remaining_field_values, number_of_remaining_fields, global_the_settings, global_the_trade_manager);
                bool ret2 = signal_sell(
                    remaining_field_names, remaining_field_values, number_of_remaining_fields, global_the_settings, global_the_trade_manager);
                if (ret1)
                {
                    return ret2;
                }
                else
                {
                    return false;
                }
            }
            else if (signal == "CANCELLONG")
            {
                return signal_cancel_long(
                    remaining_field_names, remaining_field_values, number_of_remaining_fields, global_the_settings, global_the_trade_manager);
            }
            else if (signal == "CANCELSHORT")
            {
                return signal_cancel_short(
                    remaining_field_names, remaining_field_values, number_of_remaining_fields, global_the_settings, global_the_trade_manager);
            }
            else if (signal == "CANCELLONGBUYSTOP")
            {
                // Pending long orders are cancelled first and then the new stop entry is placed,
                // so the replacement is not removed by its own cancel pass.
                bool ret1 = signal_cancel_long(
                    remaining_field_names, remaining_field_values, number_of_remaining_fields, global_the_settings, global_the_trade_manager);
                bool ret2 = signal_buy_stop(
                    remaining_field_names, remaining_field_values, number_of_remaining_fields, global_the_settings, global_the_trade_manager);
                if (ret1)
                {
                    return ret2;
                }
                else
                {
                    return false;
                }
            }
            else if (signal == "CANCELLONGBUYLIMIT")
            {
                bool ret1 = signal_cancel_long(
                    remaining_field_names, remaining_field_values, number_of_remaining_fields, global_the_settings, global_the_trade_manager);
                bool ret2 = signal_buy_limit(
                    remaining_field_names, remaining_field_values, number_of_remaining_fields, global_the_settings, global_the_trade_manager);
                if (ret1)
                {
                    return ret2;
                }
                else
                {
                    return false;
                }
            }
            else if (signal == "CANCELSHORTSELLSTOP")
            {
                bool ret1 = signal_cancel_short(
                    remaining_field_names, remaining_field_values, number_of_remaining_fields, global_the_settings, global_the_trade_manager);
                bool ret2 = signal_sell_stop(
                    remaining_field_names, remaining_field_values, number_of_remaining_fields, global_the_settings, global_the_trade_manager);
                if (ret1)
                {
                    return ret2;
                }
                else
                {
                    return false;
                }
            }
            else if (signal == "CANCELSHORTSELLLIMIT")
            {
                bool ret1 = signal_cancel_short(
                    remaining_field_names, remaining_field_values, number_of_remaining_fields, global_the_settings, global_the_trade_manager);
                bool ret2 = signal_sell_limit(
                    remaining_field_names, remaining_field_values, number_of_remaining_fields, global_the_settings, global_the_trade_manager);
                if (ret1)
                {
                    return ret2;
                }
                else
                {
                    return false;
                }
            }
            // An unknown signal is reported unless the message has an EXTEND field; either way it
            // counts as handled.
            if (!is_existing_extend_field)
            {
                the_trade_API.MY_Show_Error(this, "Error: Unknown signal " + signal);
            }
            return true;
        }

        /// <summary>
        /// Places a buy limit priced from the current ask: pips below it, a percentage below it, or
        /// an exact price. For example, an ask of 100.50, 4 pips and a tick of 0.25 give 99.50, and
        /// 1 percent gives 99.495. Unlike the market entries there is no CanMakeMarketTrade check;
        /// any exception is logged and turns into false.
        /// </summary>
        private bool signal_buy_limit(string[] remaining_field_names, string[] remaining_field_values,
            int number_of_remaining_fields, Settings the_settings, TradeManager the_trade_manager)
        {
            try
            {
                Remaining_Fields_Detail remaining_field_detail = new Remaining_Fields_Detail();
                remaining_field_detail.parse_remaining_fields(remaining_field_names, remaining_field_values,
                   number_of_remaining_fields, the_settings, this);

                // n_symbol, n_qty and a known series index are required before any price is
                // computed.
                if (!remaining_field_detail.is_exist_n_symbol)
                {
                    the_trade_API.MY_Show_Error(this, "No n_symbol in Ninja message!");
                    return false;
                }
                string n_symbol = remaining_field_detail.n_symbol;

                if (!remaining_field_detail.is_exist_n_qty)
                {
                    the_trade_API.MY_Show_Error(this, "No n_qty in Ninja message!");
                    return false;
                }

                int symbol_barindex = 0;
                if (!symbol_barindex_map.TryGetValue(n_symbol, out symbol_barindex))
                {
					the_trade_API.MY_Show_Error(this, "The symbol " + n_symbol + " is not in symbols.txt.");
                    return false;
                }
				

				double n_price_limit = 0;
                if (remaining_field_detail.is_exist_n_price_pips)
                {
                    n_price_limit = GetCurrentAsk(symbol_barindex) - remaining_field_detail.n_price_pips * BarsArray[symbol_barindex].Instrument.MasterInstrument.TickSize;
                }
                else if (remaining_field_detail.is_exist_n_price_pct)
                {
                    n_price_limit = GetCurrentAsk(symbol_barindex) * (1.0 - remaining_field_detail.n_price_pct / 100.0);
                }
                else if (remaining_field_detail.is_exist_n_price_exact)
                {
                    n_price_limit = remaining_field_detail.n_price_exact;
                }
                else
                {
                    the_trade_API.MY_Show_Error(this, "No n_price parameter in Ninja message!");
                    return false;
                }

                // Each order gets a new name; the stop-loss and take-profit specs and the OCO id
                // are all keyed by it.
                signal_name_count = signal_name_count + 1;
                string signal_name = signal_name_count.ToString() + DateTime.Now.Ticks.ToString();
                // The specs are stored before the order is submitted, so even an immediate fill
                // finds them in OnOrderUpdate.
                SetMarketOrderSLTP(signal_name, symbol_barindex, remaining_field_detail, OrderAction.Buy);
                
                // An empty OCO id means the entry is not linked to any other order.
                SubmitOrderUnmanaged(symbol_barindex, OrderAction.Buy, OrderType.Limit, remaining_field_detail.n_qty, n_price_limit, 0, "", signal_name);
            }
            catch (System.Exception e4)
            {
                NinjaScript.Log("buy limit e.Message = " + e4.Message, LogLevel.Information);
                NinjaScript.Log("buy limit e.StackTrace = " + e4.StackTrace, LogLevel.Information);
                return false;
            }
            return true;
        }
        /// <summary>
        /// Places a market buy after the TradeManager check, which can refuse the trade. This
        /// handler has no try block, so an exception from parsing or submission reaches
        /// message_procedure's general catch, which ends main_loop.
        /// </summary>
        private bool signal_buy(string[] remaining_field_names, string[] remaining_field_values, 
            int number_of_remaining_fields, Settings the_settings, TradeManager the_trade_manager)
        {
            Remaining_Fields_Detail remaining_field_detail = new Remaining_Fields_Detail();
            remaining_field_detail.parse_remaining_fields(remaining_field_names, remaining_field_values,
               number_of_remaining_fields, the_settings, this);

            if (!remaining_field_detail.is_exist_n_symbol)
            {
                the_trade_API.MY_Show_Error(this, "No n_symbol in Ninja message!");
                return false;
            }
            string n_symbol = remaining_field_detail.n_symbol;

            if (!remaining_field_detail.is_exist_n_qty)
            {
                the_trade_API.MY_Show_Error(this, "No n_qty in Ninja message!");
                return false;
            }

            int symbol_barindex = 0;
            if (!symbol_barindex_map.TryGetValue(n_symbol, out symbol_barindex))
            {
                the_trade_API.MY_Show_Error(this, "The symbol " + n_symbol + " is not in symbols.txt.");
                return false;
            }
            
            // A refusal returns false before any name or spec is created, so nothing is left
            // behind in the maps.
            if (!the_trade_manager.CanMakeMarketTrade(n_symbol, TRADE_MANAGER_TRADE_DIRECTION.TRADE_MANAGER_TRADE_DIRECTION_BUY,
                the_settings, remaining_field_detail, this))
            {
                return false;
            }
            signal_name_count = signal_name_count + 1;
            string signal_name = signal_name_count.ToString() + DateTime.Now.Ticks.ToString();
            SetMarketOrderSLTP(signal_name, symbol_barindex, remaining_field_detail, OrderAction.Buy);
            
            SubmitOrderUnmanaged(symbol_barindex, OrderAction.Buy, OrderType.Market, remaining_field_detail.n_qty, 0, 0, "", signal_name);
			
            return true;
        }
		
        /// <summary>
        /// Places a buy stop priced from the current ask: pips above it, a percentage above it, or
        /// an exact price. For example, an ask of 100.50, 4 pips and a tick of 0.25 give 101.50,
        /// and 1 percent gives 101.505.
        /// </summary>
        private bool signal_buy_stop(string[] remaining_field_names, string[] remaining_field_values,
            int number_of_remaining_fields, Settings the_settings, TradeManager the_trade_manager)
        {
            try
            {
                Remaining_Fields_Detail remaining_field_detail = new Remaining_Fields_Detail();
                remaining_field_detail.parse_remaining_fields(remaining_field_names, remaining_field_values,
                   number_of_remaining_fields, the_settings, this);

                if (!remaining_field_detail.is_exist_n_symbol)
                {
                    the_trade_API.MY_Show_Error(this, "No n_symbol in Ninja message!");
                    return false;
                }
                string n_symbol = remaining_field_detail.n_symbol;

                if (!remaining_field_detail.is_exist_n_qty)
                {
                    the_trade_API.MY_Show_Error(this, "No n_qty in Ninja message!");
                    return false;
                }

                int symbol_barindex = 0;
                if (!symbol_barindex_map.TryGetValue(n_symbol, out symbol_barindex))
                {
					the_trade_API.MY_Show_Error(this, "The symbol " + n_symbol + " is not in symbols.txt.");
                    return false;
                }
				

				double n_price_stop = 0;
                if (remaining_field_detail.is_exist_n_price_pips)
                {
                    n_price_stop = GetCurrentAsk(symbol_barindex) + remaining_field_detail.n_price_pips * BarsArray[symbol_barindex].Instrument.MasterInstrument.TickSize;
                }
                else if (remaining_field_detail.is_exist_n_price_pct)
                {
                    n_price_stop = GetCurrentAsk(symbol_barindex) * (1.0 + remaining_field_detail.n_price_pct / 100.0);
                }
                else if (remaining_field_detail.is_exist_n_price_exact)
                {
                    n_price_stop = remaining_field_detail.n_price_exact;
                }
                else
                {
                    the_trade_API.MY_Show_Error(this, "No n_price parameter in Ninja message!");
                    return false;
                }

                signal_name_count = signal_name_count + 1;
                string signal_name = signal_name_count.ToString() + DateTime.Now.Ticks.ToString();
                SetMarketOrderSLTP(signal_name, symbol_barindex, remaining_field_detail, OrderAction.Buy);
                
                SubmitOrderUnmanaged(symbol_barindex, OrderAction.Buy, OrderType.StopMarket, remaining_field_detail.n_qty, 0, n_price_stop, "", signal_name);
            }
            catch (System.Exception e4)
            {
                NinjaScript.Log("buy stop e.Message = " + e4.Message, LogLevel.Information);
                NinjaScript.Log("buy stop e.StackTrace = " + e4.StackTrace, LogLevel.Information);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Cancels live buy-side limit and stop orders on n_symbol and drops their pending exit
        /// specs, so an entry that fills during the cancel gets no exits. Orders whose names start
        /// with "TP" or "SL" are kept, because those are the protective exits of short positions.
        /// It returns false only if the loop itself throws.
        /// </summary>
        private bool signal_cancel_long(string[] remaining_field_names, string[] remaining_field_values,
            int number_of_remaining_fields, Settings the_settings, TradeManager the_trade_manager)
        {
            Remaining_Fields_Detail remaining_field_detail = new Remaining_Fields_Detail();
            remaining_field_detail.parse_remaining_fields(remaining_field_names, remaining_field_values,
               number_of_remaining_fields, the_settings, this);

            if (!remaining_field_detail.is_exist_n_symbol)
            {
                the_trade_API.MY_Show_Error(this, "No n_symbol in Ninja message!");
                return false;
            }
            string n_symbol = remaining_field_detail.n_symbol;

            try
            {
                foreach (var ord in Account.Orders)
                {
                    // These states count as still pending; filled, cancelled and rejected orders
                    // are left alone.
                    if (ord.OrderState == OrderState.Working ||
                         ord.OrderState == OrderState.Accepted ||
                         ord.OrderState == OrderState.Initialized ||
                         ord.OrderState == OrderState.PendingReplace ||
                         ord.OrderState == OrderState.PendingSubmit ||
                         ord.OrderState == OrderState.PendingUpdate ||
                         ord.OrderState == OrderState.Submitted ||
                         ord.OrderState == OrderState.TriggerPending ||
                         ord.OrderState == OrderState.TriggerPendingReplace ||
                         ord.OrderState == OrderState.TriggerPendingSubmit)
                    {
                        if (ord.Instrument.FullName == n_symbol)
                        {
                            if ((ord.OrderType == OrderType.Limit ||
                                  ord.OrderType == OrderType.StopMarket) &&
                                ord.OrderAction == OrderAction.Buy)
                            {
                                // Both characters are indexed directly, so the order name must
                                // have at least two characters.
                                if (!(ord.Name[0] == 'T' && ord.Name[1] == 'P') && !(ord.Name[0] == 'S' && ord.Name[1] == 'L'))
                                {
                                    try
                                    {
                                        // Each cancel has its own try block, so one failure does
                                        // not stop the remaining cancels.
                                        CancelOrder(ord);
                                        NinjaScript.Log("CancelOrder " + ord.Name, LogLevel.Information);
                                        signal_name_to_sl_map.TryRemove(ord.Name, out _);
                                        signal_name_to_tp_map.TryRemove(ord.Name, out _);
                                    }
                                    catch (System.Exception e4)
                                    {
                                        NinjaScript.Log("CancelOrder e.Message = " + e4.Message, LogLevel.Information);
                                        NinjaScript.Log("CancelOrder e.StackTrace = " + e4.StackTrace, LogLevel.Information);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (System.Exception e4)
            {
                NinjaScript.Log("cancel long e.Message = " + e4.Message, LogLevel.Information);
                NinjaScript.Log("cancel long e.StackTrace = " + e4.StackTrace, LogLevel.Information);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Mirror of signal_cancel_long for sell-side limit and stop orders, keeping the "TP" and
        /// "SL" exits that protect long positions.
        /// </summary>
        private bool signal_cancel_short(string[] remaining_field_names, string[] remaining_field_values,
           int number_of_remaining_fields, Settings the_settings, TradeManager the_trade_manager)
        {
            Remaining_Fields_Detail remaining_field_detail = new Remaining_Fields_Detail();
            remaining_field_detail.parse_remaining_fields(remaining_field_names, remaining_field_values,
               number_of_remaining_fields, the_settings, this);

            if (!remaining_field_detail.is_exist_n_symbol)
            {
                the_trade_API.MY_Show_Error(this, "No n_symbol in Ninja message!");
                return false;
            }
            string n_symbol = remaining_field_detail.n_symbol;

            try
            {
                foreach (var ord in Account.Orders)
                {
                    if (ord.OrderState == OrderState.Working ||
                          ord.OrderState == OrderState.Accepted ||
                          ord.OrderState == OrderState.Initialized ||
                          ord.OrderState == OrderState.PendingReplace ||
                          ord.OrderState == OrderState.PendingSubmit ||
                          ord.OrderState == OrderState.PendingUpdate ||
                          ord.OrderState == OrderState.Submitted ||
                          ord.OrderState == OrderState.TriggerPending ||
                          ord.OrderState == OrderState.TriggerPendingReplace ||
                          ord.OrderState == OrderState.TriggerPendingSubmit)
                    {
                        if (ord.Instrument.FullName == n_symbol)
                        {
                            if ((ord.OrderType == OrderType.Limit ||
                                  ord.OrderType == OrderType.StopMarket) &&
                                ord.OrderAction == OrderAction.Sell)
                            {
                                if (!(ord.Name[0] == 'T' && ord.Name[1] == 'P') && !(ord.Name[0] == 'S' && ord.Name[1] == 'L'))
                                {
                                    try
                                    {
                                        CancelOrder(ord);
                                        NinjaScript.Log("CancelOrder " + ord.Name, LogLevel.Information);
                                        signal_name_to_sl_map.TryRemove(ord.Name, out _);
                                        signal_name_to_tp_map.TryRemove(ord.Name, out _);
                                    }
                                    catch (System.Exception e4)
                                    {
                                        NinjaScript.Log("CancelOrder e.Message = " + e4.Message, LogLevel.Information);
                                        NinjaScript.Log("CancelOrder e.StackTrace = " + e4.StackTrace, LogLevel.Information);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (System.Exception e4)
            {
                NinjaScript.Log("cancel short e.Message = " + e4.Message, LogLevel.Information);
                NinjaScript.Log("cancel short e.StackTrace = " + e4.StackTrace, LogLevel.Information);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Accepts CLOSEALL only when n_symbol equals the primary series instrument. close_all then
        /// acts on every instrument, not just that one.
        /// </summary>
        private bool signal_close_all(string[] remaining_field_names, string[] remaining_field_values,
            int number_of_remaining_fields, Settings the_settings, TradeManager the_trade_manager)
        {
            Remaining_Fields_Detail remaining_field_detail = new Remaining_Fields_Detail();
            remaining_field_detail.parse_remaining_fields(remaining_field_names, remaining_field_values,
               number_of_remaining_fields, the_settings, this);

            if (!remaining_field_detail.is_exist_n_symbol)
            {
                the_trade_API.MY_Show_Error(this, "No n_symbol in Ninja message!");
                return false;
            }
            string n_symbol = remaining_field_detail.n_symbol;
			
            if (n_symbol != BarsArray[0].Instrument.FullName)
            {
                the_trade_API.MY_Print(this, "n_symbol is not the chart symbol!");
                return false;
            }
            return close_all();
        }

        /// <summary>
        /// Cancels every live order in Account.Orders with no instrument filter, then flattens each
        /// long or short position whose instrument is mapped by sending an opposite market order
        /// for the full quantity. All close orders share one "CLSALL" name. Both spec maps are then
        /// cleared.
        /// </summary>
        public bool close_all()
        {
            try
            {
                foreach (var ord in Account.Orders)
                {
                    if (ord.OrderState == OrderState.Working ||
                         ord.OrderState == OrderState.Accepted ||
                         ord.OrderState == OrderState.Initialized ||
                         ord.OrderState == OrderState.PendingReplace ||
                         ord.OrderState == OrderState.PendingSubmit ||
                         ord.OrderState == OrderState.PendingUpdate ||
                         ord.OrderState == OrderState.Submitted ||
                         ord.OrderState == OrderState.TriggerPending ||
                         ord.OrderState == OrderState.TriggerPendingReplace ||
                         ord.OrderState == OrderState.TriggerPendingSubmit)
                    {
                        {
                            try
                            {
                                CancelOrder(ord);
                                NinjaScript.Log("CancelOrder " + ord.Name, LogLevel.Information);
                            }
                            catch (System.Exception e4)
                            {
                                NinjaScript.Log("CancelOrder e.Message = " + e4.Message, LogLevel.Information);
                                NinjaScript.Log("CancelOrder e.StackTrace = " + e4.StackTrace, LogLevel.Information);
                            }
                            
                        }
                    }
                }
				
                signal_name_count = signal_name_count + 1;
                // The "CLSALL" prefix keeps these names out of the maps and away from the "TP" and
                // "SL" tests.
                string signal_name = "CLSALL" + signal_name_count.ToString() + DateTime.Now.Ticks.ToString();
                foreach (var position in Account.Positions)
                {
                    if (position.MarketPosition == MarketPosition.Long)
                    {
						int symbol_barindex = 0;
                        // Positions on instruments that were not added as series cannot be routed
                        // and are skipped silently.
                        if (symbol_barindex_map.TryGetValue(position.Instrument.FullName, out symbol_barindex))
						{
							try
							{
								SubmitOrderUnmanaged(symbol_barindex, OrderAction.Sell, OrderType.Market, position.Quantity, 0, 0, "", signal_name);
							}
							catch (System.Exception e4)
							{
								NinjaScript.Log("close long e.Message = " + e4.Message, LogLevel.Information);
								NinjaScript.Log("close long e.StackTrace = " + e4.StackTrace, LogLevel.Information);
							}
						}
                    }
                    else if (position.MarketPosition == MarketPosition.Short)
                    {
						int symbol_barindex = 0;
                        if (symbol_barindex_map.TryGetValue(position.Instrument.FullName, out symbol_barindex))
						{
							try
							{
                                SubmitOrderUnmanaged(symbol_barindex, OrderAction.Buy, OrderType.Market, position.Quantity, 0, 0, "", signal_name);
                            }
							catch (System.Exception e4)
							{
								NinjaScript.Log("close short e.Message = " + e4.Message, LogLevel.Information);
								NinjaScript.Log("close short e.StackTrace = " + e4.StackTrace, LogLevel.Information);
							}
						}
                    }
                }
				// Clearing the maps means an entry that still fills after its cancel request does
				// not get exit orders.
				signal_name_to_tp_map.Clear();
				signal_name_to_sl_map.Clear();
            }
            catch (System.Exception e4)
            {
                NinjaScript.Log("close all e.Message = " + e4.Message, LogLevel.Information);
                NinjaScript.Log("close all e.StackTrace = " + e4.StackTrace, LogLevel.Information);
                return false;
            }
            return true;
        }

		
        /// <summary>
        /// Flattens the long or short position on n_symbol with an opposite market order, then
        /// cancels the live "TP…" and "SL…" exit orders on that instrument. Pending entry orders
        /// and their stored specs are left untouched. The close is submitted before the exits are
        /// cancelled.
        /// </summary>
        private bool signal_close(string[] remaining_field_names, string[] remaining_field_values,
            int number_of_remaining_fields, Settings the_settings, TradeManager the_trade_manager)
        {
            Remaining_Fields_Detail remaining_field_detail = new Remaining_Fields_Detail();
            remaining_field_detail.parse_remaining_fields(remaining_field_names, remaining_field_values,
               number_of_remaining_fields, the_settings, this);

            if (!remaining_field_detail.is_exist_n_symbol)
            {
                the_trade_API.MY_Show_Error(this, "No n_symbol in Ninja message!");
                return false;
            }
            string n_symbol = remaining_field_detail.n_symbol;
			
			
            try
            {
                signal_name_count = signal_name_count + 1;
                // The "CLS" prefix keeps this name out of the maps, so its fill creates no exits.
                string signal_name = "CLS" + signal_name_count.ToString() + DateTime.Now.Ticks.ToString();
                foreach (var position in Account.Positions)
                {
                    if (position.MarketPosition == MarketPosition.Long && position.Instrument.FullName == n_symbol)
                    {
						int symbol_barindex = 0;
                        if (symbol_barindex_map.TryGetValue(position.Instrument.FullName, out symbol_barindex))
						{
							try
							{
								SubmitOrderUnmanaged(symbol_barindex, OrderAction.Sell, OrderType.Market, position.Quantity, 0, 0, "", signal_name);
							}
							catch (System.Exception e4)
							{
								NinjaScript.Log("close long e.Message = " + e4.Message, LogLevel.Information);
								NinjaScript.Log("close long e.StackTrace = " + e4.StackTrace, LogLevel.Information);
							}
						}
                    }
                    else if (position.MarketPosition == MarketPosition.Short && position.Instrument.FullName == n_symbol)
                    {
						int symbol_barindex = 0;
                        if (symbol_barindex_map.TryGetValue(position.Instrument.FullName, out symbol_barindex))
						{
							try
							{
								SubmitOrderUnmanaged(symbol_barindex, OrderAction.Buy, OrderType.Market, position.Quantity, 0, 0, "", signal_name);
							}
							catch (System.Exception e4)
							{
								NinjaScript.Log("close short  e.Message = " + e4.Message, LogLevel.Information);
								NinjaScript.Log("close short  e.StackTrace = " + e4.StackTrace, LogLevel.Information);
							}
						}
                    }
                }
                foreach (var ord in Account.Orders)
                {
                    if (ord.OrderState == OrderState.Working ||
                         ord.OrderState == OrderState.Accepted ||
                         ord.OrderState == OrderState.Initialized ||
                         ord.OrderState == OrderState.PendingReplace ||
                         ord.OrderState == OrderState.PendingSubmit ||
                         ord.OrderState == OrderState.PendingUpdate ||
                         ord.OrderState == OrderState.Submitted ||
                         ord.OrderState == OrderState.TriggerPending ||
                         ord.OrderState == OrderState.TriggerPendingReplace ||
                         ord.OrderState == OrderState.TriggerPendingSubmit)
                    {
                        if (ord.Instrument.FullName == n_symbol)
                        {
                            // && binds tighter than ||, so the test means "name starts with TP, or
                            // name starts with SL".
                            if (ord.Name[0] == 'T' && ord.Name[1] == 'P' || ord.Name[0] == 'S' && ord.Name[1] == 'L')
                            {
                                try
                                {
                                    CancelOrder(ord);
                                    NinjaScript.Log("CancelOrder " + ord.Name, LogLevel.Information);
                                }
                                catch (System.Exception e4)
                                {
                                    NinjaScript.Log("CancelOrder e.Message = " + e4.Message, LogLevel.Information);
                                    NinjaScript.Log("CancelOrder e.StackTrace = " + e4.StackTrace, LogLevel.Information);
                                }
                            }
                        }
                    }
                }
            }
            catch (System.Exception e4)
            {
                NinjaScript.Log("close e.Message = " + e4.Message, LogLevel.Information);
                NinjaScript.Log("close e.StackTrace = " + e4.StackTrace, LogLevel.Information);
                return false;
            }
            return true;
        }
		
        /// <summary>
        /// Places a sell limit priced from the current bid: pips above it, a percentage above it,
        /// or an exact price. For example, a bid of 100.00, 4 pips and a tick of 0.25 give 101.00,
        /// and 1 percent gives 101.00. There is no CanMakeMarketTrade check here.
        /// </summary>
        private bool signal_sell_limit(string[] remaining_field_names, string[] remaining_field_values, 
            int number_of_remaining_fields, Settings the_settings, TradeManager the_trade_manager)
        {
            try
            {
                Remaining_Fields_Detail remaining_field_detail = new Remaining_Fields_Detail();
                remaining_field_detail.parse_remaining_fields(remaining_field_names, remaining_field_values,
                   number_of_remaining_fields, the_settings, this);

                if (!remaining_field_detail.is_exist_n_symbol)
                {
                    the_trade_API.MY_Show_Error(this, "No n_symbol in Ninja message!");
                    return false;
                }
                string n_symbol = remaining_field_detail.n_symbol;

                if (!remaining_field_detail.is_exist_n_qty)
                {
                    the_trade_API.MY_Show_Error(this, "No n_qty in Ninja message!");
                    return false;
                }

                int symbol_barindex = 0;
                if (!symbol_barindex_map.TryGetValue(n_symbol, out symbol_barindex))
                {
                    the_trade_API.MY_Show_Error(this, "The symbol " + n_symbol + " is not in symbols.txt.");
                    return false;
                }
				

				double n_price_limit = 0;
                if (remaining_field_detail.is_exist_n_price_pips)
                {
                    n_price_limit = GetCurrentBid(symbol_barindex) + remaining_field_detail.n_price_pips * BarsArray[symbol_barindex].Instrument.MasterInstrument.TickSize;
                }
                else if (remaining_field_detail.is_exist_n_price_pct)
                {
                    n_price_limit = GetCurrentBid(symbol_barindex) * (1.0 + remaining_field_detail.n_price_pct / 100.0);
                }
                else if (remaining_field_detail.is_exist_n_price_exact)
                {
                    n_price_limit = remaining_field_detail.n_price_exact;
                }
                else
                {
                    the_trade_API.MY_Show_Error(this, "No n_price parameter in Ninja message!");
                    return false;
                }

                signal_name_count = signal_name_count + 1;
                string signal_name = signal_name_count.ToString() + DateTime.Now.Ticks.ToString();
                // The Sell action makes OnOrderUpdate put the take-profit below the fill and the
                // stop above it.
                SetMarketOrderSLTP(signal_name, symbol_barindex, remaining_field_detail, OrderAction.Sell);
                
                SubmitOrderUnmanaged(symbol_barindex, OrderAction.Sell, OrderType.Limit, remaining_field_detail.n_qty, n_price_limit, 0, "", signal_name);
            }
            catch (System.Exception e4)
            {
                NinjaScript.Log("sell limit Message = " + e4.Message, LogLevel.Information);
                NinjaScript.Log("sell limit StackTrace = " + e4.StackTrace, LogLevel.Information);
                return false;
            }
            return true;
        }
		
        /// <summary>
        /// Places a market sell after the TradeManager check for the sell direction. Like
        /// signal_buy, it has no try block, so exceptions reach message_procedure's general catch.
        /// </summary>
        private bool signal_sell(string[] remaining_field_names, string[] remaining_field_values,
            int number_of_remaining_fields, Settings the_settings, TradeManager the_trade_manager)
        {
            Remaining_Fields_Detail remaining_field_detail = new Remaining_Fields_Detail();
            remaining_field_detail.parse_remaining_fields(remaining_field_names, remaining_field_values,
               number_of_remaining_fields, the_settings, this);

            if (!remaining_field_detail.is_exist_n_symbol)
            {
                the_trade_API.MY_Show_Error(this, "No n_symbol in Ninja message!");
                return false;
            }
            string n_symbol = remaining_field_detail.n_symbol;

            if (!remaining_field_detail.is_exist_n_qty)
            {
                the_trade_API.MY_Show_Error(this, "No n_qty in Ninja message!");
                return false;
            }

            int symbol_barindex = 0;
            if (!symbol_barindex_map.TryGetValue(n_symbol, out symbol_barindex))
            {
                the_trade_API.MY_Show_Error(this, "The symbol " + n_symbol + " is not in symbols.txt.");
                return false;
            }
			
            if (!the_trade_manager.CanMakeMarketTrade(n_symbol, TRADE_MANAGER_TRADE_DIRECTION.TRADE_MANAGER_TRADE_DIRECTION_SELL,
                the_settings, remaining_field_detail, this))
            {
                return false;
            }
            signal_name_count = signal_name_count + 1;
            string signal_name = signal_name_count.ToString() + DateTime.Now.Ticks.ToString();
            SetMarketOrderSLTP(signal_name, symbol_barindex, remaining_field_detail, OrderAction.Sell);
            
            SubmitOrderUnmanaged(symbol_barindex, OrderAction.Sell, OrderType.Market, remaining_field_detail.n_qty, 0, 0, "", signal_name);

            return true;
        }
		
        /// <summary>
        /// Places a sell stop priced from the current bid: pips below it, a percentage below it, or
        /// an exact price. For example, a bid of 100.00, 4 pips and a tick of 0.25 give 99.00, and
        /// 1 percent gives 99.00.
        /// </summary>
        private bool signal_sell_stop(string[] remaining_field_names, string[] remaining_field_values, 
            int number_of_remaining_fields, Settings the_settings, TradeManager the_trade_manager)
        {
            try
            {
                Remaining_Fields_Detail remaining_field_detail = new Remaining_Fields_Detail();
                remaining_field_detail.parse_remaining_fields(remaining_field_names, remaining_field_values,
                   number_of_remaining_fields, the_settings, this);

                if (!remaining_field_detail.is_exist_n_symbol)
                {
                    the_trade_API.MY_Show_Error(this, "No n_symbol in Ninja message!");
                    return false;
                }
                string n_symbol = remaining_field_detail.n_symbol;

                if (!remaining_field_detail.is_exist_n_qty)
                {
                    the_trade_API.MY_Show_Error(this, "No n_qty in Ninja message!");
                    return false;
                }

                int symbol_barindex = 0;
                if (!symbol_barindex_map.TryGetValue(n_symbol, out symbol_barindex))
                {
                    the_trade_API.MY_Show_Error(this, "The symbol " + n_symbol + " is not in symbols.txt.");
                    return false;
                }
				

				double n_price_stop = 0;
                if (remaining_field_detail.is_exist_n_price_pips)
                {
                    n_price_stop = GetCurrentBid(symbol_barindex) - remaining_field_detail.n_price_pips * BarsArray[symbol_barindex].Instrument.MasterInstrument.TickSize;
                }
                else if (remaining_field_detail.is_exist_n_price_pct)
                {
                    n_price_stop = GetCurrentBid(symbol_barindex) * (1.0 - remaining_field_detail.n_price_pct / 100.0);
                }
                else if (remaining_field_detail.is_exist_n_price_exact)
                {
                    n_price_stop = remaining_field_detail.n_price_exact;
                }
                else
                {
                    the_trade_API.MY_Show_Error(this, "No n_price parameter in Ninja message!");
                    return false;
                }

                signal_name_count = signal_name_count + 1;
                string signal_name = signal_name_count.ToString() + DateTime.Now.Ticks.ToString();
                SetMarketOrderSLTP(signal_name, symbol_barindex, remaining_field_detail, OrderAction.Sell);
                
                // The stop price goes into the sixth argument and the limit price is 0, as for
                // every StopMarket order in this class.
                SubmitOrderUnmanaged(symbol_barindex, OrderAction.Sell, OrderType.StopMarket, remaining_field_detail.n_qty, 0, n_price_stop, "", signal_name);
            }
            catch (System.Exception e4)
            {
                NinjaScript.Log("sell stop e.Message = " + e4.Message, LogLevel.Information);
                NinjaScript.Log("sell stop e.StackTrace = " + e4.StackTrace, LogLevel.Information);
                return false;
            }
            return true;
        }
    }
}
