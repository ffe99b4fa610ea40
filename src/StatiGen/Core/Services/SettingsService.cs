/*
 * Binds the StatiGen configuration section into AppSettings on each call, and falls back to the
 * defaults when the section is absent.
 */
namespace StatiGen.Core.Services;
using Microsoft.Extensions.Configuration;
using StatiGen.Umbraco.Models.MachineModels.Settings;

public interface ISettingsService
{
    AppSettings GetAppSettings();
}

public class SettingsService : ISettingsService
{
    private readonly IConfiguration _configuration;

    public SettingsService(IConfiguration configuration)
    {
        _configuration = configuration;
    }

    public AppSettings GetAppSettings() => _configuration.GetSection("StatiGen").Get<AppSettings>() ?? new AppSettings();
}
