/*
 * Holds the strategy's active or halted state, the reason and time of the last halt, and when a
 * timed halt ends. Risk modules call halt_ea with a reason and a period in seconds. run is called
 * repeatedly and reactivates the strategy once the due time has passed, but only for the
 * auto-wakeup reasons. Command halts outrank risk halts, and a halt with no wake-up (the forever
 * reasons) is never replaced by a timed one. When activate_ea ends a halt caused by a daily or
 * cumulative limit, it resets both risk modules so their baselines restart from the equity at
 * wake-up.
 */
using System;
namespace NinjaTrader.NinjaScript.Strategies
{
	public class EaHaltActivateManager
	{
		public HALT_EA_REASON			last_halt_reason_;
		/// <summary>
		/// Set from the incoming reason on each halt_ea call; read and cleared by activate_ea.
		/// </summary>
		public bool						is_reset_risk_management_when_wakeup_;
		public ACTIVATE_EA_REASON		last_activate_reason_;
		public DateTime					last_halt_time_;
		public DateTime					last_activate_time_;
		public bool						is_active_;
		/// <summary>
		/// End of a timed halt; holds the default DateTime while the strategy is active.
		/// </summary>
		public DateTime					halt_due_time_;
		/// <summary>
		/// All eight daily and cumulative reasons, including the forever ones, mark a halt whose
		/// end should reset the risk baselines.
		/// </summary>
		public bool is_halt_reason_for_reset_risk_management_when_wakeup(HALT_EA_REASON reason)
		{
			return ((reason == HALT_EA_REASON.HALT_EA_REASON_DAILY_PROFIT_TARGET) ||
				(reason == HALT_EA_REASON.HALT_EA_REASON_DAILY_LOSS_TARGET) ||
				(reason == HALT_EA_REASON.HALT_EA_REASON_CUMULATIVE_PROFIT_TARGET_DAY) ||
				(reason == HALT_EA_REASON.HALT_EA_REASON_CUMULATIVE_PROFIT_TARGET_FOREVER) ||
				(reason == HALT_EA_REASON.HALT_EA_REASON_CUMULATIVE_PROFIT_TARGET_SPECIFIC_TIME) ||
				(reason == HALT_EA_REASON.HALT_EA_REASON_CUMULATIVE_LOSS_TARGET_DAY) ||
				(reason == HALT_EA_REASON.HALT_EA_REASON_CUMULATIVE_LOSS_TARGET_FOREVER) ||
				(reason == HALT_EA_REASON.HALT_EA_REASON_CUMULATIVE_LOSS_TARGET_SPECIFIC_TIME));
		}
		/// <summary>
		/// The forever reasons are left out, so run never wakes the strategy from them.
		/// </summary>
		public bool is_halt_ea_reason_auto_wakeup(HALT_EA_REASON reason)
		{
			return ((reason == HALT_EA_REASON.HALT_EA_REASON_DAILY_PROFIT_TARGET) ||
				(reason == HALT_EA_REASON.HALT_EA_REASON_DAILY_LOSS_TARGET) ||
				(reason == HALT_EA_REASON.HALT_EA_REASON_CUMULATIVE_PROFIT_TARGET_DAY) ||
				(reason == HALT_EA_REASON.HALT_EA_REASON_CUMULATIVE_PROFIT_TARGET_SPECIFIC_TIME) ||
				(reason == HALT_EA_REASON.HALT_EA_REASON_CUMULATIVE_LOSS_TARGET_DAY) ||
				(reason == HALT_EA_REASON.HALT_EA_REASON_CUMULATIVE_LOSS_TARGET_SPECIFIC_TIME));
		}
		public bool is_halt_ea_reason_command(HALT_EA_REASON reason)
		{
			return ((reason == HALT_EA_REASON.HALT_EA_REASON_FROM_MESSAGE_EAOFF) ||
				(reason == HALT_EA_REASON.HALT_EA_REASON_FROM_MESSAGE_CLOSEALLEAOFF));
		}
		public EaHaltActivateManager()
		{
			this.is_active_ = true;
			this.halt_due_time_ = new DateTime();
			this.last_activate_reason_ = ACTIVATE_EA_REASON.ACTIVATE_EA_REASON_JUST_START;
			this.is_reset_risk_management_when_wakeup_ = false;
		}
		/// <summary>
		/// Maps the stored last_halt_reason_ to its matching due-time activate reason. It returns
		/// false for any reason without a match, which makes run leave the strategy halted.
		/// </summary>
		public bool get_auto_wakeup_reason(HALT_EA_REASON halt_reason,
			ref ACTIVATE_EA_REASON activate_reason)
		{
			if (this.last_halt_reason_ == HALT_EA_REASON.HALT_EA_REASON_DAILY_PROFIT_TARGET)
			{
				activate_reason = ACTIVATE_EA_REASON.ACTIVATE_EA_REASON_DAILY_PROFIT_TARGET_DUE;
				return true;
			}
			else if (this.last_halt_reason_ == HALT_EA_REASON.HALT_EA_REASON_DAILY_LOSS_TARGET)
			{
				activate_reason = ACTIVATE_EA_REASON.ACTIVATE_EA_REASON_DAILY_LOSS_TARGET_DUE;
				return true;
			}
			else if (this.last_halt_reason_ == HALT_EA_REASON.HALT_EA_REASON_CUMULATIVE_PROFIT_TARGET_DAY)
			{
				activate_reason = ACTIVATE_EA_REASON.ACTIVATE_EA_REASON_CUMULATIVE_PROFIT_TARGET_DAY_DUE;
				return true;
			}
			else if (this.last_halt_reason_ == HALT_EA_REASON.HALT_EA_REASON_CUMULATIVE_PROFIT_TARGET_SPECIFIC_TIME)
			{
				activate_reason = ACTIVATE_EA_REASON.ACTIVATE_EA_REASON_CUMULATIVE_PROFIT_TARGET_SPECIFIC_TIME_DUE;
				return true;
			}
			else if (this.last_halt_reason_ == HALT_EA_REASON.HALT_EA_REASON_CUMULATIVE_LOSS_TARGET_DAY)
			{
				activate_reason = ACTIVATE_EA_REASON.ACTIVATE_EA_REASON_CUMULATIVE_LOSS_TARGET_DAY_DUE;
				return true;
			}
			else if (this.last_halt_reason_ == HALT_EA_REASON.HALT_EA_REASON_CUMULATIVE_LOSS_TARGET_SPECIFIC_TIME)
			{
				activate_reason =
					ACTIVATE_EA_REASON.ACTIVATE_EA_REASON_CUMULATIVE_LOSS_TARGET_SPECIFIC_TIME_DUE;
				return true;
			}
			return false;
		}
		public void run(ElmeBex01 trading_router,
			Settings the_settings)
		{
			ACTIVATE_EA_REASON reason = ACTIVATE_EA_REASON.ACTIVATE_EA_REASON_JUST_START;
			if (!this.is_active_ && this.is_halt_ea_reason_auto_wakeup(this.last_halt_reason_))
			{
				DateTime now = trading_router.the_trade_API.MY_LocalTime();
				// Now must be strictly later than the due time, so a halt due at 10:00:00 ends on
				// the first call after that instant.
				if (now <= this.halt_due_time_)
				{
					return;
				}
				if (!this.get_auto_wakeup_reason(this.last_halt_reason_,
					ref reason))
				{
					return;
				}
				this.activate_ea(trading_router, reason);
				return;
			}
		}
		public bool is_ea_active()
		{
			return this.is_active_;
		}
		public void halt_ea(ElmeBex01 trading_router,
			HALT_EA_REASON reason, ulong period_seconds)
		{
			// Taken from the incoming reason on every call, including the calls below that keep
			// the current halt.
			this.is_reset_risk_management_when_wakeup_ =
				this.is_halt_reason_for_reset_risk_management_when_wakeup(reason);
			DateTime local_time = trading_router.the_trade_API.MY_LocalTime();
			// Halt times are recorded in local time.
			DateTime server_time = local_time;
			if (!this.is_active_)
			{
				// A command halt always replaces the stored reason and time but keeps the current
				// due time.
				if (this.is_halt_ea_reason_command(reason))
				{
					if (this.is_halt_ea_reason_command(this.last_halt_reason_))
					{
						this.last_halt_reason_ = reason;
						this.last_halt_time_ = server_time;
						return;
					}
					this.last_halt_reason_ = reason;
					this.last_halt_time_ = server_time;
					return;
				}
				// No other reason overrides a command halt.
				if (this.is_halt_ea_reason_command(this.last_halt_reason_))
				{
					return;
				}
				else
				{
					if (this.is_halt_ea_reason_auto_wakeup(reason) &&
						this.is_halt_ea_reason_auto_wakeup(this.last_halt_reason_))
					{
						// When both halts are timed, only a later end extends the halt. For
						// example, if the halt runs until 10:00, a 3600-second halt requested at
						// 09:30 moves the end to 10:30, while a 60-second one is ignored.
						if (local_time.AddSeconds(period_seconds) >
							this.halt_due_time_)
						{
							this.halt_due_time_ = local_time.AddSeconds(period_seconds);
							this.last_halt_reason_ = reason;
							this.last_halt_time_ = server_time;
							return;
						}
						return;
					}
					else if (this.is_halt_ea_reason_auto_wakeup(reason))
					{
						return;
					}
					else if (this.is_halt_ea_reason_auto_wakeup(this.last_halt_reason_))
					{
						this.last_halt_reason_ = reason;
						this.last_halt_time_ = server_time;
						return;
					}
					else
					{
						this.last_halt_reason_ = reason;
						this.last_halt_time_ = server_time;
						return;
					}
				}
			}
			else
			{
				// Halting from active sets the due time to now plus the period. With 0, as the
				// forever actions pass, the due time is now, but run does not wake forever
				// reasons.
				this.is_active_ = false;
				local_time = trading_router.the_trade_API.MY_LocalTime();
				server_time = local_time;
				this.last_halt_time_ = server_time;
				this.halt_due_time_ = local_time.AddSeconds(period_seconds);
				this.last_halt_reason_ = reason;
				return;
			}
		}
		public void activate_ea(ElmeBex01 trading_router,
			ACTIVATE_EA_REASON reason)
		{
			// Clearing the due time and, below, the reset flag returns the manager to its
			// constructed state, apart from the recorded reasons and times.
			this.is_active_ = true;
			this.halt_due_time_ = new DateTime();
			this.last_activate_reason_ = reason;
			this.last_activate_time_ = trading_router.the_trade_API.MY_LocalTime();
			// Resetting both modules moves their baselines to the current equity, so the limits
			// count again from the wake-up.
			if (this.is_reset_risk_management_when_wakeup_)
			{
				trading_router.the_daily_risk_management.reset(trading_router,
					trading_router.global_the_settings);
				trading_router.the_cumulative_risk_management.reset(trading_router);
			}
			this.is_reset_risk_management_when_wakeup_ = false;
			return;
		}
	}
}
