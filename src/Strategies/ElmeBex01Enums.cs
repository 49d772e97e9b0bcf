/*
 * Declares the option lists that the strategy's settings and incoming messages choose from. They
 * cover where the risk, stop loss and take profit values come from and what units they use, and
 * what to do when daily or cumulative profit or loss targets are reached. They also cover the
 * pyramiding and account-filter rules, why the EA is halted or activated again, trade direction,
 * and the byte codes for TCP messages. Each Description attribute holds the label text for its
 * member.
 */
#region Using declarations
using System.ComponentModel.DataAnnotations;
using System.ComponentModel;
using System.Linq;
using System.Timers;
using System.Xml.Serialization;

using NinjaTrader.NinjaScript.DrawingTools;

#endregion

// This namespace holds Strategies in this folder and is required. Do not change it. 
namespace NinjaTrader.NinjaScript.Strategies
{
	/// <summary>
	/// Members without an explicit value are numbered 0, 1, 2 and so on in the order they are
	/// declared, here and in the enums below, so inserting or reordering members changes the values
	/// of the existing ones.
	/// </summary>
	public enum RISK_SOURCE
	{
		[Description("Set risk by message")]
		RISK_SOURCE_FROM_MESSAGE,
		[Description("Set risk by EA, from the input below")]
		RISK_SOURCE_FROM_EA
	}
	
	public enum RISK_TYPE 
	{ 
        [Description("Lots")]
		RISK_LOTS, 
		[Description("Currency Amount")]
		RISK_CURRENCY_AMOUNT, 
		[Description("Percentage of Balance, Loss")]
		RISK_PERCENTAGE_BALANCE_LOSS, 
		[Description("Percentage of Balance, Margin")]
		RISK_PERCENTAGE_BALANCE_MARGIN,
	};
	
	public enum CLOSE_ON_REVERSE_TYPE 
	{ 
		[Description("On -- Hedging")]
		CLOSE_ON_REVERSE_HEDGING, 
		[Description("On -- Netting")]
		CLOSE_ON_REVERSE_NETTING, 
		[Description("Off -- No Close on reverse")]
		CLOSE_ON_REVERSE_OFF,
	}; 
	
	public enum CHECK_DAILY_PROFIT_LOSS_ON_START
	{
		[Description("Off")]
		CHECK_DAILY_PROFIT_LOSS_ON_START_OFF,
		[Description("On")]
		CHECK_DAILY_PROFIT_LOSS_ON_START_ON,
	}
	
	/// <summary>
	/// The profit and loss enums mirror each other, with the same two measures (percentage or
	/// currency) in the same order.
	/// </summary>
	public enum DAILY_PROFIT_TYPE
	{
        [Description("Percentage")]
        DAILY_PROFIT_TYPE_PERCENTAGE,
        [Description("Currency")]
        DAILY_PROFIT_TYPE_CURRENCY
    }

    /// <summary>
    /// Each action either halts, closes everything, or does both; DAILY_LOSS_TARGET_ACTION offers
    /// the same three choices in the same order.
    /// </summary>
    public enum DAILY_PROFIT_TARGET_ACTION
    {
        [Description("Halt EA")]
        DAILY_PROFIT_TARGET_ACTION_HALT_EA,
        [Description("Close All Positons")]
        DAILY_PROFIT_TARGET_ACTION_CLOSE_ALL,
        [Description("Close All Positions and Halt EA")]
        DAILY_PROFIT_TARGET_ACTION_CLOSE_ALL_AND_HALT_EA
    }

	public enum DAILY_LOSS_TYPE
    {
        [Description("Percentage")]
        DAILY_LOSS_TYPE_PERCENTAGE,
        [Description("Currency")]
        DAILY_LOSS_TYPE_CURRENCY
    }

    public enum DAILY_LOSS_TARGET_ACTION
    {
        [Description("Halt EA")]
        DAILY_LOSS_TARGET_ACTION_HALT_EA,
        [Description("Close All Positons")]
        DAILY_LOSS_TARGET_ACTION_CLOSE_ALL,
        [Description("Close All Positions and Halt EA")]
        DAILY_LOSS_TARGET_ACTION_CLOSE_ALL_AND_HALT_EA
    }

	public enum CUMULATIVE_PROFIT_TYPE
    {
        [Description("Percentage")]
        CUMULATIVE_PROFIT_TYPE_PERCENTAGE,
        [Description("Currency")]
        CUMULATIVE_PROFIT_TYPE_CURRENCY
    }
	
