using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Unity.Netcode;
using UnityEngine.SceneManagement;

// Это класс для управления партией (главный объект на сцене)
public partial class CakePartyManager : NetworkBehaviour
{
    [SerializeField] private GameObject Cupcake; // Префаб кексика
    [SerializeField] private List<GameObject> ChibiPrefabs; // Список префабов, для физических объектов - кексики Чиби
    [SerializeField] private List<GameObject> PuffedPrefabs; // Список префабов, для физических объектов - кексики Напуффед
    [SerializeField] private GameObject ApplejackHat; // Префаб шляпы Применджек
    [SerializeField] private GameObject PlayerPrefab; // Префаб игрока

    private HatOfApplejack hatOfApplejack; // Ссылка на шляпу
    private UICtrl PlayerUI; // Компонент управления интерфейсом
    private PlayerCtrl PlayerOwner; // Компонент игрового персонажа владельца сессии
    private int TimeLeft; // Время до конца раунда
    private bool isGameStart; // Игра начала?
    private bool wasLoaded;

    // Точки спавна для персонажей
    private List<Vector3> SpawnPoints = new List<Vector3>();
    // Список игроков, которые зашли, когда начался раунд
    private List<NetworkObject> UnregistPlayers = new List<NetworkObject>();
    // Хранение игровых объектов клиентов 
    private List<NetworkObject> PlayersInGame = new List<NetworkObject>();
    // Основной список с очками игроков
    private List<int> PlayersPoints = new List<int>();
    // Список с именами игроков
    private List<string> PlayersNames = new List<string>();
    // Список с выбранными персонажами игроков
    private List<int> PlayersCharacters = new List<int>();
    // Список с игроками, которые подтвердили готовность
    private List<bool> PlayersReady = new List<bool>();

    // Идентификатор для идентификации персонажей
    public enum CharacterList { Pinkie, Twilight, Fluttershy, Applejack, Rarity, Rainbow };

    private System.Action<ulong> ClientDissconnectBehaviour = delegate (ulong client)
    {
        var cakePartyManager = FindObjectOfType<CakePartyManager>();

        // If the host or this machine itself is the one disconnecting, the whole session is torn
        // down and the menu scene loaded.
        if (client == cakePartyManager.OwnerClientId || client == cakePartyManager.NetworkManager.LocalClientId)
        {
            // Выключаем игру
            NetworkManager.Singleton.Shutdown();
            // The NetworkManager object is destroyed so a fresh one is created when the menu
            // starts a new session.
            Destroy(FindObjectOfType<NetworkManager>().gameObject);

            // При отключении сервера или клиента обратно в меню
            SceneManager.LoadScene("StartMenu");
        }


        if (NetworkManager.Singleton.ConnectedClients.ContainsKey(client))
        {
            // The loop keeps running after DeletePlayer removes an entry, so the next player
            // slides into index i and is not checked.
            for (int i = 0; i < cakePartyManager.PlayersInGame.Count; i++)
            {
                if (cakePartyManager.PlayersInGame[i].OwnerClientId == client)
                {
                    cakePartyManager.DeletePlayer(i);
                }
            }
        }
        cakePartyManager.UnregistPlayers.RemoveAll(Player => Player.OwnerClientId == client);
    };

    // Подключение к игре
    public override void OnNetworkSpawn()
    {
        // Ищем компонент интерфейса
        PlayerUI = FindObjectOfType<UICtrl>();
        // И устанавливаем себя на компонент
        PlayerUI.SetCakePartyManager(this);

        NetworkManager.Singleton.OnClientDisconnectCallback += (client) => { ClientDissconnectBehaviour(client); };

        // Добавляем точки спавна
        Transform SpawnPointsParent = GameObject.Find("SpawnPoints").transform;
        for (int i = 0; i < SpawnPointsParent.childCount; i++)
        {
            SpawnPoints.Add(SpawnPointsParent.GetChild(i).position);
        }

        if (IsServer)
        {
            NetworkManager.Singleton.SceneManager.OnLoadEventCompleted += SceneManager_OnLoadEventCompleted;
            NetworkManager.Singleton.OnClientConnectedCallback += Singleton_OnClientConnectedCallback;
        }
    }

    private void Singleton_OnClientConnectedCallback(ulong clientId)
    {
        // Before the first scene load completes, players are spawned in bulk by
        // SceneManager_OnLoadEventCompleted; after it, each new connection gets its player object
        // here.
        if (wasLoaded)
        {
            GameObject ClientObject = Instantiate(PlayerPrefab);
            ClientObject.GetComponent<NetworkObject>().SpawnAsPlayerObject(clientId, true);
        }
    }

