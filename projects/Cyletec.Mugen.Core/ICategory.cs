/*
 * Extends the common category model with an id, an editable name and description, options, a
 * recorder-only flag and Clone.
 */
using Cyletec.NDI.Common.Models;
using System;
using System.Collections.Generic;

namespace Cyletec.Mugen
{
	public interface ICategory : Cyletec.NDI.Common.Models.ICategory
	{
		Guid Id { get; }

		string Name { get; set; }

		string Description { get; set; }

		IList<IOption> Options { get; }

		bool RecorderOnly { get; }

		ICategory Clone();
	}
}
