/// <summary>
/// Exposes the AgentMovement that owns a projectile through a single getter.
/// </summary>
public interface IProjectile {
	AgentMovement GetOwner ();
}
