/*
 * Enumerations naming link kinds and ad kinds for promotion entries.
 */
namespace BelviNia.EvviTec.EvroNex
{
    public enum URLTYPE
    {
        app,
        h5
    }

    public enum ADTYPE
    {
        icon,
        insert
    }
}
