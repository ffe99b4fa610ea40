/*
 * Holds the registered deployers: types added through DeployerCollectionBuilder are gathered
 * lazily into a DeployerCollection, which DeployService searches by Identifier.
 */
using StatiGen.Core.Interfaces;
using Umbraco.Cms.Core.Composing;

namespace StatiGen.Core.Builders;

public class DeployerCollection : BuilderCollectionBase<IDeployer>
{
    public DeployerCollection(Func<IEnumerable<IDeployer>> items) : base(items)
    {
    }
}

public class DeployerCollectionBuilder : LazyCollectionBuilderBase<DeployerCollectionBuilder, DeployerCollection, IDeployer>
{
    protected override DeployerCollectionBuilder This => this;
}
