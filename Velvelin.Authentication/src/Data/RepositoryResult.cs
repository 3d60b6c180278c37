using System;

namespace Velvelin.Authentication.Data
{
	/// <summary>
	/// The repositories and managers were written against three spellings of the same outcomes;
	/// each spelling is an alias of one value, so they compare equal.
	/// </summary>
	public enum RepositoryResultStatus
	{
		Success = 0,
		Ok = Success,
		EntityNotFound = 1,
		RecordNotFound = EntityNotFound,
		FailNotFound = EntityNotFound,
		InternalError = 2,
		Fail = InternalError
	}

	public class RepositoryResult
	{
		public RepositoryResultStatus Status { get; set; }
		public string Message { get; set; }
	}

	public class RepositoryCreateResult : RepositoryResult
	{
		public Guid Id { get; set; }
	}
}