    private void SceneManager_OnLoadEventCompleted(string sceneName, LoadSceneMode loadSceneMode, List<ulong> clientsCompleted, List<ulong> clientsTimedOut)
    {
        // Runs once: later load events must not spawn a second player object for clients already
        // in the game.
        if (wasLoaded == false)
        {
            foreach (ulong client in NetworkManager.Singleton.ConnectedClientsIds)
            {
                GameObject ClientObject = Instantiate(PlayerPrefab);
                ClientObject.GetComponent<NetworkObject>().SpawnAsPlayerObject(client, true);
            }
            wasLoaded = true;
        }
    }


    // Функция для отключения от партии
    public void DisconnectAtAll()
    {
        NetworkManager.Singleton.Shutdown();
        Destroy(NetworkManager.Singleton.gameObject);
    }

    // Устанавливает хозяина сессии
    public void SetPlayerOwner(PlayerCtrl playerCtrl)
    {
        PlayerOwner = playerCtrl;
    }

    // Начальное состояние игры, когда оба подтвердили готовность
    private void StartGameSession()
    {
        // Отправляем клиентам о новом состоянии в игре
        UpdateInfoForClients();

        ResetPlayersPointsListClientRpc();
        UpdatePointsDataClientRpc();

        // Переключаем состояние на игровой этап
        ShowHidePrepareScreenClientRpc(false);

        // Меняем позицию игроков
        PlayersInGame[0].transform.position = SpawnPoints[0];
        // Fisher–Yates shuffle of the spawn points; i counts down to 1 and rnd falls in 0..i
        // inclusive, so every order is equally likely.
        for (int i = SpawnPoints.Count - 1; i > 0; i--)
        {
            int rnd = UnityEngine.Random.Range(0, i + 1);
            Vector3 temp = SpawnPoints[rnd];
            SpawnPoints[rnd] = SpawnPoints[i];
            SpawnPoints[i] = temp;
        }
        // После их перемешивания, мы просто спавним игроков на этих точках
        for (int i = 0; i < PlayersInGame.Count; i++)
        {
            PlayersInGame[i].GetComponent<PlayerCtrl>().SetPlayerPositionClientRpc(SpawnPoints[i], SpecificClient(PlayersInGame[i]));
            ChangeCharacterClientRpc((CharacterList)PlayersCharacters[i], PlayersInGame[i]);
        }

        isGameStart = true;
    }

    // Инициализация начала раунда
    public void BeginTheGame()
    {
        if (IsServer)
        {
            TimeLeft = PlayerUI.GetTimeToPlay();
            SetTimeToPlayClientRpc(TimeLeft);

            StartCoroutine(nameof(TimeLeftCounter));

            ActivatePlayerClientRpc();

            isGameStart = true;
        }
    }

    // Вызывает EndGameClientRpc, которая определяет победившего и сообщает клиентам об окончании игры
    private void EndGameSession()
    {
        // The winner threshold starts at 0, so if nobody scored every player is reported as a
        // winner; ties also give several winners.
        int WinnerPoints = 0;

        for (int i = 0; i < PlayersPoints.Count; i++)
        {
            if (PlayersPoints[i] > WinnerPoints)
            {
                WinnerPoints = PlayersPoints[i];
            }
        }

        for (int i = 0; i < PlayersPoints.Count; i++)
        {
            if (PlayersPoints[i] == WinnerPoints)
            {
                EndGameClientRpc(PlayersCharacters[i], PlayersNames[i], PlayersPoints[i], true);
            }
            else
            {
                EndGameClientRpc(PlayersCharacters[i], PlayersNames[i], PlayersPoints[i]);
            }
        }
    }

