// Stand-in for the Mirror networking library's NetworkManager, NetworkServer, NetworkClient and
// NetworkManagerHUD: one server and its clients over TCP on this machine. Sockets are read on
// background threads into a queue that the engine loop empties after each frame; spawning, state and
// messages all run on the loop. A client makes its copy of a spawned object from the prefab of the same
// name, and gets the [SyncVar] fields and SyncLists whenever their bytes change. The host's own client
// shares the server's objects.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using UnityEngine;

namespace Mirror
{
    /// <summary>
    /// The kinds of frames, the queue of what the sockets received, and the state of an object.
    /// </summary>
    static class NetworkLoop
    {
        internal const int Spawn = 1, State = 2, Destroy = 3, Ready = 4, AddPlayer = 5, Message = 6;
        internal static readonly ConcurrentQueue<Action> inbox = new ConcurrentQueue<Action>();
        internal static NetworkManager manager;
        static readonly Dictionary<Type, FieldInfo[]> syncFields = new Dictionary<Type, FieldInfo[]>();

        /// <summary>
        /// Runs the network after every frame, for this manager.
        /// </summary>
        internal static void Begin(NetworkManager m)
        {
            manager = m;
            EngineLoop.FrameEnded -= Tick;
            EngineLoop.FrameEnded += Tick;
        }

        static void Tick()
        {
            try
            {
                while (inbox.TryDequeue(out Action received))
                {
                    received();
                }
                if (NetworkServer.active)
                {
                    NetworkServer.SendChanges();
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        internal static byte[] Frame(int kind, uint netId, Action<NetworkWriter> write = null)
        {
            NetworkWriter w = new NetworkWriter();
            w.WriteInt(kind);
            w.WriteUInt(netId);
            write?.Invoke(w);
            return w.ToArray();
        }

        /// <summary>
        /// The [SyncVar] fields and SyncLists of each NetworkBehaviour on the object, in order.
        /// </summary>
        static IEnumerable<(NetworkBehaviour, FieldInfo)> SyncFields(NetworkIdentity identity)
        {
            foreach (NetworkBehaviour b in identity.GetComponents<NetworkBehaviour>())
            {
                if (!syncFields.TryGetValue(b.GetType(), out FieldInfo[] fields))
                {
                    List<FieldInfo> found = new List<FieldInfo>();
                    for (Type t = b.GetType(); t != typeof(NetworkBehaviour); t = t.BaseType)
                    {
                        found.AddRange(t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                            .Where(f => f.IsDefined(typeof(SyncVarAttribute)) || typeof(ISyncList).IsAssignableFrom(f.FieldType)));
                    }
                    syncFields[b.GetType()] = fields = found.ToArray();
                }
                foreach (FieldInfo f in fields)
                {
                    yield return (b, f);
                }
            }
        }

        internal static byte[] WriteState(NetworkIdentity identity)
        {
            NetworkWriter w = new NetworkWriter();
            foreach ((NetworkBehaviour b, FieldInfo f) in SyncFields(identity))
            {
                if (f.GetValue(b) is ISyncList list)
                {
                    list.WriteTo(w);
                }
                else
                {
                    Serializers.Write(w, f.FieldType, f.GetValue(b));
                }
            }
            return w.ToArray();
        }

        internal static void ReadState(NetworkIdentity identity, byte[] state)
        {
            NetworkReader r = new NetworkReader(state);
            foreach ((NetworkBehaviour b, FieldInfo f) in SyncFields(identity))
            {
                if (f.GetValue(b) is ISyncList list)
                {
                    list.ReadFrom(r);
                }
                else
                {
                    f.SetValue(b, Serializers.Read(r, f.FieldType));
                }
            }
        }
    }

    public static class NetworkServer
    {
        public static bool active;
        public static readonly Dictionary<int, NetworkConnectionToClient> connections = new Dictionary<int, NetworkConnectionToClient>();
        static readonly Dictionary<string, Action<NetworkConnection, NetworkReader>> handlers = new Dictionary<string, Action<NetworkConnection, NetworkReader>>();
        static readonly Dictionary<uint, NetworkIdentity> spawned = new Dictionary<uint, NetworkIdentity>();
        static uint nextNetId = 1;
        static int nextConnectionId;
        static TcpListener listener;

        /// <summary>
        /// The requireAuthentication argument is ignored here, so a handler runs whether or not the
        /// connection has authenticated; in Mirror, when it is true, a message from an
        /// unauthenticated connection closes that connection instead of reaching the handler.
        /// </summary>
        public static void RegisterHandler<T>(Action<NetworkConnection, T> handler, bool requireAuthentication = true) where T : struct, NetworkMessage
        {
            handlers[typeof(T).FullName] = (conn, reader) => handler(conn, reader.Read<T>());
        }

        /// <summary>
        /// Listens on the loopback address; each client is accepted on a background thread.
        /// </summary>
        internal static bool Listen()
        {
            // Binds only the loopback address, so clients on other machines cannot reach this
            // server; Mirror's standard transports listen on all interfaces.
            TcpListener l = new TcpListener(IPAddress.Loopback, Transport.port);
            try
            {
                l.Start();
            }
            catch (SocketException e)
            {
                Debug.LogError($"Server: cannot listen on port {Transport.port}: {e.Message}");
                return false;
            }
            listener = l;
            active = true;
            Debug.Log($"Server: listening on port {Transport.port}");
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        TcpClient client = l.AcceptTcpClient();
                        NetworkConnectionToClient conn = new NetworkConnectionToClient { connectionId = Interlocked.Increment(ref nextConnectionId) };
                        conn.Run(() => client, () => Connected(conn, l), frame => Received(conn, frame));
                    }
                }
                catch (Exception)
                {
                }
            }) { IsBackground = true }.Start();
            return true;
        }

