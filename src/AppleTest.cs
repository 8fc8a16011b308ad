using UnityEngine;

/// <summary>
/// Apple of the prototype players: held above a player until it is thrown.
/// </summary>
public class AppleTest : MonoBehaviour
{
    private Rigidbody rig;

    // With a player the apple is held 3 units above it and follows it; with null it is let go
    public void SetParentTransform(Transform Parent)
    {
        rig = GetComponent<Rigidbody>();
        transform.SetParent(Parent);
        rig.isKinematic = Parent != null;
        if (Parent != null)
        {
            transform.position = Parent.position + Vector3.up * 3;
        }
    }

    public void ThrowApple(Vector3 Force)
    {
        SetParentTransform(null);
        rig.AddForce(Force);
    }
}
