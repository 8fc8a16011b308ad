using UnityEngine;

/// <summary>
/// Holds one bonus (named "SpawnerN" by BonusManager); DeleteBonus removes it on this client.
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
    }
}
