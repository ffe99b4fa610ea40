/*
 * Holds the registered post-build actions; BuildService runs the ones a site selects in this
 * collection's order, not in the order of Site.PostBuildActions.
 */
using StatiGen.Core.Interfaces;
using Umbraco.Cms.Core.Composing;

namespace StatiGen.Core.Builders;

public class PostBuildActionCollection : BuilderCollectionBase<IPostBuildAction>
{
    public PostBuildActionCollection(Func<IEnumerable<IPostBuildAction>> items) : base(items)
    {
    }
}

public class PostBuildActionCollectionBuilder : LazyCollectionBuilderBase<PostBuildActionCollectionBuilder, PostBuildActionCollection, IPostBuildAction>
{
    protected override PostBuildActionCollectionBuilder This => this;
}
