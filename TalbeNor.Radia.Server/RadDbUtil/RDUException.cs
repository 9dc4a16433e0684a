using System;

namespace TalbeNor.Radia.Server.RadDbUtil
{
	/// <summary>
	/// Summary description for NotEnoughMemoryForResourceException.
	/// </summary>
	public class NotEnoughMemoryForResourceException : System.Exception
	{
		/// <summary>
		/// Uses a fixed message and carries no inner exception.
		/// </summary>
		public NotEnoughMemoryForResourceException() : base("Not enough free memory for resource data")
		{
		}

	}


	/// <summary>
	/// Summary description for UnsupportException.
	/// </summary>
	public class UnsupportException : Exception
	{
		/// <summary>
		/// Uses a fixed message and carries no inner exception.
		/// </summary>
		public UnsupportException() : base("Function not supported yet")
		{
			
		}
	}

}
