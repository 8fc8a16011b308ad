using UnityEngine;
using Unity.Netcode;

// Шляпа Эпплджек: сидит на игроке, сбивается набок при попадании, слетает, когда он раздувается
// или уходит; её можно подобрать
public class HatOfApplejack : MonoBehaviour
{
    private PlayerCtrl Wearer; // Кто носит шляпу
    private bool isLoose; // Шляпа лежит свободно?

    // Надевает шляпу на игрока
    public void SetToPlayerOwner(Transform Player)
    {
        if (Wearer != null) { Wearer.TakeLoseHat(false); }

        Wearer = Player.GetComponent<PlayerCtrl>();
        Wearer.TakeLoseHat(true);
        isLoose = false;

        Rigidbody rig = GetComponent<Rigidbody>();
        rig.isKinematic = true;
        rig.velocity = Vector3.zero;
        rig.angularVelocity = Vector3.zero;

        transform.SetParent(Player, false);
        transform.localPosition = Vector3.up;
        transform.localRotation = Quaternion.identity;
    }

    // Сбивает шляпу набок, в сторону от попадания; шляпа остаётся на игроке
    public void MakeHit(Vector3 HitPosition)
    {
        Vector3 Away = transform.position - HitPosition;
        Away.y = 0;
        Away = Away.normalized * 20;
        transform.rotation = Quaternion.Euler(Away.z, 0, -Away.x);
    }

    // Сбрасывает шляпу с игрока
    public void ThrowHatAway(Vector3 StartPosition, Vector3 DirectionForce, Vector3 TorqueForce)
    {
        if (Wearer != null) { Wearer.TakeLoseHat(false); }
        Wearer = null;
        isLoose = true;

        transform.SetParent(null);
        transform.position = StartPosition;

        Rigidbody rig = GetComponent<Rigidbody>();
        rig.isKinematic = false;
        rig.AddForce(DirectionForce);
        rig.AddTorque(TorqueForce);
    }

    // Нераздутый игрок, коснувшийся свободной шляпы, забирает её
    private void OnTriggerEnter(Collider other)
    {
        if (isLoose && other.CompareTag("Player") && !other.GetComponent<PlayerCtrl>().isPlayerPuffed())
        {
            FindObjectOfType<CakePartyManager>().SetHatToPlayerCheck(other.GetComponent<NetworkObject>());
        }
    }
}
