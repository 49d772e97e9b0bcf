/*
 * Decides whether a new market trade may go ahead. CanMakeMarketTrade runs the account filter
 * first and the pyramiding check second, and stops at the first one that returns false. The
 * account filter takes its threshold from the message details. A specific field wins, checked in
 * the order balance, equity, free margin, then margin level. Only when none of them is present
 * does the generic accfilter value apply, compared against the metric chosen by the settings'
 * account_filte_type. Account figures are read through tr.the_trade_API, and failures are reported
 * through its MY_Print or MY_Show_Error. The class keeps no state between calls.
 */
using System.Xml.Serialization;

using NinjaTrader.Cbi;
using NinjaTrader.Gui.Chart;
using NinjaTrader.Gui.Tools;

namespace NinjaTrader.NinjaScript.Strategies
{
	public class TradeManager
	{
		/// <summary>
		/// Only the first filter field present is tested, because every branch returns. A value
		/// passes only when it is strictly greater than its threshold. With no filter field present
		/// at all, the method returns true.
		/// </summary>
		public bool lib_check_account_filter(Settings the_settings, Remaining_Fields_Detail remaining_field_detail, 
			ElmeBex01 tr)
		{
			// if account filter has greater precedence than the rest
			if(remaining_field_detail.is_exist_accfilter_bal) {
				double accbal = tr.the_trade_API.MY_AccountInfoDouble_ACCOUNT_BALANCE(tr);
				// Equal values fail: a balance of 5000 against an accfilter_bal of 5000 returns
				// false.
				if(accbal <= remaining_field_detail.accfilter_bal)
				{
					tr.the_trade_API.MY_Print(tr, "Account balance is "+accbal.ToString()+
						" not more than "+remaining_field_detail.accfilter_bal.ToString() +" in message field accfilter_bal");
					return false;
				}
				// Returning here means equity, margin and the generic filter are not checked once
				// a balance filter is given, even if those fields are also present.
				return true;
			} 
			if(remaining_field_detail.is_exist_accfilter_eqt) {
				double acceqt = tr.the_trade_API.MY_AccountInfoDouble_ACCOUNT_EQUITY(tr);
				if(acceqt <= remaining_field_detail.accfilter_eqt)
				{
                    tr.the_trade_API.MY_Show_Error(tr, "Account equity is " + acceqt.ToString() +
						" not more than "+remaining_field_detail.accfilter_eqt.ToString() +" in message field accfilter_eqt");
					return false;
				}
				return true;
			}
			if(remaining_field_detail.is_exist_accfilter_mgn) {
				double accmgn = tr.the_trade_API.MY_AccountInfoDouble_ACCOUNT_MARGIN_FREE(tr);
				if(accmgn <= remaining_field_detail.accfilter_mgn)
				{
                    tr.the_trade_API.MY_Show_Error(tr, "Account free margin is " + accmgn.ToString() +
						" not more than "+remaining_field_detail.accfilter_mgn.ToString() +" in message field accfilter_mgn");
					return false;
				}
				return true;
			}
			if(remaining_field_detail.is_exist_accfilter_mgn_pct) {
				double accmgnpct = tr.the_trade_API.MY_AccountInfoDouble_ACCOUNT_MARGIN_LEVEL(tr);
				// A margin level of exactly 0.0 skips the comparison and passes; with
				// accfilter_mgn_pct at 200, a reading of 0 returns true while a reading of 150
				// returns false.
				if( accmgnpct != 0.0 && 
					accmgnpct <= remaining_field_detail.accfilter_mgn_pct ) 
				{
					tr.the_trade_API.MY_Show_Error(tr, "Account margin level is "+accmgnpct.ToString()+
						" not more than "+remaining_field_detail.accfilter_mgn_pct.ToString()+" in message field accfilter_mgn_pct");
					return false;
				}
				return true;
			}
			// if can't find account filter precedence, check EA setting
			if(remaining_field_detail.is_exist_accfilter) {
				// The single accfilter value is compared against whichever metric the settings
				// choose, using the same strictly-greater rule and the same zero margin-level
				// exemption.
				if(the_settings.account_filte_type == ACCOUNT_FILTER_TYPE.ACCOUNT_FILTER_BALANCE) {
					double accbal = tr.the_trade_API.MY_AccountInfoDouble_ACCOUNT_BALANCE(tr);
					if(accbal <= remaining_field_detail.accfilter)
					{
						tr.the_trade_API.MY_Show_Error(tr, "Account balance is "+accbal.ToString()+
							" not more than "+remaining_field_detail.accfilter.ToString() +" in message field accfilter");
						return false;
					}
					return true;
				} else if(the_settings.account_filte_type == ACCOUNT_FILTER_TYPE.ACCOUNT_FILTER_EQUITY) {
					double acceqt = tr.the_trade_API.MY_AccountInfoDouble_ACCOUNT_EQUITY(tr);
					if(acceqt <= remaining_field_detail.accfilter)
					{
						tr.the_trade_API.MY_Show_Error(tr, "Account equity is "+acceqt.ToString()+
							" not more than "+remaining_field_detail.accfilter.ToString() +" in message field accfilter");
						return false;
					}
					return true;
				} else if(the_settings.account_filte_type == ACCOUNT_FILTER_TYPE.ACCOUNT_FILTER_FREE_MARGIN) {
					double accmgn = tr.the_trade_API.MY_AccountInfoDouble_ACCOUNT_MARGIN_FREE(tr);
					if(accmgn <= remaining_field_detail.accfilter)
					{
						tr.the_trade_API.MY_Show_Error(tr, "Account free margin is "+accmgn.ToString()+
							" not more than "+remaining_field_detail.accfilter.ToString() +" in message field accfilter");
						return false;
					}
					return true;
				} else if(the_settings.account_filte_type == ACCOUNT_FILTER_TYPE.ACCOUNT_FILTER_MARGIN_PERCENTAGE) {
					double accmgnpct = tr.the_trade_API.MY_AccountInfoDouble_ACCOUNT_MARGIN_LEVEL(tr);
					if( accmgnpct != 0.0 && 
						accmgnpct <= remaining_field_detail.accfilter ) 
					{
						tr.the_trade_API.MY_Show_Error(tr, "Account margin level is "+accmgnpct.ToString()+
							" not more than "+remaining_field_detail.accfilter.ToString() +" in message field accfilter");
						return false;
					}
					return true;
				} else {
					// Reached only by a value outside the four members, for example one produced
					// by casting an int, and it blocks the trade.
					tr.the_trade_API.MY_Print(tr, "invalid account filter type in settings");
					return false;
				}
			}
			// if we can't find anything to be pass-or-fail, there is no account filter
			return true;
		}
		
