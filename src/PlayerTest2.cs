/*
 * Drives a networked player, where only the owning instance reads input: it pushes its Rigidbody
 * with the movement axes and turns it around Y toward the mouse or the right stick. The aim method
 * is held in a delegate that SwitchControllers swaps. A Fire1 press spawns a local apple at once
 * and asks the server to have the clients spawn one too; the owner skips that call because it
 * already has its apple. Apple hits are caught by trigger, and the server broadcasts the damage.
 * Owners die and respawn after a delay, while other copies just reset their health.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Unity.Netcode;
public class PlayerTest2 : NetworkBehaviour
{
    [SerializeField] private GameObject Apple;
    [SerializeField] private Text HealtTxt;
    Rigidbody rig;
    float MoveSpeed = 80;
    float ThrowForce = 1000;
    Transform CameraTransform;
    int Health =100;
    private delegate void TargetingBy();
    /// <summary>
    /// Assigned only for the owner in Start; FixedUpdate calls it only under the same IsOwner
    /// check.
    /// </summary>
    TargetingBy Targeting;
    public void Start()
    {

        if (IsOwner)
        {
            CameraTransform = Camera.main.transform;
            rig = GetComponent<Rigidbody>();
            Targeting = TargetingByMouse;
        }
    }


    private void FixedUpdate()
    {

        if (IsOwner)
        {
            Movement();
            Targeting(); 
        }
    }


    private void Update()
    {
        if (!IsOwner)return;
        if (Health > 0)
        {
            CameraFollowing();
            SwitchControllers();
           if (Input.GetButtonDown("Fire1"))
           {
            // Builds a unit forward vector on the XZ plane from the Y rotation, so a yaw of 90
            // degrees gives (1,0,0) and a yaw of 0 gives (0,0,1).
            Vector3 DirectionForce = new Vector3(Mathf.Sin(transform.rotation.eulerAngles.y* Mathf.Deg2Rad), 0, Mathf.Cos(transform.rotation.eulerAngles.y* Mathf.Deg2Rad));
            RequestThrowServerRpc(transform.position,DirectionForce.normalized*ThrowForce);
            GameObject AppleInst =   Instantiate(Apple,transform.position +Vector3.up*2.5f,Quaternion.identity);
            AppleInst.GetComponent<AppleTest>().ThrowApple(DirectionForce.normalized*ThrowForce);
           }

        } 
    }
    [ServerRpc]
    private void RequestThrowServerRpc(Vector3 position,Vector3 DirectionForce)
    {
       // The incoming vector is already scaled by ThrowForce, so normalizing and scaling again
       // leaves it unchanged: (0,0,1000) becomes (0,0,1) and then (0,0,1000).
       ThrowClientRpc(position,DirectionForce.normalized*ThrowForce);
    }
    [ClientRpc]
    private void ThrowClientRpc(Vector3 position,Vector3 DirectionForce)
    {
        // The owner already spawned its own apple in Update, so only the other clients spawn one
        // here.
        if (!IsOwner)
        {
            GameObject AppleInst = Instantiate(Apple,position +Vector3.up*2.5f,Quaternion.identity);
            AppleInst.GetComponent<AppleTest>().ThrowApple(DirectionForce);
        }
    }


    private void SwitchControllers()
    {
       Vector2 JoystickDir = new Vector2(Input.GetAxis("RHorizontal"),Input.GetAxis("RVertical"));
        // Right-stick input above 0.1 switches to stick aiming, and mouse movement above 0.1
        // switches back.
        if (JoystickDir.magnitude > 0.1f)
        {
            Targeting = TargetingByJoystick;
            return;
        }
       Vector2 MouseDir =new Vector2(Input.GetAxis("Mouse X"),Input.GetAxis("Mouse Y"));
        if (MouseDir.magnitude > 0.1f)
        {
            Targeting = TargetingByMouse;
        }
    }
    private void Movement()
    {

        Vector3 MoveDir = new Vector3(Input.GetAxis("Horizontal"), 0, Input.GetAxis("Vertical"));
        rig.AddForce(MoveDir.normalized*MoveSpeed);

    }

    private void TargetingByMouse()
    {
        Vector3 dir = Input.mousePosition - Camera.main.WorldToScreenPoint(transform.position);
        // Atan2(x, y) measures the angle clockwise from screen-up. A cursor straight right of the
        // player gives 90 degrees, and screen-up maps to facing +Z.
        float angle = Mathf.Atan2(dir.x, dir.y) * Mathf.Rad2Deg;
        transform.rotation = Quaternion.Euler(0f, angle, 0f);

    }
    private void TargetingByJoystick()
    {
       Vector2 Dir = new Vector2(Input.GetAxis("RHorizontal"),Input.GetAxis("RVertical"));
        // The dead zone keeps the last rotation when the stick is released instead of snapping
        // back to 0 degrees.
        if (Dir.magnitude > 0.1f)
        {
            float angle =Mathf.Atan2(Dir.x,Dir.y)*Mathf.Rad2Deg;
            transform.rotation = Quaternion.Euler(0f, angle, 0f);            
         }
    }
    private void CameraFollowing()
    {
        Vector3 Offset = new Vector3(0,11,-12);
        // The lerp factor is Time.deltaTime*10, so at 60 fps the camera closes about one sixth of
        // the gap to the target each frame.
        CameraTransform.position = Vector3.Lerp(CameraTransform.position, transform.position+Offset, Time.deltaTime*10);

    }

    private void MakeDead()
    {
        // Making the body kinematic keeps gravity and forces from moving it while it is parked at
        // height 10.
        rig.isKinematic = true;
        this.transform.position =  Vector3.up*10;
        StartCoroutine(TimeToRespawn());


    }
    private void MakeAlive()
    {
        rig.isKinematic = false;
        // Respawn puts the player at (0,1,0).
        this.transform.position =  Vector3.up;
        Health = 100;
        HealtTxt.text = Health.ToString();


    }
    /// <summary>
    /// Each hit removes 10, so ten hits take a full 100 to zero. Only the owner runs the death and
    /// respawn path, so other copies reset to 100 at once, and their text shows that reset value.
    /// </summary>
    public void TakeDamage()
    {
        Health -= 10;
        if (Health <= 0)
        {
            if (IsOwner)
            {
                MakeDead();
            }
            else 
            {
                Health = 100;
            }
        }
        HealtTxt.text = Health.ToString();

    }

    [ClientRpc]
    private void SetDamageClientRpc(NetworkObjectReference PlayerReference)
    {
        // The reference is resolved on each receiving client to that client's copy of the hit
        // player.
        PlayerReference.TryGet(out var networkobj);
        networkobj.GetComponent<PlayerTest2>().TakeDamage();
    }

    private void OnTriggerEnter(Collider other)
    {
        if (other.tag == "Apple")
        {
            Destroy(other.gameObject);
            // Every peer that sees the trigger destroys the apple locally, but only the server
            // sends the damage RPC, so each hit is counted once.
            if (IsServer)
            {
                SetDamageClientRpc(GetComponent<NetworkObject>());
            }
        }
    }

    /// <summary>
    /// After waiting 3 seconds, MakeAlive sets Health to 100, so the loop body runs only once per
    /// death.
    /// </summary>
    IEnumerator TimeToRespawn()
    {
        while (Health <= 0)
        {
        yield return new WaitForSeconds(3);
        MakeAlive();
        }
    }

}
