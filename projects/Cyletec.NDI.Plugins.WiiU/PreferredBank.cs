/*
 * Enumerates three bank choices: first, last, or one the user selects.
 */
namespace Cyletec.Mugen
{
    public enum PreferredBank
    {
        First,
        Last,
        UserSelected
    }
}
