/*
 * Spawns an obstacle prefab chosen by index, turned YAxis degrees about the up axis and named
 * after its owner id, which defaults to -1.
 */
using UnityEngine;
using System.Collections.Generic;
public class ObstacleManager : MonoBehaviour
{
    [SerializeField]
    List<GameObject> Obstacles = new List<GameObject>();
    public void SpawnObstacle(int ObstacleID, Vector3 Position, float YAxis = 0, int PlayerID = -1, Transform PlayerTransform = null)
    {
        var obstacle = Instantiate<GameObject>(Obstacles[ObstacleID], Position, Quaternion.Euler(Vector3.up * YAxis));
        obstacle.name = "ObstacleOwnerId:" + PlayerID;
        // A player transform requires the prefab to carry SoapRoadBehaviour, and turrets receive
        // the owner id.
        if (PlayerTransform != null)
        {
            obstacle.GetComponent<SoapRoadBehaviour>().SetPlayerTransform(PlayerTransform);
        }
        if (obstacle.TryGetComponent(out Turret turret))
            turret.SetPlayerOwner(PlayerID);       
    }
}
