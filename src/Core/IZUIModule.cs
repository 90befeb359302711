/*
 * Contract for a named UI module that sets itself up in Initialize.
 */
namespace WELLEBEX.Core
{
    public interface IZUIModule
    {
        string Name { get; }
        void Initialize();
    }
}
