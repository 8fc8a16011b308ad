// Stand-in for Unity Netcode for GameObjects (Unity.Netcode, .Components, .Transports.UTP) and the relay
// data of Unity Transport: one process where this machine is the host (or a client with no server here);
// remote clients exist only as their objects on the host. RPCs are held back by Harmony prefixes.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using UnityEngine;
using UnityEngine.SceneManagement;
using Unity.Networking.Transport.Relay;
using Unity.Services.Relay.Models;

namespace Unity.Netcode
{
    public class NetworkClient
    {
        public NetworkObject PlayerObject;
    }

    public class NetworkManager : MonoBehaviour
    {
        public const ulong ServerClientId = 0;
        public static NetworkManager Singleton { get; private set; }
        // Sender of the ServerRpc being delivered by DeliverServerRpc (null: the local client)
        internal static ulong? RpcSender;

        public bool IsServer { get; private set; }
        public bool IsClient { get; private set; }
        public bool IsHost => IsServer && IsClient;
        public bool IsListening { get; private set; }
        public ulong LocalClientId { get; private set; }
        public Dictionary<ulong, NetworkClient> ConnectedClients { get; } = new Dictionary<ulong, NetworkClient>();
        public IReadOnlyList<ulong> ConnectedClientsIds => ConnectedClients.Keys.ToList();
        public event Action<ulong> OnClientConnectedCallback;
        public event Action<ulong> OnClientDisconnectCallback;
        private NetworkSceneManager sceneManager;
        public NetworkSceneManager SceneManager => sceneManager ??= new NetworkSceneManager(this);

        internal static void ResetStatics()
        {
            Singleton = null;
            RpcSender = null;
        }

        private void Awake()
        {
            Singleton = this;
            DontDestroyOnLoad(gameObject);
            RpcPatcher.Apply();
        }

        private void OnDestroy()
        {
            if (ReferenceEquals(Singleton, this)) Singleton = null;
        }

        /// <summary>
        /// Always reports success, with no transport and no check for a session already running;
        /// the library's StartHost returns false when it cannot start.
        /// </summary>
        public bool StartHost()
        {
            IsServer = IsClient = IsListening = true;
            LocalClientId = ServerClientId;
            ConnectClient(ServerClientId);
            return true;
        }

        /// <summary>
        /// The local client id is fixed at 1 and the client counts as connected at once, where the
        /// library gets its id from the server once the connection completes.
        /// </summary>
        public bool StartClient()
        {
            IsClient = IsListening = true;
            LocalClientId = 1;
            ConnectClient(1);
            return true;
        }

        public void Shutdown()
        {
            IsServer = IsClient = IsListening = false;
            ConnectedClients.Clear();
        }

        // Host's part: a further client connects
        public void ConnectClient(ulong id)
        {
            ConnectedClients[id] = new NetworkClient();
            OnClientConnectedCallback?.Invoke(id);
        }

        public void DisconnectClient(ulong id)
        {
            if (!ConnectedClients.TryGetValue(id, out var client)) return;
            OnClientDisconnectCallback?.Invoke(id);
            ConnectedClients.Remove(id);
            if (client.PlayerObject != null && client.PlayerObject.IsSpawned) client.PlayerObject.Despawn();
        }

        // Host's part: a remote client's ServerRpc arrives on the host
        public void DeliverServerRpc(ulong senderClientId, NetworkBehaviour target, string rpcMethodName, params object[] args)
        {
            var m = FindRpc(target.GetType(), rpcMethodName, args)
                ?? throw new MissingMethodException(target.GetType().Name, rpcMethodName);
            var ps = m.GetParameters();
            var full = new object[ps.Length];
            for (int i = 0; i < ps.Length; i++)
                full[i] = i < args.Length ? (args[i] is NetworkObject no && ps[i].ParameterType == typeof(NetworkObjectReference) ? (NetworkObjectReference)no : args[i]) : DefaultOf(ps[i]);
            RpcSender = senderClientId;
            try { m.Invoke(target, BindingFlags.DoNotWrapExceptions, null, full, null); }
            finally { RpcSender = null; }
        }

        // Host's part: a remote client's animator parameter arrives for the host's copy of its object
        public void DeliverAnimatorParameter(ulong senderClientId, Components.NetworkAnimator target, string parameter, bool value)
            => target.Receive(senderClientId, parameter, value);

        private static bool Fits(object a, Type t) =>
            a == null ? !t.IsValueType : t.IsInstanceOfType(a) || (a is NetworkObject && t == typeof(NetworkObjectReference));

