// Stand-in for the Mirror networking library's NetworkManager, NetworkServer, NetworkClient and
// NetworkManagerHUD.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Mirror
{
    public static class NetworkServer
    {
        public static bool active;
        public static readonly Dictionary<int, NetworkConnectionToClient> connections = new Dictionary<int, NetworkConnectionToClient>();
        static readonly Dictionary<Type, Action<NetworkConnection, NetworkReader>> handlers = new Dictionary<Type, Action<NetworkConnection, NetworkReader>>();
        static uint nextNetId = 1;

        public static void RegisterHandler<T>(Action<NetworkConnection, T> handler, bool requireAuthentication = true) where T : struct, NetworkMessage
        {
            handlers[typeof(T)] = (conn, reader) => handler(conn, reader.Read<T>());
        }

        internal static void Handle(NetworkConnection conn, Type type, byte[] payload)
        {
            if (handlers.TryGetValue(type, out Action<NetworkConnection, NetworkReader> handler))
            {
                handler(conn, new NetworkReader(payload));
            }
        }

        public static void Spawn(GameObject obj)
        {
            NetworkIdentity identity = obj.GetComponent<NetworkIdentity>();
            identity.netId = nextNetId++;
            identity.isServer = true;
            identity.isClient = NetworkClient.active;
        }

        public static void Destroy(GameObject obj)
        {
            UnityEngine.Object.Destroy(obj);
        }

        public static bool AddPlayerForConnection(NetworkConnection conn, GameObject player)
        {
            Spawn(player);
            NetworkIdentity identity = player.GetComponent<NetworkIdentity>();
            identity.connectionToClient = conn;
            identity.isLocalPlayer = conn == NetworkClient.connection;
            conn.identity = identity;
            return true;
        }
    }

    public static class NetworkClient
    {
        public static bool active;
        public static bool isConnected;
        public static NetworkConnection connection;

        public static void Send<T>(T message, int channelId = Channels.Reliable) where T : struct, NetworkMessage
        {
            NetworkWriter writer = new NetworkWriter();
            writer.Write(message);
            NetworkServer.Handle(connection, typeof(T), writer.ToArray());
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

        public virtual void OnValidate() { }
        public virtual void Awake() { }
        public virtual void Start() { }
        public virtual void LateUpdate() { }
        public virtual void OnDestroy() { }
        public virtual void ConfigureHeadlessFrameRate() { }
        public virtual void OnApplicationQuit() { }

        public Transform GetStartPosition()
        {
            return null;
        }

        public void StartHost()
        {
            NetworkServer.active = true;
            OnStartServer();
            NetworkClient.active = true;
            NetworkClient.isConnected = true;
            NetworkConnectionToClient local = new NetworkConnectionToClient { connectionId = 0 };
            NetworkServer.connections[0] = local;
            NetworkClient.connection = local;
            OnStartHost();
            OnStartClient();
            OnServerConnect(local);
            OnClientConnect();
        }

        public void StartServer()
        {
            NetworkServer.active = true;
            OnStartServer();
        }

        public void StartClient()
        {
            NetworkClient.active = true;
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
            NetworkServer.active = false;
            NetworkServer.connections.Clear();
        }

        public void StopClient()
        {
            OnStopClient();
            NetworkClient.active = false;
            NetworkClient.isConnected = false;
        }

        public virtual void ServerChangeScene(string newSceneName) { }
        public virtual void OnServerChangeScene(string newSceneName) { }
        public virtual void OnServerSceneChanged(string sceneName) { }
        public virtual void OnClientChangeScene(string newSceneName, SceneOperation sceneOperation, bool customHandling) { }
        public virtual void OnClientSceneChanged() { }
        public virtual void OnServerConnect(NetworkConnection conn) { }

        public virtual void OnServerReady(NetworkConnection conn)
        {
            conn.isReady = true;
        }

        public virtual void OnServerAddPlayer(NetworkConnection conn)
        {
            GameObject player = Instantiate(playerPrefab);
            NetworkServer.AddPlayerForConnection(conn, player);
        }

        public virtual void OnServerDisconnect(NetworkConnection conn)
        {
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

        public virtual void OnClientConnect(NetworkConnection conn)
        {
            if (autoCreatePlayer && NetworkServer.active)
            {
                OnServerReady(conn);
                OnServerAddPlayer(conn);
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

    public class NetworkManagerHUD : MonoBehaviour
    {
    }
}
