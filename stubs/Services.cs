// Stand-in for Unity Gaming Services (Core, Authentication, Relay, Lobbies): all kept in this process,
// every task already complete (a failure is a faulted task). StandInState.Reset clears the netcode
// and services state.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Unity.Services.Authentication;
using Unity.Services.Relay;
using Unity.Services.Relay.Models;
using Unity.Services.Lobbies;
using Unity.Services.Lobbies.Models;

namespace Unity.Services.Core
{
    public enum ServicesInitializationState { Uninitialized, Initialized }

    public class InitializationOptions
    {
        public string Profile { get; private set; }
        public InitializationOptions SetProfile(string profile) { Profile = profile; return this; }
    }

    public static class UnityServices
    {
        public static ServicesInitializationState State { get; internal set; }
        internal static string Profile;

        public static async Task InitializeAsync(InitializationOptions options = null)
        {
            State = ServicesInitializationState.Initialized;
            Profile = options?.Profile ?? "default";
        }
    }

    // Base of the services' errors: a request that failed, with the service's error code
    public class RequestFailedException : Exception
    {
        public int ErrorCode { get; }
        public RequestFailedException(int errorCode, string message) : base(message) { ErrorCode = errorCode; }
    }

    public static class StandInState
    {
        // While set, sign-in fails as it does with no network
        public static bool Offline;

        public static void Reset()
        {
            Offline = false;
            Unity.Netcode.NetworkManager.ResetStatics();
            UnityServices.State = ServicesInitializationState.Uninitialized;
            UnityServices.Profile = null;
            AuthenticationService.Instance = new AuthenticationService();
            RelayService.Instance = new RelayService();
            LobbyService.Instance = new LobbyService();
        }
    }
}

namespace Unity.Services.Authentication
{
    public class AuthenticationException : Core.RequestFailedException { public AuthenticationException(int errorCode, string message) : base(errorCode, message) { } }

    public class AuthenticationService
    {
        public static AuthenticationService Instance { get; internal set; } = new AuthenticationService();
        public bool IsSignedIn { get; private set; }
        public string Profile { get; private set; } = "default";

        // Succeeds unless offline, under the profile the services were initialised with
        public async Task SignInAnonymouslyAsync()
        {
            // There is no check that UnityServices.InitializeAsync has run; the real service
            // cannot be used until it has.
            if (Core.StandInState.Offline) throw new AuthenticationException(0, "No connection to the sign-in service");
            Profile = Core.UnityServices.Profile ?? "default";
            IsSignedIn = true;
        }

        public void SignOut(bool clearCredentials = false)
        {
            IsSignedIn = false;
        }
    }
}

namespace Unity.Services.Relay.Models
{
    public class Allocation
    {
        public Guid AllocationId { get; set; }
    }

    // Bound to the host's allocation of the join code
    public class JoinAllocation
    {
        public Guid AllocationId { get; set; }
    }

    public class Region
    {
        public string Id { get; set; }
        public string Description { get; set; }
    }
}

namespace Unity.Services.Relay
{
    public class RelayServiceException : Core.RequestFailedException { public RelayServiceException(string message) : base(404, message) { } }

    public static class Relay { public static RelayService Instance => RelayService.Instance; }

    public class RelayService
    {
        public static RelayService Instance { get; internal set; } = new RelayService();
        private readonly List<Allocation> Allocations = new List<Allocation>();
        private readonly Dictionary<string, Allocation> JoinCodes = new Dictionary<string, Allocation>();

        public Task<List<Region>> ListRegionsAsync() => Task.FromResult(new List<Region>
        {
            new Region { Id = "europe-north1", Description = "Finland" },
            new Region { Id = "us-east1", Description = "South Carolina" },
        });

        public async Task<Allocation> CreateAllocationAsync(int maxConnections, string region = null)
        {
            // maxConnections and region are ignored, so no connection limit is checked or kept.
            var a = new Allocation { AllocationId = Guid.NewGuid() };
            Allocations.Add(a);
            return a;
        }

