/*
 * Declares the callback signature for activity events, carrying ActivityEventArgs.
 */
namespace Galvilix.BMU.Tools
{
    public delegate void ActivityEventHandler(object sender, ActivityEventArgs args);
}
