// Stand-in for SQL Server: a TDS endpoint on a loopback port that hands each statement, with its
// parameters bound by name, to an in-process SQLite database. The FlexiCapture tables stand in a
// schema attached as dbo, so the library's SQL runs unchanged. No encryption, any login accepted;
// it serves SQL batches and RPCs of sp_executesql, and answers anything else with an error.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Data.Sqlite;

namespace SqlServer
{
    /// <summary>
    /// Accepts any number of connections and serves each on its own task, reading one client
    /// message at a time and writing one response message. All statements go through a single
    /// SQLite connection under a lock, so they run one after another. Results come back with every
    /// column typed as nullable nvarchar and each value converted to invariant-culture text, unlike
    /// SQL Server, which sends each column's own type. Statements run as SQLite SQL, so T-SQL that
    /// SQLite lacks, such as TOP, comes back as an error message.
    /// </summary>
    public sealed class TdsServer : IDisposable
    {
        private const string FlexiCaptureSchema = @"
            create table dbo.Principal (Id integer primary key, Name text not null, TenantId integer);
            create table dbo.PrincipalLink (PrincipalId integer not null, OwnerId integer not null);
            create table dbo.Project (Id integer primary key, Name text, TenantId integer);
            create table dbo.PrincipalPermission (PrincipalId integer not null, RoleType integer not null, IsAllowed text not null);";

        private const byte PreLogin = 0x12, Login7 = 0x10, SqlBatch = 0x01, Rpc = 0x03, Attention = 0x06, TabularResult = 0x04;
        private const byte Done = 0xFD, DoneProc = 0xFE, DoneInProc = 0xFF;
        private const int PacketSize = 4096;

        private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
        private readonly SqliteConnection _database = new SqliteConnection("Data Source=:memory:");

        private TdsServer()
        {
            _database.Open();
            Execute("attach database ':memory:' as dbo");
            Execute(FlexiCaptureSchema);
            _listener.Start();
            Port = ((IPEndPoint) _listener.LocalEndpoint).Port;
            _ = AcceptAsync();
        }

        public int Port { get; }

        public string ConnectionString => $"Data Source=127.0.0.1,{Port};User ID=sa;Password=stand-in;Encrypt=False;Connect Timeout=5";

        public static TdsServer Start() => new TdsServer();

        /// <summary>Runs a statement, such as an insert of the rows a run needs, with its parameters bound by name.</summary>
        public void Execute(string sql, params (string Name, object Value)[] parameters)
        {
            lock (_database)
            using (var command = CreateCommand(sql, parameters))
                command.ExecuteNonQuery();
        }

        public void Dispose()
        {
            _listener.Stop();
            _database.Dispose();
        }

        private SqliteCommand CreateCommand(string sql, IEnumerable<(string Name, object Value)> parameters)
        {
            var command = new SqliteCommand(sql, _database);
            foreach (var (name, value) in parameters)
                command.Parameters.AddWithValue(name, value ?? DBNull.Value);
            return command;
        }

        private async Task AcceptAsync()
        {
            while (true)
            {
                TcpClient client;
                try { client = await _listener.AcceptTcpClientAsync(); }
                catch (Exception) { return; }
                _ = Task.Run(() => Serve(client));
            }
        }

        private void Serve(TcpClient client)
        {
            using (client)
            using (var stream = client.GetStream())
            {
                try
                {
                    while (TryReadMessage(stream, out var type, out var payload))
                    {
                        var response = new TokenWriter();
                        switch (type)
                        {
                            case PreLogin: response.WritePreLoginResponse(); break;
                            case Login7: response.WriteLoginResponse(); break;
                            case SqlBatch: Run(response, Encoding.Unicode.GetString(payload[SkipAllHeaders(payload)..]), new List<(string, object)>(), Done); break;
                            case Rpc: RunRpc(response, payload); break;
                            // Attention only gets a done token with the attention bit set. There
                            // is nothing to cancel, because every statement finishes before the
                            // next message is read, whereas SQL Server stops the running request.
                            case Attention: response.WriteDone(Done, 0x0020, 0); break;
                            default: response.WriteError($"The request type 0x{type:X2} is not served"); response.WriteDone(Done, 0x0002, 0); break;
                        }
                        Send(stream, response.ToArray());
                    }
                }
                catch (IOException) { }
                catch (ObjectDisposedException) { }
            }
        }

