namespace LANMEMEX.ELD.Models.Registration
{
	/// <summary>
	/// LANMEMEX is explicitly 0, so it is the default value of an uninitialised UserType.
	/// </summary>
	public enum UserType
	{
		LANMEMEX=0,
		Provider,
		Public
	}
}
