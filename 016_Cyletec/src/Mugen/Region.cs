/*
 * A named entity identified by Id; GetName and GetDescription ignore the locale, Clone copies
 * Name, Description and Id but not Manifest, and Guid returns Id.
 */
using Cyletec.NDI.Common.Models;
using System;

namespace Cyletec.Mugen
{
	public class Region : IRegion, INamedEntity, IEntity
	{
		public string Name
		{
			get;
			set;
		}

		public string Description
		{
			get;
			set;
		}

		public Guid Id
		{
			get;
			set;
		}

		internal MugenContextBase Manifest
		{
			get;
			set;
		}

		public Region()
		{
		}

		public Region Clone()
		{
			return new Region()
			{
				Name = this.Name,
				Description = this.Description,
				Id = this.Id
			};
		}

		public string GetDescription(string locale)
		{
			return this.Description;
		}

		public string GetName(string locale)
		{
			return this.Name;
		}

		public Guid Guid
		{
			get
			{
				return Id;
			}
		}
	}
}
