/// <summary>
/// Lets callers deal damage and check liveness without knowing the concrete type.
/// </summary>
public interface IZombie
{
   void TakeDamage(float damage);
   bool IsAlive();

}