        private static MethodInfo FindRpc(Type t, string name, object[] args)
        {
            for (; t != null; t = t.BaseType)
                foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name != name) continue;
                    var ps = m.GetParameters();
                    if (args.Length <= ps.Length && ps.Skip(args.Length).All(p => p.IsOptional)
                        && args.Select((a, i) => Fits(a, ps[i].ParameterType)).All(ok => ok)) return m;
                }
            return null;
        }

        private static object DefaultOf(ParameterInfo p)
        {
            var v = p.HasDefaultValue ? p.DefaultValue : null;
            if (v == null) return p.ParameterType.IsValueType ? Activator.CreateInstance(p.ParameterType) : null;
            return p.ParameterType.IsEnum ? Enum.ToObject(p.ParameterType, v) : v;
        }
    }

    public class NetworkSceneManager
    {
        public delegate void OnEventCompletedDelegateHandler(string sceneName, LoadSceneMode loadSceneMode, List<ulong> clientsCompleted, List<ulong> clientsTimedOut);
        public event OnEventCompletedDelegateHandler OnLoadEventCompleted;
        private readonly NetworkManager Manager;

        internal NetworkSceneManager(NetworkManager manager) { Manager = manager; }

        // Server only: load through the engine, spawn the scene's NetworkObjects, report every client done
        public void LoadScene(string sceneName, LoadSceneMode loadSceneMode)
        {
            // Returns nothing and completes within the call, whereas the library's LoadScene
            // returns a SceneEventProgressStatus and raises OnLoadEventCompleted only after the
            // clients have finished loading.
            if (!Manager.IsServer) return;
            UnityEngine.SceneManagement.SceneManager.LoadScene(sceneName, loadSceneMode);
            foreach (var no in UnityEngine.Object.FindObjectsOfType<NetworkObject>())
                if (no != null && !no.IsSpawned) no.Spawn();
            OnLoadEventCompleted?.Invoke(sceneName, loadSceneMode, Manager.ConnectedClientsIds.ToList(), new List<ulong>());
        }
    }

    public class NetworkObject : MonoBehaviour
    {
        public ulong OwnerClientId { get; private set; }
        public bool IsSpawned { get; private set; }

        /// <summary>
        /// Spawns with no check that this process is the server, which the library enforces, and
        /// destroyWithScene is ignored.
        /// </summary>
        public void Spawn(bool destroyWithScene = false) => DoSpawn(NetworkManager.ServerClientId);

        public void SpawnAsPlayerObject(ulong clientId, bool destroyWithScene = false)
        {
            if (NetworkManager.Singleton.ConnectedClients.TryGetValue(clientId, out var client)) client.PlayerObject = this;
            DoSpawn(clientId);
        }

        private void DoSpawn(ulong owner)
        {
            OwnerClientId = owner;
            IsSpawned = true;
            foreach (var b in GetComponentsInChildren<NetworkBehaviour>()) b.OnNetworkSpawn();
        }

        public void Despawn(bool destroy = true)
        {
            // Unlike the library, no OnNetworkDespawn is sent to the object's behaviours and there
            // is no server check.
            IsSpawned = false;
            if (destroy) Destroy(gameObject);
        }
    }

    public struct NetworkObjectReference
    {
        private readonly NetworkObject Obj;
        /// <summary>
        /// The object itself is held, and null or unspawned objects are accepted; the library
        /// stores the network object id and refuses to build a reference from an unspawned object.
        /// </summary>
        public NetworkObjectReference(NetworkObject networkObject) { Obj = networkObject; }

        public bool TryGet(out NetworkObject networkObject)
        {
            bool ok = Obj != null && Obj.IsSpawned;
            networkObject = ok ? Obj : null;
            return ok;
        }

        public static implicit operator NetworkObjectReference(NetworkObject networkObject) => new NetworkObjectReference(networkObject);
    }

    public abstract class NetworkBehaviour : MonoBehaviour
    {
        public NetworkManager NetworkManager => NetworkManager.Singleton;

        public NetworkObject NetworkObject
        {
            get
            {
                for (var t = transform; t != null; t = t.parent)
                {
                    var no = t.GetComponent<NetworkObject>();
                    if (no != null) return no;
                }
                return null;
            }
        }

        // Without a NetworkObject the behaviour counts as the server's
        public ulong OwnerClientId { get { var no = NetworkObject; return no != null ? no.OwnerClientId : NetworkManager.ServerClientId; } }
        public bool IsOwner => NetworkManager != null && OwnerClientId == NetworkManager.LocalClientId;
        public bool IsServer => NetworkManager != null && NetworkManager.IsServer;
        public bool IsClient => NetworkManager != null && NetworkManager.IsClient;
        public bool IsHost => NetworkManager != null && NetworkManager.IsHost;

        public virtual void OnNetworkSpawn() { }
    }

    public enum NetworkVariableReadPermission { Everyone }
    public enum NetworkVariableWritePermission { Server, Owner }

    public class NetworkVariable<T>
    {
        public T Value { get; set; }

        public NetworkVariable(T value = default, NetworkVariableReadPermission readPerm = NetworkVariableReadPermission.Everyone,
            NetworkVariableWritePermission writePerm = NetworkVariableWritePermission.Server)
        {
            // The permissions are ignored and Value is a plain property: anyone may write it,
            // nothing is synchronised and there is no OnValueChanged event, unlike the library.
            Value = value;
        }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class ServerRpcAttribute : Attribute { public bool RequireOwnership = true; }

    [AttributeUsage(AttributeTargets.Method)]
    public class ClientRpcAttribute : Attribute { }

    public struct ClientRpcParams { public ClientRpcSendParams Send; }
    public struct ClientRpcSendParams { public IReadOnlyList<ulong> TargetClientIds; }

    // Patches every [ServerRpc]/[ClientRpc] of the assemblies that use the stand-in, loaded now or later
    internal static class RpcPatcher
    {
        private static Harmony Patcher;
        private static readonly HashSet<Assembly> Seen = new HashSet<Assembly>();

        public static void Apply()
        {
            if (Patcher != null) return;
            Patcher = new Harmony("netcode.standin");
            AppDomain.CurrentDomain.AssemblyLoad += (_, e) => Patch(e.LoadedAssembly);
            foreach (var a in AppDomain.CurrentDomain.GetAssemblies()) Patch(a);
        }

        private static void Patch(Assembly a)
        {
            lock (Seen) if (!Seen.Add(a)) return;
            var stubs = typeof(NetworkBehaviour).Assembly.GetName().Name;
            if (a.IsDynamic || !a.GetReferencedAssemblies().Any(n => n.Name == stubs)) return;
            foreach (var t in a.GetTypes().Where(t => typeof(NetworkBehaviour).IsAssignableFrom(t)))
                foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    var prefix = m.IsDefined(typeof(ServerRpcAttribute)) ? nameof(ServerPrefix) : m.IsDefined(typeof(ClientRpcAttribute)) ? nameof(ClientPrefix) : null;
                    if (prefix != null)
                        Patcher.Patch(m, prefix: new HarmonyMethod(typeof(RpcPatcher).GetMethod(prefix, BindingFlags.Static | BindingFlags.NonPublic)));
                }
        }

        // A ServerRpc runs on the server, from the owner unless RequireOwnership = false
        private static bool ServerPrefix(NetworkBehaviour __instance, MethodBase __originalMethod)
        {
            var nm = NetworkManager.Singleton;
            if (nm == null || !nm.IsServer) return false;
            ulong sender = NetworkManager.RpcSender ?? nm.LocalClientId;
            if (__originalMethod.GetCustomAttribute<ServerRpcAttribute>().RequireOwnership && sender != __instance.OwnerClientId)
            {
                Debug.LogWarning("Only the owner can invoke a ServerRpc that requires ownership: " + __originalMethod.Name);
                return false;
            }
            return true;
        }

        // A ClientRpc sent by the server runs here when it names this client or none
        private static bool ClientPrefix(object[] __args)
        {
            var nm = NetworkManager.Singleton;
            if (nm == null || !nm.IsServer) return false;
            foreach (var a in __args)
                if (a is ClientRpcParams p && p.Send.TargetClientIds != null && !p.Send.TargetClientIds.Contains(nm.LocalClientId)) return false;
            return true;
        }
    }
}

