/*
 * Presents a caller-supplied sequence of part definitions as a MEF catalog. Parts reads
 * InnerDefinitions again on every access, so replacing that property changes what later queries
 * see.
 */
using System.ComponentModel.Composition.Primitives;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel.Composition;

namespace EvsaVia.Composition
{
    public class ListCatalog : ComposablePartCatalog
    {
        public ListCatalog(IEnumerable<ComposablePartDefinition> definitions)
        {
            this.InnerDefinitions = definitions;
        }

        public IEnumerable<ComposablePartDefinition> InnerDefinitions { get; set; }

        public override IQueryable<ComposablePartDefinition> Parts
        {
            get
            {
                return this.InnerDefinitions.AsQueryable();
            }
        }
    }
}
