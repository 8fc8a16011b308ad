using UnityEngine;

// Шляпа Эпплджек в локальной игре: как HatOfApplejack, без сети
public class HatOfApplejackLocal : MonoBehaviour
{
    private PlayerCtrlLocal Wearer; // Кто носит шляпу
    private bool isLoose; // Шляпа лежит свободно?

    // Надевает шляпу на игрока
    public void SetToPlayerOwner(Transform Player)
    {
        if (Wearer != null) { Wearer.TakeLoseHat(false); }

        Wearer = Player.GetComponent<PlayerCtrlLocal>();
        Wearer.TakeLoseHat(true);
        isLoose = false;

        Rigidbody rig = GetComponent<Rigidbody>();
        rig.isKinematic = true;
        rig.velocity = Vector3.zero;
        rig.angularVelocity = Vector3.zero;

        transform.SetParent(Player, false);
        transform.localPosition = Vector3.up * 2;
        transform.localRotation = Quaternion.identity;
    }

    // Сбивает шляпу в сторону от попадания
    public void MakeHit(Vector3 HitPosition)
    {
        Vector3 Away = transform.position - HitPosition;
        Away.y = 0;
        ThrowHatAway(transform.position, Away.normalized * 500, new Vector3(Random.Range(-1f, 1f), 0, Random.Range(-1f, 1f)));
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

    // Игрок, коснувшийся свободной шляпы, забирает её
    private void OnTriggerEnter(Collider other)
    {
        if (isLoose && other.TryGetComponent(out PlayerCtrlLocal Player))
        {
            SetToPlayerOwner(Player.transform);
        }
    }
}