        /// <summary>
        /// Closes the listener and every connection and destroys the spawned objects.
        /// </summary>
        internal static void Shutdown()
        {
            listener?.Stop();
            listener = null;
            foreach (NetworkConnectionToClient conn in connections.Values)
            {
                conn.Close();
            }
            foreach (NetworkIdentity identity in spawned.Values.Where(i => i != null))
            {
                UnityEngine.Object.Destroy(identity.gameObject);
            }
            connections.Clear();
            spawned.Clear();
            handlers.Clear();
            active = false;
        }

        static void Connected(NetworkConnectionToClient conn, TcpListener from)
        {
            if (from != listener)
            {
                conn.Close();
                return;
            }
            connections[conn.connectionId] = conn;
            Debug.Log($"Server: {conn} connected");
            NetworkLoop.manager.OnServerConnect(conn);
        }

        static void Received(NetworkConnectionToClient conn, byte[] frame)
        {
            if (!connections.ContainsKey(conn.connectionId) || connections[conn.connectionId] != conn)
            {
                return;
            }
            if (frame == null)
            {
                connections.Remove(conn.connectionId);
                conn.Close();
                Debug.Log($"Server: {conn} disconnected");
                NetworkLoop.manager.OnServerDisconnect(conn);
                foreach (NetworkIdentity identity in conn.observing)
                {
                    identity.observers.Remove(conn.connectionId);
                }
                return;
            }
            NetworkReader r = new NetworkReader(frame);
            int kind = r.ReadInt();
            r.ReadUInt();
            if (kind == NetworkLoop.Ready)
            {
                NetworkLoop.manager.OnServerReady(conn);
            }
            else if (kind == NetworkLoop.AddPlayer)
            {
                NetworkLoop.manager.OnServerAddPlayer(conn);
            }
            else if (kind == NetworkLoop.Message)
            {
                Handle(conn, r.ReadString(), r.ReadBytes());
            }
        }

        internal static void Handle(NetworkConnection conn, string type, byte[] payload)
        {
            if (handlers.TryGetValue(type, out Action<NetworkConnection, NetworkReader> handler))
            {
                handler(conn, new NetworkReader(payload));
            }
            else
            {
                Debug.Log($"Server: no handler for {type}");
            }
        }

        /// <summary>
        /// Marks the connection ready and shows it every spawned object.
        /// </summary>
        internal static void SetClientReady(NetworkConnection conn)
        {
            conn.isReady = true;
            foreach (NetworkIdentity identity in spawned.Values.ToList())
            {
                Show(identity, (NetworkConnectionToClient)conn);
            }
        }

