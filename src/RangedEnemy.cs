/*
 * A ranged enemy with the same patrol and chase logic as the melee one. In attack range it stops,
 * faces the player and, once per timeBetweenAttacks, spawns a networked projectile at FirePoint.
 * The projectile is aimed along FirePoint's forward axis and carries attackDamage and a death
 * message naming this enemy.
 */
using UnityEngine;
using Photon.Pun;

public class RangedEnemy : Enemy
{
    public Transform FirePoint;
    public float projectileSpeed;

    protected override void Patrolling()
    {
        if (!walkPointSet) SearchWalkPoint();

        if (walkPointSet)
            agent.SetDestination(walkPoint);

        if ((transform.position - walkPoint).magnitude < 1f)
            walkPointSet = false;
    }
    protected override void Chase()
    {
        agent.SetDestination(player.position);
    }
    protected override void Attack()
    {
        agent.SetDestination(transform.position);
        transform.LookAt(player);

        if (!alreadyAttacked)
        {
            alreadyAttacked = true;

            var prefab = PrefabManager.GetProjectilePrefab("TestProjectile");
            var projectile = PhotonNetwork.Instantiate(prefab, FirePoint.position, Quaternion.identity).GetComponent<Projectile>();
            // The direction is in world space while Projectile moves in local space; the
            // projectile spawns with identity rotation, where the two match.
            projectile.SetUp(DamageSource.DamageFromEnemy(this), FirePoint.TransformDirection(Vector3.forward).normalized, attackDamage, projectileSpeed);

            // ResetAttack clears the flag after the delay, allowing the next shot.
            Invoke(nameof(ResetAttack), timeBetweenAttacks);
        }
    }
}
