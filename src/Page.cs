/// <summary>
/// The menu's current page: Home is the start screen, After the end of a round (revive or continue),
/// Null a round or a transition in progress.
/// </summary>
public enum Page
{
    Null,
    Home,
    After
}
