/*
 * Turret that, once given an owner, throws cupcakes at the nearest other player in range.
 * FixedUpdate runs a swappable cannon-animation delegate and fires whenever the one-second
 * cooldown allows. Each throw switches the animation to a squeeze, which hands back to an easing
 * towards normal scale. Three things route to DestroyObject: overlapping something right after
 * spawning, a puffed moving player, or five cupcake hits. DestroyObject halts updates and removes
 * the object after three seconds.
 */
using System.Collections;
using System.Collections.Generic;
using Unity.Netcode;
using UnityEngine;

public class Turret : MonoBehaviour
{
    #region Variables
    [SerializeField] AudioSource Throw;
    [SerializeField] AudioSource Hit;
    [SerializeField] AudioSource Destruct;
    [SerializeField] GameObject Cupcake;
    [SerializeField] Transform Cannon;
    private delegate void CannonAnimation();

    private int Durability = 5;
    private int OwnerID;

    /// <summary>
    /// True only during the first 0.1 s, or until the first trigger-stay callback. In that window
    /// the spawn position is checked for overlaps.
    /// </summary>
    private bool FirstTest = true;
    /// <summary>
    /// Stays false until SetPlayerOwner fills the target list, so a fresh turret does not fire.
    /// </summary>
    private bool ReadyToThrow = false;
    private bool Broken = false;

    List<Transform> PlayersTransform = new List<Transform>();
    private CannonAnimation cannonAnimation;
    #endregion

    #region Primary_Methods
    void Start()
    {
        cannonAnimation = CannonStraight;
        StartCoroutine(DelayFirstTest());
    }

    void FixedUpdate()
    {
        if (Broken)
        {
            return;
        }

        cannonAnimation();

        if (ReadyToThrow)
        {
            Vector3 Direction = FindNearestPlayer();

            if (Direction != Vector3.zero)
            {
                ThrowCupcake(Direction);
            }
        }
    }

    private void ThrowCupcake(Vector3 Direction)
    {
        Throw.pitch = UnityEngine.Random.Range(1f, 1.5f);
        Throw.Play();

        // Atan2(x, z) gives the yaw measured from forward; a direction of (1, 0, 0) yields 90
        // degrees, facing world +X.
        float TurretRotation = Mathf.Atan2(Direction.x,Direction.z) * Mathf.Rad2Deg;
        Cannon.rotation = Quaternion.Euler(Vector3.up * TurretRotation);

        Vector3 ItemShotPosition = Cannon.position + Cannon.TransformDirection(Vector3.forward * 4);
        GameObject Item = Instantiate(Cupcake, ItemShotPosition, Quaternion.identity);
        Item.name = "Cupcake" + OwnerID;
        Item.GetComponent<ItemBehaviour>().FlyTo(Direction);
        
        StartCoroutine(CoolDownToThrow());

        cannonAnimation = CannonSqueeze;
    }
    #endregion

    #region Animations

    private void CannonSqueeze()
    {
        float LerpSpeed = 0.025f;
        // Lerping at 0.05 per step from z = 1 gives 0.975, then 0.951, and so on. z drops below
        // 0.75 after about 14 fixed steps, and then CannonStraight eases back at half that rate.
        Cannon.localScale = Vector3.Lerp(Cannon.localScale, new Vector3(1, 1, 0.5f), LerpSpeed * 2);

        if (Cannon.localScale.z < 0.75f)
        {
            cannonAnimation = CannonStraight;
        }
    }

    private void CannonStraight()
    {
        float LerpSpeed = 0.025f;
        Cannon.localScale = Vector3.Lerp(Cannon.localScale, Vector3.one, LerpSpeed);
    }
    #endregion
    #region Methods

