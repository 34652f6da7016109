namespace Valvilio
{
	/// <summary>
	/// A moving thing's swept capsule (Thing.DynamicCapsule) as a collision shape.
	/// </summary>
	public class CollisionCapsule : CollisionObject
	{
		public Cap3 Capsule;
	}
}