        public async Task<string> GetJoinCodeAsync(Guid allocationId)
        {
            string code = allocationId.ToString("N").Substring(0, 6).ToUpperInvariant();
            // An unknown allocation id makes First throw InvalidOperationException rather than a
            // RelayServiceException.
            JoinCodes[code] = Allocations.First(a => a.AllocationId == allocationId);
            return code;
        }

        public async Task<JoinAllocation> JoinAllocationAsync(string joinCode)
        {
            if (joinCode == null || !JoinCodes.TryGetValue(joinCode, out var a)) throw new RelayServiceException("Join code not found: " + joinCode);
            // The join allocation shares the host's allocation id, where the real service gives
            // each joining player an allocation of its own.
            return new JoinAllocation { AllocationId = a.AllocationId };
        }
    }
}

namespace Unity.Services.Lobbies.Models
{
    public class DataObject
    {
        public enum VisibilityOptions { Member }
        public string Value { get; }
        public DataObject(VisibilityOptions visibility, string value) { Value = value; }
    }

    public class Player { }

    public class Lobby
    {
        public string Id { get; set; }
        public string LobbyCode { get; set; }
        public int MaxPlayers { get; set; }
        public bool IsPrivate { get; set; }
        public Dictionary<string, DataObject> Data { get; set; }
        public List<Player> Players { get; } = new List<Player>();
        // Heartbeat pings received (the lobby is kept alive by them)
        public int HeartbeatCount { get; set; }
    }

    public class QueryResponse { public List<Lobby> Results { get; set; } }

    public class CreateLobbyOptions
    {
        public bool? IsPrivate { get; set; }
        public Dictionary<string, DataObject> Data { get; set; }
    }
}

namespace Unity.Services.Lobbies
{
    public enum LobbyExceptionReason { LobbyNotFound = 16001, NoOpenLobbies = 16006 }

    public class LobbyServiceException : Core.RequestFailedException
    {
        public LobbyServiceException(LobbyExceptionReason reason, string message) : base((int)reason, message) { }
    }

    public class LobbyService
    {
        public static LobbyService Instance { get; internal set; } = new LobbyService();
        private readonly List<Lobby> Lobbies = new List<Lobby>();

        public async Task<Lobby> CreateLobbyAsync(string lobbyName, int maxPlayers, CreateLobbyOptions options = null)
        {
            string id = Guid.NewGuid().ToString("N");
            var lobby = new Lobby
            {
                Id = id, LobbyCode = id.Substring(0, 6).ToUpperInvariant(), MaxPlayers = maxPlayers,
                IsPrivate = options?.IsPrivate ?? false, Data = options?.Data ?? new Dictionary<string, DataObject>(),
            };
            Lobbies.Add(lobby);
            return Join(lobby);
        }

        public Task<QueryResponse> QueryLobbiesAsync() =>
            Task.FromResult(new QueryResponse { Results = Lobbies.Where(l => !l.IsPrivate).ToList() });

        public async Task<Lobby> QuickJoinLobbyAsync() =>
            Join(Lobbies.FirstOrDefault(l => !l.IsPrivate && l.Players.Count < l.MaxPlayers)
                 ?? throw new LobbyServiceException(LobbyExceptionReason.NoOpenLobbies, "No open lobbies"));

        public async Task<Lobby> JoinLobbyByCodeAsync(string lobbyCode) =>
            Join(Lobbies.FirstOrDefault(l => l.LobbyCode == lobbyCode)
                 ?? throw new LobbyServiceException(LobbyExceptionReason.LobbyNotFound, "Lobby not found: " + lobbyCode));

        public async Task SendHeartbeatPingAsync(string lobbyId)
        {
            (Lobbies.FirstOrDefault(l => l.Id == lobbyId)
             ?? throw new LobbyServiceException(LobbyExceptionReason.LobbyNotFound, "Lobby not found: " + lobbyId)).HeartbeatCount++;
        }

        private Lobby Join(Lobby lobby)
        {
            // There is no capacity check, so a join adds a player even past MaxPlayers, where the
            // real service refuses a full lobby; the lobby name is never stored either.
            lobby.Players.Add(new Player());
            return lobby;
        }
    }
}