    // Сброс сессии и подготовка к новому раунду
    public void ResetGameSession(bool endGame = false)
    {
        // Если сброс по кнопке во время раунда, то останавливаем корутину и сбрасываем таймер 
        if (endGame == true)
        {
            // Stopping by name works only because the coroutine was started by name in
            // BeginTheGame.
            StopCoroutine(nameof(TimeLeftCounter));
            TimeLeft = 0;
        }

        // Показываем подготовительный экран на всех клиентах
        ShowHidePrepareScreenClientRpc(true);

        if (hatOfApplejack != null) { DeleteHatOfApplejackClientRpc(); }

        // Отправляем информацию об игроках на подготовительный экран
        UpdateInfoForClients();

        // Очищаем информацию по игрокам
        for (int i = 0; i < PlayersInGame.Count; i++)
        {
            // PlayersReady, PlayersPoints and PlayersInGame must have equal lengths here, since
            // one index serves all three.
            PlayersReady[i] = false;
            PlayerUI.PlayerReady(i, false);
            PlayersPoints[i] = 0;
        }

        RemoveObstaclesClientRpc();

        isGameStart = false;

        // Добавляем тех, кто пришел во время раунда, в списки игроков
        foreach (NetworkObject PlayerNetworkObject in UnregistPlayers)
        {
            PlayerNetworkObject.GetComponent<PlayerCtrl>().ReRegist();
        }
        UnregistPlayers.Clear();
    }

    // Регистрирует нового игрока в списках сессии
    public int RegistNewPlayer(NetworkObject PlayerNetworkObject, string PlayerName)
    {
        // Проверяем, есть ли в списке владелец с такой же связью, если есть - прерываем создание
        foreach (NetworkObject player in PlayersInGame)
        {
            // One entry per client: a second registration from the same connection returns -1 and
            // changes nothing.
            if (player.OwnerClientId == PlayerNetworkObject.OwnerClientId)
            {
                Debug.Log("Duplicate");

                return -1;
            }
        }

        // Players joining mid-round are parked in UnregistPlayers and hidden; ResetGameSession
        // re-registers them before the next round.
        if (isGameStart == true)
        {
            HideUIClientRpc(SpecificClient(PlayerNetworkObject));
            UnregistPlayers.Add(PlayerNetworkObject);

            // 6 is one past the last CharacterList value and marks a late joiner;
            // ActivatePlayerClientRpc skips owners whose ID is 6.
            return 6;
        }

        // PlayersInGame, PlayersPoints, PlayersNames, PlayersCharacters and PlayersReady are
        // parallel lists indexed by player ID; every add and remove must touch all of them at the
        // same index.
        PlayersInGame.Add(PlayerNetworkObject);
        int PlayerID = PlayersInGame.Count - 1;

        // Регистрация нового игрока в списках игровой сессии на сервере
        PlayersPoints.Add(0);
        PlayersNames.Add(PlayerName);
        PlayersCharacters.Add(FirstFreeCharacter());

        ClearCharacterStatesForClientClientRpc(SpecificClient(PlayerNetworkObject));

        // Отправляем на всех клиентов информацию о всех игроках
        // Выключаем все портреты окошек игроков
        for (int i = 0; i < PlayersCharacters.Count; i++)
        {
            ChangeCharacterStateClientRpc(PlayersCharacters[i], false);
        }

        ChangeCharacterStateClientRpc(PlayersCharacters[PlayerID], false);

        // Выбираем подключившемуся игроку его портрет
        SetChosenCharacterClientRpc(PlayersCharacters[PlayerID], SpecificClient(PlayerNetworkObject));
        UpdateInfoForClients();

        // Добавляем его статус к списку статуса готовности игроков
        PlayersReady.Add(false);

        // Меняем описание игрока на новое
        PlayerUI.SetPlayerDescription(PlayerID, PlayerID, PlayersNames[PlayerID], true);

        PlayerUI.ActiveTimeToPlaySlider();
        PlayerUI.ActiveResetButton();

        return PlayerID;
    }

    // Возвращает первый свободный портрет игрока
    private int FirstFreeCharacter()
    {
        // Linear search for the lowest character index no player holds, e.g. taken {0,2,1} gives
        // 3.
        int FreeCharacter = 0;

        for (int i = 0; i < PlayersCharacters.Count; i++)
        {
            if (FreeCharacter == PlayersCharacters[i])
            {
                FreeCharacter++;
                // After a bump the scan restarts from the first entry (i becomes 0 after ++),
                // because an earlier entry may now match the new candidate.
                i = -1;
            }
        }

        return FreeCharacter;
    }

    // Отправляет каждому клиенту информацию о каждом игроке
    public void UpdateInfoForClients()
    {
        ClearPlayersInfoClientRpc();

        for (int i = 0; i < PlayersPoints.Count; i++)
        {
            UpdatePlayersInfoClientRpc(PlayersPoints[i], PlayersCharacters[i], PlayersNames[i]);
        }

        UpdatePointsDataClientRpc();
    }

