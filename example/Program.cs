// Plays NinjaTrader opening a chart of ES 12-26 with ElmeBex01 on a simulated account:
//   dotnet run --project example -- input_client_token=DEMO input_host=127.0.0.1 [name=value ...]
// then reads "price <instrument> <value>" lines, which move that market, until end of input.
using System;
using System.Globalization;
using System.Linq;
using Example;
using NinjaTrader.Cbi;
using NinjaTrader.Gui.Chart;
using NinjaTrader.NinjaScript;

// The strategy refuses to start when Account.All is empty, so a simulated account is registered
// before the strategy loads.
Account account = new Account(100000);
Account.All.Add(account);
Instrument instrument = new Instrument("ES 12-26", 0.25, 6000);
ChartControl chart = new ChartControl();
NinjaScript.Logged += (message, level) => Console.WriteLine("log " + level + ": " + message);
chart.TextChanged += text => Console.WriteLine("chart text:\n" + text.TrimEnd());
account.OrderUpdate += order => Console.WriteLine("order " + order);
account.PositionUpdate += position => Console.WriteLine("position " + position);

var strategy = Host.Load(instrument, chart, args);
string line;
while ((line = Console.ReadLine()) != null)
{
    string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
    if (words.Length < 3 || words[0] != "price")
    {
        Console.WriteLine("expected: price <instrument> <value>");
        continue;
    }
    // Instrument names may contain spaces, so every word between "price" and the last word forms
    // the name: "price ES 12-26 6001.25" moves "ES 12-26" to 6001.25.
    string name = string.Join(" ", words.Skip(1).Take(words.Length - 2));
    Instrument moved = Instrument.GetInstrument(name);
    if (moved == null) Console.WriteLine("unknown instrument " + name);
    else if (!double.TryParse(words[words.Length - 1], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out double price)) Console.WriteLine("not a price: " + words[words.Length - 1]);
    else account.Update_Price(moved, price);
}
// Terminating stops the strategy's loop thread and closes its socket before the process exits.
strategy.SetState(State.Terminated);
