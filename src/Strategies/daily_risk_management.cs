/*
 * Enforces a per-day profit and loss limit measured from a baseline equity taken once a day at a
 * configured local time. run captures the baseline when the clock is inside the check window and
 * at least 20 hours have passed since the previous capture. It then compares current equity with
 * that baseline and calls the profit or loss action, which closes positions, asks the halt manager
 * for a timed halt, or both. reset clears the baseline and, when the start-check setting is on,
 * takes it immediately so the limits apply before the first daily window. The halt manager calls
 * reset again when it wakes the strategy from a risk halt.
 */
using System;
using NinjaTrader.Cbi;
namespace NinjaTrader.NinjaScript.Strategies
{
	public class DailyRiskManagement
	{
		/// <summary>
		/// Holds the default DateTime after reset, so the 20-hour guard in run passes at the first
		/// window.
		/// </summary>
		public DateTime						last_daily_check_time;
		/// <summary>
		/// Stays false until a baseline equity exists; run makes no comparison while it is false.
		/// </summary>
		public bool							is_checked;
		public double						last_daily_check_equity;
		public DailyRiskManagement()
		{
		}
		/// <summary>
		/// Close-all variants close positions before the halt is requested. The halt length comes
		/// from the hours and minutes settings, e.g. 1 h 15 min = 4500 seconds.
		/// </summary>
		public void daily_profit_target_action(ElmeBex01 trading_router,
			Settings the_settings)
		{
			if (the_settings.daily_profit_target_action == DAILY_PROFIT_TARGET_ACTION.DAILY_PROFIT_TARGET_ACTION_CLOSE_ALL ||
				the_settings.daily_profit_target_action == DAILY_PROFIT_TARGET_ACTION.DAILY_PROFIT_TARGET_ACTION_CLOSE_ALL_AND_HALT_EA)
			{
				Common.close_all_with_slippage(trading_router, the_settings,
					trading_router.global_the_trade_manager,
					the_settings.slippage);
			}
			if (the_settings.daily_profit_target_action == DAILY_PROFIT_TARGET_ACTION.DAILY_PROFIT_TARGET_ACTION_HALT_EA ||
				the_settings.daily_profit_target_action == DAILY_PROFIT_TARGET_ACTION.DAILY_PROFIT_TARGET_ACTION_CLOSE_ALL_AND_HALT_EA)
			{
				trading_router.the_ea_halt_activate_manager.halt_ea(trading_router,
					HALT_EA_REASON.HALT_EA_REASON_DAILY_PROFIT_TARGET,
					the_settings.daily_profit_target_halt_ea_hours * 3600 +
					the_settings.daily_profit_target_halt_ea_mins * 60);
			}
		}
		public void daily_loss_target_action(ElmeBex01 trading_router,
			Settings the_settings)
		{
			if (the_settings.daily_loss_target_action == DAILY_LOSS_TARGET_ACTION.DAILY_LOSS_TARGET_ACTION_CLOSE_ALL ||
				the_settings.daily_loss_target_action == DAILY_LOSS_TARGET_ACTION.DAILY_LOSS_TARGET_ACTION_CLOSE_ALL_AND_HALT_EA)
			{
				Common.close_all_with_slippage(trading_router, the_settings,
					trading_router.global_the_trade_manager,
					the_settings.slippage);
			}
			if (the_settings.daily_loss_target_action == DAILY_LOSS_TARGET_ACTION.DAILY_LOSS_TARGET_ACTION_HALT_EA ||
				the_settings.daily_loss_target_action == DAILY_LOSS_TARGET_ACTION.DAILY_LOSS_TARGET_ACTION_CLOSE_ALL_AND_HALT_EA)
			{
				trading_router.the_ea_halt_activate_manager.halt_ea(trading_router,
					HALT_EA_REASON.HALT_EA_REASON_DAILY_LOSS_TARGET,
					the_settings.daily_loss_target_halt_ea_hours * 3600 +
					the_settings.daily_loss_target_halt_ea_mins * 60);
			}
		}
		public void initialize(ElmeBex01 trading_router,
			Settings the_settings)
		{
			this.reset(trading_router, the_settings);
		}
		public void reset(ElmeBex01 trading_router,
			Settings the_settings)
		{
			this.last_daily_check_time = new DateTime();
			this.last_daily_check_equity = 0;
			this.is_checked = false;
			// With the start check off, the baseline stays unset until the first daily window in
			// run.
			if (the_settings.check_daily_profit_loss_on_start ==
				CHECK_DAILY_PROFIT_LOSS_ON_START.CHECK_DAILY_PROFIT_LOSS_ON_START_ON)
			{
				this.last_daily_check_equity =
					trading_router.the_trade_API.MY_AccountInfoDouble_ACCOUNT_EQUITY(trading_router);
				this.is_checked = true;
			}
		}
		public void run(ElmeBex01 trading_router,
			Settings the_settings)
		{
			// With both limits at zero, nothing is checked and no baseline is taken.
			if (the_settings.daily_profit == 0 &&
				the_settings.daily_loss == 0)
			{
				return;
			}

			DateTime local_time = trading_router.the_trade_API.MY_LocalTime();
			// The 20-hour guard stops the baseline from being retaken on every call inside the
			// 60-minute window. After a capture at 08:00, a call at 08:30 is not later than 08:00
			// + 20 h and is rejected, but 08:00 the next day is later and captures a new baseline.
			if (Common.HourMinAfterHourMinBLessThanXMinutes(local_time.Hour, local_time.Minute,
				the_settings.internal_dialy_profit_loss_check_hour,
				the_settings.internal_daily_profit_loss_check_min, 60) &&
				local_time > this.last_daily_check_time.AddSeconds(20.0 * 3600.0))
			{
				this.last_daily_check_equity =
					trading_router.the_trade_API.MY_AccountInfoDouble_ACCOUNT_EQUITY(trading_router);
				this.is_checked = true;
				this.last_daily_check_time = local_time;
			}
			if (!this.is_checked)
			{
				return;
			}

			double equity =
				trading_router.the_trade_API.MY_AccountInfoDouble_ACCOUNT_EQUITY(trading_router);

			if (the_settings.daily_profit != 0)
			{
				if (the_settings.daily_profit_type == DAILY_PROFIT_TYPE.DAILY_PROFIT_TYPE_PERCENTAGE)
				{
					// Percentage test against the daily baseline; the action runs again on each
					// call for as long as the gain stays above the limit.
					if (((equity - this.last_daily_check_equity) / this.last_daily_check_equity) > (the_settings.daily_profit / 100))
					{
						this.daily_profit_target_action(trading_router,
							the_settings);
					}
				}
				else if (the_settings.daily_profit_type == DAILY_PROFIT_TYPE.DAILY_PROFIT_TYPE_CURRENCY)
				{
					if ((equity - this.last_daily_check_equity) >
						(the_settings.daily_profit))
					{
						this.daily_profit_target_action(trading_router,
							the_settings);
					}
				}
				else
				{
					// An unknown type ends the run before the loss check.
					trading_router.the_trade_API.MY_Print(trading_router,
						"Error: unknow daily_profit_type.");
					return;
				}
			}

			// The profit action above does not return, so the loss limit is still checked on the
			// same call.
			if (the_settings.daily_loss != 0)
			{
				if (the_settings.daily_loss_type == DAILY_LOSS_TYPE.DAILY_LOSS_TYPE_PERCENTAGE)
				{
					if (((this.last_daily_check_equity - equity) / this.last_daily_check_equity) >
						(the_settings.daily_loss / 100))
					{
						this.daily_loss_target_action(trading_router,
							the_settings);
						// Ends the call once the loss action has run.
						return;
					}
				}
				else if (the_settings.daily_loss_type == DAILY_LOSS_TYPE.DAILY_LOSS_TYPE_CURRENCY)
				{
					if ((this.last_daily_check_equity - equity) >
						(the_settings.daily_loss))
					{
						this.daily_loss_target_action(trading_router,
							the_settings);
						return;
					}
				}
				else
				{
					trading_router.the_trade_API.MY_Print(trading_router,
						"Error: unknow daily_profit_type.");
				}
			}
		}
	}
}