    // Обновление таблицы с данными об очках игроков
    private void UpdatePointsData()
    {
        PlayerUI.ResetPlayersPointsList(PlayersPoints.Count);
        for (int i = 0; i < PlayersPoints.Count; i++)
        {
            PlayerUI.SetPlayerPoints(i, PlayersCharacters[i], PlayersPoints[i]);
        }
    }

    // Удаление препятствий на всех клиентах
    [ClientRpc]
    private void RemoveObstaclesClientRpc()
    {
        GameObject[] Obstacles = GameObject.FindGameObjectsWithTag("Obstacle");
        foreach (GameObject Obstacle in Obstacles)
        {
            Destroy(Obstacle);
        }
    }

    [ClientRpc]
    private void EndGameClientRpc(int CharacterID, string Name, int Points, bool Win = false)
    {
        PlayerUI.ShowHideEndScreen(true);

        PlayerUI.SetPlayersEndData(CharacterID, Name, Points, Win);

        if (PlayerOwner != null) { PlayerOwner.ActivatePlayer(true); }
    }

    // Обновление кол-ва секунд на сервере и отправка их клиентам
    private void UpdateTimeLeft(int TimeLeftValue)
    {
        UpdateTimeLeftClientRpc(TimeLeftValue);
    }

    // Установка времени на всех клиентах
    [ClientRpc]
    private void UpdateTimeLeftClientRpc(int TimeLeftValue)
    {
        PlayerUI.SetTimeLeft(TimeLeftValue);
    }

    // Уничтожает шляпу
    [ClientRpc]
    private void DeleteHatOfApplejackClientRpc()
    {
        Destroy(hatOfApplejack.gameObject);
    }

    [ClientRpc]
    private void UpdatePointsDataClientRpc()
    {
        UpdatePointsData();
    }

    // ----------------
    // Подтверждение готовности игрока на сервере

    [ServerRpc(RequireOwnership = false)]
    public void PlayerReadyServerRpc(int ID)
    {
        // The ID comes from a client without ownership checks, so out-of-range values are ignored.
        if (ID < 0 || ID >= PlayersReady.Count)
        {
            return;
        }

        // A repeated ready call from the same player is a no-op; the session starts only when the
        // last player switches to ready.
        if (PlayersReady[ID] == false)
        {
            PlayersReady[ID] = true;
            PlayerUI.PlayerReady(ID, true);

            foreach (var PlayerReady in PlayersReady)
            {
                if (PlayerReady == false)
                {
                    return;
                }
            }

            // Начинаем игру
            StartGameSession();
        }
    }

    // ----------------
    // Удаление игрока на сервере

    public void DeletePlayer(int ID, bool Disconnect = false)
    {
        // The hat is dropped before the lists shrink, while index ID still refers to the leaving
        // player.
        if (PlayersInGame[ID].GetComponent<PlayerCtrl>().HasPlayerTheHat())
        {
            ThrowHatAccidently();
        }

        if (Disconnect == true)
        {
            NetworkManager.Singleton.DisconnectClient(PlayersInGame[ID].OwnerClientId);
        }

        for (int i = 0; i < PlayersCharacters.Count; i++)
        {
            ChangeCharacterStateClientRpc(PlayersCharacters[i], false);
        }
        ChangeCharacterStateClientRpc(PlayersCharacters[ID], false);

        // Removal shifts every later player down one index, so the loop below resends each
        // remaining client its new ID.
        PlayersInGame.RemoveAt(ID);
        PlayersPoints.RemoveAt(ID);
        PlayersNames.RemoveAt(ID);
        PlayersReady.RemoveAt(ID);

        // Освобождаем портрет игрока
        ChangeCharacterStateClientRpc(PlayersCharacters[ID], true);
        PlayersCharacters.RemoveAt(ID);

        // Удаляем все описания игроков и создаем их заново
        PlayerUI.ResetPlayerDescriptions();
        for (int i = 0; i < PlayersInGame.Count; i++)
        {
            // Меняем ID игрока в его объекте игрока
            PlayersInGame[i].GetComponent<PlayerCtrl>().SetPlayerIDClientRpc(i, SpecificClient(PlayersInGame[i]));

            // Описания игроков
            PlayerUI.SetPlayerDescription(i, i, PlayersNames[i], true);

            PlayerUI.PlayerReady(i, PlayersReady[i]);
         }

        UpdateInfoForClients();

        UpdatePointsData();
    }

    // ----------------
    // Бросок кексика на сервере

