/*
 * Tells scrolling started by the user apart from scrolling done in code.
 */
namespace UI.Components.Controls
{
    public enum ScrollTypeEnum
    {
        User,
        Programmatically
    }
}
