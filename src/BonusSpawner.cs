using System.Collections;
using UnityEngine;

/// <summary>
/// Holds one bonus (named "SpawnerN" by BonusManager); DeleteBonus removes it on this client, and
/// a new one is made from the prefab after the same 10 s that BonusManager's bonuses take to return.
/// </summary>
public class BonusSpawner : MonoBehaviour
{
    [SerializeField] GameObject BonusPrefab;
    private GameObject Bonus;

    void Start()
    {
        Bonus = Instantiate(BonusPrefab, transform);
    }

    public void DeleteBonus()
    {
        Destroy(Bonus);
        StartCoroutine(SpawnCoolDown());
    }

    IEnumerator SpawnCoolDown()
    {
        yield return new WaitForSeconds(10);
        Bonus = Instantiate(BonusPrefab, transform);
    }
}
