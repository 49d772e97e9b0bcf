// Stand-in for the signal relay server: dotnet run --project stubs/SignalRelay -- --token DEMO [--port 8764]
// Each line typed on standard input is broadcast to every registered client.
using System;
using System.Collections.Generic;
using SignalRelay;

int port = 8764;
List<string> tokens = new List<string>();
for (int i = 0; i + 1 < args.Length; i += 2)
{
    if (args[i] == "--token") tokens.Add(args[i + 1]);
    else if (args[i] == "--port") port = int.Parse(args[i + 1]);
}
Relay relay = new Relay(port, tokens);
relay.Start();
Console.WriteLine("relay listening on 127.0.0.1:" + port + " for token(s): " + string.Join(", ", tokens));
string line;
while ((line = Console.ReadLine()) != null)
{
    if (line.Trim() != "") relay.Broadcast(line.Trim());
}
relay.Stop();
