/*
 * Defines an attribute that takes one string argument and keeps nothing from it.
 */
using System;

namespace App.Tracing
{
	internal class AssemblyInfoAttribute : Attribute
	{
		public AssemblyInfoAttribute(string str)
		{
		}
	}
}
