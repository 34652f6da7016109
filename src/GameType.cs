namespace Valvilio
{
	/// <summary>
	/// Which game's data is loaded. The values are the game combo's indices; JKDF names the same game as JK.
	/// </summary>
	public enum GameType
	{
		JK = 0,
		MOTS = 1,
		IJIF = 2,
		DW = 3,
		JKDF = JK,
	}
}
