using UnityEngine;

/// <summary>
/// A pickup. The scene's bonuses are named "BonusN" by BonusManager / BonusManagerLocal, which hide
/// them and bring them back after the cooldown; a bonus held by a spawner ("SpawnerN") is removed on
/// every client; anything else (a thrown pan) just disappears.
/// </summary>
public class ObtainableBonus : MonoBehaviour
{
    public void Deactivate()
    {
        if (transform.parent != null && transform.parent.TryGetComponent(out BonusSpawner spawner))
        {
            // Hidden here at once so it is not taken twice before the server answers.
            GetComponent<Collider>().enabled = false;
            FindObjectOfType<BonusManager>().DeleteBonusFromSpawner(int.Parse(spawner.name.Replace("Spawner", "")));
        }
        else if (name.StartsWith("Bonus") && int.TryParse(name.Substring(5), out int BonusId))
        {
            BonusManager manager = FindObjectOfType<BonusManager>();
            if (manager != null)
                manager.DeactivateBonus(BonusId);
            else
                FindObjectOfType<BonusManagerLocal>().DeactivateBonus(BonusId);
        }
        else
        {
            Destroy(gameObject);
        }
    }
}
