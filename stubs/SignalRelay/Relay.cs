// Stand-in for the signal relay server that ElmeBex01 connects to (the vendor's, not to be had here).
// Listens on 127.0.0.1; every message is one type byte, its text, then a 0 byte. A registration
// "t:<token>,m:<secret>" with a served token is answered, any other has its connection closed;
// heartbeats are answered; Broadcast sends a line to every registered client with that client's secret.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SignalRelay
{
    public enum eTcpMessageType : byte
    {
        PERSISTENCE_REGISTER = 1,
        PERSISTENCE_VALID_REGISTER = 2,
        HEART_BEAT_REQUEST = 3,
        HEART_BEAT_RESPONSE = 4,
        RETURN_BROADCAST = 5
    }

    public class Relay
    {
        readonly TcpListener listener;
        readonly HashSet<string> tokens;
        readonly List<Socket> clients = new List<Socket>();
        readonly Dictionary<Socket, string> secrets = new Dictionary<Socket, string>();

        public Relay(int port, IEnumerable<string> served_tokens)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            tokens = new HashSet<string>(served_tokens);
        }

        public void Start()
        {
            listener.Start();
            new Thread(Accept) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            listener.Stop();
            Drop_Clients();
        }

        // Closes every client's connection and keeps listening.
        public void Drop_Clients()
        {
            lock (clients)
            {
                foreach (Socket client in clients) client.Close();
                clients.Clear();
                secrets.Clear();
            }
        }

        public void Broadcast(string line)
        {
            KeyValuePair<Socket, string>[] registered;
            lock (clients) registered = secrets.ToArray();
            foreach (KeyValuePair<Socket, string> client in registered)
            {
                Send(client.Key, eTcpMessageType.RETURN_BROADCAST, "B|" + client.Value + "|" + line);
            }
            Console.WriteLine("broadcast to " + registered.Length + " client(s): " + line);
        }

        void Accept()
        {
            try
            {
                while (true)
                {
                    Socket client = listener.AcceptSocket();
                    lock (clients) clients.Add(client);
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            }
            catch (SocketException) { }
            catch (InvalidOperationException) { }
        }

        void Serve(Socket client)
        {
            List<byte> message = new List<byte>();
            byte[] buffer = new byte[1024];
            try
            {
                int read;
                while ((read = client.Receive(buffer)) > 0)
                {
                    for (int i = 0; i < read; i++)
                    {
                        if (buffer[i] != 0)
                        {
                            message.Add(buffer[i]);
                            continue;
                        }
                        if (message.Count > 0 && !Handle(client, message[0], Encoding.UTF8.GetString(message.ToArray(), 1, message.Count - 1)))
                        {
                            client.Close();
                            return;
                        }
                        message.Clear();
                    }
                }
            }
            catch (SocketException) { }
            catch (ObjectDisposedException) { }
            lock (clients)
            {
                clients.Remove(client);
                secrets.Remove(client);
            }
            client.Close();
        }

        // False closes the connection.
        bool Handle(Socket client, byte type, string text)
        {
            if (type == (byte)eTcpMessageType.HEART_BEAT_REQUEST)
            {
                Console.WriteLine("heartbeat");
                Send(client, eTcpMessageType.HEART_BEAT_RESPONSE, "");
                return true;
            }
            if (type != (byte)eTcpMessageType.PERSISTENCE_REGISTER) return true;
            int comma = text.IndexOf(",m:");
            string token = text.StartsWith("t:") && comma > 0 ? text.Substring(2, comma - 2) : "";
            if (!tokens.Contains(token))
            {
                Console.WriteLine("refused registration: " + text);
                lock (clients) clients.Remove(client);
                return false;
            }
            lock (clients) secrets[client] = text.Substring(comma + 3);
            Console.WriteLine("registered token " + token + " with secret " + text.Substring(comma + 3));
            Send(client, eTcpMessageType.PERSISTENCE_VALID_REGISTER, "");
            return true;
        }

        static void Send(Socket client, eTcpMessageType type, string text)
        {
            byte[] body = Encoding.UTF8.GetBytes(text);
            byte[] message = new byte[body.Length + 2];
            message[0] = (byte)type;
            body.CopyTo(message, 1);
            try
            {
                client.Send(message);
            }
            catch (SocketException) { }
            catch (ObjectDisposedException) { }
        }
    }
}
