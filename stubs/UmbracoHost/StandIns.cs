// Stand-ins for the Umbraco services that the plug-in calls, read from the "Host" section of
// appsettings.json: users and user groups, domains, the published content cache and its URLs, the
// Umbraco context and the back-office user (the user whose id is in the header X-Umbraco-User).
using System.Net;
using System.Reflection;
using Umbraco.Cms.Core;
using Umbraco.Cms.Core.Configuration.Models;
using Umbraco.Cms.Core.Models;
using Umbraco.Cms.Core.Models.Membership;
using Umbraco.Cms.Core.Models.PublishedContent;
using Umbraco.Cms.Core.PublishedCache;
using Umbraco.Cms.Core.Routing;
using Umbraco.Cms.Core.Security;
using Umbraco.Cms.Core.Services;
using Umbraco.Cms.Core.Web;

namespace UmbracoHost;

/// <summary>
/// Answers an interface's members from a plain object's methods of the same name and parameter types.
/// </summary>
public class Proxy<T> : DispatchProxy
{
    private object _target = null!;

    public static T Of(object target)
    {
        var proxy = Create<T, Proxy<T>>();
        ((Proxy<T>)(object)proxy!)._target = target;
        return proxy;
    }

    protected override object? Invoke(MethodInfo? method, object?[]? args)
    {
        // Interface members are matched only by name and parameter types, so any member the target
        // lacks throws NotSupportedException, where the Umbraco service would answer it.
        var found = _target.GetType().GetMethod(method!.Name, method.GetParameters().Select(x => x.ParameterType).ToArray())
            ?? throw new NotSupportedException($"{typeof(T).Name}.{method.Name}");
        return found.Invoke(_target, args);
    }
}

public class HostSettings
{
    public List<Node> Content { get; set; } = new();
    public List<DomainRow> Domains { get; set; } = new();
    public List<GroupRow> Groups { get; set; } = new();
    public List<UserRow> Users { get; set; } = new();
}

public class DomainRow
{
    public string Name { get; set; } = string.Empty;
    public int RootId { get; set; }
}

public class GroupRow
{
    public int Id { get; set; }
    public string Alias { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
}

public class UserRow
{
    public int Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public string Email { get; set; } = string.Empty;
    public List<string> Groups { get; set; } = new();
}

/// <summary>
/// A published page.
/// </summary>
public class Node
{
    internal StandIns StandIns = null!;
    public int Id { get; set; }
    public int ParentId { get; set; }
    public string Name { get; set; } = string.Empty;
    public string Alias { get; set; } = string.Empty;
    public string UrlSegment { get; set; } = string.Empty;
    public IPublishedContent? Parent => StandIns.GetById(ParentId);
    public IEnumerable<IPublishedContent> Children => StandIns.Settings.Content.Where(x => x.ParentId == Id).Select(x => StandIns.GetById(x.Id)!);
    public int Level => Parent == null ? 1 : Parent.Level + 1;
    public IPublishedContentType ContentType => StandIns.GetContentType(Alias)!;
}

public class StandIns
{
    internal readonly HostSettings Settings;
    private readonly Dictionary<int, IPublishedContent> _pages;
    private readonly List<IDomain> _domains;
    private readonly List<IUser> _users;
    private readonly IHttpContextAccessor _httpContextAccessor;

    public StandIns(IConfiguration configuration, IHttpContextAccessor httpContextAccessor)
    {
        Settings = configuration.GetSection("Host").Get<HostSettings>() ?? new();
        _httpContextAccessor = httpContextAccessor;
        Settings.Content.ForEach(x => x.StandIns = this);
        _pages = Settings.Content.ToDictionary(x => x.Id, Proxy<IPublishedContent>.Of);
        _domains = Settings.Domains.Select(x => (IDomain)new UmbracoDomain(x.Name) { RootContentId = x.RootId }).ToList();
        _users = Settings.Users.Select(x => (IUser)new User(new GlobalSettings(), x.Id, x.Name, x.Email, x.Email, "", null,
            Settings.Groups.Where(g => x.Groups.Contains(g.Alias))
                .Select(g => new ReadOnlyUserGroup(g.Id, g.Name, "", null, null, g.Alias, Array.Empty<string>(), Array.Empty<string>())),
            Array.Empty<int>(), Array.Empty<int>())).ToList();
    }

