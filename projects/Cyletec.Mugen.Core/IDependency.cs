/*
 * Models a dependency as package Guid references tied to a family, with a recorder-only flag and
 * cloning.
 */
using System;
using System.Collections.Generic;

namespace Cyletec.Mugen
{
	public interface IDependency
	{
		IList<Guid> PackageRefs { get; set; }
		IFamily PackageGroup { get; }
		bool RecorderOnly { get; set; }

		IDependency Clone();
	}
}
