namespace Galtenor.Engine.Input
{
    /// <summary>
    /// Marks an object that input filters can name; filters compare listeners by reference.
    /// </summary>
    public interface IFilteredListener
    {
    }
}
