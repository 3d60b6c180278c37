/*
 * Declares role management: creating a role by name, listing all roles, and removing one by id.
 */
using ApplicationUtils;
using Velvelin.Authentication.Data;
using System;
using System.Collections.Generic;

namespace Velvelin.Authentication
{
    public interface IRoleManager
    {
        ActionResult Create(string name);

        IList<IRole> GetAll();

        ActionResult Remove(Guid id);
    }
}