        /// <summary>
        /// The host's own client shares the object; a remote one gets a copy with its state.
        /// </summary>
        static void Show(NetworkIdentity identity, NetworkConnectionToClient conn)
        {
            identity.observers[conn.connectionId] = conn;
            conn.observing.Add(identity);
            if (conn.socket == null)
            {
                identity.isClient = true;
                return;
            }
            GameObject prefab = identity.gameObject.sourcePrefab;
            conn.Send(NetworkLoop.Frame(NetworkLoop.Spawn, identity.netId, w =>
            {
                w.WriteString(prefab != null ? prefab.name : identity.name);
                w.WriteBool(identity.connectionToClient == conn);
                w.WriteBytes(NetworkLoop.WriteState(identity));
            }));
        }

        public static void Spawn(GameObject obj)
        {
            NetworkIdentity identity = obj.GetComponent<NetworkIdentity>();
            identity.netId = nextNetId++;
            identity.isServer = true;
            spawned[identity.netId] = identity;
            foreach (NetworkConnectionToClient conn in connections.Values.Where(c => c.isReady).ToList())
            {
                Show(identity, conn);
            }
        }

        public static void Destroy(GameObject obj)
        {
            NetworkIdentity identity = obj.GetComponent<NetworkIdentity>();
            if (identity != null && spawned.Remove(identity.netId))
            {
                Unspawn(identity);
            }
            UnityEngine.Object.Destroy(obj);
        }

        static void Unspawn(NetworkIdentity identity)
        {
            foreach (NetworkConnection conn in identity.observers.Values)
            {
                conn.observing.Remove(identity);
                conn.Send(NetworkLoop.Frame(NetworkLoop.Destroy, identity.netId));
            }
        }

        public static bool AddPlayerForConnection(NetworkConnection conn, GameObject player)
        {
            NetworkIdentity identity = player.GetComponent<NetworkIdentity>();
            identity.connectionToClient = conn;
            identity.isLocalPlayer = conn.socket == null;
            conn.identity = identity;
            Spawn(player);
            return true;
        }