    [ServerRpc]
    public void RequestToThrowCupcakeServerRpc(Vector3 ThrowPosition, Vector3 Direction, int OwnerID)
    {
        ThrowCupcakeClientRpc(ThrowPosition, Direction, OwnerID);
    }

    // Создает кексик при броске и летит в нужном направлении
    [ClientRpc]
    private void ThrowCupcakeClientRpc(Vector3 ThrowPosition, Vector3 Direction, int OwnerID)
    {
        GameObject NewCupcake = Instantiate(Cupcake, ThrowPosition, Quaternion.identity);
        NewCupcake.name = "Cupcake" + OwnerID.ToString();
        NewCupcake.GetComponent<ItemBehaviour>().FlyTo(Direction);
    }

    // ----------------
    // Установка портрета игрока на клиенте

    [ClientRpc]
    private void SetChosenCharacterClientRpc(int CharacterID, ClientRpcParams clientRpcParams)
    {
        PlayerUI.SetChoosen(CharacterID, true);
    }

    // ----------------
    // Скрытие интерфейса для конкретного клиента
    [ClientRpc]
    private void HideUIClientRpc(ClientRpcParams clientRpcParams)
    {
        PlayerUI.HideUI();
    }

    [ClientRpc]
    private void ChangeCharacterStateClientRpc(int CharacterID, bool State)
    {
        PlayerUI.CharacterState(CharacterID, State, false);

    }

    [ClientRpc]
    private void ClearCharacterStatesForClientClientRpc(ClientRpcParams clientRpcParams)
    {
        PlayerUI.ResetCharactersStates();
    }

    [ClientRpc]
    private void ShowHidePrepareScreenClientRpc(bool State)
    {
        if (PlayerOwner != null)
        {
            PlayerOwner.StopMusic();
            PlayerOwner.ActivatePlayer(true);
        }

        PlayerUI.ShowHidePrepareScreen(State);
        PlayerUI.ShowHideEndScreen(false);
        PlayerUI.ResetPlayersEndData();
    }

    // Установка отключения музыки игроку 
    public void MuteMusic()
    {
        PlayerOwner.MuteMusic();
    }

    // ----------------
    // Активация игроков на клиентах

    [ClientRpc]
    private void ActivatePlayerClientRpc()
    {
        // Late joiners, whose ID is 6, stay inactive until the next round.
        if (PlayerOwner != null && PlayerOwner.GetPlayerID() != 6)
        {
            PlayerOwner.ActivatePlayer(false);
        }
    }

    [ClientRpc]
    private void ResetPlayersPointsListClientRpc()
    {
        PlayerUI.ResetPlayersPointsList(PlayersPoints.Count);
    }

    [ClientRpc]
    private void ClearPlayersInfoClientRpc()
    {
        // The host already holds the real lists; only remote clients rebuild their copies from the
        // RPCs that follow.
        if (IsServer == false)
        {
            PlayersPoints.Clear();
            PlayersCharacters.Clear();
            PlayersNames.Clear();
        }
    }

    [ClientRpc]
    private void UpdatePlayersInfoClientRpc(int Points, int Character, string Name)
    {
        if (IsServer == false)
        {
            PlayersCharacters.Add(Character);
            PlayersPoints.Add(Points);
            PlayersNames.Add(Name);

            // The row index is the position just appended, so rows arrive in the same order as the
            // server's player list.
            PlayerUI.SetPlayerPoints(PlayersPoints.Count - 1, PlayersCharacters[PlayersCharacters.Count - 1], Points);
        }
    }

    [ClientRpc]
    private void SetTimeToPlayClientRpc(int TimeValue)
    {
        PlayerUI.SetTimeToPlay(TimeValue);
    }

    // ----------------
    // Добавление очков игроку на сервере
    public void AddPointsToPlayer(int ID, int Points)
    {
        PlayersPoints[ID] += Points;

        PlayHitSoundClientRpc(SpecificClient(PlayersInGame[ID]));

        UpdatePointsData();
        AddPointsToPlayerClientRpc(ID, Points);
        UpdateInfoForClients();
    }

    [ClientRpc]
    public void PlayHitSoundClientRpc(ClientRpcParams clientRpcParams)
    {
        if (PlayerOwner != null) { PlayerOwner.PlayHitSound(); }
    }
        

    [ClientRpc]
    private void AddPointsToPlayerClientRpc(int ID, int Points)
    {
        // Only non-host copies of the owned manager apply the point change locally; the host
        // applied it in AddPointsToPlayer.
        if (!IsServer && IsOwner)
        {
            AddPointsToPlayer(ID, Points);
            UpdatePointsData();
        }
    }

