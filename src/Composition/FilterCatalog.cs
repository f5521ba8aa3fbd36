/*
 * Wraps another MEF part catalog and exposes only the part definitions that the given predicate
 * accepts. A null catalog or predicate throws at construction.
 */
using System;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;
using System.Linq;

namespace EvsaVia.Composition
{
	public class FilterCatalog : ComposablePartCatalog
	{
		private Func<ComposablePartDefinition, bool> filter;
		private ComposablePartCatalog innerCatalog;

		public FilterCatalog(ComposablePartCatalog catalog, Func<ComposablePartDefinition, bool> filter)
		{
			if (catalog == null)
			{
				throw new ArgumentNullException("catalog");
			}
			if (filter == null)
			{
				throw new ArgumentNullException("filter");
			}

			innerCatalog = catalog;
			this.filter = filter;
		}

		public override IQueryable<ComposablePartDefinition> Parts
		{
			get
			{
				// The predicate is rerun over the inner catalog's current parts on every read.
				// Because it is a Func, Where runs in memory and AsQueryable only wraps the
				// result.
				return innerCatalog.Parts.Where(this.filter).AsQueryable();
			}
		}
	}
}
