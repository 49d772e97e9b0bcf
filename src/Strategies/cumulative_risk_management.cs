/*
 * Tracks account equity against a baseline taken at reset and, when the gain or loss since then
 * passes the configured cumulative limit, closes positions, halts the strategy through the halt
 * manager, or both. initialize and reset store the current equity and local time as the baseline,
 * so one of them must run before run compares equity against it. Each call to run fires at most
 * one of the two action methods, and profit is checked first. The halt manager's activate_ea calls
 * reset again when it wakes the strategy from a risk halt, so the baseline moves to the equity at
 * that moment.
 */
using System;
using NinjaTrader.Cbi;
namespace NinjaTrader.NinjaScript.Strategies
{
	public class CumulativeRiskManagement
	{
		/// <summary>
		/// Equity at the last reset; both limits are measured as the change from this value, either
		/// in currency or as a fraction of it.
		/// </summary>
		public double						initial_equity_since_start;
		/// <summary>
		/// Local time at which the baseline equity was taken.
		/// </summary>
		public DateTime						start_time;
		public CumulativeRiskManagement()
		{
		}
		public void reset(ElmeBex01 trading_router)
		{
			this.initial_equity_since_start = trading_router.the_trade_API.MY_AccountInfoDouble_ACCOUNT_EQUITY(trading_router);
			this.start_time = trading_router.the_trade_API.MY_LocalTime();
		}
		public void initialize(ElmeBex01 trading_router)
		{
			this.reset(trading_router);
		}
		public void run(ElmeBex01 trading_router, Settings the_settings)
		{
			double equity = trading_router.the_trade_API.MY_AccountInfoDouble_ACCOUNT_EQUITY(trading_router);
			bool is_cumulative_profit = false;
			// A limit of zero turns the profit check off and leaves is_cumulative_profit false.
			if (the_settings.cumulative_profit != 0)
			{
				if (the_settings.cumulative_profit_type == CUMULATIVE_PROFIT_TYPE.CUMULATIVE_PROFIT_TYPE_PERCENTAGE)
				{
					// Percentage mode: the gain as a fraction of the baseline must strictly exceed
					// the setting divided by 100. For example, baseline 10000 and equity 10600
					// give 0.06, which passes a setting of 5 (0.05) but not a setting of 6.
					if (((equity - this.initial_equity_since_start) / this.initial_equity_since_start) > (the_settings.cumulative_profit / 100.0))
					{
						is_cumulative_profit = true;
					}
				}
				else if (the_settings.cumulative_profit_type == CUMULATIVE_PROFIT_TYPE.CUMULATIVE_PROFIT_TYPE_CURRENCY)
				{
					// Currency mode compares the raw gain, e.g. 10600 - 10000 = 600 passes a
					// setting of 500 but not a setting of 600, because the comparison is strict.
					if ((equity - this.initial_equity_since_start) > (the_settings.cumulative_profit))
					{
						is_cumulative_profit = true;
					}
				}
				else
				{
					// An unrecognised type ends the whole run, so the loss check below is skipped
					// as well.
					trading_router.the_trade_API.MY_Print(trading_router, "Error: unknown " + "cumulative_profit_type.");
					return;
				}
			}

			bool is_cumulative_loss = false;
			if (the_settings.cumulative_loss != 0)
			{
				if (the_settings.cumulative_loss_type == CUMULATIVE_LOSS_TYPE.CUMULATIVE_LOSS_TYPE_PERCENTAGE)
				{
					// Mirrors the profit test using the drop from the baseline: baseline 10000 and
					// equity 9200 give 0.08, which is over a setting of 5.
					if (((this.initial_equity_since_start - equity) / this.initial_equity_since_start) > (the_settings.cumulative_loss / 100.0))
					{
						is_cumulative_loss = true;
					}
				}
				else if (the_settings.cumulative_loss_type == CUMULATIVE_LOSS_TYPE.CUMULATIVE_LOSS_TYPE_CURRENCY)
				{
					if ((this.initial_equity_since_start - equity) >
						the_settings.cumulative_loss)
					{
						is_cumulative_loss = true;
					}
				}
				else
				{
					trading_router.the_trade_API.MY_Print(trading_router, "Error: unknown " + "cumulative_loss_type.");
					return;
				}
			}

			// Profit is tested first, so the loss action runs only when the profit limit was not
			// reached on this call.
			if (is_cumulative_profit)
			{
				this.cumulative_profit_target_action(trading_router,
					the_settings);
			}
			else if (is_cumulative_loss)
			{
				this.cumulative_loss_target_action(trading_router,
					the_settings);
			}
		}
		/// <summary>
		/// Applies the configured response to a reached profit limit. The close-all variants close
		/// positions with the configured slippage before any halt is requested, and each halt
		/// variant passes its own reason and period to the halt manager.
		/// </summary>
		public void cumulative_profit_target_action(ElmeBex01 trading_router, Settings the_settings)
		{
			if (the_settings.cumulative_profit_target_action == CUMULATIVE_PROFIT_TARGET_ACTION.CUMULATIVE_PROFIT_TARGET_ACTION_CLOSE_ALL ||
				the_settings.cumulative_profit_target_action == CUMULATIVE_PROFIT_TARGET_ACTION.CUMULATIVE_PROFIT_TARGET_ACTION_CLOSE_ALL_AND_HALT_EA_DAY ||
				the_settings.cumulative_profit_target_action == CUMULATIVE_PROFIT_TARGET_ACTION.CUMULATIVE_PROFIT_TARGET_ACTION_CLOSE_ALLANDHALTEASPECIFYTIME ||
				the_settings.cumulative_profit_target_action == CUMULATIVE_PROFIT_TARGET_ACTION.CUMULATIVE_PROFIT_TARGET_ACTION_CLOSE_ALL_AND_HALT_EA_FOREVER)
			{
				Common.close_all_with_slippage(trading_router, the_settings, trading_router.global_the_trade_manager, the_settings.slippage);
			}
			if (the_settings.cumulative_profit_target_action == CUMULATIVE_PROFIT_TARGET_ACTION.CUMULATIVE_PROFIT_TARGET_ACTION_HALT_EA_DAY ||
				the_settings.cumulative_profit_target_action == CUMULATIVE_PROFIT_TARGET_ACTION.CUMULATIVE_PROFIT_TARGET_ACTION_CLOSE_ALL_AND_HALT_EA_DAY)
			{
				// A day halt is a fixed 86400 seconds (24 hours) from now.
				trading_router.the_ea_halt_activate_manager.halt_ea(trading_router,
					HALT_EA_REASON.HALT_EA_REASON_CUMULATIVE_PROFIT_TARGET_DAY,
					86400);
			}
			if (the_settings.cumulative_profit_target_action == CUMULATIVE_PROFIT_TARGET_ACTION.CUMULATIVE_PROFIT_TARGET_ACTION_HALT_EA_SPECIFY_TIME ||
				the_settings.cumulative_profit_target_action == CUMULATIVE_PROFIT_TARGET_ACTION.CUMULATIVE_PROFIT_TARGET_ACTION_CLOSE_ALLANDHALTEASPECIFYTIME)
			{
				// Hours and minutes are converted to seconds, e.g. 2 h 30 min gives 2*3600 + 30*60
				// = 9000.
				trading_router.the_ea_halt_activate_manager.halt_ea(trading_router,
					HALT_EA_REASON.HALT_EA_REASON_CUMULATIVE_PROFIT_TARGET_SPECIFIC_TIME, the_settings.cumulative_profit_target_halt_ea_hours * 3600 + the_settings.cumulative_profit_target_halt_ea_mins * 60);
			}
			if (the_settings.cumulative_profit_target_action == CUMULATIVE_PROFIT_TARGET_ACTION.CUMULATIVE_PROFIT_TARGET_ACTION_HALT_EA_FOREVER ||
				the_settings.cumulative_profit_target_action == CUMULATIVE_PROFIT_TARGET_ACTION.CUMULATIVE_PROFIT_TARGET_ACTION_CLOSE_ALL_AND_HALT_EA_FOREVER)
			{
				// The forever reasons are not auto-wakeup reasons in the halt manager, so its run
				// never reactivates the strategy from this halt and the period of 0 is never
				// waited out.
				trading_router.the_ea_halt_activate_manager.halt_ea(trading_router,
					HALT_EA_REASON.HALT_EA_REASON_CUMULATIVE_PROFIT_TARGET_FOREVER,
					0);
			}
		}
		/// <summary>
		/// Mirrors the profit handler but uses the loss reasons, so the halt manager records which
		/// limit caused the halt.
		/// </summary>
		public void cumulative_loss_target_action(ElmeBex01 trading_router, Settings the_settings)
		{
			if (the_settings.cumulative_loss_target_action == CUMULATIVE_LOSS_TARGET_ACTION.CUMULATIVE_LOSS_TARGET_ACTION_CLOSE_ALL ||
				the_settings.cumulative_loss_target_action == CUMULATIVE_LOSS_TARGET_ACTION.CUMULATIVE_LOSS_TARGET_ACTION_CLOSE_ALL_AND_HALT_EA_DAY ||
				the_settings.cumulative_loss_target_action == CUMULATIVE_LOSS_TARGET_ACTION.CUMULATIVE_LOSS_TARGET_ACTION_CLOSE_ALLANDHALTEASPECIFYTIME ||
				the_settings.cumulative_loss_target_action == CUMULATIVE_LOSS_TARGET_ACTION.CUMULATIVE_LOSS_TARGET_ACTION_CLOSE_ALL_AND_HALT_EA_FOREVER)
			{
				Common.close_all_with_slippage(trading_router, the_settings, trading_router.global_the_trade_manager, the_settings.slippage);
			}
			if (the_settings.cumulative_loss_target_action == CUMULATIVE_LOSS_TARGET_ACTION.CUMULATIVE_LOSS_TARGET_ACTION_HALT_EA_DAY ||
				the_settings.cumulative_loss_target_action == CUMULATIVE_LOSS_TARGET_ACTION.CUMULATIVE_LOSS_TARGET_ACTION_CLOSE_ALL_AND_HALT_EA_DAY)
			{
				trading_router.the_ea_halt_activate_manager.halt_ea(trading_router,
					HALT_EA_REASON.HALT_EA_REASON_CUMULATIVE_LOSS_TARGET_DAY,
					86400);
			}
			if (the_settings.cumulative_loss_target_action == CUMULATIVE_LOSS_TARGET_ACTION.CUMULATIVE_LOSS_TARGET_ACTION_HALT_EA_SPECIFY_TIME ||
				the_settings.cumulative_loss_target_action == CUMULATIVE_LOSS_TARGET_ACTION.CUMULATIVE_LOSS_TARGET_ACTION_CLOSE_ALLANDHALTEASPECIFYTIME)
			{
				trading_router.the_ea_halt_activate_manager.halt_ea(trading_router,
					HALT_EA_REASON.HALT_EA_REASON_CUMULATIVE_LOSS_TARGET_SPECIFIC_TIME, the_settings.cumulative_loss_target_halt_ea_hours * 3600 + the_settings.cumulative_loss_target_halt_ea_mins * 60);
			}
			if (the_settings.cumulative_loss_target_action == CUMULATIVE_LOSS_TARGET_ACTION.CUMULATIVE_LOSS_TARGET_ACTION_HALT_EA_FOREVER ||
				the_settings.cumulative_loss_target_action == CUMULATIVE_LOSS_TARGET_ACTION.CUMULATIVE_LOSS_TARGET_ACTION_CLOSE_ALL_AND_HALT_EA_FOREVER)
			{
				trading_router.the_ea_halt_activate_manager.halt_ea(trading_router,
					HALT_EA_REASON.HALT_EA_REASON_CUMULATIVE_LOSS_TARGET_FOREVER,
					0);
			}
		}
	}
}
