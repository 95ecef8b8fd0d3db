/*
 * A projectile that moves in a fixed direction at a set speed every physics step. It damages the
 * first IDamageable it collides with, using the DamageSource given in SetUp, then spawns a red
 * networked hit effect and removes itself. Any damage taken destroys it, and a timer started in
 * Awake removes it after despawnTime seconds.
 */
using UnityEngine;
using System.Collections;

public class Projectile : MonoBehaviour, IDamageable
{
    protected DamageSource damageSource;
    protected Vector3 dir;
    protected float damage;
    protected float speed;
    public float despawnTime;

    public void Awake()
    {
        // The coroutine reads despawnTime at once, so that value must be set on the prefab, not
        // after spawning.
        StartCoroutine(DespawnTime());
    }

    public void SetUp(DamageSource damageSource, Vector3 dir, float damage, float speed)
    {
        this.damageSource = damageSource;
        this.dir = dir;
        this.damage = damage;
        this.speed = speed;
    }
    
    public void TakeDamage(DamageSource source, float damage)
    {
        Destroy(gameObject);
    }

    private void FixedUpdate()
    {
        // Translate works in local space, so dir is taken relative to the projectile's rotation.
        transform.Translate(dir * speed * Time.fixedDeltaTime);
    }

    private void OnCollisionEnter(Collision collision)
    {
        var damageable = collision.transform.GetComponent<IDamageable>();

        if(damageable != null)
        {
            damageable.TakeDamage(damageSource, damage);
        }

        var prefab = PrefabManager.GetParticalPrefab("HitPartical");
        var main = Photon.Pun.PhotonNetwork.Instantiate(prefab, collision.collider.ClosestPoint(transform.position), Quaternion.identity).GetComponent<ParticleSystem>().main;
        main.startColor = new ParticleSystem.MinMaxGradient(Color.red);

        Destroy(gameObject);
    }

    IEnumerator DespawnTime()
    {
        // Uses real time, so it is unaffected by Time.timeScale.
        yield return new WaitForSecondsRealtime(despawnTime);
        Destroy(gameObject);
    }
}
