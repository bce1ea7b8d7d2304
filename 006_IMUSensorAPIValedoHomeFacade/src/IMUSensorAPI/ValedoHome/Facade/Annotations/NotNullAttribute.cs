/*
 * Declares an empty marker attribute for methods, parameters, properties, delegates and fields,
 * allowed once per target and inherited.
 */
using System;
namespace Belletro.IMUSensorAPI.ValedoHome.Facade.Annotations
{
	[AttributeUsage (AttributeTargets.Method | AttributeTargets.Parameter | AttributeTargets.Property | AttributeTargets.Delegate | AttributeTargets.Field, AllowMultiple = false, Inherited = true)]
	public sealed class NotNullAttribute : Attribute
	{
	}
}
