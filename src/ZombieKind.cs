/*
 * Five zombie kinds, numbered from zero in declaration order.
 */
namespace PrineTia
{
    internal enum ZombieKind
    {
        Shambler,
        Nightwalker,
        Hunter,
        Brute,
        PatientZero
    }
}
