using UnityEngine;
using Unity.Netcode;

// Менеджер партии: смена персонажа на клиентах
public partial class CakePartyManager
{
    // Меняет модели игрока на модели выбранного персонажа на всех клиентах
    [ClientRpc]
    private void ChangeCharacterClientRpc(CharacterList Character, NetworkObjectReference PlayerNetworkObjectReference)
    {
        PlayerNetworkObjectReference.TryGet(out NetworkObject PlayerNetworkObject);
        Transform SquishCtrl = PlayerNetworkObject.transform;

        // Child 0 holds the chibi model, child 1 the puffed one; each old model is replaced.
        Destroy(SquishCtrl.GetChild(0).GetChild(0).gameObject);
        Destroy(SquishCtrl.GetChild(1).GetChild(0).gameObject);

        Instantiate(ChibiPrefabs[(int)Character], SquishCtrl.GetChild(0));
        SquishCtrl.GetChild(0).gameObject.SetActive(true);

        Instantiate(PuffedPrefabs[(int)Character], SquishCtrl.GetChild(1));
        SquishCtrl.GetChild(1).gameObject.SetActive(false);
        SquishCtrl.GetComponent<PlayerCtrl>().Deflated();

        // Шляпа для Эпплджек
        if (Character == CharacterList.Applejack)
        {
            hatOfApplejack = Instantiate(ApplejackHat).GetComponent<HatOfApplejack>();
            hatOfApplejack.SetToPlayerOwner(SquishCtrl);
        }
    }
}
