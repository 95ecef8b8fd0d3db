/*
 * Runs a networked first-person player. PlayerData holds the shared tuning, and PlayerController
 * reads input only on the owning client, applying look, smoothed walking, jumping, a dash, and
 * firing through the child Gun. Movement is accumulated in Update and applied in FixedUpdate by
 * moving the Rigidbody. Damage goes as an RPC to every client, but only the owner lowers its
 * health. Both death and falling below -10 go through the PlayerManager, which respawns the
 * controller.
 */
using System.Collections;
using Photon.Pun;
using UnityEngine;

internal class PlayerData
{
    public static readonly float maxHealth = 100f;

    public static float mouseSensitivity = 4f;
    public static float walkSpeed = 10f;
    public static float jumpForce = 400f;
    public static float smoothTime = .1f;

    public static float dashCooldownLength = 1f;
    public static float dashSpeed = 1f;
    public static float dashDistance = 15f;
}

public class PlayerController : MonoBehaviour, IDamageable
{
    private float currentHealth = PlayerData.maxHealth;

    [HideInInspector]
    public PlayerManager playerManager;

    public PhotonView PV;
    public GameObject cameraHolder;
    public AmmoHolder ammo;

    private float dashCooldownTimer;
    private float gunCooldownTimer;

    private float verticalLookRotation;

    private int jumpCount;

    private Vector3 smoothMoveVelocity;
    private Vector3 moveAmount;
    private Vector3 globalMoveAmount;

    private Rigidbody rb;
    

    void Awake()
    {
        rb = GetComponent<Rigidbody>();

        PV = GetComponent<PhotonView>();

        // The spawning PlayerManager passes its view ID as the first instantiation datum, and the
        // controller needs that datum to find its manager.
        playerManager = PhotonView.Find((int)PV.InstantiationData[0]).GetComponent<PlayerManager>();
    }

    void Start()
    {
        if (!PV.IsMine)
        {
            // Remote copies lose their camera and Rigidbody, so only the owner renders from this
            // view and drives the physics.
            Destroy(GetComponentInChildren<Camera>().gameObject);
            Destroy(rb);
        }
    }

    void Update()
    {
        if (!PV.IsMine)
            return;

        if (Input.GetKeyDown(KeyCode.Escape))
        {
            GameMenuManager.Instance.TogglePause();
        }

        if (GameMenuManager.Instance.isPaused)
        {
            // While paused, movement eases to zero instead of stopping abruptly, and no other
            // input is read.
            moveAmount = Vector3.SmoothDamp(moveAmount, Vector3.zero, ref smoothMoveVelocity, PlayerData.smoothTime);
            return;
        }

        Look();
        Move();
        Jump();
        Shoot();
        ComputeCooldowns();

        if(transform.position.y < -10f)
        {
            Die(DamageSource.Void);
        }
    }

    private void Look()
    {
        transform.Rotate(Vector3.up * Input.GetAxisRaw("Mouse X") * PlayerData.mouseSensitivity);

        verticalLookRotation += Input.GetAxisRaw("Mouse Y") * PlayerData.mouseSensitivity;
        // Pitch is clamped between straight up and straight down; yaw turns the whole body
        // instead.
        verticalLookRotation = Mathf.Clamp(verticalLookRotation, -90f, 90f);

        cameraHolder.transform.localEulerAngles = Vector3.left * verticalLookRotation;
    }

    private void Move()
    {
        Vector3 moveDir = new Vector3(Input.GetAxisRaw("Horizontal"), 0f, Input.GetAxisRaw("Vertical")).normalized;
        // Diagonal input is normalised so it is not faster. SmoothDamp takes roughly smoothTime
        // (0.1 s) to reach walkSpeed.
        moveAmount = Vector3.SmoothDamp(moveAmount, moveDir * PlayerData.walkSpeed, ref smoothMoveVelocity, PlayerData.smoothTime);

        if (Input.GetKeyDown(KeyCode.LeftShift) && dashCooldownTimer <= 0f)
        {
            // The dash direction is the input direction turned into world space. With no input it
            // is zero, so the dash only starts the cooldown.
            StartCoroutine(Dash(transform.TransformDirection(moveDir)));
        }
    }

    private void Jump()
    {
        // Landing resets the count to 1, leaving one jump from the ground; a fresh controller
        // starts at 0 and so gets two.
        if (Input.GetKeyDown(KeyCode.Space) && jumpCount < 2)
        {
            jumpCount++;
            rb.AddForce(transform.up * PlayerData.jumpForce);
        }
    }

    private void Shoot()
    {
        if(Input.GetMouseButtonDown(0) && gunCooldownTimer <= 0f)
        {
            var gunObject = GetComponentInChildren<Gun>();
            // The cooldown is set from the gun's shotTime before firing and counted down in
            // ComputeCooldowns.
            gunCooldownTimer = gunObject.gun.shotTime;
            gunObject.Shoot();
        }
    }

    IEnumerator Dash(Vector3 dashDirection)
    {
        dashCooldownTimer = PlayerData.dashCooldownLength;

        float dashVelocity = PlayerData.dashDistance;

        // With distance 15 and step 1, the dash lasts 15 physics steps, moving 1 unit each step
        // whatever the frame rate.
        while (dashVelocity > 0)
        {
            dashVelocity -= PlayerData.dashSpeed;
            // globalMoveAmount is added unscaled in FixedUpdate, so each physics step moves
            // dashSpeed units.
            globalMoveAmount = dashDirection * PlayerData.dashSpeed;

            yield return new WaitForFixedUpdate();
        }

        // Clearing it ends the extra movement once the distance is used up.
        globalMoveAmount = Vector3.zero;
    }

    private void ComputeCooldowns()
    {
        if (dashCooldownTimer > 0)
        {
            dashCooldownTimer -= Time.deltaTime;
        }

        if (gunCooldownTimer > 0)
        {
            gunCooldownTimer -= Time.deltaTime;
        }
    }

    public void SetGroundedState(bool _grounded)
    {
        // Only true changes the count; leaving the ground keeps whatever jumps are left.
        if(_grounded)
            jumpCount = 1;
    }

    private void FixedUpdate()
    {
        if (!PV.IsMine)
            return;

        // Walking is scaled by fixedDeltaTime, so 10 units/s over a 0.02 s step is 0.2 units. The
        // dash term is already a per-step distance.
        rb.MovePosition(rb.position + globalMoveAmount + transform.TransformDirection(moveAmount) * Time.fixedDeltaTime);
    }

    void IDamageable.TakeDamage(DamageSource source, float damage)
    {
        // Prevent suicide or accidents
        if(source.killer != null && source.killer.UserId == playerManager.player.UserId)
        {
            return;
        }

        // PUN carries no DamageSource, so the owner rebuilds it from the death message.
        PV.RPC(nameof(RPC_TakeDamage), RpcTarget.All, source.deathMessage, damage);
    }

    [PunRPC]
    void RPC_TakeDamage(string deathMessage, float damage)
    {
        // Every client gets the RPC, but only the owner's copy changes its health and can die.
        if (!PV.IsMine)
            return;

        currentHealth -= damage;

        // For example, 100 health taking 15 per melee hit dies on the seventh hit, at -5.
        if(currentHealth <= 0)
        {
            this.Die(DamageSource.CustomMessage(deathMessage));
        }
    }

    void Die(DamageSource source)
    {
        playerManager.Die(source);
    }
}
