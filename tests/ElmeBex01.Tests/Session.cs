using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Example;
using NinjaTrader.Cbi;
using NinjaTrader.Core;
using NinjaTrader.Gui.Chart;
using NinjaTrader.NinjaScript;
using NinjaTrader.NinjaScript.Strategies;
using SignalRelay;

namespace Tests
{
    // The relay stand-in on 127.0.0.1:8764, the host's account, chart and primary instrument, and the
    // strategy loaded by the example's Host as NinjaTrader would load it.
    public sealed class Session : IDisposable
    {
        /// <summary>
        /// The relay serves this token, and Start passes the same one as input_client_token.
        /// </summary>
        public const string Token = "DEMO";
        public readonly Relay relay;
        public readonly Account account = new Account(100000);
        public readonly Instrument instrument = new Instrument("ES 12-26", 0.25, 6000);
        public readonly ChartControl chart = new ChartControl();
        public ElmeBex01 strategy;
        readonly List<string> log = new List<string>();

        public Session(bool relay_listening = true, bool with_account = true, string symbols = "")
        {
            // A new temporary folder per session keeps one test's symbols.txt from being read by
            // the next.
            Globals.UserDataDir = Directory.CreateTempSubdirectory().FullName + "/";
            File.WriteAllText(Globals.UserDataDir + "TradingRouter\\symbols.txt", symbols);
            NinjaScript.Logged += Collect;
            Account.All.Clear();
            if (with_account) Account.All.Add(account);
            // Without a relay, Send cannot be used, so such a session only suits Start. Dispose
            // allows for the null relay.
            if (!relay_listening) return;
            relay = new Relay(8764, new[] { Token });
            relay.Start();
        }

        public Session Start(params string[] inputs)
        {
            strategy = Host.Load(instrument, chart, new[] { "input_client_token=" + Token, "input_host=127.0.0.1" }.Concat(inputs).ToArray());
            return this;
        }

        // Started, and registered with the relay.
        public Session Connected(params string[] inputs)
        {
            Start(inputs);
            // Fails with "no registration" if the connected line is not logged within 10 seconds.
            Assert.True(Wait(() => Logged("Server is connected!")), "no registration");
            return this;
        }

        // Broadcasts the line and waits until the strategy has received it.
        public void Send(string line)
        {
            relay.Broadcast(line);
            // Matches the log prefix followed by the line. An identical line sent earlier already
            // satisfies this wait, so a repeated line returns at once.
            Assert.True(Wait(() => Logged("Received Message \"" + line)), "not received: " + line);
        }

        public bool Logged(string text) => Count(text) > 0;

        public int Count(string text)
        {
            lock (log) return log.Count(l => l.Contains(text));
        }

        /// <summary>
        /// The strategy's chart text is kept under the tag "comment". When it is unset, this gives
        /// an empty string, so Contains checks stay false instead of throwing.
        /// </summary>
        public string Chart => chart.Text("comment") ?? "";

        /// <summary>
        /// Polls every 20 ms and gives false once more than the limit (10 seconds by default) has
        /// passed without the condition holding.
        /// </summary>
        public static bool Wait(Func<bool> condition, int milliseconds = 10000)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.ElapsedMilliseconds > milliseconds) return false;
                Thread.Sleep(20);
            }
            return true;
        }

        public Position Position => Position_Of(instrument);

        /// <summary>
        /// Null when the account has no position in the instrument, which the tests read as flat.
        /// </summary>
        public Position Position_Of(Instrument held) => account.Positions.FirstOrDefault(p => p.Instrument == held);

        public Order[] Working => account.Orders.Where(o => o.OrderState == OrderState.Working).ToArray();

        void Collect(string message, LogLevel level)
        {
            lock (log) log.Add(message);
        }

        public void Dispose()
        {
            // The strategy is terminated before the relay stops and the accounts are cleared.
            strategy?.SetState(State.Terminated);
            relay?.Stop();
            NinjaScript.Logged -= Collect;
            Account.All.Clear();
        }
    }
}
