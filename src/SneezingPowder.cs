using UnityEngine;

/// <summary>
/// Sneezing powder: a player other than its owner who walks into it sneezes and is pushed away.
/// The owner's ID is in the name "ObstacleOwnerId:N" given by ObstacleManager.
/// </summary>
public class SneezingPowder : MonoBehaviour
{
    [SerializeField] float PushForce = 3000;

    void OnTriggerEnter(Collider other)
    {
        if (other.tag != "Player")
        {
            return;
        }
        int OwnerID = int.Parse(name.Substring(name.IndexOf(':') + 1));
        Vector3 Away = other.transform.position - transform.position;
        Away.y = 0;
        Vector3 Force = Away.normalized * PushForce;

        if (other.TryGetComponent(out PlayerCtrl pl))
        {
            if (pl.GetPlayerID() != OwnerID) pl.PushPlayer(Force);
        }
        else if (other.TryGetComponent(out PlayerCtrlLocal plLocal) && plLocal.GetPlayerID() != OwnerID)
        {
            plLocal.PushPlayer(Force);
        }
    }
}
