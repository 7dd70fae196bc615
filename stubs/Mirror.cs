// Stand-in for the Mirror networking library, which runs only inside Unity: a host and a client over TCP on this
// machine. Harmony intercepts [Command] and [ClientRpc] methods as Mirror's weaver would; [SyncVar] fields and
// SyncListInt contents go from the host to the client at the end of each host frame. Only what src/ calls.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using HarmonyLib;
using UnityEngine;

namespace Mirror
{
    public class SyncVarAttribute : Attribute { }
    public class CommandAttribute : Attribute { }
    public class ClientRpcAttribute : Attribute { }

    /// <summary>
    /// A plain List&lt;int&gt; with no change callback, unlike Mirror's SyncList, which reports
    /// each change.
    /// </summary>
    public class SyncListInt : List<int> { }

    public class NetworkWriter
    {
        readonly MemoryStream stream = new MemoryStream();

        // Zigzag, then seven bits a byte, so that small numbers of either sign take one byte.
        public void WritePackedInt32(int value)
        {
            var rest = (uint)((value << 1) ^ (value >> 31));
            for (; rest >= 0x80; rest >>= 7)
            {
                stream.WriteByte((byte)(rest | 0x80));
            }
            stream.WriteByte((byte)rest);
        }

        public byte[] ToArray() => stream.ToArray();
    }

    public class NetworkReader
    {
        readonly byte[] data;

        public NetworkReader(byte[] data)
        {
            this.data = data;
        }

        public int Length => data.Length;
        public int Position { get; private set; }

        public int ReadPackedInt32()
        {
            uint value = 0;
            for (var shift = 0; ; shift += 7)
            {
                if (Position >= data.Length) throw new EndOfStreamException();
                var b = data[Position++];
                value |= (uint)(b & 0x7F) << shift;
                if (b < 0x80) return (int)(value >> 1) ^ -(int)(value & 1);
            }
        }
    }

    public class NetworkConnection
    {
        readonly TcpClient tcp;

        internal NetworkConnection(TcpClient tcp)
        {
            this.tcp = tcp;
            new Thread(Receive) { IsBackground = true }.Start();
        }

        // A message goes as its length and its bytes; NetworkManager.Update handles what has arrived.
        void Receive()
        {
            var input = new BinaryReader(tcp.GetStream());
            try
            {
                while (true) NetworkManager.inbox.Enqueue((this, input.ReadBytes(input.ReadInt32())));
            }
            catch (Exception)
            {
                // closed
            }
        }

        internal void Send(NetworkWriter message)
        {
            var data = message.ToArray();
            tcp.GetStream().Write(BitConverter.GetBytes(data.Length).Concat(data).ToArray());
        }

        internal void Close() => tcp.Close();
    }

    public class NetworkIdentity : MonoBehaviour
    {
        public static readonly Dictionary<uint, NetworkIdentity> spawned = new Dictionary<uint, NetworkIdentity>();

        public uint netId { get; internal set; }
        internal bool hasAuthority;
        public NetworkConnection connectionToClient { get; internal set; }

        public void AssignClientAuthority(NetworkConnection conn)
        {
            connectionToClient = conn;
            conn.Send(NetworkManager.SpawnMessage(netId, true));
        }
    }

    public class NetworkBehaviour : MonoBehaviour
    {
        public bool isServer => NetworkManager.server;
        public bool hasAuthority => GetComponent<NetworkIdentity>().hasAuthority;
        public NetworkConnection connectionToClient => GetComponent<NetworkIdentity>().connectionToClient;
    }

    // Scene objects with a NetworkIdentity are numbered first, then the host's player, then the client's.
    // Messages: 0 spawn (netId, owner), 1 call (netId, method, arguments), 2 synced values (netId, values).
    public class NetworkManager : MonoBehaviour
    {
        public GameObject playerPrefab;
        public string networkAddress = "localhost";
        public int port = 7777;

