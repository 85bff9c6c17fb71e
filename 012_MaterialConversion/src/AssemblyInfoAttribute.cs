/*
 * Defines an attribute whose constructor takes one string and discards it.
 */
namespace MaterialConversion
{
	using System;

	internal class AssemblyInfoAttribute : Attribute
	{
		#region Public Constructors

		public AssemblyInfoAttribute(string value)
		{
		}

		#endregion Public Constructors
	}
}
