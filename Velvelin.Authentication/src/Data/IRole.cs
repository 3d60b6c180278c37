/*
 * A named role that is assigned to identities by its id.
 */
using System;

namespace Velvelin.Authentication.Data
{
	public interface IRole
	{
		Guid Id { get; set; }
		string Name { get; set; }
	}
}
