/*
 * Declares a factory that produces new ISession instances.
 */
namespace Cyletec.Mugen
{
    public interface ISessionFactory
    {
        ISession CreateSession();
    }
}