		/// <summary>
		/// Returns true for every known pyramiding type except PYRAMIDING_PROFIT_ONLY, which
		/// depends on net unrealized profit for the symbol and direction.
		/// </summary>
		public bool lib_check_pyramiding(string symbol, TRADE_MANAGER_TRADE_DIRECTION trade_direction, 
			Settings the_settings, 
			Remaining_Fields_Detail remaining_field_detail, ElmeBex01 tr)
		{
			// this EA must OR is willing to be able to handle pyramiding
			if(the_settings.pyramiding_type == PYRAMIDING_TYPE.PYRAMIDING_ALL) {
				return true;
			}
			// if pyramiding only when profitable
			else if(the_settings.pyramiding_type == PYRAMIDING_TYPE.PYRAMIDING_PROFIT_ONLY) {
				// make sure all is positive, in order to make the trade
				double net_profit = 0;
				// The helper below returns true on every path, so in practice the decision rests
				// on net_profit.
				if(!lib_symbol_direction_positions_net_profit(symbol, 
					trade_direction, ref net_profit, tr))
					{ return false; }
				// Zero counts as allowed: with no matching position, net_profit stays at 0 and the
				// trade goes ahead, while a total of -12.5 blocks it.
				if(net_profit >= 0) { return true; } else { return false; }
			}
			else if(the_settings.pyramiding_type == PYRAMIDING_TYPE.PYRAMIDING_ONLY_ONE) {
				return true; // not required to do anything
			}
			else if(the_settings.pyramiding_type == PYRAMIDING_TYPE.PYRAMIDING_ONE_BUY_ONE_SELL) {
				return true;
			}
			// Reached only by a value outside the declared members.
			tr.the_trade_API.MY_Print(tr, "Error: unknow pyramiding in settings.");
			return false;
		}
		
		/// <summary>
		/// Adds up the currency unrealized profit or loss of the account positions whose
		/// Instrument.FullName exactly equals symbol, using case-sensitive string equality, and
		/// whose side matches. For example, two long positions at +30 and -10 give 20.
		/// </summary>
		public bool lib_symbol_direction_positions_net_profit(string symbol, TRADE_MANAGER_TRADE_DIRECTION trade_direction, 
		ref double net_profit, ElmeBex01 tr)
		{
			// The reset is needed because the parameter is passed by ref; without it the caller's
			// old value would be added to.
			net_profit = 0;
			MarketPosition direction = trade_direction == TRADE_MANAGER_TRADE_DIRECTION.TRADE_MANAGER_TRADE_DIRECTION_BUY ? MarketPosition.Long : MarketPosition.Short;
			foreach (Position position in tr.Account.Positions)
			{
				if (position.Instrument.FullName == symbol && position.MarketPosition == direction)
				{
					net_profit += position.GetUnrealizedProfitLoss(PerformanceUnit.Currency);
				}
			}
            return true;
        }
		
		// checks account filter and pyramiding
		// return false if you don't like to allow this trade
		public bool CanMakeMarketTrade(string symbol, TRADE_MANAGER_TRADE_DIRECTION trade_direction, 
			Settings the_settings, 
			Remaining_Fields_Detail remaining_field_detail, ElmeBex01 tr)
		{
			// The account filter runs first, so when it fails the pyramiding check and its
			// position scan are never evaluated.
			if(!lib_check_account_filter(the_settings, remaining_field_detail, tr)) return false;
			if(!lib_check_pyramiding(symbol, trade_direction, the_settings, remaining_field_detail, tr)) return false;
			return true; // allow this trade
		}
	}
}
