/*
 * Single-player counterpart of the networked bonus manager. Hiding a bonus disables its collider
 * and renderer, and a coroutine restores both after five seconds, with no RPCs.
 */
using System.Collections;
using System.Collections.Generic;
using Unity.Netcode;
using UnityEngine;

public class BonusManagerLocal : MonoBehaviour
{
    [SerializeField] List<ObtainableBonus> AllBonuses;

    void Start()
    {
        for (int i = 0; i < AllBonuses.Count; i++)
        {
            AllBonuses[i].name = "Bonus" + i;
        }
    }

    public void DeactivateBonus(int BonusId)
    {
        AllBonuses[BonusId].GetComponent<Collider>().enabled = false;
        AllBonuses[BonusId].GetComponent<MeshRenderer>().enabled = false;

        // Each call starts its own timer, so deactivating the same bonus twice restores it when
        // the first timer ends.
        StartCoroutine(BonusCoolDown(BonusId));
    }

    private void ActivateBonus(int BonusId)
    {
        AllBonuses[BonusId].GetComponent<Collider>().enabled = true;
        AllBonuses[BonusId].GetComponent<MeshRenderer>().enabled = true;
    }

    IEnumerator BonusCoolDown(int BonusId)
    {
        yield return new WaitForSeconds(5);
        ActivateBonus(BonusId);
    }
}
