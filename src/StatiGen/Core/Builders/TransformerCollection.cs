/*
 * Holds the registered transformers; BuildService keeps those the site selects that also list its
 * builder in ForBuilders, then applies them by ascending Weight.
 */
using StatiGen.Core.Interfaces;
using Umbraco.Cms.Core.Composing;

namespace StatiGen.Core.Builders;

public class TransformerCollection : BuilderCollectionBase<ITransformer>
{
    public TransformerCollection(Func<IEnumerable<ITransformer>> items) : base(items)
    {
    }
}

public class TransformerCollectionBuilder : LazyCollectionBuilderBase<TransformerCollectionBuilder, TransformerCollection, ITransformer>
{
    protected override TransformerCollectionBuilder This => this;
}