        /// <summary>
        /// Sends each object's state to its remote observers when its bytes have changed.
        /// </summary>
        internal static void SendChanges()
        {
            foreach ((uint netId, NetworkIdentity identity) in spawned.ToList())
            {
                if (identity == null)
                {
                    spawned.Remove(netId);
                    Unspawn(identity);
                    continue;
                }
                if (!identity.observers.Values.Any(c => c.socket != null))
                {
                    continue;
                }
                byte[] state = NetworkLoop.WriteState(identity);
                if (identity.lastState != null && state.AsSpan().SequenceEqual(identity.lastState))
                {
                    continue;
                }
                identity.lastState = state;
                byte[] frame = NetworkLoop.Frame(NetworkLoop.State, netId, w => w.WriteBytes(state));
                foreach (NetworkConnection conn in identity.observers.Values)
                {
                    conn.Send(frame);
                }
            }
        }
    }

    public static class NetworkClient
    {
        public static bool active;
        public static bool isConnected;
        public static NetworkConnection connection;
        static readonly Dictionary<uint, NetworkIdentity> spawned = new Dictionary<uint, NetworkIdentity>();

        /// <summary>
        /// channelId is ignored here: every message goes over the one TCP stream, reliably and in
        /// order, even where Mirror would use its unreliable channel.
        /// </summary>
        public static void Send<T>(T message, int channelId = Channels.Reliable) where T : struct, NetworkMessage
        {
            NetworkWriter writer = new NetworkWriter();
            writer.Write(message);
            byte[] payload = writer.ToArray();
            if (!isConnected)
            {
                Debug.LogError($"Client: not connected, {typeof(T).Name} not sent");
            }
            else if (connection.socket == null)
            {
                NetworkServer.Handle(connection, typeof(T).FullName, payload);
            }
            else
            {
                connection.Send(NetworkLoop.Frame(NetworkLoop.Message, 0, w =>
                {
                    w.WriteString(typeof(T).FullName);
                    w.WriteBytes(payload);
                }));
            }
        }

        internal static void Connect(string address)
        {
            NetworkConnectionToServer conn = new NetworkConnectionToServer();
            connection = conn;
            conn.Run(() => new TcpClient(address, Transport.port), () => Connected(conn), frame => Received(conn, frame));
        }

        static void Connected(NetworkConnection conn)
        {
            if (conn == connection)
            {
                isConnected = true;
                Debug.Log($"Client: connected on port {Transport.port}");
                NetworkLoop.manager.OnClientConnect();
            }
        }

        /// <summary>
        /// Asks the server for the spawned objects (the host's client is shown them at once).
        /// </summary>
        internal static void Ready()
        {
            if (connection.socket == null)
            {
                NetworkLoop.manager.OnServerReady(connection);
            }
            else
            {
                connection.Send(NetworkLoop.Frame(NetworkLoop.Ready, 0));
            }
        }

        internal static void AddPlayer()
        {
            if (connection.socket == null)
            {
                NetworkLoop.manager.OnServerAddPlayer(connection);
            }
            else
            {
                connection.Send(NetworkLoop.Frame(NetworkLoop.AddPlayer, 0));
            }
        }

        static void Received(NetworkConnection conn, byte[] frame)
        {
            if (conn != connection)
            {
                return;
            }
            if (frame == null)
            {
                Debug.Log(isConnected ? "Client: disconnected" : "Client: cannot connect");
                Disconnect();
                NetworkLoop.manager.OnClientDisconnect();
                return;
            }
            NetworkReader r = new NetworkReader(frame);
            int kind = r.ReadInt();
            uint netId = r.ReadUInt();
            spawned.TryGetValue(netId, out NetworkIdentity identity);
            if (kind == NetworkLoop.Spawn)
            {
                Spawn(netId, r.ReadString(), r.ReadBool(), r.ReadBytes());
            }
            else if (identity != null && kind == NetworkLoop.State)
            {
                NetworkLoop.ReadState(identity, r.ReadBytes());
            }
            else if (identity != null && kind == NetworkLoop.Destroy)
            {
                spawned.Remove(netId);
                connection.observing.Remove(identity);
                UnityEngine.Object.Destroy(identity.gameObject);
            }
        }

        /// <summary>
        /// Makes the client's copy of a server object from the prefab of that name, with its state,
        /// before the copy's first Start.
        /// </summary>
        static void Spawn(uint netId, string prefabName, bool isLocalPlayer, byte[] state)
        {
            NetworkManager m = NetworkLoop.manager;
            // The prefab is matched by name; Mirror matches the spawn message's asset id against
            // the registered prefabs, so prefabs that share a name are interchangeable here but
            // not in Mirror.
            GameObject prefab = m.spawnPrefabs.Prepend(m.playerPrefab).FirstOrDefault(p => p != null && p.name == prefabName);
            if (prefab == null)
            {
                Debug.LogError($"Client: no prefab named {prefabName} to spawn");
                return;
            }
            NetworkIdentity identity = UnityEngine.Object.Instantiate(prefab).GetComponent<NetworkIdentity>();
            identity.netId = netId;
            identity.isClient = true;
            identity.isLocalPlayer = isLocalPlayer;
            NetworkLoop.ReadState(identity, state);
            spawned[netId] = identity;
            connection.observing.Add(identity);
            if (isLocalPlayer)
            {
                connection.identity = identity;
            }
            Debug.Log($"Client: spawned {identity.name}, netId {netId}, {state.Length} bytes of state");
        }

        /// <summary>
        /// Closes the connection and destroys the client's copies.
        /// </summary>
        internal static void Disconnect()
        {
            connection?.Close();
            foreach (NetworkIdentity identity in spawned.Values.Where(i => i != null))
            {
                UnityEngine.Object.Destroy(identity.gameObject);
            }
            spawned.Clear();
            connection = null;
            active = false;
            isConnected = false;
        }
    }

    public class NetworkManager : MonoBehaviour
    {
        public string networkAddress = "localhost";
        public GameObject playerPrefab;
        public List<GameObject> spawnPrefabs = new List<GameObject>();
        public bool autoCreatePlayer = true;

        public int numPlayers
        {
            get
            {
                int n = 0;
                foreach (NetworkConnectionToClient c in NetworkServer.connections.Values)
                {
                    if (c.identity != null)
                    {
                        n++;
                    }
                }
                return n;
            }
        }

        /// <summary>
        /// These lifecycle methods are empty here; in Mirror they set up the singleton and the
        /// transport, start a server in a headless build, drive scene loading and stop the network
        /// when the application quits.
        /// </summary>
        public virtual void OnValidate() { }
        public virtual void Awake() { }
        public virtual void Start() { }
        public virtual void LateUpdate() { }
        public virtual void OnDestroy() { }
        public virtual void ConfigureHeadlessFrameRate() { }
        public virtual void OnApplicationQuit() { }

        /// <summary>
        /// Always null here; Mirror returns one of the NetworkStartPosition transforms registered
        /// in the scene, and null only when none are registered.
        /// </summary>
        public Transform GetStartPosition()
        {
            return null;
        }

        /// <summary>
        /// A server with a client of its own in this process, sharing the server's objects.
        /// </summary>
        public void StartHost()
        {
            StartServer();
            if (!NetworkServer.active)
            {
                return;
            }
            NetworkClient.Disconnect();
            NetworkConnectionToClient local = new NetworkConnectionToClient { connectionId = 0 };
            NetworkServer.connections[0] = local;
            NetworkClient.connection = local;
            NetworkClient.active = true;
            OnStartHost();
            OnStartClient();
            NetworkClient.isConnected = true;
            OnServerConnect(local);
            OnClientConnect();
        }

        public void StartServer()
        {
            NetworkServer.Shutdown();
            NetworkLoop.Begin(this);
            if (NetworkServer.Listen())
            {
                OnStartServer();
            }
        }

        public void StartClient()
        {
            NetworkClient.Disconnect();
            NetworkLoop.Begin(this);
            NetworkClient.active = true;
            NetworkClient.Connect(networkAddress);
            OnStartClient();
        }

        public void StopHost()
        {
            OnStopHost();
            StopClient();
            StopServer();
        }

        public void StopServer()
        {
            OnStopServer();
            NetworkServer.Shutdown();
        }

        public void StopClient()
        {
            OnStopClient();
            NetworkClient.Disconnect();
            OnClientDisconnect();
        }

        /// <summary>
        /// Does nothing here, so neither the server nor the clients change scene; Mirror loads the
        /// scene on the server and tells its clients to load it.
        /// </summary>
        public virtual void ServerChangeScene(string newSceneName) { }
        public virtual void OnServerChangeScene(string newSceneName) { }
        public virtual void OnServerSceneChanged(string sceneName) { }
        public virtual void OnClientChangeScene(string newSceneName, SceneOperation sceneOperation, bool customHandling) { }
        public virtual void OnClientSceneChanged() { }
        public virtual void OnServerConnect(NetworkConnection conn) { }

        public virtual void OnServerReady(NetworkConnection conn)
        {
            NetworkServer.SetClientReady(conn);
        }

        public virtual void OnServerAddPlayer(NetworkConnection conn)
        {
            // The player always appears at the prefab's own position here; Mirror places it at the
            // transform from GetStartPosition when that is not null.
            GameObject player = Instantiate(playerPrefab);
            NetworkServer.AddPlayerForConnection(conn, player);
        }

        public virtual void OnServerDisconnect(NetworkConnection conn)
        {
            // Only the player object is destroyed here; Mirror also destroys the other objects the
            // disconnected connection owns.
            if (conn.identity != null)
            {
                NetworkServer.Destroy(conn.identity.gameObject);
            }
        }

        public virtual void OnServerError(NetworkConnection conn, Exception exception) { }

        public virtual void OnClientConnect()
        {
            OnClientConnect(NetworkClient.connection);
        }

        /// <summary>
        /// Gets ready for the spawned objects and asks for a player, as autoCreatePlayer does.
        /// </summary>
        public virtual void OnClientConnect(NetworkConnection conn)
        {
            NetworkClient.Ready();
            if (autoCreatePlayer)
            {
                NetworkClient.AddPlayer();
            }
        }

        public virtual void OnClientDisconnect() { }
        public virtual void OnClientNotReady() { }
        public virtual void OnClientError(Exception exception) { }
        public virtual void OnStartHost() { }
        public virtual void OnStartServer() { }
        public virtual void OnStartClient() { }
        public virtual void OnStopHost() { }
        public virtual void OnStopServer() { }
        public virtual void OnStopClient() { }
    }

    /// <summary>
    /// Empty here; Mirror's HUD draws buttons for starting and stopping host, server and client.
    /// </summary>
    public class NetworkManagerHUD : MonoBehaviour
    {
    }
}
