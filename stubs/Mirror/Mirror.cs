// Stand-in for the Mirror networking library in host mode: the server and its one local client run in
// this process, so commands and client RPCs run in place and spawning starts the object on both sides.
using System;
using System.Linq;
using UnityEngine;

namespace Mirror
{
    public class NetworkConnectionToClient { }

    public class NetworkIdentity : MonoBehaviour
    {
        public uint netId { get; internal set; }
        public bool isServer { get; internal set; }
        public bool isLocalPlayer { get; internal set; }
        public NetworkConnectionToClient connectionToClient { get; private set; }

        /// <summary>Records the connection as this object's owner.</summary>
        public void AssignClientAuthority(NetworkConnectionToClient conn) => connectionToClient = conn;
    }

    public class NetworkBehaviour : MonoBehaviour
    {
        NetworkIdentity identity => GetComponent<NetworkIdentity>();
        public uint netId => identity.netId;
        public bool isServer => identity.isServer;
        public bool isLocalPlayer => identity.isLocalPlayer;
        // In host mode the server's objects are on the local client too.
        public bool isServerOnly => false;
        public NetworkConnectionToClient connectionToClient => identity.connectionToClient;

        public virtual void OnStartServer() { }
        public virtual void OnStartClient() { }
    }

    public static class NetworkServer
    {
        static uint lastNetId;

        public static void Spawn(GameObject obj) => Start(obj, null);

        /// <summary>Spawns the player owned by the connection, as the local client's own player.</summary>
        public static void AddPlayerForConnection(NetworkConnectionToClient conn, GameObject player) => Start(player, conn);

        public static void Destroy(GameObject obj) => UnityEngine.Object.Destroy(obj);

        // As a host does: the server starts the object, then the local client does.
        static void Start(GameObject obj, NetworkConnectionToClient owner)
        {
            NetworkIdentity identity = obj.GetComponent<NetworkIdentity>();
            identity.netId = ++lastNetId;
            identity.isServer = true;
            identity.isLocalPlayer = owner != null;
            identity.AssignClientAuthority(owner);
            var scripts = obj.components.OfType<NetworkBehaviour>().ToList();
            scripts.ForEach(s => s.OnStartServer());
            scripts.ForEach(s => s.OnStartClient());
        }
    }

    public class CommandAttribute : Attribute { }
    public class ClientRpcAttribute : Attribute { }
    public class ServerAttribute : Attribute { }
    public class ServerCallbackAttribute : Attribute { }
}
