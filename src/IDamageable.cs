/// <summary>
/// Contract for objects that take a damage amount tagged with its source.
/// </summary>
public interface IDamageable
{
    void TakeDamage(DamageSource source, float damage);
}
