using UnityEngine;
using Unity.Netcode;

// Игрок: бросок предмета на остальных клиентах
public partial class PlayerCtrl
{
    // Бросок в цель
    [ServerRpc]
    public void RequestToThrowItemServerRpc(int ID, Vector3 ThrowPosition, NetworkObjectReference TargetReference, Bonus bonus)
    {
        ThrowItemToTargetClientRpc(ID, ThrowPosition, TargetReference, bonus);
    }

    // Бросок в направлении
    [ServerRpc]
    public void RequestToThrowItemServerRpc(int ID, Vector3 ThrowPosition, Vector3 Direction, Bonus bonus)
    {
        ThrowItemClientRpc(ID, ThrowPosition, Direction, bonus);
    }

    // The thrower already threw locally, so only the other clients make the item.
    [ClientRpc]
    private void ThrowItemToTargetClientRpc(int ID, Vector3 ThrowPosition, NetworkObjectReference TargetReference, Bonus bonus)
    {
        if (IsOwner == false && TargetReference.TryGet(out NetworkObject Target))
        {
            ThrowItem(ID, ThrowPosition, Target.transform, bonus);
        }
    }

    [ClientRpc]
    private void ThrowItemClientRpc(int ID, Vector3 ThrowPosition, Vector3 Direction, Bonus bonus)
    {
        if (IsOwner == false)
        {
            ThrowItem(ID, ThrowPosition, Direction, bonus);
        }
    }
}
