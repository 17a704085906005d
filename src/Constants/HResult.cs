/*
 * Treats any non-negative status as success, so zero counts as success.
 */
namespace Ixtevo.objectifBootstrapper.Constants
{
    class HResult
    {
        public static bool Succeeded(int status)
        {
            return (status >= 0);
        }
    }
}
