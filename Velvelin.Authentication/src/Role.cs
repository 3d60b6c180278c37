/*
 * A role identified by a Guid id and carrying a name.
 */
using Velvelin.Authentication.Data;
using System;

namespace Velvelin.Authentication
{
	public class Role : IRole
	{
		public Guid Id { get; set; }
		public string Name { get; set; }
	}
}
