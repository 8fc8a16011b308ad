using UnityEngine;

/// <summary>
/// Portal: a player other than its owner who enters it is teleported to a random spawn point.
/// The owner's ID is in the name "ObstacleOwnerId:N" given by ObstacleManager.
/// </summary>
public class Portal : MonoBehaviour
{
    void OnTriggerEnter(Collider other)
    {
        if (other.tag != "Player")
        {
            return;
        }
        int OwnerID = int.Parse(name.Substring(name.IndexOf(':') + 1));
        Transform SpawnPoints = GameObject.Find("SpawnPoints").transform;
        Vector3 Target = SpawnPoints.GetChild(Random.Range(0, SpawnPoints.childCount)).position;

        if (other.TryGetComponent(out PlayerCtrl pl))
        {
            if (pl.GetPlayerID() != OwnerID) pl.TeleportPlayer(Target);
        }
        else if (other.TryGetComponent(out PlayerCtrlLocal plLocal) && plLocal.GetPlayerID() != OwnerID)
        {
            plLocal.TeleportPlayer(Target);
        }
    }
}