    public static void Register(IServiceCollection services)
    {
        services.AddHttpContextAccessor();
        services.AddSingleton<StandIns>();
        services.AddSingleton(x => Proxy<IUserService>.Of(x.GetRequiredService<StandIns>()));
        services.AddSingleton(x => Proxy<IDomainService>.Of(x.GetRequiredService<StandIns>()));
        services.AddSingleton(x => Proxy<IUmbracoContextAccessor>.Of(x.GetRequiredService<StandIns>()));
        services.AddSingleton(x => Proxy<IUmbracoContextFactory>.Of(x.GetRequiredService<StandIns>()));
        services.AddSingleton(x => Proxy<IBackOfficeSecurityAccessor>.Of(x.GetRequiredService<StandIns>()));
        services.AddSingleton(x => Proxy<IPublishedUrlProvider>.Of(x.GetRequiredService<StandIns>()));
    }

    // IUserService
    public IEnumerable<IUser> GetAll(long pageIndex, int pageSize, out long totalRecords)
    {
        totalRecords = _users.Count;
        return _users.Skip((int)(pageIndex * pageSize)).Take(pageSize);
    }

    public IEnumerable<IUserGroup> GetAllUserGroups(params int[] ids) =>
        Settings.Groups.Where(x => ids.Length == 0 || ids.Contains(x.Id)).Select(Proxy<IUserGroup>.Of);

    // IDomainService
    public IEnumerable<IDomain> GetAll(bool includeWildcards) => _domains.Where(x => includeWildcards || !x.IsWildcard);

    // IUmbracoContextAccessor, IUmbracoContextFactory and IUmbracoContext
    public bool TryGetUmbracoContext(out IUmbracoContext umbracoContext)
    {
        // Always reports a context, even outside a request, where Umbraco's accessor gives false
        // when none exists.
        umbracoContext = Proxy<IUmbracoContext>.Of(this);
        return true;
    }

    public UmbracoContextReference EnsureUmbracoContext() =>
        new(Proxy<IUmbracoContext>.Of(this), false, Proxy<IUmbracoContextAccessor>.Of(this));

    public IPublishedContentCache Content => Proxy<IPublishedContentCache>.Of(this);

    // IPublishedContentCache
    public IPublishedContent? GetById(int contentId) => _pages.GetValueOrDefault(contentId);

    /// <summary>
    /// Each type built here has an empty key, id 0 and no property types, unlike Umbraco's cache,
    /// which returns the stored content type.
    /// </summary>
    public IPublishedContentType? GetContentType(string alias) => Settings.Content.Any(x => x.Alias == alias)
        ? new PublishedContentType(Guid.Empty, 0, alias, PublishedItemType.Content, Array.Empty<string>(), Array.Empty<PublishedPropertyType>(), ContentVariation.Nothing, false)
        : null;

    public IEnumerable<IPublishedContent> GetByContentType(IPublishedContentType contentType) =>
        Settings.Content.Where(x => x.Alias == contentType.Alias).Select(x => _pages[x.Id]);

    // IBackOfficeSecurityAccessor and IBackOfficeSecurity
    public IBackOfficeSecurity BackOfficeSecurity => Proxy<IBackOfficeSecurity>.Of(this);

    public IUser? CurrentUser =>
        _users.FirstOrDefault(x => x.Id.ToString() == _httpContextAccessor.HttpContext?.Request.Headers["X-Umbraco-User"].ToString());

    // IPublishedUrlProvider: the nearest ancestor-or-self's domain, then the URL segments below it.
    public string GetUrl(IPublishedContent content, UrlMode mode, string? culture, Uri? current)
    {
        // Mode, culture and current are ignored, so a routable page always gets an absolute URL
        // from its domain, unlike Umbraco, which honours UrlMode.
        var path = "";
        for (var page = content; page != null; page = page.Parent)
        {
            var domain = _domains.FirstOrDefault(x => !x.IsWildcard && x.RootContentId == page.Id);
            if (domain != null) return domain.DomainName.TrimEnd('/') + "/" + path;
            path = page.UrlSegment + "/" + path;
        }
        return "#";
    }

    /// <summary>
    /// The front end: the published page at the request's URL, its name as title and heading, with links to its children.
    /// </summary>
    public IResult Render(HttpRequest request)
    {
        var url = $"{request.Scheme}://{request.Host}{request.Path}".TrimEnd('/');
        var page = _pages.Values.FirstOrDefault(x => GetUrl(x, UrlMode.Absolute, null, null).TrimEnd('/') == url);
        if (page == null) return Results.NotFound();
        var name = WebUtility.HtmlEncode(page.Name);
        var links = page.Children.Select(x => $"    <li><a href=\"{GetUrl(x, UrlMode.Absolute, null, null)}\">{WebUtility.HtmlEncode(x.Name)}</a></li>\n");
        return Results.Content($"<html>\n  <head><title>{name}</title></head>\n  <body>\n    <h1>{name}</h1>\n    <ul>\n{string.Concat(links)}    </ul>\n  </body>\n</html>\n", "text/html");
    }
}
