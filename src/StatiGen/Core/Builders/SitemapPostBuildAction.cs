/*
 * Writes a sitemap after a build: the URL provider gives each page's absolute URL, which is
 * XML-escaped and wrapped in url and loc elements, and the joined entries are saved as sitemap.xml
 * in the build folder.
 */
using System.Security;
using StatiGen.Core.Interfaces;
using StatiGen.Core.Store;
using Umbraco.Cms.Core.Models.PublishedContent;
using Umbraco.Cms.Core.Routing;

namespace StatiGen.Core.Builders;

/// <summary>
/// Writes sitemap.xml with the absolute URL of each page built.
/// </summary>
public class SitemapPostBuildAction : IPostBuildAction
{
    private readonly IPublishedUrlProvider _publishedUrlProvider;
    private readonly IStore _store;

    public SitemapPostBuildAction(IPublishedUrlProvider publishedUrlProvider, IStore store)
    {
        _publishedUrlProvider = publishedUrlProvider;
        _store = store;
    }

    public Guid Identifier => new("c4b7a1e2-9d3f-4a6b-8e5c-7f2d1a0b3c9e");
    public string Name => "Sitemap";

    public void Run(string path, List<IPublishedContent> pages)
    {
        // Escape turns & into &amp; and < into &lt;, so a URL such as /a?x=1&y=2 stays valid XML;
        // an empty page list yields an empty urlset.
        var urls = pages.Select(x => $"<url><loc>{SecurityElement.Escape(_publishedUrlProvider.GetUrl(x, UrlMode.Absolute))}</loc></url>");
        _store.SaveFile(Path.Combine(path, "sitemap.xml"),
            $"<?xml version=\"1.0\" encoding=\"UTF-8\"?><urlset xmlns=\"http://www.sitemaps.org/schemas/sitemap/0.9\">{string.Concat(urls)}</urlset>");
    }
}
