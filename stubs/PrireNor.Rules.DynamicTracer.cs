// Stand-in for the missing product library PrireNor.Rules.DynamicTracer: live rule tracing over a
// WebSocket. Each open session is kept while its socket is open; a message from the client sets the
// session's filter (a rule name, empty for all) and is acknowledged; Trace(rule, message) sends a
// trace event to every session whose filter matches.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web.WebSockets;
using Newtonsoft.Json.Linq;

namespace PrireNor.Rules.DynamicTracer
{
    public partial class ServerWebSocket
    {
        private static readonly List<ServerWebSocket> _sessions = new List<ServerWebSocket>();

        private WebSocket _socket;

        /// <summary>The rule name this session traces (null or empty: every rule).</summary>
        public string Filter { get; private set; }

        public static int OpenSessions
        {
            get { lock (_sessions) { return _sessions.Count; } }
        }

        public async Task ProcessWebSocketRequestAsync(AspNetWebSocketContext context)
        {
            _socket = context.WebSocket;
            lock (_sessions) { _sessions.Add(this); }
            try
            {
                var buffer = new byte[4096];
                while (_socket.State == WebSocketState.Open)
                {
                    var received = await _socket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);
                    if (received.MessageType == WebSocketMessageType.Close)
                    {
                        await _socket.CloseAsync(WebSocketCloseStatus.NormalClosure, string.Empty, CancellationToken.None);
                        break;
                    }
                    Filter = Encoding.UTF8.GetString(buffer, 0, received.Count).Trim();
                    await SendAsync(new JObject { ["status"] = "tracing", ["rule"] = Filter }.ToString(Newtonsoft.Json.Formatting.None));
                }
            }
            finally
            {
                lock (_sessions) { _sessions.Remove(this); }
            }
        }

        /// <summary>Sends a rule's trace event to the sessions that trace that rule.</summary>
        public static void Trace(string rule, string message)
        {
            List<ServerWebSocket> sessions;
            lock (_sessions) { sessions = _sessions.ToList(); }
            var text = new JObject { ["rule"] = rule, ["message"] = message, ["time"] = DateTime.Now }.ToString(Newtonsoft.Json.Formatting.None);
            foreach (var session in sessions.Where(s => string.IsNullOrEmpty(s.Filter) || string.Equals(s.Filter, rule, StringComparison.OrdinalIgnoreCase)))
            {
                session.SendAsync(text).Wait();
            }
        }

        private Task SendAsync(string text)
        {
            var bytes = Encoding.UTF8.GetBytes(text);
            return _socket.SendAsync(new ArraySegment<byte>(bytes), WebSocketMessageType.Text, true, CancellationToken.None);
        }
    }
}