        private void RunRpc(TokenWriter response, byte[] payload)
        {
            var reader = new PayloadReader(payload, SkipAllHeaders(payload));
            var nameLength = reader.UInt16();
            var procedure = nameLength == 0xFFFF ? (reader.UInt16() == 10 ? "sp_executesql" : "") : reader.Unicode(nameLength);
            reader.UInt16(); // option flags
            var parameters = new List<(string Name, object Value)>();
            try
            {
                while (!reader.AtEnd && reader.Peek() < 0x80)
                    parameters.Add(reader.Parameter());
            }
            catch (NotSupportedException e)
            {
                procedure = e.Message;
            }
            if (!procedure.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase) || parameters.Count == 0)
            {
                response.WriteError($"Only sp_executesql is served, not '{procedure}'");
                response.WriteDone(DoneProc, 0x0002, 0);
                return;
            }
            // The statement comes first, then the declaration of its parameters, then their values.
            Run(response, (string) parameters[0].Value, parameters.Skip(2), DoneProc);
        }

        private void Run(TokenWriter response, string sql, IEnumerable<(string Name, object Value)> parameters, byte doneToken)
        {
            var innerDone = doneToken == DoneProc ? DoneInProc : Done;
            try
            {
                lock (_database)
                using (var command = CreateCommand(sql, parameters))
                using (var reader = command.ExecuteReader())
                {
                    do
                    {
                        if (reader.FieldCount == 0) continue;
                        response.WriteColumns(Enumerable.Range(0, reader.FieldCount).Select(reader.GetName).ToList());
                        var count = 0;
                        while (reader.Read())
                        {
                            response.WriteRow(Enumerable.Range(0, reader.FieldCount)
                                .Select(i => reader.IsDBNull(i) ? null : Convert.ToString(reader.GetValue(i), CultureInfo.InvariantCulture)));
                            count++;
                        }
                        response.WriteDone(innerDone, 0x0011, count);
                    } while (reader.NextResult());
                }
                if (doneToken == DoneProc) response.WriteReturnStatus(0);
                response.WriteDone(doneToken, 0, 0);
            }
            catch (SqliteException e)
            {
                response.WriteError(e.Message);
                response.WriteDone(doneToken, 0x0002, 0);
            }
        }

        private static int SkipAllHeaders(byte[] payload) => payload.Length >= 4 ? BitConverter.ToInt32(payload, 0) : 0;

        private static bool TryReadMessage(Stream stream, out byte type, out byte[] payload)
        {
            var message = new MemoryStream();
            var header = new byte[8];
            type = 0;
            do
            {
                if (!TryReadExactly(stream, header)) { payload = null; return false; }
                type = header[0];
                var body = new byte[((header[2] << 8) | header[3]) - 8];
                if (!TryReadExactly(stream, body)) { payload = null; return false; }
                message.Write(body, 0, body.Length);
            } while ((header[1] & 0x01) == 0);
            payload = message.ToArray();
            return true;
        }

        private static bool TryReadExactly(Stream stream, byte[] buffer)
        {
            for (var read = 0; read < buffer.Length;)
            {
                var n = stream.Read(buffer, read, buffer.Length - read);
                if (n == 0) return false;
                read += n;
            }
            return true;
        }

        private static void Send(Stream stream, byte[] payload)
        {
            byte packetId = 1;
            for (var offset = 0; offset == 0 || offset < payload.Length; offset += PacketSize - 8)
            {
                var length = Math.Min(PacketSize - 8, payload.Length - offset);
                var last = offset + length >= payload.Length;
                var packet = new byte[length + 8];
                packet[0] = TabularResult;
                packet[1] = (byte) (last ? 0x01 : 0x00);
                packet[2] = (byte) (packet.Length >> 8);
                packet[3] = (byte) packet.Length;
                packet[6] = packetId++;
                Array.Copy(payload, offset, packet, 8, length);
                stream.Write(packet, 0, packet.Length);
                if (last) break;
            }
        }
    }
}