    Vector3 FindNearestPlayer()
    {
        Vector3 retVec = Vector3.zero;
        // Starting at the throw length limits targets to players closer than that. If none
        // qualifies, retVec stays zero, and the normalized zero vector tells FixedUpdate not to
        // fire.
        float minDist = ItemBehaviour.ThrowLength;
        // A player who left the game leaves a destroyed transform behind.
        PlayersTransform.RemoveAll(Player => Player == null);

        foreach (Transform Player in PlayersTransform)
        {
            if (Vector3.Distance(Player.position, transform.position) < minDist)
            {
                retVec = (Player.position - this.transform.position);
                minDist = Vector3.Distance(Player.position, transform.position);
            }
        }

        return retVec.normalized;
    }

    public void SetPlayerOwner(int PlayerID)
    {
        // Targets are captured once here, and Player-tagged objects that appear later are never
        // added. Each player needs either PlayerCtrl or PlayerCtrlLocal, or the lookup below
        // fails.
        GameObject[] Players = GameObject.FindGameObjectsWithTag("Player");

        foreach (GameObject Player in Players)
        {
            if (Player.TryGetComponent<PlayerCtrl>(out PlayerCtrl pl))
            {
                if (pl.GetPlayerID() != PlayerID)
                {
                    PlayersTransform.Add(Player.transform);
                }
            }
            else
            {

                if (Player.GetComponent<PlayerCtrlLocal>().GetPlayerID() != PlayerID)
                {
                    PlayersTransform.Add(Player.transform);
                }
            }
        }
        this.OwnerID = PlayerID;
        this.ReadyToThrow = true;
    }
    #endregion
    #region Colliders + Numerator

    private void DestroyObject()
    {
        // Setting Broken first stops FixedUpdate from throwing or animating during the
        // three-second delay before removal.
        Broken = true;
        StartCoroutine(TimeToDestroy());
        GetComponent<Collider>().enabled = false;
        // Requires at least two child MeshRenderers and four child ParticleSystems; fewer raises
        // an index exception.
        GetComponentsInChildren<MeshRenderer>()[0].enabled = false;
        GetComponentsInChildren<MeshRenderer>()[1].enabled = false;

        GetComponentsInChildren<ParticleSystem>()[0].Play();
        GetComponentsInChildren<ParticleSystem>()[1].Play();
        GetComponentsInChildren<ParticleSystem>()[2].Play();
        GetComponentsInChildren<ParticleSystem>()[3].Play();
        Destruct.Play();
        
    }

    void OnTriggerStay(Collider other)
    {
        if (FirstTest)
        {
            FirstTest = false;
            // FirstTest is cleared before the check, so only the first stay callback can destroy
            // the turret. A solid collider or any player there counts as a blocked spawn.
            if (other.isTrigger == false || other.tag == "Player")
            {
                DestroyObject();
            }
        }
    }

    void OnTriggerEnter(Collider other)
    {
        if (other.tag == "Player")// Is it a Player?
        {
            if (other.TryGetComponent<PlayerCtrl>(out PlayerCtrl pl))
            {
                if (pl.isPlayerPuffed() && pl.isPlayerMoving())
                {
                    DestroyObject();
                }
            }
            else
            {
                PlayerCtrlLocal plLocal = other.GetComponent<PlayerCtrlLocal>();
                if (plLocal.isPlayerPuffed() && plLocal.isPlayerMoving())
                {
                    DestroyObject();
                }
            }
            
        }

        if (other.tag == "Cupcake")// Is it a Item?
        {
            // The guard stops cupcake hits after destruction from replaying the hit sound or
            // calling DestroyObject again.
            if (Durability > 0)
            {
                Durability--;
                Hit.Play();

                if (Durability <= 0)
                {
                    DestroyObject();
                }
            }
        }
    }

    IEnumerator DelayFirstTest()
    {
        yield return new WaitForSeconds(0.1f);
        FirstTest = false;
    }

    IEnumerator CoolDownToThrow()
    {
        // Cleared before yielding, so the following fixed steps cannot fire again during the
        // one-second wait.
        ReadyToThrow = false;
        yield return new WaitForSeconds(1);
        ReadyToThrow = true;
    }

    IEnumerator TimeToDestroy()
    {
        yield return new WaitForSeconds(3);
        Destroy(this.gameObject);
    }
    #endregion
}
