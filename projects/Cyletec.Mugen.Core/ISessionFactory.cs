/*
 * Abstraction for creating ISession instances, implemented by SessionFactory.
 */
namespace Cyletec.Mugen {
	public interface ISessionFactory {
		ISession CreateSession();
	}
}