    // ----------------
    // Шляпа на сервере

    [ClientRpc]
    public void MakeHitToHatClientRpc(Vector3 HitPosition)
    {
        hatOfApplejack.MakeHit(HitPosition);
    }

    // Проверка возможности передачи шляпы
    public void SetHatToPlayerCheck(NetworkObject PlayerNetworkObject)
    {
        // Only the owning instance forwards the request, so the hat change is sent once.
        if (IsOwner)
        {
            RequestSetHatToPlayerServerRpc(PlayerNetworkObject);
        }
    }

    [ServerRpc]
    private void RequestSetHatToPlayerServerRpc(NetworkObjectReference PlayerNetworkObjectReference)
    {
        SetHatToPlayerClientRpc(PlayerNetworkObjectReference);
    }

    [ClientRpc]
    private void SetHatToPlayerClientRpc(NetworkObjectReference PlayerNetworkObjectReference)
    {
        // TryGet fails if the referenced object is not spawned on this client, in which case
        // PlayerNetworkObject is null.
        PlayerNetworkObjectReference.TryGet(out NetworkObject PlayerNetworkObject);
        hatOfApplejack.SetToPlayerOwner(PlayerNetworkObject.transform);
    }

    public void ThrowHatCheck(Vector3 StartPosition, Vector3 DirectionForce, Vector3 TorqueForce)
    {
        if (IsOwner && IsServer)
        {
            RequestToThrowHatAwayServerRpc(StartPosition, DirectionForce, TorqueForce);
        }
    }

    // Выбрасывает шляпу
    [ServerRpc]
    private void RequestToThrowHatAwayServerRpc(Vector3 StartPosition, Vector3 DirectionForce, Vector3 TorqueForce)
    {
        ThrowHatAwayClientRpc(StartPosition, DirectionForce, TorqueForce);
    }

    // Выбрасывает шляпу
    [ClientRpc]
    public void ThrowHatAwayClientRpc(Vector3 StartPosition, Vector3 DirectionForce, Vector3 TorqueForce)
    {
        hatOfApplejack.ThrowHatAway(StartPosition, DirectionForce, TorqueForce);
    }

    // Выбрасывает шляпу если игрок вышел
    public void ThrowHatAccidently()
    {
        if (hatOfApplejack == null) { return; }

        // Each axis is -1, 0 or 1 and the magnitude 5..29 thousand, e.g. (1,0,-1)*12*1000 =
        // (12000,0,-12000); Random.Range with ints excludes the upper bound.
        Vector3 TorqueForce = new Vector3(UnityEngine.Random.Range(-1, 2), UnityEngine.Random.Range(-1, 2), UnityEngine.Random.Range(-1, 2)) * UnityEngine.Random.Range(5, 30) * 1000;
        Vector3 DirectionForce = new Vector3(UnityEngine.Random.Range(-1, 2), UnityEngine.Random.Range(-1, 2), UnityEngine.Random.Range(-1, 2));

        // ThrowHatCheck only sends when this object is both owner and server, so a hat dropped by
        // a leaving player is thrown only on the host.
        ThrowHatCheck(hatOfApplejack.transform.position, DirectionForce, TorqueForce);
    }

    // ----------------

    // Параметры отправки RPC только конкретному клиенту
    private ClientRpcParams SpecificClient(NetworkObject PlayerNetworkObject)
    {
        ClientRpcParams clientRpcParams = new ClientRpcParams();
        ClientRpcSendParams clientRpcSendParams = new ClientRpcSendParams();

        // The RPC goes only to the client that owns the given player object.
        List<ulong> targetId = new List<ulong>();
        targetId.Add(PlayerNetworkObject.OwnerClientId);
        clientRpcSendParams.TargetClientIds = targetId;
        clientRpcParams.Send = clientRpcSendParams;

        return clientRpcParams;
    }

    // Корутина таймера
    private IEnumerator TimeLeftCounter()
    {
        // Each second sends the remaining time; when it reaches 0 the final value is sent and the
        // round is ended once, after which the loop exits.
        while (TimeLeft > 0)
        {
            UpdateTimeLeft(TimeLeft);
            yield return new WaitForSeconds(1);
            TimeLeft--;

            if (TimeLeft <= 0)
            {
                UpdateTimeLeft(TimeLeft);
                EndGameSession();
            }
        }
    }
}
