/*
 * Three serial update modes, Single, First and N, with implicit values.
 */
namespace Cyletec.Mugen
{
    public enum SerialUpdateMode
    {
        Single,
        First,
        N
    }
}
