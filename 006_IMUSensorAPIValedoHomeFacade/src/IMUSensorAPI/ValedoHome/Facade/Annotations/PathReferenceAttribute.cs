/*
 * Declares an empty marker attribute that can be applied only to parameters.
 */
using System;
namespace Belletro.IMUSensorAPI.ValedoHome.Facade.Annotations
{
	[AttributeUsage (AttributeTargets.Parameter)]
	public class PathReferenceAttribute : Attribute
	{
		public PathReferenceAttribute ()
		{
		}
	}
}
