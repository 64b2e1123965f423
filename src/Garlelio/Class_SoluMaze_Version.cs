/*
 * Exposes the engine's class version by returning Module1.classversion unchanged.
 */
namespace Garlelio;

public class Class_SoluMaze_Version
{
    // Methods
    public static uint Version( )
    {
        return Module1.classversion;
    }
}
