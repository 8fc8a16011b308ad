/*
 * Networked bonus pickups. A client hides a bonus locally and asks the server to relay the hidden
 * state to every client. After a ten-second cooldown on that same client, it re-enables the bonus
 * and relays the visible state again. Spawner deletions take the same server-to-all-clients path.
 * List indices are the ids sent in every RPC, so each peer must hold the serialized lists in the
 * same order.
 */
using System.Collections;
using System.Collections.Generic;
using Unity.Netcode;
using UnityEngine;

public class BonusManager : NetworkBehaviour
{
    [SerializeField] List<ObtainableBonus> AllBonuses;
    [SerializeField] List<BonusSpawner> AllSpawners;

    void Start()
    {
        // Each object is renamed after its list index, so the name matches the id used in the
        // RPCs; the third bonus becomes "Bonus2".
        for (int i = 0; i < AllBonuses.Count; i++)
        {
            AllBonuses[i].name = "Bonus" + i;
        }
        for (int i = 0; i < AllSpawners.Count; i++)
        {
            AllSpawners[i].name = "Spawner" + i;
        }
    }

    #region Deleters

    public void DeactivateBonus(int BonusId)
    {
        // The caller hides the bonus before the round trip, and the echoed client RPC later
        // applies the same state again.
        AllBonuses[BonusId].GetComponent<Collider>().enabled = false;
        AllBonuses[BonusId].GetComponent<MeshRenderer>().enabled = false;
        RequestBonusStateServerRpc(BonusId, false);

        StartCoroutine(BonusCoolDown(BonusId));
    }

    public void DeleteBonusFromSpawner(int SpawnerId)
    {
        RequestToDeleteBonusFromSpawnerServerRpc(SpawnerId);
    }

    [ServerRpc(RequireOwnership = false)]
    void RequestToDeleteBonusFromSpawnerServerRpc(int SpawnerId)
    {
        // Only the server checks the range, so an out-of-range id stops here before any client
        // indexes its list.
        if (SpawnerId < 0 || SpawnerId >= AllSpawners.Count)
        {
            return;
        }
        DeleteBonusFromSpawnerClientRpc(SpawnerId);
    }

    [ClientRpc]
    void DeleteBonusFromSpawnerClientRpc(int SpawnerId)
    {
        AllSpawners[SpawnerId].DeleteBonus();
    }
    #endregion
    #region Bonus State

    [ServerRpc(RequireOwnership = false)]
    void RequestBonusStateServerRpc(int BonusId, bool State)
    {
        if (BonusId < 0 || BonusId >= AllBonuses.Count)
        {
            return;
        }
        BonusStateClientRpc(BonusId, State);
    }

    [ClientRpc]
    void BonusStateClientRpc(int BonusId, bool State)
    {
        AllBonuses[BonusId].GetComponent<Collider>().enabled = State;
        AllBonuses[BonusId].GetComponent<MeshRenderer>().enabled = State;
    }

    private void ActivateBonus(int BonusId)
    {
        AllBonuses[BonusId].GetComponent<Collider>().enabled = true;
        AllBonuses[BonusId].GetComponent<MeshRenderer>().enabled = true;

        RequestBonusStateServerRpc(BonusId, true);
    }
    IEnumerator BonusCoolDown(int BonusId)
    {
        yield return new WaitForSeconds(10);
        ActivateBonus(BonusId);
    }
    #endregion
}