        internal static bool server;
        internal static readonly ConcurrentQueue<(NetworkConnection from, byte[] message)> inbox = new ConcurrentQueue<(NetworkConnection, byte[])>();
        static NetworkConnection connection;
        static TcpListener listener;
        static List<MethodInfo> calls;
        static MethodBase arriving;
        static uint sceneObjects;
        static readonly Dictionary<uint, byte[]> synced = new Dictionary<uint, byte[]>();

        public void StartHost()
        {
            Setup();
            server = true;
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            new Thread(() =>
            {
                try
                {
                    inbox.Enqueue((new NetworkConnection(listener.AcceptTcpClient()), null));
                }
                catch (Exception)
                {
                    // stopped before a client came
                }
            }) { IsBackground = true }.Start();
            Spawn(sceneObjects + 1).hasAuthority = true;
        }

        public void StartClient()
        {
            Setup();
            // This connects at once and throws if no host is listening, unlike Mirror, whose
            // StartClient connects in the background and reports a failed connect as a disconnect.
            connection = new NetworkConnection(new TcpClient(networkAddress, port));
        }

        public void StopHost() => Stop();
        public void StopClient() => Stop();

        void Stop()
        {
            listener?.Stop();
            connection?.Close();
            listener = null;
            connection = null;
            server = false;
            foreach (var identity in NetworkIdentity.spawned.Values.Where(i => i.netId > sceneObjects))
            {
                Destroy(identity.gameObject);
            }
            NetworkIdentity.spawned.Clear();
            synced.Clear();
        }

