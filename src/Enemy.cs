/*
 * Base behaviour for NavMesh-driven enemies. Each frame, Update probes sight and attack spheres on
 * the player layers, picks the nearest player in sight, and hands control to one of the three
 * abstract states a subclass supplies. Patrolling uses SearchWalkPoint to pick random ground
 * points, and attacks are throttled with alreadyAttacked and ResetAttack. TakeDamage subtracts
 * health and destroys the enemy at zero, first removing it from the Spawner set through
 * SetSpawner.
 */
using UnityEngine;
using UnityEngine.AI;
using Photon.Pun;

public abstract class Enemy : MonoBehaviour, IDamageable
{
    public string Name;

    [Space]
    public LayerMask whatIsPlayer = 8;
    public LayerMask whatIsGround = 9;

    protected NavMeshAgent agent;
    /// <summary>
    /// Last nearest player seen. It is only updated while a player is in sight range, so it keeps
    /// its old value afterwards.
    /// </summary>
    protected Transform player;

    [Space]
    public float walkPointRange;
    protected Vector3 walkPoint;
    protected bool walkPointSet;

    [Space]
    public float timeBetweenAttacks;
    protected bool alreadyAttacked;

    [Space]
    public float sightRange;
    [Space]
    public float attackRange;
    protected bool playerInSightRange;
    protected bool playerInAttackRange;

    [Space]
    [SerializeField]
    protected float health = 25f;

    [SerializeField]
    protected float attackDamage = 15f;

    protected Spawner spawner;
    protected abstract void Patrolling();
    protected abstract void Chase();
    protected abstract void Attack();

    protected void Awake()
    {
        agent = GetComponent<NavMeshAgent>();
    }

    protected void Update()
    {
        playerInSightRange = Physics.CheckSphere(transform.position, sightRange, whatIsPlayer);
        playerInAttackRange = Physics.CheckSphere(transform.position, attackRange, whatIsPlayer);

        if (playerInSightRange)
        {
            // The nearest collider's transform wins; OverlapSphere uses the same radius and mask
            // as the sight check above.
            player = GetClosest(Physics.OverlapSphere(transform.position, sightRange, whatIsPlayer));
        }

        // When attack range lies inside sight range, exactly one branch runs. If a player is in
        // attack range but not sight range, none runs.
        if (!playerInSightRange && !playerInAttackRange) Patrolling();
        if (playerInSightRange && !playerInAttackRange) Chase();
        if (playerInAttackRange && playerInSightRange) Attack();
    }

    private Transform GetClosest(Collider[] targets)
    {
        Transform closest = null;
        // Starting at infinity makes the first target always win; an empty array returns null.
        var closestDistance = Mathf.Infinity;
        var position = transform.position;

        foreach (var target in targets)
        {
            var distance = Vector3.Distance(target.transform.position, position);

            if (distance < closestDistance)
            {
                closest = target.transform;
                closestDistance = distance;
            }
        }

        return closest;
    }

    protected void SearchWalkPoint()
    {
        // The x and z offsets each fall in [-walkPointRange, walkPointRange], while y stays at the
        // enemy's height.
        float randomZ = Random.Range(-walkPointRange, walkPointRange);
        float randomX = Random.Range(-walkPointRange, walkPointRange);

        walkPoint = new Vector3(transform.position.x + randomX, transform.position.y, transform.position.z + randomZ);

        // The point counts only if ground lies within 2 units below it. Otherwise walkPointSet
        // stays false and the search repeats on the next patrol frame.
        if (Physics.Raycast(walkPoint, -transform.up, 2f, whatIsGround))
        {
            walkPointSet = true;
        }
    }

    protected void ResetAttack()
    {
        alreadyAttacked = false;
    }

    /// <summary>
    /// Enemies are removed from their spawner's list before destruction; a network copy has no
    /// spawner here.
    /// </summary>
    public void TakeDamage(DamageSource source, float damage)
    {
        health -= damage;
        // Health at or below zero kills, so 25 health taking exactly 25 damage dies.
        if (health <= 0f)
        {
            if (spawner)
                spawner.spawnedEnemies.Remove(this);
            Destroy(gameObject);
        }
    }

    public void SetSpawner(Spawner spawner)
    {
        this.spawner = spawner;
    }
}
