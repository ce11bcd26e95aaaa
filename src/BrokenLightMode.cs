/// <summary>
/// Three distinct modes, Off, On and Flickering, with the default values 0, 1 and 2.
/// </summary>
public enum BrokenLightMode
{
    Off, On, Flickering
}
