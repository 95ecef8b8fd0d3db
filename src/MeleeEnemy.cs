/*
 * A melee enemy that walks to random ground points while no player is in sight and runs at the
 * nearest player in sight. In attack range it stops, faces the player and deals attackDamage
 * directly, with a red hit effect at the player's capsule, once per timeBetweenAttacks.
 */
using UnityEngine;
using Photon.Pun;

public class MeleeEnemy : Enemy
{
    protected override void Patrolling()
    {
        if (!walkPointSet) SearchWalkPoint();

        if (walkPointSet)
            agent.SetDestination(walkPoint);

        // Being within 1 unit of the point counts as arrived, so a new point is searched for on
        // the next frame.
        if ((transform.position - walkPoint).magnitude < 1f)
            walkPointSet = false;
    }
    protected override void Chase()
    {
        agent.SetDestination(player.position);
    }
    protected override void Attack()
    {
        // Targeting its own position halts the agent.
        agent.SetDestination(transform.position);
        transform.LookAt(player);

        if (!alreadyAttacked)
        {
            alreadyAttacked = true;

            var prefab = PrefabManager.GetParticalPrefab("HitPartical");
            var main = PhotonNetwork.Instantiate(prefab, player.GetComponent<CapsuleCollider>().ClosestPoint(transform.position), Quaternion.identity).GetComponent<ParticleSystem>().main;
            main.startColor = new ParticleSystem.MinMaxGradient(Color.red);
            player.GetComponent<IDamageable>().TakeDamage(DamageSource.DamageFromEnemy(this), attackDamage);

            Invoke(nameof(ResetAttack), timeBetweenAttacks);
        }
    }
}
