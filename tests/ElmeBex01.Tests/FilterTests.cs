using System.Threading;
using NinjaTrader.Cbi;

namespace Tests
{
    // The account filter and pyramiding checks on market entries.
    public class FilterTests
    {
        [Fact]
        public void The_account_filter_refuses_entries_at_or_below_its_value()
        {
            using Session session = new Session().Connected("input_account_filte_type=Equity");
            Account.All.Insert(0, new Account(50000)); // another account listed first: the strategy's own is read
            // The strategy's account holds 100000, so a 150000 balance floor refuses the entry. At
            // 330 an equity floor equal to the equity also refuses it, and at 333 a 50000 floor
            // lets it through, so an entry needs a value strictly above the floor.
            session.Send("N_SIGNAL=BUY|N_SYMBOL=ES 12-26|N_QTY=1|ACCFILTER_BAL=150000|");
            Assert.True(Session.Wait(() => session.Logged("Account balance is 100000 not more than 150000 in message field accfilter_bal")));
            session.Send("N_SIGNAL=SELL|N_SYMBOL=ES 12-26|N_QTY=1|ACCFILTER=100000|");
            Assert.True(Session.Wait(() => session.Logged("Account equity is 100000 not more than 100000 in message field accfilter")));
            // Neither refused message left an order on the account.
            Assert.Empty(session.account.Orders);
            session.Send("N_SIGNAL=BUY|N_SYMBOL=ES 12-26|N_QTY=1|ACCFILTER_BAL=50000|");
            Assert.True(Session.Wait(() => session.Position?.MarketPosition == MarketPosition.Long));
        }

        [Fact]
        public void Pyramiding_in_profit_only_adds_while_the_side_is_not_at_a_loss()
        {
            using Session session = new Session().Connected("input_pyramiding_type=If symbol & direction in profit ");
            Account.All.Insert(0, new Account(100000)); // another account listed first: the strategy's own positions count
            session.Send("N_SIGNAL=BUY|N_SYMBOL=ES 12-26|N_QTY=1|");
            Assert.True(Session.Wait(() => session.Position?.Quantity == 1));
            // 5990 is below the 6000 fill, so the open long is at a loss. The next BUY must then
            // leave the quantity at 1.
            session.account.Update_Price(session.instrument, 5990);
            session.Send("N_SIGNAL=BUY|N_SYMBOL=ES 12-26|N_QTY=1|N_TP_PIPS=4|");
            // A refused entry leaves nothing to poll for, so the test sleeps for a fixed 300 ms
            // before it checks that the quantity is still 1.
            Thread.Sleep(300);
            Assert.Equal(1, session.Position.Quantity);
            // At 6010 the same long is in profit, so this BUY is allowed to add the second
            // contract.
            session.account.Update_Price(session.instrument, 6010);
            session.Send("N_SIGNAL=BUY|N_SYMBOL=ES 12-26|N_QTY=1|N_TP_PIPS=8|");
            Assert.True(Session.Wait(() => session.Position.Quantity == 2));
        }
    }
}
