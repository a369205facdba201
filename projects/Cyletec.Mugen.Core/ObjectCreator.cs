/*
 * Exposes ReflectionHelper.CreateObjectByName through IObjectCreator; null means the type was
 * unresolved.
 */
namespace Cyletec.Mugen
{
    public class ObjectCreator : IObjectCreator
    {
        public object CreateObjectByName(string name)
        {
            return ReflectionHelper.CreateObjectByName(name);
        }
    }
}