	/// <summary>
	/// Compared with the daily actions, the cumulative ones add a choice of how long the halt
	/// lasts: for the day, until a specified time, or persistently.
	/// </summary>
	public enum CUMULATIVE_PROFIT_TARGET_ACTION
    {
        [Description("Halt EA (Day)")]
        CUMULATIVE_PROFIT_TARGET_ACTION_HALT_EA_DAY,
        [Description("Halt EA (Specify Time)")]
        CUMULATIVE_PROFIT_TARGET_ACTION_HALT_EA_SPECIFY_TIME,
        [Description("Halt EA (Persistent)")]
        CUMULATIVE_PROFIT_TARGET_ACTION_HALT_EA_FOREVER,
        [Description("Close All Positons")]
        CUMULATIVE_PROFIT_TARGET_ACTION_CLOSE_ALL,
        [Description("Close All Positons and Halt EA (Day)")]
        CUMULATIVE_PROFIT_TARGET_ACTION_CLOSE_ALL_AND_HALT_EA_DAY,
        [Description("Close All Positons and Halt EA (Specify Time)")]
        CUMULATIVE_PROFIT_TARGET_ACTION_CLOSE_ALLANDHALTEASPECIFYTIME,
        [Description("Close All Positons and Halt EA (Persistent)")]
        CUMULATIVE_PROFIT_TARGET_ACTION_CLOSE_ALL_AND_HALT_EA_FOREVER
    }
	
	public enum CUMULATIVE_LOSS_TYPE
    {
        [Description("Percentage")]
        CUMULATIVE_LOSS_TYPE_PERCENTAGE,
        [Description("Currency")]
        CUMULATIVE_LOSS_TYPE_CURRENCY
    }
	
	public enum CUMULATIVE_LOSS_TARGET_ACTION
    {
        [Description("Halt EA (Day)")]
        CUMULATIVE_LOSS_TARGET_ACTION_HALT_EA_DAY,
        [Description("Halt EA (Specify Time)")]
        CUMULATIVE_LOSS_TARGET_ACTION_HALT_EA_SPECIFY_TIME,
        [Description("Halt EA (Persistent)")]
        CUMULATIVE_LOSS_TARGET_ACTION_HALT_EA_FOREVER,
        [Description("Close All Positons")]
        CUMULATIVE_LOSS_TARGET_ACTION_CLOSE_ALL,
        [Description("Close All Positons and Halt EA (Day)")]
        CUMULATIVE_LOSS_TARGET_ACTION_CLOSE_ALL_AND_HALT_EA_DAY,
        [Description("Close All Positons and Halt EA (Specify Time)")]
        CUMULATIVE_LOSS_TARGET_ACTION_CLOSE_ALLANDHALTEASPECIFYTIME,
        [Description("Close All Positons and Halt EA (Persistent)")]
        CUMULATIVE_LOSS_TARGET_ACTION_CLOSE_ALL_AND_HALT_EA_FOREVER,
    }

	/// <summary>
	/// SL_SOURCE and TP_SOURCE follow the same pattern as RISK_SOURCE, with the message at 0 and
	/// the EA input at 1.
	/// </summary>
	public enum SL_SOURCE 
	{ 
		[Description("Set stop loss by message")]
		SL_SOURCE_FROM_MESSAGE, 
		[Description("Set stop loss by EA, from the input below")]
		SL_SOURCE_FROM_EA,
	}
	
	public enum TP_SOURCE 
	{ 
		[Description("Set take profit by message")]
		TP_SOURCE_FROM_MESSAGE, 
		[Description("Set take profit by EA, from the input below")]
		TP_SOURCE_FROM_EA,
	}

	public enum MAGIC_RESTRICTION_TYPE 
	{ 
		[Description("On")]
		MAGIC_RESTRICTION_TYPE_ON, 
		[Description("Off")]
		MAGIC_RESTRICTION_TYPE_OFF,
	}
	
	public enum SHADOW_TARGETS_TYPE 
	{ 
		[Description("Off")]
		SHADOW_TARGETS_TYPE_OFF, 
		[Description("On")]
		SHADOW_TARGETS_TYPE_ON,
	}

    /// <summary>
    /// In TradeManager.lib_check_pyramiding only PYRAMIDING_PROFIT_ONLY leads to a check, on net
    /// unrealized profit; the other three members are accepted there without any test.
    /// </summary>
    public enum PYRAMIDING_TYPE
    {
        [Description("All incoming trades will open without restrictions")]
        PYRAMIDING_ALL,
        [Description("If symbol & direction in profit ")]
        PYRAMIDING_PROFIT_ONLY,
        [Description("Either 1 Buy Or 1 Sell")]
        PYRAMIDING_ONLY_ONE,
        [Description("Only 1 Buy And 1 Sell")]
        PYRAMIDING_ONE_BUY_ONE_SELL
    } 
	
	/// <summary>
	/// Picks which account figure lib_check_account_filter compares against the generic accfilter
	/// value, and it is used only when the message has none of the more specific accfilter_bal,
	/// accfilter_eqt, accfilter_mgn or accfilter_mgn_pct fields.
	/// </summary>
	public enum ACCOUNT_FILTER_TYPE
    {
        [Description("Balance")]
        ACCOUNT_FILTER_BALANCE,
        [Description("Equity")]
        ACCOUNT_FILTER_EQUITY,
        [Description("Free Margin")]
        ACCOUNT_FILTER_FREE_MARGIN,
        [Description("Margin Percentage")]
        ACCOUNT_FILTER_MARGIN_PERCENTAGE
    } 
	
