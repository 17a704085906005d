/*
 * Declares an empty public class in the configuration namespace, with no fields or methods.
 */
namespace Ixtevo.objectifBootstrapper.Configuration
{
    public class BootstrapperApplicationData
    {
    }
}
