namespace Valvilio
{
	/// <summary>
	/// One collision of the last step: the two shapes that met.
	/// </summary>
	public class CollisionInstance
	{
		public CollisionObject a;
		public CollisionObject b;
	}
}
