namespace Valvilio
{
	/// <summary>
	/// Base of the shapes that take part in a collision (a surface polygon, a thing's capsule).
	/// </summary>
	public class CollisionObject
	{
	}
}