        void Setup()
        {
            if (calls == null)
            {
                calls = GetType().Assembly.GetTypes()
                    .SelectMany(t => t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    .Where(m => m.IsDefined(typeof(CommandAttribute)) || m.IsDefined(typeof(ClientRpcAttribute))).ToList();
                var harmony = new Harmony("Mirror");
                var prefix = new HarmonyMethod(typeof(NetworkManager).GetMethod(nameof(Intercept), BindingFlags.Static | BindingFlags.NonPublic));
                calls.ForEach(m => harmony.Patch(m, prefix));
            }
            sceneObjects = 0;
            foreach (var identity in GameObject.all.Where(g => g.activeInHierarchy).Select(g => g.GetComponent<NetworkIdentity>()).Where(i => i != null))
            {
                identity.netId = ++sceneObjects;
                NetworkIdentity.spawned[identity.netId] = identity;
            }
        }

        NetworkIdentity Spawn(uint netId)
        {
            var identity = Instantiate(playerPrefab, null).GetComponent<NetworkIdentity>();
            identity.netId = netId;
            return NetworkIdentity.spawned[netId] = identity;
        }

        internal static NetworkWriter SpawnMessage(uint netId, bool owner)
        {
            var message = new NetworkWriter();
            message.WritePackedInt32(0);
            message.WritePackedInt32((int)netId);
            message.WritePackedInt32(owner ? 1 : 0);
            return message;
        }

        void Update()
        {
            while (inbox.TryDequeue(out var received))
            {
                if (received.message == null)
                {
                    Connected(received.from);
                }
                else if (received.from == connection)
                {
                    Handle(new NetworkReader(received.message));
                }
            }
        }

        // On the host: the client's player is spawned, and the client is told of both players.
        void Connected(NetworkConnection client)
        {
            connection = client;
            Spawn(sceneObjects + 2).connectionToClient = client;
            foreach (var identity in NetworkIdentity.spawned.Values.Where(i => i.netId > sceneObjects))
            {
                client.Send(SpawnMessage(identity.netId, identity.connectionToClient == client));
            }
        }

        void Handle(NetworkReader message)
        {
            var kind = message.ReadPackedInt32();
            var netId = (uint)message.ReadPackedInt32();
            if (kind == 0)
            {
                if (!NetworkIdentity.spawned.TryGetValue(netId, out var identity)) identity = Spawn(netId);
                identity.hasAuthority = message.ReadPackedInt32() != 0;
            }
            else if (kind == 1)
            {
                var method = calls[message.ReadPackedInt32()];
                var arguments = method.GetParameters().Select(p => Read(message, p.ParameterType)).ToArray();
                var target = NetworkIdentity.spawned[netId].gameObject.components.First(method.DeclaringType.IsInstanceOfType);
                arriving = method;
                method.Invoke(target, arguments);
            }
            else
            {
                foreach (var (behaviour, field) in SyncFields(NetworkIdentity.spawned[netId]))
                {
                    // The client's SyncListInt is replaced by a new list, not changed in place as
                    // in Mirror, so a reference kept to the old list goes stale.
                    field.SetValue(behaviour, Read(message, field.FieldType));
                }
            }
        }

        // The Harmony prefix of every [Command] and [ClientRpc]: a command runs at once on the host and is sent there
        // from the client; an RPC runs on the host and is sent to the client. A call that arrived runs its body here.
        static bool Intercept(MethodBase __originalMethod, NetworkBehaviour __instance, object[] __args)
        {
            if (arriving == __originalMethod)
            {
                arriving = null;
                return true;
            }
            var rpc = __originalMethod.IsDefined(typeof(ClientRpcAttribute));
            // A Command is sent without checking that the client owns the object, unlike Mirror,
            // which by default refuses a Command from a client without authority over it.
            if (rpc == server && connection != null)
            {
                var message = new NetworkWriter();
                message.WritePackedInt32(1);
                message.WritePackedInt32((int)__instance.GetComponent<NetworkIdentity>().netId);
                message.WritePackedInt32(calls.IndexOf((MethodInfo)__originalMethod));
                foreach (var argument in __args)
                {
                    Write(message, argument);
                }
                connection.Send(message);
            }
            return server;
        }

        /// <summary>
        /// Values go out in every host frame in which an object's bytes changed, not at Mirror's
        /// per-behaviour syncInterval of 0.1 seconds by default. No SyncVar hook is ever called
        /// here.
        /// </summary>
        void LateUpdate()
        {
            if (!server || connection == null) return;
            foreach (var identity in NetworkIdentity.spawned.Values)
            {
                var message = new NetworkWriter();
                message.WritePackedInt32(2);
                message.WritePackedInt32((int)identity.netId);
                foreach (var (behaviour, field) in SyncFields(identity))
                {
                    Write(message, field.GetValue(behaviour));
                }
                var values = message.ToArray();
                if (synced.TryGetValue(identity.netId, out var last) && last.SequenceEqual(values)) continue;
                synced[identity.netId] = values;
                connection.Send(message);
            }
        }

        /// <summary>
        /// Only public fields are found, so a private SyncVar or SyncListInt is not synced here,
        /// unlike Mirror, which syncs them whatever their access.
        /// </summary>
        static IEnumerable<(NetworkBehaviour, FieldInfo)> SyncFields(NetworkIdentity identity) =>
            identity.gameObject.components.OfType<NetworkBehaviour>().SelectMany(b => b.GetType().GetFields()
                .Where(f => f.IsDefined(typeof(SyncVarAttribute)) || f.FieldType == typeof(SyncListInt)).Select(f => (b, f)));

        // The types that src/ sends: int, bool, string, int[] and SyncListInt.
        static void Write(NetworkWriter writer, object value)
        {
            if (value is int number) writer.WritePackedInt32(number);
            else if (value is bool flag) writer.WritePackedInt32(flag ? 1 : 0);
            else GeneratedNetworkCode._WriteArrayInt32_None(writer, value is string text ? text.Select(c => (int)c).ToArray() : (value as List<int>)?.ToArray() ?? (int[])value);
        }

        static object Read(NetworkReader reader, Type type)
        {
            if (type == typeof(int)) return reader.ReadPackedInt32();
            if (type == typeof(bool)) return reader.ReadPackedInt32() != 0;
            var array = GeneratedNetworkCode._ReadArrayInt32_None(reader);
            if (type == typeof(string)) return array == null ? null : new string(array.Select(c => (char)c).ToArray());
            if (type != typeof(SyncListInt)) return array;
            var list = new SyncListInt();
            list.AddRange(array);
            return list;
        }
    }
}
