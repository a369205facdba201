/*
 * Answers whether a given locale string is known to the service.
 */
namespace Cyletec.NDI.Common.Services
{
    public interface ILocaleService
    {
        bool LocaleExists(string locale);
    }
}
