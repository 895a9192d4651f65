/*
 * Three arrow choices; Arrow is zero, so it is the default value.
 */
namespace SignalStudio.Controls
{
    public enum ArrowType 
    {
        Arrow,
        None,
        NotDefined
    }
}
