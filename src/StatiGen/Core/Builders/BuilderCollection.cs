/*
 * Holds the registered page builders: Umbraco's lazy collection builder gathers the IBuilder types
 * added to it and yields them as a BuilderCollection.
 */
using StatiGen.Core.Interfaces;
using Umbraco.Cms.Core.Composing;

namespace StatiGen.Core.Builders;

public class BuilderCollection : BuilderCollectionBase<IBuilder>
{
    public BuilderCollection(Func<IEnumerable<IBuilder>> items) : base(items)
    {
    }
}

public class BuilderCollectionBuilder : LazyCollectionBuilderBase<BuilderCollectionBuilder, BuilderCollection, IBuilder>
{
    protected override BuilderCollectionBuilder This => this;
}
