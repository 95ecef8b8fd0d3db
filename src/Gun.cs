/*
 * Fires the held weapon described by its GunInfo. Shoot checks the owning PlayerController's ammo,
 * casts one ray or a burst of rays along the camera's facing, triggers the shoot animation, spends
 * ammo and spawns a networked muzzle effect. Fire does the per-ray work: it spawns a hit effect
 * and passes damage tagged with the shooter to any IDamageable it strikes.
 */
using Photon.Pun;
using UnityEngine;

public class Gun : MonoBehaviour
{
    public Transform firePoint;
    public GunInfo gun;

    private Animator anim;
    private PlayerController player;

    void Awake()
    {
        anim = GetComponent<Animator>();
        // The PlayerController on a parent supplies the ammo, camera direction and shooter
        // identity.
        player = GetComponentInParent<PlayerController>();
    }

    public void Shoot()
    {
        // Out of ammo
        if (!player.ammo.HasAmmo(gun.ammoType))
        {
            Debug.Log("No More Ammo");
            return;
        }

        // Automatic gun -> Single fire
        if (Input.GetMouseButton(0) && gun.isAutomatic)
        {
            Fire(gun.accuracy, 0);
        }

        // Burst gun -> N Fires
        else if (Input.GetMouseButtonDown(0))
        {
            // Casts bulletConcentration rays on one click; the ammo below is spent once per Shoot
            // call, whatever the ray count.
            for (int i = 0; i < gun.bulletConcentration; i++)
            {
                Fire(gun.accuracy, i);
            }
        }

        anim.SetTrigger("Shoot");

        player.ammo.Remove(gun.ammoType, 1);
        PhotonNetwork.Instantiate(PrefabManager.GetParticalPrefab("GunFirePartical"), firePoint.position, firePoint.rotation);
    }

    public void Fire(float accuracy, int shotNumber)
    {
        RaycastHit hit;
        var position = firePoint.position;
        var forward = player.cameraHolder.transform.TransformDirection(Vector3.forward);

        // The spread half-width is accuracy/20. For example, accuracy 2 adds up to ±0.1 on each
        // axis of the unnormalised forward vector.
        float recoil = accuracy / 10f / 2f;
        forward += new Vector3(Random.Range(-recoil, recoil), Random.Range(-recoil, recoil), Random.Range(-recoil, recoil));

        if (Physics.Raycast(position, forward, out hit, gun.range))
        {
            var prefab = PrefabManager.GetParticalPrefab("HitPartical");
            var hitObject = PhotonNetwork.Instantiate(prefab, hit.point, Quaternion.identity);

            IDamageable damageable = hit.transform.GetComponent<IDamageable>();

            if (damageable != null)
            {
                var main = hitObject.GetComponent<ParticleSystem>().main;
                // Tints the hit effect red only when the target can take damage.
                main.startColor = new ParticleSystem.MinMaxGradient(Color.red);

                damageable.TakeDamage(DamageSource.DamageFromPlayer(player.playerManager.player), gun.damage);
            }

            Debug.DrawRay(position, forward * hit.distance, Color.yellow);
        }
        else
        {
            Debug.DrawRay(position, forward * gun.range, Color.yellow);
        }
    }
}
