// Stand-in for Umbraco's PluginControllerAttribute: puts a plug-in's controller in its own area.
using Microsoft.AspNetCore.Mvc;

namespace Umbraco.Cms.Web.Common.Attributes;

public class PluginControllerAttribute : AreaAttribute
{
    public PluginControllerAttribute(string areaName) : base(areaName)
    {
    }
}
