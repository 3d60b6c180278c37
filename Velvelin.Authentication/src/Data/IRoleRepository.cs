/*
 * Role storage: create by name, list, remove, check by name and count a role's uses.
 */
using System;
using System.Collections.Generic;

namespace Velvelin.Authentication.Data
{
	public interface IRoleRepository
	{
		bool Create(string name);
		IList<IRole> GetAll();
		RepositoryResult Remove(Guid id);
		bool RoleExists(string name);
		int RoleUseCount(Guid id);
	}
}