	public enum TP_SL_TYPE {PIPS, PCT, PRICE}; // when use EA setting and message overwrite EA

	/// <summary>
	/// SL_TYPE, TP_TYPE and PRICE_TYPE list pips, percentage and price in the same order as
	/// TP_SL_TYPE, so matching members share the values 0 to 2.
	/// </summary>
	public enum SL_TYPE 
	{ 
        [Description("pips")]
        SL_PIPS, 
		[Description("percentage")]
		SL_PERCENTAGE, 
		[Description("price")]
		SL_PRICE,
	}
	
	public enum TP_TYPE 
	{ 
        [Description("pips")]
        TP_PIPS, 
		[Description("percentage")]
		TP_PERCENTAGE, 
		[Description("price")]
		TP_PRICE,
	}

    public enum PRICE_TYPE
    {
        // in message field order_price_type
        [Description("Pips from Current Market Price")]
        PRICE_PIPS,
        [Description("Percentage from Current Market Price")]
        PRICE_PERCENTAGE,
        [Description("Exact price")]
        PRICE_EXACT
    }
	
	/// <summary>
	/// This enum, the reason enums and the direction enum have no Description attributes, so their
	/// members carry no label text.
	/// </summary>
	public enum ENUM_ORDER_TYPE_TIME {ORDER_TIME_GTC, ORDER_TIME_DAY, ORDER_TIME_SPECIFIED, ORDER_TIME_SPECIFIED_DAY};
	
	/// <summary>
	/// Activation reasons pair with the halt reasons below for the message switch, the daily
	/// targets, and the cumulative day and specific-time targets; the persistent (FOREVER) halts
	/// have no matching activation reason.
	/// </summary>
	public enum ACTIVATE_EA_REASON 
	{ 
		ACTIVATE_EA_REASON_FROM_MESSAGE_EAON, 
		ACTIVATE_EA_REASON_DAILY_PROFIT_TARGET_DUE, 
		ACTIVATE_EA_REASON_DAILY_LOSS_TARGET_DUE,
		ACTIVATE_EA_REASON_CUMULATIVE_PROFIT_TARGET_DAY_DUE,
		ACTIVATE_EA_REASON_CUMULATIVE_PROFIT_TARGET_SPECIFIC_TIME_DUE,
		ACTIVATE_EA_REASON_CUMULATIVE_LOSS_TARGET_DAY_DUE,
		ACTIVATE_EA_REASON_CUMULATIVE_LOSS_TARGET_SPECIFIC_TIME_DUE,
		ACTIVATE_EA_REASON_JUST_START
		}
	
	/// <summary>
	/// Two halt reasons come from messages, plain off and close-all-then-off, while only one
	/// activation reason comes from a message.
	/// </summary>
	public enum HALT_EA_REASON 
	{ 
		HALT_EA_REASON_FROM_MESSAGE_EAOFF, 
		HALT_EA_REASON_FROM_MESSAGE_CLOSEALLEAOFF, 
		HALT_EA_REASON_DAILY_PROFIT_TARGET , 
		HALT_EA_REASON_DAILY_LOSS_TARGET, 
		HALT_EA_REASON_CUMULATIVE_PROFIT_TARGET_DAY,
		HALT_EA_REASON_CUMULATIVE_PROFIT_TARGET_FOREVER,
		HALT_EA_REASON_CUMULATIVE_PROFIT_TARGET_SPECIFIC_TIME,
		HALT_EA_REASON_CUMULATIVE_LOSS_TARGET_DAY,
		HALT_EA_REASON_CUMULATIVE_LOSS_TARGET_FOREVER,
		HALT_EA_REASON_CUMULATIVE_LOSS_TARGET_SPECIFIC_TIME
		}
	
	/// <summary>
	/// lib_symbol_direction_positions_net_profit maps BUY to MarketPosition.Long and any other
	/// value to Short.
	/// </summary>
	public enum TRADE_MANAGER_TRADE_DIRECTION
	{
		TRADE_MANAGER_TRADE_DIRECTION_BUY,
		TRADE_MANAGER_TRADE_DIRECTION_SELL
	}
	
	/// <summary>
	/// The enum is stored as a byte, with explicit codes 1 to 5 so each fits in one byte; 0, the
	/// default value of the type, matches no member, so an unset or zeroed value is none of them.
	/// </summary>
	public enum eTcpMessageType : byte
	{
		PERSISTENCE_REGISTER = 1,
		PERSISTENCE_VALID_REGISTER = 2,
		HEART_BEAT_REQUEST = 3,
		HEART_BEAT_RESPONSE = 4,
		RETURN_BROADCAST = 5
	}
	
}
