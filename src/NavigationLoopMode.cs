/// <summary>
/// Lists the loop modes a NavigationPath can take; the example's shark route uses Loop.
/// </summary>
public enum NavigationLoopMode
{
    Loop, PingPong, Random
}
