using System.Threading;
using Example;
using NinjaTrader.Cbi;
using NinjaTrader.NinjaScript;

namespace Tests
{
    // Starting the strategy against the relay stand-in, and the ways a start fails.
    public class StartTests
    {
        [Fact]
        public void Start_registers_shows_it_is_active_and_trades_a_broadcast()
        {
            using Session session = new Session().Connected();
            Assert.True(Session.Wait(() => session.Chart.Contains(" Strategy is active") && session.Chart.Contains("Strategy in Active Hour: Yes")), session.Chart);
            session.Send("N_SIGNAL=BUY|N_SYMBOL=ES 12-26|N_QTY=2|");
            Assert.True(Session.Wait(() => session.Position?.MarketPosition == MarketPosition.Long && session.Position.Quantity == 2));
        }

        [Fact]
        public void Without_a_chart_it_registers_and_trades()
        {
            using Session session = new Session();
            // A null chart argument loads the strategy with no chart, so success is read from the
            // log instead of from chart text.
            session.strategy = Host.Load(session.instrument, null, "input_client_token=" + Session.Token, "input_host=127.0.0.1");
            Assert.True(Session.Wait(() => session.Logged("Server is connected!")));
            session.Send("N_SIGNAL=BUY|N_SYMBOL=ES 12-26|N_QTY=1|");
            Assert.True(Session.Wait(() => session.Position?.Quantity == 1));
        }

        [Fact]
        public void No_relay_listening_stops_with_ES0001_and_no_main_loop()
        {
            using Session session = new Session(relay_listening: false).Start();
            // This is read without waiting, so the refusal is expected to be logged by the time
            // Start returns.
            Assert.True(session.Logged("ES0001: Cannot start strategy!"));
            // After the pause the chart must still begin with the error, which shows that no main
            // loop started and overwrote it.
            Thread.Sleep(1500);
            Assert.StartsWith("ES0001", session.Chart);
        }

        [Fact]
        public void A_token_the_relay_does_not_serve_ends_with_ES0002()
        {
            using Session session = new Session().Start("input_client_token=WRONG");
            Assert.True(Session.Wait(() => session.Logged("ES0002: Cannot start script!")));
            Thread.Sleep(1500);
            Assert.StartsWith("ES0002", session.Chart);
        }

        [Fact]
        public void A_dropped_connection_is_registered_again()
        {
            using Session session = new Session().Connected();
            session.relay.Drop_Clients();
            Assert.True(Session.Wait(() => session.Logged("Server is connected again!")));
        }

        [Fact]
        public void A_stopped_relay_is_awaited_at_the_connected_pace()
        {
            using Session session = new Session().Connected();
            session.relay.Stop();
            Thread.Sleep(3000);
            // Between one and five disconnect lines in three seconds means reconnects keep a
            // steady pace, neither giving up nor retrying in a tight loop.
            Assert.InRange(session.Count("Disconnected from AlriNo Server"), 1, 5);
        }

        [Fact]
        public void No_account_stops_with_ES0053()
        {
            using Session session = new Session(with_account: false).Start();
            Assert.True(session.Logged("ES0053: You don't have Ninja account."));
            Assert.StartsWith("ES0053", session.Chart);
        }

        [Fact]
        public void Terminated_ends_the_main_loop()
        {
            using Session session = new Session().Connected();
            // The state is set from another thread so that a main loop that never ends fails the
            // five-second join instead of hanging the test run.
            Thread terminate = new Thread(() => session.strategy.SetState(State.Terminated));
            terminate.Start();
            Assert.True(terminate.Join(5000));
        }
    }
}
