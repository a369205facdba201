/*
 * Adds a settable conflict flag, a read-only validity flag and per-Guid toolset auto-select
 * booleans to a package group.
 */
using System;
using System.Collections.Generic;

namespace Cyletec.Mugen
{
	public interface IBundle : IPackageGroup
	{
		bool HasConflicts { get; set; }
		bool IsValid { get; }

		IDictionary<Guid, bool> ToolsetAutoSelect { get; }
	}
}
