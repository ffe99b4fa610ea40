// Stand-in for Umbraco's UmbracoAuthorizedApiController: answers 401 unless the request has a back-office user.
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.DependencyInjection;
using Umbraco.Cms.Core.Security;
using Umbraco.Cms.Web.Common.Controllers;

namespace Umbraco.Cms.Web.BackOffice.Controllers;

public abstract class UmbracoAuthorizedApiController : UmbracoApiController, IActionFilter
{
    [NonAction]
    public void OnActionExecuting(ActionExecutingContext context)
    {
        var accessor = HttpContext.RequestServices.GetRequiredService<IBackOfficeSecurityAccessor>();
        // Unlike Umbraco, which enforces its back-office authorization policy, this only checks
        // CurrentUser.
        if (accessor.BackOfficeSecurity?.CurrentUser == null) context.Result = Unauthorized();
    }

    [NonAction]
    public void OnActionExecuted(ActionExecutedContext context)
    {
    }
}
