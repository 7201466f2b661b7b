// Stand-in for the Mirror networking library's objects: NetworkBehaviour, NetworkIdentity, connections,
// [SyncVar], SyncList<T>, messages and channels.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Mirror
{
    public interface NetworkMessage
    {
    }

    public static class Channels
    {
        public const int Reliable = 0;
        public const int Unreliable = 1;
    }

    public enum SceneOperation
    {
        Normal,
        LoadAdditive,
        UnloadAdditive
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

        public override string ToString()
        {
            return $"connection({connectionId})";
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
    }

    public class NetworkBehaviour : MonoBehaviour
    {
        public NetworkIdentity netIdentity => GetComponent<NetworkIdentity>();
        public bool isServer => netIdentity != null && netIdentity.isServer;
        public bool isClient => netIdentity != null && netIdentity.isClient;
        public bool isLocalPlayer => netIdentity != null && netIdentity.isLocalPlayer;
        public uint netId => netIdentity != null ? netIdentity.netId : 0;
    }

    /// <summary>
    /// A list kept on the server and mirrored to the clients.
    /// </summary>
    public class SyncList<T> : IList<T>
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
        public void Insert(int index, T item) => items.Insert(index, item);
        public bool Remove(T item) => items.Remove(item);
        public void RemoveAt(int index) => items.RemoveAt(index);
        public IEnumerator<T> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => items.GetEnumerator();

        internal void WriteTo(NetworkWriter writer)
        {
            writer.WriteList(items);
        }

        internal void ReadFrom(NetworkReader reader)
        {
            items.Clear();
            items.AddRange(reader.ReadList<T>());
        }
    }

    public class Transport
    {
        public static Transport activeTransport = new Transport();

        public override string ToString()
        {
            return "TCP (localhost)";
        }
    }
}
