/*
 * Style options for localised strings: normal, or upper case at 100.
 */
namespace Galtenor
{
    public enum LocalizedStringStyle
    {
        Normal = 0,
        Uppercase = 100
    }
}
