/*
 * Creates, lists and removes roles through IRoleRepository, turning its results into ActionResult
 * values; removal is refused while a role is still in use.
 */
using ApplicationUtils;
using Velvelin.Authentication.Data;
using System;
using System.Collections.Generic;

namespace Velvelin.Authentication
{
	public class RoleManager : IRoleManager
	{
		private IRoleRepository _roleRepository;

		public RoleManager(IRoleRepository roleRepository)
		{
			_roleRepository = roleRepository;
		}

		public ActionResult Create(string name)
		{
			if (String.IsNullOrWhiteSpace(name))
				return ArgumentOutOfRangeResult.Failure("name", "You must specify a name for the role");

			var roleName = name.ToLowerInvariant();
			// A duplicate name is rejected before Create is called.
			if (_roleRepository.RoleExists(roleName))
				return ArgumentOutOfRangeResult.Failure("name", "A role with that name already exists.");

			// Create answers only true or false, so this failure carries no repository message.
			if (!_roleRepository.Create(name))
				return DataLayerResult.Failure("Could not create role");

			return ActionResult.Success();
		}

		public IList<IRole> GetAll()
		{
			return _roleRepository.GetAll();
		}

		public ActionResult Remove(Guid id)
		{
			// A use count of 1 or more blocks removal before the repository is asked to delete,
			// and gives a plain failure with no argument name.
			if (_roleRepository.RoleUseCount(id) > 0)
				return ActionResult.Failure("Role is in use");

			var removeResult = _roleRepository.Remove(id);
			switch (removeResult.Status)
			{
				case RepositoryResultStatus.Success:
					return ActionResult.Success();

				case RepositoryResultStatus.EntityNotFound:
					return ArgumentOutOfRangeResult.Failure("id", "Could not remove role : Specified role not found");

				default:
					return DataLayerResult.Failure("Could not remove role: " + removeResult.Message);
			}
		}
	}
}
