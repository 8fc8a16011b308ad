/*
 * Runs one player of the local game. FixedUpdate pushes the body from the movement stick, and
 * Update aims and throws. Trigger callbacks pick up bonuses, take cupcake hits and flatten the
 * player when a puffed one rolls over them. Saturation rises by 10 per hit and drains by 2 each
 * second; at 100 the animator puffs the player, and the public animation-event methods swap
 * models, colliders, constraints and the kinematic flag along the way. The ID that Start gets from
 * CakePartyManagerLocal indexes every UICtrlLocal call. ActivatePlayer starts and stops play.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Bonus = PlayerCtrl.Bonus;

/// <summary>
/// A player of the local game: PlayerCtrl's play without the network. Every local player reads its
/// own axes and buttons (InputPrefix + "Horizontal", "Fire1"...), so several play on one machine.
/// </summary>
public class PlayerCtrlLocal : MonoBehaviour
{
    /// <summary>
    /// Prepended to every axis and button name, so the default reads "P1 Horizontal", "P1 Fire1"
    /// and so on; each local player needs its own set of inputs under its prefix.
    /// </summary>
    [SerializeField]
    private string InputPrefix = "P1 ";
    [SerializeField]
    private AudioSource Clop, Roll, Throw, ItemPicked, PanPicked, BlowingUp, DeflateDown, Flatten;
    [SerializeField]
    private GameObject Cupcake;
    // Thrown pan and carrot, indexed by Bonus.
    [SerializeField]
    private List<GameObject> Bonuses = new List<GameObject>();

    // Pickup tags in Bonus order, and how far ahead UseBonus places each obstacle.
    private static readonly string[] BonusTags = { "Pan", "Carrot", "Pillow", "SneezingPowder", "Soap", "Turret", "Portal", "Parasprite" };
    /// <summary>
    /// Indexed by (int)TakenBonus in UseBonus and given in world units along the facing. Pan and
    /// Carrot are thrown, so their zeros are never used; soap's zero puts it on the player.
    /// </summary>
    private static readonly float[] ObstacleOffsets = { 0, 0, 3, 5, 0, 6, 4, 5 };

    private float MoveSpeed = 130f;
    /// <summary>
    /// Saturation and Cupcakes are both kept within 0..100; Cupcakes starts at 30 and goes back to
    /// 30 when the player is stopped.
    /// </summary>
    private int Saturation, Cupcakes = 30, PlayerID;
    /// <summary>
    /// ReadyToThrow is false for 0.2 s after each cupcake throw. BonusPicked marks a bonus taken
    /// while Fire2 is held, so that releasing the button does not use it at once.
    /// </summary>
    private bool isActive, isMoving, isPuffed, isInvincible, hasHat, ReadyToThrow = true, BonusPicked;
    /// <summary>
    /// Only one bonus is held at a time; taking another replaces it.
    /// </summary>
    private Bonus TakenBonus = Bonus.None;

    /// <summary>
    /// Found once in Start; the scene must contain each of them before any player starts.
    /// </summary>
    private CakePartyManagerLocal cakePartyManager;
    private ObstacleManager obstacleManager;
    private UICtrlLocal PlayerUI;
    private Rigidbody rig;
    private Animator anim;

    // Model slots: child 0 holds the chibi model, child 1 the puffed one.
    private GameObject ChibiFull => transform.GetChild(0).gameObject;
    private GameObject PuffedFull => transform.GetChild(1).gameObject;

    #region Gamemode functions
    void Start()
    {
        rig = GetComponent<Rigidbody>();
        anim = GetComponent<Animator>();
        cakePartyManager = FindObjectOfType<CakePartyManagerLocal>();
        obstacleManager = FindObjectOfType<ObstacleManager>();
        PlayerUI = FindObjectOfType<UICtrlLocal>();

        // Must come before the first PlayerUI call, since PlayerID picks which panel is drawn.
        PlayerID = cakePartyManager.RegistNewPlayer(this);
        PlayerUI.SetCupcakes(PlayerID, Cupcakes);
    }
    void FixedUpdate()
    {
        if (isActive)
            Movement();

        // Hoof steps sound only while walking unpuffed, and the roll sound only while moving
        // puffed; both are silent when standing still.
        Clop.mute = !isMoving || isPuffed;
        Roll.mute = !isMoving || !isPuffed;
    }
    void Update()
    {
        // Input is read in Update so that a GetButtonDown lasting one frame is not missed between
        // physics steps.
        if (isActive)
            RotationAndThrow();
    }
    /// <summary>
    /// ActivatePlayer() starts play and ActivatePlayer(true) stops it.
    /// </summary>
    public void ActivatePlayer(bool Deactivate = false)
    {
        isActive = !Deactivate;
        // Stopped by name before every start, so repeated activations never run two drain loops at
        // once; this works because the coroutine is also started by name.
        StopCoroutine("DecreaseSaturation");
        if (isActive)
        {
            StartCoroutine("DecreaseSaturation");
            return;
        }
        // Stopping resets the hat flag, stock, saturation and held bonus for the next round.
        hasHat = false;
        isMoving = false;
        Cupcakes = 30;
        Saturation = 0;
        PlayerUI.SetCupcakes(PlayerID, Cupcakes);
        PlayerUI.SetSaturation(PlayerID, Saturation);

        TakenBonus = Bonus.None;
        PlayerUI.ResetBonuses(PlayerID);
    }
    public void SetPlayerPosition(Vector3 Position)
    {
        transform.position = Position;
    }
    public void TeleportPlayer(Vector3 Position)
    {
        transform.position = Position;
    }
    public bool isPlayerMoving()
    {
        return isMoving;
    }
    public int GetPlayerID()
    {
        return PlayerID;
    }
    public bool isPlayerPuffed()
    {
        return isPuffed;
    }
    #endregion

    #region Player actions
    private float Axis(string Name)
    {
        return Input.GetAxis(InputPrefix + Name);
    }
    private void Movement()
    {
        Vector3 Move = new Vector3(Axis("Horizontal"), 0, Axis("Vertical"));
        // Input is normalized, so a diagonal push is as strong as a straight one.
        rig.AddForce(Move.normalized * MoveSpeed);

        // Below 0.1 the stick counts as at rest.
        isMoving = Move.magnitude > 0.1f;
        anim.SetBool("isRun", isMoving);
        // Example: facing yaw 0 gives forward (0,0,1). Input (1,0,0) has dot 0, below 0.75, so the
        // player runs sideways; input (0,0,1) has dot 1, so it is a normal run.
        anim.SetBool("isSideways", isMoving && Mathf.Abs(Vector3.Dot(DirectionByAngle(transform.eulerAngles.y), Move)) < 0.75f);
    }
    // Aims by the right stick; puffed players cannot throw.
    private void RotationAndThrow()
    {
        // At 100 saturation the player is puffed or puffing, so aiming, throwing and bonus use all
        // stop.
        if (Saturation >= 100)
            return;

        Vector2 RJoystick = new Vector2(Axis("RHorizontal"), Axis("RVertical"));
        // 0.4 is the dead zone. Atan2(x, y) turns stick up (0,1) into yaw 0 and stick right (1,0)
        // into 90, the same convention as DirectionByAngle.
        if (RJoystick.magnitude > 0.4f)
            transform.rotation = Quaternion.Euler(0, Mathf.Atan2(RJoystick.x, RJoystick.y) * Mathf.Rad2Deg, 0);

        // Invincibility lasts through the flatten-and-flicker sequence, so a flattened player
        // cannot throw.
        if (Input.GetButtonDown(InputPrefix + "Fire1") && Cupcakes > 0 && ReadyToThrow && isInvincible == false)
            ThrowItem();

        if (Input.GetButtonUp(InputPrefix + "Fire2"))
        {
            // A bonus taken during this hold is used on the next release.
            if (TakenBonus != Bonus.None && BonusPicked == false)
                UseBonus();
            BonusPicked = false;
        }
    }
    private void UseBonus()
    {
        // Chooses the ObstacleOffsets entry and is passed to SpawnObstacle as the obstacle kind.
        int ID = (int)TakenBonus;
        if (TakenBonus == Bonus.CupcakePan || TakenBonus == Bonus.Carrot)
        {
            ThrowItem(TakenBonus);
        }
        else
        {
            // Turret and portal stand unrotated; soap follows its user.
            Vector3 Position = transform.position + transform.TransformDirection(Vector3.forward * ObstacleOffsets[ID]);
            float YAxis = TakenBonus == Bonus.Turret || TakenBonus == Bonus.Portal ? 0 : transform.eulerAngles.y;
            obstacleManager.SpawnObstacle(ID, Position, YAxis, PlayerID, TakenBonus == Bonus.Soap ? transform : null);
        }
        // A bonus is spent by one use, and its icon is cleared.
        TakenBonus = Bonus.None;
        PlayerUI.ResetBonuses(PlayerID);
    }
    private void ThrowItem(Bonus bonus = Bonus.None)
    {
        Throw.pitch = Random.Range(1f, 1.5f);
        Throw.Play();

        Vector3 Direction = DirectionByAngle(transform.eulerAngles.y);
        // Spawned 2 units ahead and 1 up, so the item does not start inside the thrower's own
        // collider.
        Vector3 ThrowPosition = transform.position + Direction * 2 + Vector3.up;
        GameObject Item = Instantiate(bonus == Bonus.None ? Cupcake : Bonuses[(int)bonus], ThrowPosition, Quaternion.identity);
        Item.GetComponent<ItemBehaviour>().FlyTo(Direction);
        // Thrown bonuses keep their prefab name, cost no cupcake and start no cooldown.
        if (bonus != Bonus.None)
            return;

        // The thrower's ID in the name tells the target whom the hit scores for.
        Item.name = "Cupcake" + PlayerID;
        CupcakesChange(-1);
        StartCoroutine(CoolDownToThrow());
    }
    /// <summary>
    /// Any held bonus is replaced, and the icon follows. Deactivate hides or removes the picked-up
    /// object, depending on where it sits.
    /// </summary>
    private void TakeBonus(int BonusIndex, Collider other)
    {
        ItemPicked.Play();
        PlayerUI.SetBonusActive(PlayerID, BonusIndex);
        TakenBonus = (Bonus)BonusIndex;
        other.GetComponent<ObtainableBonus>().Deactivate();
    }
    /// <summary>
    /// The sneeze is played in both model slots (children 0 and 1), because either the chibi or the
    /// puffed model may be the one shown; spatialBlend 1 makes it fully 3D.
    /// </summary>
    public void PushPlayer(Vector3 DirectionForce)
    {
        rig.AddForce(DirectionForce);
        for (int i = 0; i < 2; i++)
        {
            var Sneezing = transform.GetChild(i).GetChild(0).Find("Sneeze").GetComponent<AudioSource>();
            Sneezing.spatialBlend = 1;
            Sneezing.Play();
        }
    }
    #endregion

    #region Saturation, cupcakes and hat
    /// <summary>
    /// With reset the value is zeroed and no animation is started. Example: at 100, a carrot's -100
    /// gives 0 with WasFull, so the deflate animation begins. At 95, +10 clamps to 100 and the puff
    /// begins.
    /// </summary>
    private void SaturationChange(int AddValue, bool showvignette = false, bool reset = false)
    {
        if (showvignette)
            PlayerUI.ShowVignette(PlayerID);

        bool WasFull = Saturation == 100;
        Saturation = reset ? 0 : Mathf.Clamp(Saturation + AddValue, 0, 100);
        PlayerUI.SetSaturation(PlayerID, Saturation);
        if (reset)
            return;

        if (WasFull && AddValue < 0)
        {
            anim.SetBool("isDeflate", true);
            // Kinematic keeps physics from moving the body during the animation; Deflated or
            // Puffed turn it off again.
            rig.isKinematic = true;
        }
        else if (Saturation == 100)
        {
            anim.SetBool("isPuff", true);
            rig.isKinematic = true;
            isPuffed = true;
        }
    }
    private void CupcakesChange(int AddValue)
    {
        // Example: 95 + 20 clamps to 100; taking 1 from 0 stays at 0.
        Cupcakes = Mathf.Clamp(Cupcakes + AddValue, 0, 100);
        PlayerUI.SetCupcakes(PlayerID, Cupcakes);
    }
    /// <summary>
    /// Returns false when there was nothing to take, so the caller can tell if the stock was
    /// actually emptied.
    /// </summary>
    public bool RemoveCupcakes()
    {
        if (Cupcakes == 0)
            return false;
        Cupcakes = 0;
        PlayerUI.SetCupcakes(PlayerID, Cupcakes);
        return true;
    }
    public void TakeLoseHat(bool State)
    {
        hasHat = State;
    }
    #endregion

    #region Animation events: puff, deflate, flatten
    /// <summary>
    /// Flattens the player: the body is frozen and cannot be hit or flattened again until
    /// FlattenAndStraightenUp clears isInvincible.
    /// </summary>
    private void ToPuncake()
    {
        Flatten.Play();
        rig.isKinematic = true;
        isInvincible = true;
        anim.SetBool("isFlatten", true);
    }
    public void PlaySoundBlowingUp()
    {
        BlowingUp.Play();
    }
    public void PlaySoundDeflateDown()
    {
        DeflateDown.Play();
    }
    public void ActiveObjectChibiFull()
    {
        ChibiFull.SetActive(true);
    }
    /// <summary>
    /// A worn hat is knocked off through the manager as soon as the puffed model appears.
    /// </summary>
    public void ActiveObjectPuffedFull()
    {
        PuffedFull.SetActive(true);
        isPuffed = true;
        if (hasHat)
            cakePartyManager.ThrowHatAccidently();
    }
    /// <summary>
    /// The sphere collider and free rotation let the puffed ball roll.
    /// </summary>
    public void Puffed()
    {
        ChibiFull.SetActive(false);
        GetComponent<SphereCollider>().enabled = true;
        rig.isKinematic = false;
        anim.SetBool("isPuff", false);
        rig.constraints = RigidbodyConstraints.None;
    }
    /// <summary>
    /// Puts the chibi upright again with rotation locked. The reset call zeroes saturation without
    /// replaying an animation.
    /// </summary>
    public void Deflated()
    {
        ChibiFull.SetActive(true);
        PuffedFull.SetActive(false);
        transform.rotation = Quaternion.Euler(Vector3.zero);

        GetComponent<SphereCollider>().enabled = false;
        rig.isKinematic = false;
        anim.SetBool("isDeflate", false);
        rig.constraints = RigidbodyConstraints.FreezeRotation;
        SaturationChange(0, false, true);
        isPuffed = false;
    }
    public void RemoveCollision()
    {
        GetComponent<CapsuleCollider>().enabled = false;
    }
    /// <summary>
    /// Invincibility stays on; Flickering toggles the chibi every 0.1 s until
    /// FlattenAndStraightenUp clears the flag and shows it.
    /// </summary>
    public void AllowToMove()
    {
        isInvincible = true;
        StartCoroutine(Flickering());
        GetComponent<CapsuleCollider>().enabled = true;
        rig.isKinematic = false;
        anim.SetBool("isFlatten", false);
    }
    public void FlattenAndStraightenUp()
    {
        isInvincible = false;
        isPuffed = false;
        ChibiFull.SetActive(true);
    }
    #endregion

    #region Colliders
    /// <summary>
    /// Runs every physics step while overlapping. IndexOf gives -1 for tags that are not bonuses.
    /// </summary>
    private void OnTriggerStay(Collider other)
    {
        int BonusIndex = System.Array.IndexOf(BonusTags, other.tag);
        if (Input.GetButton(InputPrefix + "Fire2"))
        {
            // Holding Fire2 takes any bonus other than the one already held.
            if (BonusIndex >= 0 && TakenBonus != (Bonus)BonusIndex)
            {
                TakeBonus(BonusIndex, other);
                BonusPicked = true;
            }
        }
        else if (other.CompareTag("Pan") && Cupcakes < 100)
        {
            // Walked over, a pan refills cupcakes and a carrot deflates.
            PanPicked.Play();
            CupcakesChange(20);
            other.GetComponent<ObtainableBonus>().Deactivate();
        }
        else if (other.CompareTag("Carrot") && Saturation > 0)
        {
            // -100 always reaches 0 from any level; if saturation was at 100, the deflate
            // animation begins.
            SaturationChange(-100);
            if (other.TryGetComponent(out ObtainableBonus bonus))
                bonus.Deactivate();
        }

        // With empty hands the obstacle bonuses are taken just by touching them.
        if (TakenBonus == Bonus.None && BonusIndex >= (int)Bonus.Pillows)
            TakeBonus(BonusIndex, other);

        // A standing, vulnerable player touched by a puffed player who is moving is flattened.
        if (isPuffed == false && isInvincible == false && other.CompareTag("Player"))
        {
            var Other = other.GetComponent<PlayerCtrlLocal>();
            if (Other.isPlayerPuffed() && Other.isPlayerMoving())
                ToPuncake();
        }
    }
    // A cupcake of another player (or of its turret) scores for its thrower.
    private void OnTriggerEnter(Collider other)
    {
        // Puffed players ignore hits, and so do their own cupcakes.
        if (isPuffed || other.CompareTag("Cupcake") == false || other.name == "Cupcake" + PlayerID)
            return;

        // Example: "Cupcake3" becomes "3", so player 3 scores. A name that does not parse leaves
        // OtherID at 0.
        int.TryParse(other.name.Replace("Cupcake", ""), out int OtherID);
        cakePartyManager.AddPointsToPlayer(OtherID, 1);
        // Each hit adds 10 saturation and shows a chocolate splat on this player's panel.
        SaturationChange(10, true);
        if (hasHat)
            cakePartyManager.MakeHitToHat(other.transform.position);
    }
    #endregion

    #region Other and IEnumerators
    private Vector3 DirectionByAngle(float Angle)
    {
        // Yaw 0 gives (0,0,1) and yaw 90 gives (1,0,0).
        return new Vector3(Mathf.Sin(Angle * Mathf.Deg2Rad), 0, Mathf.Cos(Angle * Mathf.Deg2Rad));
    }
    IEnumerator CoolDownToThrow()
    {
        ReadyToThrow = false;
        // Allows at most 5 cupcake throws per second.
        yield return new WaitForSeconds(0.2f);
        ReadyToThrow = true;
    }
    IEnumerator DecreaseSaturation()
    {
        while (true)
        {
            yield return new WaitForSeconds(1f);
            // Drains 2 per second only between 1 and 99 and while unpuffed. Example: 50 drops to 0
            // in 25 seconds.
            if (isPuffed == false && Saturation > 0 && Saturation < 100)
                SaturationChange(-2);
        }
    }
    IEnumerator Flickering()
    {
        while (isInvincible)
        {
            ChibiFull.SetActive(!ChibiFull.activeSelf);
            yield return new WaitForSeconds(0.1f);
        }
    }
    #endregion
}
