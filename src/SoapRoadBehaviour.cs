using UnityEngine;

/// <summary>
/// The soap road placed by the Soap bonus follows the player who placed it.
/// </summary>
public class SoapRoadBehaviour : MonoBehaviour
{
    private Transform PlayerTransform;

    public void SetPlayerTransform(Transform Player)
    {
        PlayerTransform = Player;
    }

    void FixedUpdate()
    {
        if (PlayerTransform != null)
        {
            transform.position = PlayerTransform.position;
        }
    }
}
