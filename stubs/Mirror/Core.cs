// Stand-in for the Mirror networking library's objects: NetworkBehaviour, NetworkIdentity, connections
// (each one TCP socket, read on a background thread), [SyncVar], SyncList<T>, messages, channels and the
// transport (TCP on this machine, port from the FLIPCHART_PORT setting, 7777 by default).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;

namespace Mirror
{
    public interface NetworkMessage
    {
    }

    public static class Channels
    {
        public const int Reliable = 0;
    }

    public enum SceneOperation
    {
        Normal
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SyncVarAttribute : Attribute
    {
    }

    public class NetworkConnection
    {
        public int connectionId;
        public NetworkIdentity identity;
        public bool isReady;
        public readonly HashSet<NetworkIdentity> observing = new HashSet<NetworkIdentity>();
        internal TcpClient socket;
        internal bool closed;

        public override string ToString()
        {
            return $"connection({connectionId})";
        }

        /// <summary>
        /// On a background thread: opens the socket, queues opened, then each frame received and a
        /// null at the end, for the engine loop to run.
        /// </summary>
        internal void Run(Func<TcpClient> open, Action opened, Action<byte[]> received)
        {
            new Thread(() =>
            {
                try
                {
                    socket = open();
                    socket.NoDelay = true;
                    NetworkLoop.inbox.Enqueue(opened);
                    BinaryReader reader = new BinaryReader(socket.GetStream());
                    while (!closed)
                    {
                        byte[] frame = reader.ReadBytes(reader.ReadInt32());
                        NetworkLoop.inbox.Enqueue(() => received(frame));
                    }
                }
                catch (Exception)
                {
                }
                socket?.Close();
                NetworkLoop.inbox.Enqueue(() => received(null));
            }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Sends one frame, its length first; nothing for the host's own connection. A dropped
        /// socket is left to the reading thread to report.
        /// </summary>
        internal void Send(byte[] frame)
        {
            byte[] bytes = new byte[frame.Length + 4];
            BitConverter.TryWriteBytes(bytes, frame.Length);
            frame.CopyTo(bytes, 4);
            try
            {
                socket?.GetStream().Write(bytes);
            }
            catch (Exception)
            {
            }
        }

        internal void Close()
        {
            closed = true;
            socket?.Close();
        }
    }

    public class NetworkConnectionToClient : NetworkConnection
    {
    }

    public class NetworkConnectionToServer : NetworkConnection
    {
    }

    public class NetworkIdentity : MonoBehaviour
    {
        public uint netId;
        public bool isServer;
        public bool isClient;
        public bool isLocalPlayer;
        public NetworkConnection connectionToClient;
        public readonly Dictionary<int, NetworkConnection> observers = new Dictionary<int, NetworkConnection>();
        internal byte[] lastState;
    }

    public class NetworkBehaviour : MonoBehaviour
    {
        public NetworkIdentity netIdentity => GetComponent<NetworkIdentity>();
        public bool isServer => netIdentity != null && netIdentity.isServer;
        public bool isLocalPlayer => netIdentity != null && netIdentity.isLocalPlayer;
    }

    interface ISyncList
    {
        void WriteTo(NetworkWriter writer);
        void ReadFrom(NetworkReader reader);
    }

    /// <summary>
    /// A list kept on the server and mirrored to the clients.
    /// </summary>
    public class SyncList<T> : IList<T>, ISyncList
    {
        readonly List<T> items = new List<T>();

        public T this[int index]
        {
            get => items[index];
            set => items[index] = value;
        }

        public int Count => items.Count;
        public bool IsReadOnly => false;

        public void Add(T item) => items.Add(item);
        public void Clear() => items.Clear();
        public bool Contains(T item) => items.Contains(item);
        public void CopyTo(T[] array, int arrayIndex) => items.CopyTo(array, arrayIndex);
        public int IndexOf(T item) => items.IndexOf(item);
        public List<T> FindAll(Predicate<T> match) => items.FindAll(match);
        public void Insert(int index, T item) => items.Insert(index, item);
        public bool Remove(T item) => items.Remove(item);
        public void RemoveAt(int index) => items.RemoveAt(index);
        public IEnumerator<T> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => items.GetEnumerator();

        void ISyncList.WriteTo(NetworkWriter writer)
        {
            writer.WriteList(items);
        }

        void ISyncList.ReadFrom(NetworkReader reader)
        {
            items.Clear();
            items.AddRange(reader.ReadList<T>());
        }
    }

    public class Transport
    {
        public static Transport activeTransport = new Transport();

        /// <summary>
        /// The port: the FLIPCHART_PORT setting, or 7777.
        /// </summary>
        internal static int port => int.TryParse(Environment.GetEnvironmentVariable("FLIPCHART_PORT"), out int p) ? p : 7777;

        public override string ToString()
        {
            return $"TCP (port {port})";
        }
    }
}