namespace Unity.Netcode.Components
{
    public class NetworkAnimator : NetworkBehaviour
    {
        // true: the server drives the animator; false: the owner does
        protected virtual bool OnIsServerAuthoritative() => true;
        public bool IsServerAuthoritative() => OnIsServerAuthoritative();

        // Parameters are taken from the authority alone
        internal void Receive(ulong senderClientId, string parameter, bool value)
        {
            if (senderClientId == (IsServerAuthoritative() ? NetworkManager.ServerClientId : OwnerClientId))
                GetComponent<Animator>().SetBool(parameter, value);
        }
    }
}

namespace Unity.Netcode.Transports.UTP
{
    public class UnityTransport : MonoBehaviour
    {
        public RelayServerData RelayServerData { get; private set; }
        public void SetRelayServerData(RelayServerData serverData) => RelayServerData = serverData;
    }
}

namespace Unity.Networking.Transport.Relay
{
    public struct RelayServerData
    {
        public Guid AllocationId { get; }

        /// <summary>
        /// Only the allocation id is kept and the connection type is ignored; the library's
        /// RelayServerData also carries the relay endpoint, keys and connection data.
        /// </summary>
        public RelayServerData(Allocation allocation, string connectionType) { AllocationId = allocation.AllocationId; }

        public RelayServerData(JoinAllocation allocation, string connectionType) { AllocationId = allocation.AllocationId; }
    }
}
