// Stand-in for Umbraco's UmbracoApiController: a plain API controller.
using Microsoft.AspNetCore.Mvc;

namespace Umbraco.Cms.Web.Common.Controllers;

public abstract class UmbracoApiController : ControllerBase
{
}
