using UnityEngine;

/// <summary>
/// Parasprite: flies to the nearest player other than its owner, eats all of that player's
/// cupcakes and is gone. The owner's ID is in the name "ObstacleOwnerId:N" given by ObstacleManager.
/// </summary>
public class Parasprite : MonoBehaviour
{
    [SerializeField] float Speed = 10;

    void FixedUpdate()
    {
        Transform Target = null;
        float MinDist = float.MaxValue;
        foreach (GameObject Player in GameObject.FindGameObjectsWithTag("Player"))
        {
            float Dist = Vector3.Distance(Player.transform.position, transform.position);
            if (Dist < MinDist && IsOpponent(Player))
            {
                Target = Player.transform;
                MinDist = Dist;
            }
        }
        if (Target != null)
        {
            transform.position = Vector3.MoveTowards(transform.position, Target.position, Speed * Time.fixedDeltaTime);
        }
    }

    void OnTriggerEnter(Collider other)
    {
        if (other.tag == "Player" && IsOpponent(other.gameObject))
        {
            // Only the victim's own machine empties its stock; every copy of the parasprite is gone.
            if (other.TryGetComponent(out PlayerCtrl pl)) pl.RemoveCupcakes();
            else other.GetComponent<PlayerCtrlLocal>().RemoveCupcakes();
            Destroy(gameObject);
        }
    }

    bool IsOpponent(GameObject Player)
    {
        int OwnerID = int.Parse(name.Substring(name.IndexOf(':') + 1));
        if (Player.TryGetComponent(out PlayerCtrl pl)) return pl.GetPlayerID() != OwnerID;
        return Player.GetComponent<PlayerCtrlLocal>().GetPlayerID() != OwnerID;
    }
}
