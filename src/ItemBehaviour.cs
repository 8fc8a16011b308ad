using UnityEngine;

// Брошенный предмет (кексик, сковорода, морковка, выстрел торта-пилы)
public class ItemBehaviour : MonoBehaviour
{
    // Дальность броска: дальше предмет не летит
    public static float ThrowLength = 30f;

    [SerializeField] private float Speed = 40f;

    private Vector3 Direction;
    private Transform Target;
    private float Distance;
    private bool isFlying, isHit;

    // Летит прямо в заданном направлении
    public void FlyTo(Vector3 direction)
    {
        Direction = new Vector3(direction.x, 0, direction.z).normalized;
        isFlying = true;
    }

    // Летит к цели
    public void FlyTo(Transform target)
    {
        Target = target;
        Direction = (target.position - transform.position).normalized;
        isFlying = true;
    }

    private void FixedUpdate()
    {
        if (isFlying == false) { return; }

        // The target is followed while it exists; if it is gone the item keeps its last heading.
        if (Target != null) { Direction = (Target.position - transform.position).normalized; }

        float Step = Speed * Time.fixedDeltaTime;
        transform.position += Direction * Step;
        Distance += Step;

        if (Distance >= ThrowLength) { Destroy(gameObject); }
    }

    // Попадание в игрока или препятствие засчитывается один раз
    private void OnTriggerEnter(Collider other)
    {
        if (isHit == false && (other.CompareTag("Player") || other.CompareTag("Obstacle")))
        {
            isHit = true;
            isFlying = false;
            // Gone after one more physics step, so the struck player's OnTriggerStay still sees it
            // (a thrown carrot deflates there).
            Destroy(gameObject, Time.fixedDeltaTime);
        }
    }
}
