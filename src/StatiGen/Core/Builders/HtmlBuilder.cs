/*
 * Renders a published page by requesting its absolute URL over HTTP, and returns the response body
 * with a file path derived from the URL path.
 */
using StatiGen.Core.Interfaces;
using Umbraco.Cms.Core.Models.PublishedContent;
using Umbraco.Cms.Core.Routing;

namespace StatiGen.Core.Builders;

/// <summary>
/// Fetches each page from the site's front end and saves it as {url path}/index.html.
/// </summary>
public class HtmlBuilder : IBuilder
{
    private readonly IPublishedUrlProvider _publishedUrlProvider;
    private readonly IHttpClientFactory _httpClientFactory;

    public HtmlBuilder(IPublishedUrlProvider publishedUrlProvider, IHttpClientFactory httpClientFactory)
    {
        _publishedUrlProvider = publishedUrlProvider;
        _httpClientFactory = httpClientFactory;
    }

    /// <summary>
    /// Static so that transformers such as MinifyHtmlTransformer can list this builder in
    /// ForBuilders.
    /// </summary>
    public static readonly Guid Key = new("5d1f3c52-6f0e-4b8e-9a43-2b7c1e0a9d11");

    public Guid Identifier => Key;
    public string Name => "HTML";

    public async Task<(string Path, string Content)> Build(IPublishedContent page)
    {
        var url = new Uri(_publishedUrlProvider.GetUrl(page, UrlMode.Absolute));
        // GetStringAsync throws on a non-success status, and that fails the whole build in
        // BuildService.
        var content = await _httpClientFactory.CreateClient().GetStringAsync(url);
        // The trailing slash is dropped, /index.html is added and the leading slash is removed:
        // /about/ gives about/index.html, and the root / gives index.html.
        return ((url.AbsolutePath.TrimEnd('/') + "/index.html").TrimStart('/'), content);
    }
}
