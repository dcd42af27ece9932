// SQL Server stand-in: the listener. Answers System.Data.SqlClient in TDS on 127.0.0.1, one thread a
// connection, each with its own session of the engine. Start() listens (port 0: a free one, see Port);
// Dispose() stops it and closes the connections.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using SqlServerStub.Tds;

namespace SqlServerStub
{
    public sealed class SqlServerHost : IDisposable
    {
        readonly SqlSettings settings;
        readonly ISqlEngine engine;
        readonly List<TcpClient> clients = new List<TcpClient>();
        TcpListener listener;
        int lastSpid = 50;

        /// <summary>The port it listens at, once started.</summary>
        public int Port { get; private set; }
        /// <summary>Gets a line for each connection that fails; null for none.</summary>
        public Action<string> Log { get; set; }

        public SqlServerHost(SqlSettings settings, ISqlEngine engine)
        {
            this.settings = settings;
            this.engine = engine;
        }

        public void Start()
        {
            listener = new TcpListener(IPAddress.Loopback, settings.Port);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            new Thread(Loop) { IsBackground = true, Name = "SqlServer" }.Start();
        }

        void Loop()
        {
            while (true)
            {
                TcpClient client;
                try { client = listener.AcceptTcpClient(); }
                catch { return; }
                client.NoDelay = true;
                lock (clients) clients.Add(client);
                var spid = (ushort)Interlocked.Increment(ref lastSpid);
                new Thread(() => Serve(client, spid)) { IsBackground = true, Name = "SqlServer " + spid }.Start();
            }
        }

        void Serve(TcpClient client, ushort spid)
        {
            try { new TdsConnection(client.GetStream(), engine, settings.Login, settings.Password, spid, Log).Run(); }
            catch (Exception e) { Log?.Invoke("connection " + spid + " failed: " + e.Message); }
            finally
            {
                lock (clients) clients.Remove(client);
                try { client.Close(); } catch { }
            }
        }

        public void Dispose()
        {
            try { listener?.Stop(); } catch { }
            lock (clients)
            {
                foreach (var c in clients)
                    try { c.Close(); } catch { }
                clients.Clear();
            }
        }
    }
}
